/*
 * Builds a draggable campaign map from a MapConfig and keeps the view inside the map's background.
 * SetData sizes the collider, spawns one zone renderer per zone config keyed by Id, and centres
 * the map on zone 1. CenterMapOn computes a clamped position and either jumps to it or stores it
 * for FixedUpdate to approach each physics step. A pan drag moves the map directly and cancels any
 * pending smooth move. The collider's bounds set the map's extent for both clamps.
 */
using System.Collections.Generic;
using UnityEngine;
using TouchScript.Gestures;

public class CampaignMap : MonoBehaviour
{
    public GameObject campaignMapZoneRendererPrefab;
    public SpriteRenderer backgroundImage;
    public float MAP_MOVEMENT_SPEED = 5f;
    private GameObject baseHq;
    private PanGesture panGesture;

    /// <summary>
    /// Keyed by ZoneConfig.Id; Add throws on a duplicate Id.
    /// </summary>
    public SortedDictionary<int, CampaignMapZoneRenderer> zones = new SortedDictionary<int, CampaignMapZoneRenderer>();

    /// <summary>
    /// Vector3.zero doubles as the value for "no pending smooth move", which FixedUpdate checks.
    /// </summary>
    private Vector3 moveMapToTargetPosition = Vector3.zero;

    // --------------------------------------------------
    #region LIFECYCLE
    // --------------------------------------------------
    private void Awake()
    {
        panGesture = GetComponent<PanGesture>();
        panGesture.StateChanged += OnPanMapHandler;
    }

    public void SetData(MapConfig mapConfig, Bounds viewBounds)
    {
        // Stored first because CenterMapOn, called at the end of this method, clamps against it.
        this.viewBounds = viewBounds;

        backgroundImage.sprite = DLCManager.GetData<Sprite>(mapConfig.BgImage);

        BoxCollider collider = gameObject.GetComponent<BoxCollider>();
        collider.center = Vector3.zero;
        // Must be set before CenterMapOn, which reads these collider bounds as the map's extent.
        collider.size = mapConfig.Size;

        foreach(var z in mapConfig.Zones)
        {
            GameObject go = (GameObject)Instantiate(campaignMapZoneRendererPrefab);
            go.transform.parent = gameObject.transform;
            go.layer = gameObject.layer;
            CampaignMapZoneRenderer zoneRenderer = go.GetComponent<CampaignMapZoneRenderer>();
            zoneRenderer.SetConfigData(z);
            zones.Add(z.Id, zoneRenderer);
        }

        // Requires a zone with Id 1; otherwise the indexer throws KeyNotFoundException.
        baseHq = zones[1].gameObject;


        CenterMapOn(baseHq);
    }

    private Bounds viewBounds;

    public void OnBtnClickSelectRegion(CampaignMapZoneRenderer zoneRenderer, bool smoothMove = false, float viewcenterXOffset = 0.25f)
    {
        Vector3 viewCenter = viewBounds.center;
        // Shifts the target point left by a fraction of the view width: a 16-unit view with 0.25
        // puts the zone 4 units left of centre.
        viewCenter.x -= viewBounds.size.x * viewcenterXOffset;
        CenterMapOn(zoneRenderer.gameObject, viewCenter, smoothMove);
    }


    public void CenterMapOn(GameObject zone, bool smoothMove = false)
    {
        CenterMapOn(zone, viewBounds.center, smoothMove);
    }

    private void CenterMapOn(GameObject zone, Vector3 viewCenter, bool smoothMove = false)
    {
        Vector3 bgSize = transform.collider.bounds.size;
        float xLimit = bgSize.x / 2;
        float yLimit =  bgSize.y / 2;
        Vector3 delta = viewCenter - zone.transform.position;

        Vector3 newPosition = gameObject.transform.position + delta;

        // Snaps an edge flush with the view when a gap would show. With map width 20 (xLimit 10)
        // and view x from -5 to 5, x = 6 gives a left edge of -4, so x becomes 5; x = -6 gives a
        // right edge of 4, so x becomes -5.
        if( newPosition.x - xLimit >= viewBounds.min.x )
        {
            newPosition.x = viewBounds.min.x + xLimit;
        }
        else if( newPosition.x + xLimit <= viewBounds.max.x )
        {
            newPosition.x = viewBounds.max.x - xLimit;
        }

        if(newPosition.y - yLimit >= viewBounds.min.y)
        {
            newPosition.y = viewBounds.min.y + yLimit;
        }
        else if(newPosition.y + yLimit <= viewBounds.max.y)
        {
            newPosition.y = viewBounds.max.y - yLimit;
        }

        if (!smoothMove)
        {
            gameObject.transform.position = newPosition;
        }
        else
        {
            moveMapToTargetPosition = newPosition;
        }
    }
    #endregion

    private void OnPanMapHandler(object sender, GestureStateChangeEventArgs args)
    {
        if (args.State != Gesture.GestureState.Changed)
        {
            return;
        }

        Vector3 bgSize = transform.collider.bounds.size;
        float xLimit = bgSize.x / 2;
        float yLimit = bgSize.y / 2;

        Vector3 newPosition = gameObject.transform.position + panGesture.WorldDeltaPosition;

        // Unlike CenterMapOn, an axis that would expose a gap keeps its current value, so the drag
        // continues only along the other axis.
        if (newPosition.x - xLimit >= viewBounds.min.x)
        {
            newPosition.x = gameObject.transform.position.x;
        }
        else if (newPosition.x + xLimit <= viewBounds.max.x)
        {
            newPosition.x = gameObject.transform.position.x;
        }

        if(newPosition.y - yLimit >= viewBounds.min.y)
        {
            newPosition.y = gameObject.transform.position.y;
        }
        else if (newPosition.y + yLimit <= viewBounds.max.y)
        {
            newPosition.y = gameObject.transform.position.y;
        }
        
        // Cancels a pending smooth move so FixedUpdate does not pull the map back against the
        // drag.
        moveMapToTargetPosition = Vector3.zero;
        gameObject.transform.position = newPosition;
    }

    private void FixedUpdate()
    {
        if( moveMapToTargetPosition == Vector3.zero || transform.position == moveMapToTargetPosition )
        {
            return;
        }

        // Each step covers a fixed fraction (fixedDeltaTime × speed) of the remaining distance, so
        // the motion eases out.
        transform.position = Vector3.Lerp(transform.position, moveMapToTargetPosition, Time.fixedDeltaTime * MAP_MOVEMENT_SPEED);
    }
}
