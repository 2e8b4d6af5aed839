/*
 * The stage a battle scene is in: Idle before it starts, Started once units are placed, Active while
 * the fight goes on, Ended after the result.
 */
public enum _GameState
{
    Idle,
    Started,
    Active,
    Ended
}
