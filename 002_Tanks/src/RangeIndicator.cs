/*
 * Places and scales a ring that shows a unit's range on the ground. Which of three child rings is
 * shown depends on the scale divisor, and all three start hidden.
 */
using UnityEngine;

public class RangeIndicator : MonoBehaviour {

	private Transform thisT;
	private GameObject thisGO;
	private Vector3 rangeIndicatorOffset = new Vector3 (0.0f, 0.2f, 0.0f);
	private float prevRange;

	public GameObject range10;
	public GameObject range20;
	public GameObject range30;


	// Use this for initialization
	void Awake () 
	{
		thisT = transform;
		thisGO = gameObject;
		range10.SetActive (false);
		range20.SetActive (false);
		range30.SetActive (false);
	}

	public void Hide()
	{
		thisGO.SetActive (false);
	}

	public void ShowIndicator(Vector3 pos, float range)
	{
		// The small upward offset lifts the ring just above pos.
		thisT.position = pos + rangeIndicatorOffset;
		SetRadius (range);
		thisGO.SetActive (true);
	}

	/// <summary>
	/// Scale is range divided by scaleKoeff; for example range 45 with the default 30 gives 1.5 on
	/// X and Z. Only divisors 10, 20 and 30 switch on a ring.
	/// </summary>
	public void SetRadius(float range, int scaleKoeff = 30)
	{
		float scaleXZ = 1.0f;

		scaleXZ = range/scaleKoeff;

		switch (scaleKoeff) {
			case 10: range10.SetActive(true);
					break;

			case 20: range20.SetActive(true);
					break;

			case 30: range30.SetActive(true);
					break;
		}

		thisT.localScale = new Vector3 (scaleXZ,1.0f, scaleXZ);
	}

	public void SetColor (){
		
		// Only the 30 ring turns red.
		range30.renderer.material.SetColor("_Color",Color.red);
	}

	public void SetColor (Color cl){
		range10.renderer.material.SetColor("_Color",cl);
		range20.renderer.material.SetColor("_Color",cl);
		range30.renderer.material.SetColor("_Color",cl);
	}
}
