/*
 * Shows one vehicle model at a time under a placeholder that turns a little on each physics step
 * unless locked. Show skips the reload when the same unit name is requested again. Otherwise it
 * destroys the previous model, builds the new one, moves it and all its children onto the preview
 * layer, and scales it from its mesh bounds. Hide clears the remembered name, so the next Show
 * always rebuilds.
 */
using System.Collections;
using Tanks;
using UnityEngine;

public class ModelPreview : MonoBehaviour
{
	public GameObject modelPlaceholder;

	[HideInInspector]
	public bool locked;
	
	private GameObject currentModel;

	private string visual;

	private void FixedUpdate()
	{
		if (locked)
		{
			return;
		}
		modelPlaceholder.transform.Rotate(Vector3.up, .1f);
	}

	public void Show(DefaultUnit tank)
	{
		gameObject.SetActive(true);
		
		string model = tank.name;
		
		if (visual == model) return;
		
		visual = model;
		
		Clean();
		
		modelPlaceholder.transform.localRotation = Quaternion.AngleAxis(180f, Vector3.up);
		
		GameObject modelGo = TankBuilder.GetTankView(model);

		if (modelGo == null)
		{
			DialogScreen.ShowInfo("Resource '" + model + "' not found");
			return;
		}

		currentModel = modelGo;

		int newLayerMask = LayerMask.NameToLayer("Model Preview");

		modelGo.layer = newLayerMask;
		// Includes inactive children, so every part gets the layer, even parts that are switched
		// on later.
		foreach (Transform trans in modelGo.GetComponentsInChildren<Transform>(true))
		{
			trans.gameObject.layer = newLayerMask;
		}
		
		modelGo.transform.parent = modelPlaceholder.transform;
		modelGo.transform.localPosition = Vector3.zero;
		modelGo.transform.localRotation = Quaternion.identity;

		SkinnedMeshRenderer skinnedMesh = modelGo.GetComponentInChildren<SkinnedMeshRenderer>();
		
		if (skinnedMesh != null)
		{
			float x = skinnedMesh.bounds.extents.x;
			float newScale = modelGo.transform.localScale.x;
			// Scale grows by half the mesh's X extent, so scale 1 with extent 0.4 becomes 1.2. If
			// the mesh is taller than 0.29, the scale is then multiplied by 1 - 0.4, giving 0.72.
			modelGo.transform.localScale = new Vector3(newScale + x * .5f, newScale + x * .5f, newScale + x * .5f);
			
			if (skinnedMesh.bounds.extents.y > .29f)
			{
				Vector3 currentScale = modelGo.transform.localScale;
				x = 1 - x; // Here x = the scale multiplier.
				modelGo.transform.localScale = new Vector3(currentScale.x * x, currentScale.y * x, currentScale.z * x);
			}
		}
	}
	
	public void Hide()
	{
		visual = null;
		Clean();
	}

	private IEnumerator DelayedHide()
	{
		yield return new WaitForEndOfFrame();

		gameObject.SetActive(false);
	}

	private void Clean()
	{
		if (currentModel != null)
		{
			Destroy(currentModel);
			currentModel = null;
		}
	}

	public void Rotate(float delta)
	{
		modelPlaceholder.transform.Rotate(Vector3.up, delta);
	}
}
