/*
 * Marks a building of a mission map that matters for its outcome; BuildManager counts those whose
 * unit trigger wins or loses the mission.
 */
using UnityEngine;

public class TriggerBuilding : MonoBehaviour
{
}
