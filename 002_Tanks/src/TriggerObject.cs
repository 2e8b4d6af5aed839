/*
 * The map trigger that spawned a unit before the map triggers moved to Assets.Scripts.MapTriggers: a map
 * saved with it keeps its settings here, and TriggerObjectView reads them over to the current trigger.
 */
using Tanks;
using UnityEngine;

public class TriggerObject : MonoBehaviour
{
    public TriggerClass.EventCondition execute;
    public string unitName;
    public TriggerClass.Side side;
    public int shellCount = 600;
    public int extraShellCount = 10;
    public int hp = 15000;
    public string alliance = "A_01";
    public TriggerClass.AIBehavior initialState;
    public string way;
    public bool changeRange;
    public float range;
    public _TowerBehavior tankBehavior;
    public bool AIEnabled;
    public int abilityID;
    public int abilityLVL;
    public int tier = 1;
    public TankType type = TankType.Car;
    public UnitSide faction = UnitSide.Germany;
}
