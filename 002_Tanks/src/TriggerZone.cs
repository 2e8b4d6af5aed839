/*
 * The map trigger for a zone before the map triggers moved to Assets.Scripts.MapTriggers: a map saved
 * with it keeps its settings here, and TriggerZoneView reads them over to the current trigger.
 */
using UnityEngine;

public class TriggerZone : MonoBehaviour
{
    public TriggerClass.Side onContact = TriggerClass.Side.Player;
    public TriggerClass.EventType eventType;
    public bool loop;
    public bool showTimer;
    public int time = 1;
}
