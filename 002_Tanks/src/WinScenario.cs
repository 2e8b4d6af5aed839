/*
 * On start, calls EventExecutor.WinLoseScenario with true, then succeeds on its first update.
 */
using System;
using BehaviorDesigner.Runtime.Tasks;
using Action = BehaviorDesigner.Runtime.Tasks.Action;
using BehaviorDesigner.Runtime;

public class WinScenario:BehaviorDesigner.Runtime.Tasks.Action{ 


	// Use this for initialization
	public override void OnStart () {
		EventExecutor.WinLoseScenario(true);
		return;		
	}
	
	
	public override TaskStatus OnUpdate(){
		return TaskStatus.Success;	
	}

}
