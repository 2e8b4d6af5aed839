/*
 * An action whose update returns Running on every tick, so it never finishes by itself. Awake does
 * nothing, and OnEnd only calls the base.
 */
using System;
using BehaviorDesigner.Runtime.Tasks;
using Action = BehaviorDesigner.Runtime.Tasks.Action;
using BehaviorDesigner.Runtime;


public class FillFieldMap : Action { 

	public override void OnAwake(){
		 
	}

	public override TaskStatus OnUpdate(){
			 
	
		return TaskStatus.Running;
		
	
		
		
	}
	
	public override void OnEnd(){
		base.OnEnd();
		
		return;
	}
	
	
	
}
