/*
 * Layout data for one zone. CampaignMap keys each zone renderer by Id, centres on Id 1, and passes
 * the whole config to SetConfigData.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class ZoneConfig {
	public int Id;
	public Vector3 Position;
	public Vector3 Scale;
	public Vector2[] ColliderPoints;
	public List<Vector3> MeshPoints;
	public List<Vector3> MeshCurvePoints;
	public List<Boolean> MeshIsCurve;
	public Vector3 TitlePosition;
	public Vector3 InfoPointPosition;
	public List<Vector3> SpawnPoints;
}
