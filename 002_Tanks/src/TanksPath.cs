/*
 * Holds a named, colored list of point objects that form a route, with helpers to add, remove and
 * read the points. After construction it copies the points, in order, into a child WaypointRig as
 * a list-type waypoint set and serializes it.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using RAIN.Navigation.Waypoints;


[Serializable]
public class TanksPath : PostConstruction {
	public string pathName;
	public Color pathColor = Color.white;
	public List<GameObject> path = new List<GameObject>();

	#region Editor support

	/// <summary>
	/// Pinning the root to the origin keeps the child points from moving with it.
	/// </summary>
	void Update() {
		transform.position = Vector3.zero;	//Fix for go in place
	}

	public void AddPoint(Vector3 pos) {
		var point = new GameObject();
		point.name = "Point";
		point.transform.position = pos;
		path.Add(point);
		point.transform.parent = transform;
	}

	public void AddPoint() {
		AddPoint(new Vector3(0, 0, 0));
	}

	public void RemoveAt(int index) {
		var point = path[index];
		path.RemoveAt(index);
		// DestroyImmediate lets removal work in the editor, where deferred Destroy is not allowed.
		GameObject.DestroyImmediate(point);
	}

	public void SetName(string pathName) {
		this.pathName = pathName;
	}

	public Vector3[] GetPathPoints() {
		List<Vector3> points = new List<Vector3>();
		foreach (var point in path) {
			points.Add(point.transform.position);
		}


		return points.ToArray();
	}

	#endregion


	public override void PostConstructionAction(string pathName) {
		this.pathName = pathName;
		WaypointRig waypointRig = this.GetComponentInChildren<WaypointRig>();
		waypointRig.gameObject.name = pathName;
		waypointRig.WaypointSet.SetType = WaypointSet.WaypointSetType.List;
		foreach (var point in path) {
			waypointRig.WaypointSet.AddWaypointAtLocation(point.transform.position);
		}
		waypointRig.Serialize();

	}
}
