/*
 * Makes a pickup effect keep the same size on screen while the orthographic camera zooms, and
 * holds the world rotation it spawned with. It steps a sprite sheet by shifting the texture
 * offset, can show a "+count" label, and destroys itself once the time passed to Play has run out.
 */
using UnityEngine;
using System.Collections;

public class PowerUpEffect : MonoBehaviour {
	Vector2 offset = Vector2.zero;
	Vector3 scale;	
	Transform thisT;
	Camera cam;
	Quaternion q;
	Renderer anim;
	float animDuration = 0.1f;
	bool showAnim = false;
	Vector2 tiling;
	float xOffset;
	float animTime;
	
	void Awake () {
		thisT = transform;	
		cam = Camera.main;
		q = thisT.rotation;
		anim = GetComponentInChildren<Renderer>();
		showAnim = false;
		if (anim != null) {
			tiling = anim.material.GetTextureScale("_MainTex");
			xOffset = tiling.x;
			// A tiling below 1 means one frame covers only part of the sheet. With 0.25, the
			// offset goes 0, 0.25, 0.5 and so on, one step every 0.1 s.
			if (tiling.x < 1) {
				showAnim = true;
			}
		}
	}
	
	void LateUpdate () {
		// A size of 4 gives scale 1, and a size of 8 gives scale 2.
		float koeff = cam.orthographicSize / 4;
		scale.x = koeff;
		scale.y = koeff;
		scale.z = koeff;
		thisT.localScale = scale;
		thisT.rotation = q;
		if (showAnim && Time.time > animTime) {
			animTime = Time.time + animDuration;
		    anim.material.SetTextureOffset("_MainTex", offset);
			offset.x += xOffset;
		}
	}
	
	/// <summary>
	/// Each call starts its own timer, so the shortest one removes the object.
	/// </summary>
	public void Play(float liveTime) {
		StartCoroutine(Destroy(liveTime));
	}
	
	public void ShowCount(int cnt) {
		TextMesh txt = GetComponentInChildren<TextMesh>();
		// A zero or negative count leaves the label text as it was.
		if (txt != null && cnt > 0) {
			txt.text = "+" + cnt;
		}
	}
	
	IEnumerator Destroy(float liveTime) {
		yield return new WaitForSeconds(liveTime);
		
		GameObject.Destroy (gameObject);
	}
}
