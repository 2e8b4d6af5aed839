/*
 * Assigns a texture to the sibling UITexture when the object wakes, taking it from DLCManager or
 * from Resources under Textures/. HD-only textures are skipped unless Tanks.Heap.IsHD is set, and
 * the texture reference is cleared on destroy.
 */
using UnityEngine;

[RequireComponent(typeof(UITexture))]
public class DelayedTextureLoad : MonoBehaviour
{
	public string textureName;
	public bool useResources = false;
	public bool useOnlyInHD;
	
	public void Awake()
	{
		if (!useOnlyInHD || (useOnlyInHD && Tanks.Heap.IsHD))
		{
			base.gameObject.GetComponent<UITexture>().mainTexture = 
				!useResources ? DLCManager.GetData<Texture>(textureName) : Resources.Load("Textures/" + textureName) as Texture;
		}
	}

	public void OnDestroy()
	{
		base.gameObject.GetComponent<UITexture>().mainTexture = null;
	}
}
