/*
 * The nation a vehicle or crew belongs to; default units and crews carry it as a server number.
 */
namespace Tanks
{
    public enum UnitSide
    {
        None = 0,
        Ussr = 1,
        Germany = 2,
        Allies = 3
    }
}
