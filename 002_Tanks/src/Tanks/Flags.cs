/*
 * Bit numbers of User.flags. Bits from 11 on hold the push-notification settings, one per
 * Heap.pushSettings entry.
 */
namespace Tanks
{
    public enum Flags
    {
        Tutorial = 0,
        ChangeName = 1,
        HireUnit = 2,
        BeginnerPack = 3,
        MessageShow = 4,
        ThirdBuildingQueue = 5
    }
}
