/*
 * Draws one campaign map zone: a PolyMesh shape with an overlay renderer, a localized title and an
 * optional contour line. SetConfigData applies a ZoneConfig's transform, mesh points, collider
 * points and marker positions, then rebuilds the mesh. SetData then records lock and capture
 * state, hides the overlay on captured zones and decides which sound a click plays.
 */
using UnityEngine;
using Tanks;
using System.Collections.Generic;
using Vectrosity;

/// <summary>
/// With this attribute Awake also runs in the editor, so the mesh is built while editing the scene.
/// </summary>
[ExecuteInEditMode]
public class CampaignMapZoneRenderer : MonoBehaviour
{
    public int id;
    public UILabel labelTitle;
    public GameObject infoSpawnPoint;
    public Color notAvailableColor;
    public Color contourColor;
    public Material contourMaterial;

    public List<Vector3> spawnPoints;

	public	AudioClip soundUnlocked;
	public	AudioClip soundLocked;

	public MeshRenderer Overlay { get; set; }

    public bool IsCaptured { get; set; }

    public bool IsLocked { get; set; }

    private void Awake()
    {
        labelTitle.text = string.Empty;

        Overlay = GetComponent<MeshRenderer>();

        GetComponent<PolyMesh>().BuildMesh();
    }

    public void SetConfigData(ZoneConfig zoneConfig)
    {
        id = zoneConfig.Id;

        transform.localPosition = zoneConfig.Position;
        transform.localScale = zoneConfig.Scale;

        PolyMesh mesh = gameObject.GetComponent<PolyMesh>();

        mesh.keyPoints = zoneConfig.MeshPoints;
        mesh.curvePoints = zoneConfig.MeshCurvePoints;
        mesh.isCurve = zoneConfig.MeshIsCurve;

        mesh.polygonCollider2D.points = zoneConfig.ColliderPoints;

        // Rebuild after the points change; the build in Awake used whatever points were set at
        // that time.
        mesh.BuildMesh();

        labelTitle.transform.localPosition = zoneConfig.TitlePosition;

        infoSpawnPoint.transform.localPosition = zoneConfig.InfoPointPosition;
        spawnPoints = zoneConfig.SpawnPoints;
    }

    public void SetData(int zoneId, bool isLocked, bool isCaptured)
    {
        // Zones with id 0 or 1 get no title; the check uses the stored id while the key uses
        // zoneId.
        labelTitle.gameObject.SetActive(id > 1);
        labelTitle.GetComponent<UILocalizeExt>().SetKey("worldMap.area" + zoneId);

        IsLocked = isLocked;
        IsCaptured = isCaptured;

        Overlay.enabled = !isCaptured;

        if (!isCaptured)
        {
            labelTitle.effectColor = notAvailableColor;
        }
    }

    public VectorLine DrawContour(float width = 8f)
    {
        MeshFilter mesh = GetComponent<MeshFilter>();
        List<Vector3> meshVerts = new List<Vector3>();

        foreach (var p in mesh.mesh.vertices)
        {
            meshVerts.Add(p);
        }
        
        // Repeating the first vertex closes the loop, e.g. four vertices give five line points.
        meshVerts.Add(meshVerts[0]);

        VectorLine vectorLine = new VectorLine("contour", meshVerts.ToArray(), contourColor, contourMaterial, width, LineType.Continuous, Joins.Weld);
        
        vectorLine.textureScale = 1f;
        // Parenting at zero local position and unit scale makes the line follow the zone's
        // transform and layer.
        vectorLine.vectorObject.transform.parent = transform;
        vectorLine.layer = this.gameObject.layer;
        vectorLine.vectorObject.transform.localPosition = Vector3.zero;
        vectorLine.vectorObject.transform.localScale = Vector3.one;
        
        vectorLine.Draw3D();

        return vectorLine;
    }
	void OnClick() {
		// Locked zones play soundLocked, others soundUnlocked, based on the last SetData.
		SoundManager.PlayClip (!IsLocked ? soundUnlocked : soundLocked);
	}

}
