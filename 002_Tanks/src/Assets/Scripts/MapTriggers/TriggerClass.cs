/*
 * The values a map trigger is set up with: when it fires (EventCondition), what it does
 * (EventType), whose units set it off or are spawned (Side) and how a spawned unit starts
 * (AIBehavior).
 */
public static class TriggerClass
{
    public enum EventCondition
    {
        onStartScene,
        onStartBattle,
        onRemoteCall
    }

    public enum EventType
    {
        Spawn,
        MissionWin,
        MissionLose,
        Text,
        ScenarioExecute,
        ResumeScenario,
        Respawn
    }

    public enum Side
    {
        Player,
        Ally,
        Enemy
    }

    public enum AIBehavior
    {
        Guard
    }
}
