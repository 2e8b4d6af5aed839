/*
 * Declares a Unity component with no fields or methods of its own.
 */
using Tanks;
using UnityEngine;

public class PVPBuildingPoint : MonoBehaviour
{   
}
