/*
 * An empty MonoBehaviour component with no fields or behaviour of its own.
 */
using UnityEngine;

public class PostConstruction : MonoBehaviour
{
    // ScenesLoader calls this on a map object it has just built, with the object's new name; a subclass
    // finishes its setup here (TanksPath names its waypoint set after it).
    public virtual void PostConstructionAction(string newGameObjectName)
    {
    }
}
