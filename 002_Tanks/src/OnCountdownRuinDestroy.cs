/*
 * Fades a ruin's fire by shortening the start lifetime of the FireAnim01 child particle system on
 * every frame.
 */
using UnityEngine;

public class OnCountdownRuinDestroy : MonoBehaviour {
	
	private ParticleSystem RuinFire;
	
	// Use this for initialization
	void Start () 
	{
		RuinFire = transform.FindChild("FireAnim01").particleSystem;
	}
	
	// Update is called once per frame
	void Update () 
	{
		if(RuinFire.startLifetime > 0)
		{
            // The step is taken per frame, not per second, so the fade speed depends on the frame
            // rate.
            RuinFire.startLifetime -= 0.0001f;
		}
		else
		{
			RuinFire.startLifetime = 0;
		}
	}
}
