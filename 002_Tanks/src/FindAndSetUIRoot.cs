/*
 * Anchors this object's UISprite to the nearest parent UIRoot on start, and does nothing when no
 * UISprite is attached.
 */
using UnityEngine;

public class FindAndSetUIRoot : MonoBehaviour
{
	private void Start()
	{
		UISprite uiSprite = base.GetComponent<UISprite>();
		if (uiSprite == null)
		{
			return;
		}
		UIRoot uiRoot = base.GetComponentInParent<UIRoot>();
		uiSprite.SetAnchor(uiRoot.gameObject);
	}
}
