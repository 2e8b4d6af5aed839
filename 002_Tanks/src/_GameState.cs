/*
 * The stage a battle scene is in: Idle before it starts, Started once units are placed, Ended after
 * the result.
 */
public enum _GameState
{
    Idle,
    Started,
    Ended
}
