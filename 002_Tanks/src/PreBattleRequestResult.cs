/*
 * Server's money and gold balances, used by PreBattleStart to correct the local balance.
 */
using Tanks;

public class PreBattleRequestResult
{
    public int money;
    public int gold;
}
