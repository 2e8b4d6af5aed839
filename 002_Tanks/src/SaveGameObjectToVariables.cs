/*
 * Action that stores a GameObject in the tree variable named saveAs. It uses the inspector object
 * first and otherwise the element found by tutorialElementId.
 */
using UnityEngine;
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;

	public class SaveGameObjectToVariables : Action {
		
		public string saveAs;
		public GameObject go;
		public string tutorialElementId;
		
		public override TaskStatus OnUpdate()
		{
			if(string.IsNullOrEmpty(saveAs)) {
				return TaskStatus.Failure;
			}
			if(go != null) {
				Save(go);
				return TaskStatus.Success;
			}
			// Only null is checked here, so an empty id still goes to the lookup.
			if(tutorialElementId != null) {
				var goById = TutorialUtils.getTutorialElementById(tutorialElementId);
				if(goById != null) {
					Save(goById);
					return TaskStatus.Success;
				}
			}
			
			return TaskStatus.Failure;
		}
		
		private void Save(GameObject go)
		{
			// Wraps the object in a new SharedGameObject, the form that SetVariable takes.
			SharedGameObject value = new SharedGameObject();
			value.Value = go;
			Owner.SetVariable(saveAs, value);
		}
	}
