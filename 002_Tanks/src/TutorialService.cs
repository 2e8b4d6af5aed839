/*
 * Runs tutorials that are BehaviorTree components on this GameObject. Starting one makes it
 * current, reports the start to analytics, enables it, records its name in Tanks.Heap and
 * registers a process for it. About once a second FixedUpdate checks the registered processes.
 * When a tree has ended in Success or Failure it runs that process's finish callback, which
 * reports the stop, and drops the process. The constants are names and depth offsets shared with
 * the menu and the trees.
 */
using System.Collections.Generic;
using UnityEngine;
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;

public class TutorialService : MonoBehaviour {

	public const int BLOCKER_DEPTH_OFFSET = 750;
	public const int ELEMENT_DEPTH_OFFSET = 751;
	public const int ELEMENT_HIGHLIGHT = 752;

	public const string TUTORIAL_DATA = "tutorialDataAsJson";
	public const string TUTORIAL_ELEMENT = "TutorialElement";
	public const string STOP_TUTORIAL = "StopTutorial";
	public const string IS_CLICKED = "IsClicked";
	public const string NARRATOR = "Narrator";

	private static TutorialService mInstance;

	public GameObject blocker;

	[System.NonSerialized]
	private BehaviorTree _currentTutorialTree;
	
	private float lastUpdateTime;
	private int PROCESS_FREQUENCY_IN_SECONDS = 1;
	private readonly List<IProcess> processes = new List<IProcess>();

	public BehaviorTree CurrentTutorialTree {
		get { return _currentTutorialTree; }
		set { _currentTutorialTree = value; }
	}

	void Awake() {
		mInstance = this;
	}

	public TaskStatus CurrentTutorialStatus {
		// With no tree, the TaskStatus value 0 is returned.
		get { return CurrentTutorialTree != null ? CurrentTutorialTree.ExecutionStatus : 0; }
	}

	public static TutorialService Instance {
		get {
			return mInstance;
		}
	}
		
	/*
	==============================
	PUBLIC AND HELPERFUNCTION
	==============================
	*/
	
	public void StartTutorial() {
		if (CurrentTutorialTree == null) {
			Debug.LogError("Can not start tutorial, tutorial not selected");
			return;
		}

		AnaliticsManager.TutorialStartStep(CurrentTutorialTree.BehaviorName);

		CurrentTutorialTree.EnableBehavior();
		Tanks.Heap.TutorialToPlay = CurrentTutorialTree.GetBehaviorSource().behaviorName;
		// Kept in a local so the callback reports the tree that was started, even if
		// CurrentTutorialTree changes later.
		var startedTree = CurrentTutorialTree;
		processes.Add(new TutorialBDTProcess(startedTree, () => 
				{	AnaliticsManager.TutorialStopStep(startedTree.BehaviorName);
				}
		));
	}
	
	public void StartTutorial(BehaviorTree behaviorTree) {
		CurrentTutorialTree = behaviorTree;
		StartTutorial();
	}

	public void StartTutorial(string tutorialName) {
		if (string.IsNullOrEmpty(tutorialName)) {
			Debug.LogError("Can not start tutorial. Tutorial name null or empty");
			return;
		}

		// Only trees on this GameObject are searched, and the first one with a matching behavior
		// name is started.
		var trees = GetComponents<BehaviorTree>();
		foreach (var l in trees) {
			if (l.GetBehaviorSource().behaviorName == tutorialName) {
				StartTutorial(l);
				return;
			}
		}
		Debug.LogError("Tutorial:" + tutorialName + " not found");
    }

	public void StopCurrentTutorial(bool pause = false) {
		if (CurrentTutorialTree != null) {
			CurrentTutorialTree.DisableBehavior(pause);
		}		
	}

	void FixedUpdate() {
		// Runs at most once per interval; e.g. with the last run at 3.0 s, the next is the first
		// FixedUpdate after 4.0 s.
		if (processes.Count > 0 && Time.time - lastUpdateTime > PROCESS_FREQUENCY_IN_SECONDS) {
			lastUpdateTime = Time.time;

			// Finished processes are collected first and removed afterwards, since removing from
			// the list inside its foreach would throw.
			var removingProcesses = new List<IProcess>();
			foreach (var process in processes) {
				if (process.IsProcessFinished()) {
					process.ExecuteOnFinish();

					removingProcesses.Add(process);
				}
			}
			foreach (var process in removingProcesses) {
				processes.Remove(process);
			}
		}
	}

	private class TutorialBDTProcess: IProcess {
		private readonly BehaviorTree behaviorTree;

		private readonly System.Action OnBehaviorComplete;
		
		public TutorialBDTProcess(BehaviorTree behaviorTree, System.Action onBehaviorComplete) {
			this.behaviorTree = behaviorTree;
			this.OnBehaviorComplete = onBehaviorComplete;
		}

		public bool IsProcessFinished() {
			// Any other status, including Running, keeps the process registered.
			if (behaviorTree.ExecutionStatus == TaskStatus.Success || behaviorTree.ExecutionStatus == TaskStatus.Failure) {
				return true;		
			}
			return false;
		}

		public void ExecuteOnFinish() {
			OnBehaviorComplete();
		}
	}
	
	public interface IProcess {
		bool IsProcessFinished();
		void ExecuteOnFinish();
	}
}
