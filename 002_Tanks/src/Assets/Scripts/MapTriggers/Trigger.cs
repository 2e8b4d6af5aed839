using UnityEngine;

namespace Assets.Scripts.MapTriggers {
	public abstract class Trigger : MonoBehaviour {
		// The settings a map saves for this trigger, and the name of their view type; a trigger with no
		// settings of its own saves a plain view.
		public virtual TriggerView GetView() {
			return new TriggerView();
		}

		public virtual string GetScriptViewName() {
			return typeof (TriggerView).Name;
		}
	}
}
