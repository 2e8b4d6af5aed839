/*
 * Holds Unity tag name constants for checkpoints and two spawn spots.
 */
using UnityEngine;

namespace Assets.Scripts{
	public class Tags  {
		public const string CHECKPOINT = "checkpoint";
		public const string SPAWN_SPOT_A = "SpawSpotA";
		public const string SPAWN_SPOT_B = "SpawnSpotB";
	}
}
