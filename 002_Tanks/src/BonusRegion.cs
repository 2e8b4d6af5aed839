/*
 * Scene marker holding an ally label, "A_1" unless set in the inspector.
 */
using UnityEngine;

public class BonusRegion : MonoBehaviour
{
    public string ally = "A_1";
}
