/*
 * Map settings read by CampaignMap.SetData: the background sprite key, the collider size and the
 * zones.
 */
using System.Collections.Generic;
using UnityEngine;

public class MapConfig {
	public int[][] GraphData;
	public string BgImage;
	
	public Vector3 Size;
	public List<ZoneConfig> Zones = new List<ZoneConfig>();
}
