/*
 * Names for RTMModel.gameEndStatus as some battle screens write them: EndBattleType.None (and
 * _RTMGameEndStatus.none) is the status of a battle that has not ended.
 */
using Tanks;

public static class RTMGameStatus
{
    public static class EndBattleType
    {
        public const GameEndStatus None = GameEndStatus.None;
    }
}

namespace Tanks
{
    public static class _RTMGameEndStatus
    {
        public const GameEndStatus none = GameEndStatus.None;
    }
}
