using UnityEngine;

namespace Assets.Scripts.MapTriggers
{
    public abstract class NetworkSpawnTrigger : Trigger
    {
    }
}
