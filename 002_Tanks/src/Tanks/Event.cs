/*
 * The event map's own resources, listed as requirements of an encounter action next to the common
 * ones (Resource). Their numbers follow the BonusType values, so a requirement prints as a name.
 */
namespace Tanks
{
    public enum Event
    {
        EventFuelResource = 11,
        EventReputationResource = 12
    }
}
