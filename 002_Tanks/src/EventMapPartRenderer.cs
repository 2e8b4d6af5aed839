/*
 * Map part component; SetData takes no input and changes nothing.
 */
using UnityEngine;

public class EventMapPartRenderer : MonoBehaviour
{

	public void SetData()
	{

	}
}
