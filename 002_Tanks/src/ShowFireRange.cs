/*
 * Tutorial action that selects the player's first tank and blinks the range30 indicator for
 * blinkTime seconds. OnStart saves the material's color and shader and swaps in the "UnlitAlpha"
 * shader. OnUpdate ping-pongs alpha while the task runs. When time is up, it restores full alpha
 * and the saved shader, then succeeds.
 */
using System;
using BehaviorDesigner.Runtime.Tasks;
using Action = BehaviorDesigner.Runtime.Tasks.Action;
using BehaviorDesigner.Runtime;
using UnityEngine;

[TaskCategory("Tutorial")]
public class ShowFireRange : Action {
	
	public float blinkTime = 3f;
	public float frequency = 1f;
	private float startBlinkTime;
	// Use this for initialization
	
	private Color colorHolder;
	private Material targetMaterial;
	
	private Shader shader;
	public override void OnStart () {
		startBlinkTime = Time.time;
		// The player must have at least one tank here, since index 0 is read without a check.
		RTMModel.SelectTank(RTMModel.myTanks[0]);
		
		colorHolder = GameControl.gameControl.rangeIndicatorH.range30.renderer.material.color;
		shader = GameControl.gameControl.rangeIndicatorH.range30.renderer.material.shader;
		GameControl.gameControl.rangeIndicatorH.range30.renderer.material.shader = Shader.Find("UnlitAlpha");
		
		
	}
	
	public override TaskStatus OnUpdate(){
		
		if(Time.time < startBlinkTime+blinkTime){
			// Alpha ranges from 0 to frequency; with the default of 1, it rises over 1 s and falls
			// over 1 s.
			GetMaterial().color = new Color(colorHolder.r,colorHolder.g,colorHolder.b,Mathf.PingPong(Time.unscaledTime,frequency));
		return TaskStatus.Running;	
		}else{	
			GetMaterial().color = new Color(colorHolder.r,colorHolder.g,colorHolder.b,1);
			
			GameControl.gameControl.rangeIndicatorH.range30.renderer.material.shader = shader;
			
			return TaskStatus.Success;	
			
		}
	}
	
	private Material GetMaterial(){	
		// The material is looked up on first use and reused afterward.
		return targetMaterial??(targetMaterial = GameControl.gameControl.rangeIndicatorH.range30.renderer.material);
	}
}
