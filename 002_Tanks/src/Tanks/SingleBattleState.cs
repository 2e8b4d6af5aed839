/*
 * Mutable holder for a battle's time value and its completion flag, both set by the constructor.
 */
namespace Tanks
{
    public class SingleBattleState
    {
        public long Time { get; set; }

        public bool IsCompleted { get; set; }

        public SingleBattleState(long time, bool isCompleted)
        {
            this.Time = time;
            this.IsCompleted = isCompleted;
        }
    }
}
