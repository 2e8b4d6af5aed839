/*
 * What a shop offer (UserAction) holds; the server lists them as numbers in an offer's "itp" array.
 */
namespace Tanks
{
    public enum ItemType
    {
        Money = 0,
        Gold = 1,
        Parts = 2,
        Tank = 3,
        Crew = 4,
        PowerUp = 5,
        Component = 6,
        Book = 7,
        Item = 8,
        AddBuilder = 9,
        VIPSubscription = 10,
        Purchase = 11
    }
}
