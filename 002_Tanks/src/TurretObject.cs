/*
 * Component that only stores a serialized array of firing-point transforms.
 */
using UnityEngine;

public class TurretObject : MonoBehaviour {

	public Transform[] shootPoint;

}
