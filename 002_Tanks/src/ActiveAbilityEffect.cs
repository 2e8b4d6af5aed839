/*
 * Shows an ability icon on a tower's mesh. The icon keeps a fixed on-screen size and orientation,
 * fades or blinks over a set time, and then asks the tower to remove it. Show loads the texture
 * and starts the show coroutine, which ends when time runs out, when the tower dies, or when a
 * watched object is destroyed. Update rescales the icon with camera zoom. SetAlpha changes only
 * the alpha of the cached colour cl, so the RGB set by SetColor is kept.
 */
using UnityEngine;
using System.Collections;

public class ActiveAbilityEffect : MonoBehaviour {
	public MeshRenderer mr;
	public Transform icon;

	private UnitTower ut;
	private Vector3 scale;
	private Transform thisT;
	private Camera cam;
	private float prevOrthoSize;
	private float _alpha = 1f;
	private Color cl;
	/// <summary>
	/// Reapplied every frame in Update as a world rotation, so turning the parent does not turn the
	/// icon.
	/// </summary>
	private Quaternion lookCamRotation = Quaternion.Euler(new Vector3(315, 225, 90));
	private GameObject removeGO;
	private bool removeIfNull = false;
	[HideInInspector]
	public double replaceBuffID = -1;
	private bool isCamouflageBuff;

	public static float BLINK_TIME = 4;

	void Awake() {
		thisT = transform;
		cam = Camera.main;
		cl = mr.material.GetColor("_Color");
	}

	void Update() {
		if (cam == null) return;

		// Rescales only when the zoom changes. For example, orthographicSize 8 gives a scale of 2
		// on each axis.
		if (prevOrthoSize != cam.orthographicSize) {
			prevOrthoSize = cam.orthographicSize;
			float uniformScale = cam.orthographicSize / 4f;
			scale.x = uniformScale;
			scale.y = uniformScale;
			scale.z = uniformScale;
			thisT.localScale = scale;
		}

		icon.rotation = lookCamRotation;
	}

	public void Show(string texName) {
		SetTexture(texName);
	}

	public void Show(UnitTower ut, string texName, float duration, float blinkTime, double replaceBuffID = -1, GameObject removeGO = null) {
		this.replaceBuffID = replaceBuffID;
		this.ut = ut;
		// Only effects flagged here react to ApplyAlpha.
		if (texName == "camouflage") {
			isCamouflageBuff = true;
		}

		// Once removeGO is destroyed, Unity's null check makes each loop below break early.
		if (removeGO != null) {
			this.removeGO = removeGO;
			removeIfNull = true;
		}

		SetTexture(texName);
		StartCoroutine(show(ut, duration, blinkTime));
	}

	void SetTexture(string texName) {
		Texture tex = Resources.Load("Textures/Abilities/" + texName) as Texture;
		if (tex != null) mr.material.SetTexture("_MainTex", tex);
	}

	IEnumerator show(UnitTower ut, float duration, float blinkTime) {
		// With no blink, alpha falls linearly as the remaining time divided by duration. With
		// duration 5, two seconds in gives an alpha of 0.6.
		if (blinkTime == 0) {
			float endTime = Time.time + duration;
			while (Time.time < endTime && ut != null && !ut.IsDead()) {
				SetAlpha(Mathf.Max(endTime-Time.time, 0)/(float)duration);
				if (removeIfNull && removeGO == null) break;
				yield return null;
			}
		} else {

			// Waits fully visible until blinkTime seconds remain, then toggles alpha every 0.4 s.
			float endTime = Time.time + duration-blinkTime;
			while (Time.time < endTime && ut != null && !ut.IsDead()) {
				if (removeIfNull && removeGO == null) break;
				yield return null;
			}

			endTime = Time.time + blinkTime;
			while (Time.time < endTime && ut != null && !ut.IsDead()) {
				// Switches between 0 and _alpha, so a camouflage alpha set through ApplyAlpha is
				// what the blink returns to.
				SetAlpha(cl.a != 0 ? 0 : _alpha);
				if (removeIfNull && removeGO == null) break;
				yield return new WaitForSeconds(0.4f);
			}

		}

		if (ut != null) ut.RemoveActiveAbilityEffect(this);
	}

	public void SetColor(Color cl) {
		this.cl = cl;
		mr.material.SetColor("_Color", cl);
	}

	void SetAlpha(float a) {
		cl.a = a;
		mr.material.SetColor("_Color", cl);
	}

	public void SetVisible(bool value) {
		mr.enabled = value;
	}

	public void ApplyAlpha(float buffsAlpha) {
		if (isCamouflageBuff) {
			_alpha = buffsAlpha;
			SetAlpha(buffsAlpha);
		}
	}
	
}
