/*
 * The map trigger that counted units before the map triggers moved to Assets.Scripts.MapTriggers: a map
 * saved with it keeps its settings here, and TriggerUnitView reads them over to the current trigger.
 */
using UnityEngine;

public class TriggerUnit : MonoBehaviour
{
    public TriggerClass.EventType eventType;
    public int count = 1;
    public bool showTimer;
    public int time;
}
