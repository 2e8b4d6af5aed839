/*
 * Tutorial UI action that places and animates an arrow sprite aimed at a widget. ShowUIArrow
 * anchors the parent widget to the pointer object, rotates the sprite, offsets the anchors by
 * direction and shows the sprite. While dest.showArrow is set, OnUpdate bobs the sprite back and
 * forth along its axis. HideUIArrow hides the sprite and clears the flag.
 */
using System;
using BehaviorDesigner.Runtime.Tasks;
using Action = BehaviorDesigner.Runtime.Tasks.Action;
using BehaviorDesigner.Runtime;
using UnityEngine;

public class ShowArrow : Action {
	
	public ArrowPointer dest;
	public UISprite arrowSprite;
	public UIWidget parent;
	
	private float dir = 0.5f;
	private float dirSpeed = 6f;
	/// <summary>
	/// dirFloat is both the bob amplitude in OnUpdate and the anchor offset in ShowUIArrow.
	/// </summary>
	private float dirFloat = 20;
	
	/// <summary>
	/// Serializable lets Unity show and store these arrow settings in the inspector.
	/// </summary>
	[Serializable]
	public class ArrowPointer{
		public bool		showArrow;
		public ArrowDirect direction;
		public enum ArrowDirect{
			Right = 0,
			Left = 1,
			Up = 2,
			Down = 3
		}
		public GameObject	pointer;
	}
	
	// Use this for initialization
	public override void OnStart () {
			
	}
	
	public override TaskStatus OnUpdate(){
		if(dest != null &&  dest.showArrow){
				Transform tf = arrowSprite.transform;
				switch(dest.direction){
					case(ArrowPointer.ArrowDirect.Left):
						// PingPong(t*120, 20) sweeps 0 to 20 in 1/6 s and back, a 1/3 s cycle. It
						// uses unscaled time, so the arrow keeps moving when the time scale is
						// zero.
						dir  = Mathf.PingPong(Time.unscaledTime * dirFloat * dirSpeed,dirFloat);
						tf.localPosition = new Vector3(dir,0,0);
						break;
					case(ArrowPointer.ArrowDirect.Right):
						// Right takes the negated offset, so the sprite sweeps 0 to -20 on x.
						dir  = -Mathf.PingPong(Time.unscaledTime * dirFloat * dirSpeed,dirFloat);
						tf.localPosition = new Vector3(dir,0,0);
						break;
					case(ArrowPointer.ArrowDirect.Up):
						dir  = Mathf.PingPong(Time.unscaledTime * dirFloat * dirSpeed,dirFloat);
						tf.localPosition = new Vector3(0,dir,0);
						break;
					case(ArrowPointer.ArrowDirect.Down):
						dir  = Mathf.PingPong(Time.unscaledTime * dirFloat * dirSpeed,dirFloat);
						tf.localPosition = new Vector3(0,dir,0);
						break;
				}
		}
		return TaskStatus.Success;	
	}
	
	
	public void ShowUIArrow(){
		ArrowPointer arrow = dest;
		if(arrow.pointer != null){
			parent.ResetAnchors();
			parent.SetAnchor(arrow.pointer);
		} 
		switch(arrow.direction){
			case(ArrowPointer.ArrowDirect.Up):
					arrowSprite.transform.rotation = Quaternion.Euler(0, 0, 180) ;
					parent.leftAnchor.Set(0,0);
					parent.topAnchor.Set(0,-dirFloat);
					break;
			case(ArrowPointer.ArrowDirect.Down):
					arrowSprite.transform.rotation = Quaternion.Euler(0, 0, 0) ;
					parent.leftAnchor.Set(0,0);
					parent.topAnchor.Set(0,arrowSprite.height);
					break;
			case(ArrowPointer.ArrowDirect.Left):
					arrowSprite.transform.rotation = Quaternion.Euler(0, 0, -90) ;
					// The horizontal anchor is half the sprite width minus the amplitude; a
					// 60-wide sprite gives 30 - 20 = 10.
					parent.leftAnchor.Set(0,arrowSprite.width/2-dirFloat);
					parent.topAnchor.Set(0,arrowSprite.height/2);
					break;
			case(ArrowPointer.ArrowDirect.Right):
					arrowSprite.transform.rotation = Quaternion.Euler(0, 0, 90) ;
					parent.leftAnchor.Set(0,-(arrowSprite.width/2-dirFloat));
					parent.topAnchor.Set(0,arrowSprite.height/2);
					break;
		}
		
		// Resetting the local position makes any earlier bob offset start again from the anchor.
		arrowSprite.transform.localPosition = new Vector3(0,0,0);			
		arrowSprite.gameObject.SetActive(true);
	}
	
	public void HideUIArrow(){
		arrowSprite.gameObject.SetActive(false);
		dest.showArrow = false;
	}
}
