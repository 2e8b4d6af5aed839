/*
 * On start, sets each listed element's local scale to the window size or to its own width and
 * height, and can fit this object's BoxCollider to the window.
 */
using UnityEngine;

public class WindowParams : MonoBehaviour 
{	
	public int winWidth;
	public int winHeight;
	public bool correctWindowCollider;
	public ElementParams[] elementsToResize;
	
	[System.Serializable]
	public class ElementParams
	{
		public int width;
		public int height;
		public GameObject objToResize;
		public bool useWinWidthHeight = true;
	}
	
	void Start ()
	{
		foreach(ElementParams epar in elementsToResize)
		{
			if(epar.objToResize != null)
			{
				if(epar.useWinWidthHeight)
				{
					// Scale carries the dimensions here, with z kept at 1.
					epar.objToResize.transform.localScale = new Vector3(winWidth, winHeight, 1);
				}
				else
				{
					epar.objToResize.transform.localScale = new Vector3(epar.width, epar.height, 1);
				}
			}
		}
		
		if(correctWindowCollider)
		{
			var collider = GetComponent<BoxCollider>();
			if(collider != null)
			{
				// The window extends right and down from its origin, so the centre sits half the
				// width right and half the height down; integer division makes a width of 101 give
				// 50.
				collider.center = new Vector3(winWidth/2, -winHeight/2, 0);
				collider.size = new Vector3(winWidth, winHeight, 0);
			}
		}
	}

	// Update is called once per frame
	void Update () 
	{		
	}
}
