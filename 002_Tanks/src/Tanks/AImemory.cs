/*
 * Holds one AI unit's state as public serializable fields, with no logic.
 */
using UnityEngine;

namespace Tanks
{
	[System.Serializable]
	public class AImemory
	{
		public AI.AIBehavior mode;
		public string alliance;
		public Vector3 target;
		
		public string wp;
		public bool isScout;
		
		public bool AIEnabled;
		
	}
}
