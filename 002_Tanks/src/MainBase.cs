/*
 * Draws the player's base as a pannable, zoomable map and places building renderers into fixed
 * container slots. Init, run once from the first UpdateData, wires the pan gesture, measures the
 * view bounds and the tiled background, derives the zoom range, restores the saved zoom and clamps
 * the map position. UpdateData walks zones in order, filling slots with the user's buildings for
 * opened zones and placeholder buildings for closed ones; renderers are created on the first pass
 * and reused by slot index afterwards. Wheel and pinch input go through Scale, which clamps zoom,
 * re-clamps position and saves the zoom; panning and CenterOn move bgContainer, smoothly through
 * FixedUpdate when requested.
 */
using System;
using System.Collections.Generic;
using Tanks;
using TouchScript.Gestures;
using UnityEngine;

public class MainBase : MonoBehaviour
{
    public UITexture[] bgTextures;
    public UIWidget bgContainer;
    public UIWidget[] buildingContainers;
    public GameObject buildingPrefab;
    public GameObject arenaPrefab;
    public GameObject airportPrefab;
    /// <summary>
    /// Multiplied by Time.fixedDeltaTime to give the Lerp fraction per FixedUpdate step.
    /// </summary>
    public float MOVEMENT_SPEED = 5;

    private Action onActionOnMap;
    private readonly List<BaseBuildingRenderer> buildingRenderers = new List<BaseBuildingRenderer>();

    /// <summary>
    /// World-space size of the background at scale 1, measured in CalculateBackgroundDimensions and
    /// multiplied by the current scale in ClampPosition.
    /// </summary>
    private float totalBgWidth = 0;

    private float totalBgHeight = 0;

    /// <summary>
    /// Texture pixel sizes, used only to derive the zoom range in Init.
    /// </summary>
    private float totalBgWidthPixels = 0;

    private float totalBgHeightPixels = 0;

    private Bounds bounds;

    private float zoomOutMinValue;

    private float zoomInMaxValue;

    /// <summary>
    /// Background textures form rows of two: the first row supplies the width, the first column
    /// supplies the height.
    /// </summary>
    private static int TEXTURES_PER_ROW = 2;

    private PanGesture panGesture;

    private ScaleGesture scaleGesture;

    private World2D world2D;

    private bool inited = false;

    /// <summary>
    /// Target of a smooth CenterOn; Vector3.zero means no move is pending.
    /// </summary>
    private Vector3 moveMapToTargetPosition;

    private Action onBeginnerPackClick;
    private Action onBattleArenaClick;
    
    /// <summary>
    /// Building types with a dedicated prefab; every other type uses buildingPrefab.
    /// </summary>
    private Dictionary<BuildingType, GameObject> rendererMap;

    /// <summary>
    /// Treats x minus the scaled width as the left edge and x as the right edge, and keeps the left
    /// edge below bounds.min.x and the right edge above bounds.max.x, likewise for y. Example:
    /// bounds x from -1 to 1, width 4, scale 1: x = 4 gives 0 &gt;= -1, so x becomes 3; x = 0.5
    /// gives -3.5, then 0.5 &lt;= 1, so x becomes 1.
    /// </summary>
    private Vector3 ClampPosition(Vector3 position)
    {
       
        Vector3 clampedPosition = new Vector3();
        clampedPosition.x = position.x;
        clampedPosition.y = position.y;
        clampedPosition.z = position.z;

        if (clampedPosition.x - totalBgWidth * bgContainer.transform.localScale.x >= bounds.min.x)
            clampedPosition.x = bounds.min.x + totalBgWidth * bgContainer.transform.localScale.x;
        else if (clampedPosition.x <= bounds.max.x)
            clampedPosition.x = bounds.max.x;

        if (clampedPosition.y - totalBgHeight * bgContainer.transform.localScale.y >= bounds.min.y)
            clampedPosition.y = bounds.min.y + totalBgHeight * bgContainer.transform.localScale.y;
        else if (clampedPosition.y <= bounds.max.y)
            clampedPosition.y = bounds.max.y;

        return clampedPosition;
    }

    private void OnPanMapHandler(object sender, GestureStateChangeEventArgs args)
    {
        // Acts only on movement frames, and skips multi-touch so a pinch handled in Update does
        // not also pan the map.
        if (args.State != Gesture.GestureState.Changed) return;
        if (Input.touchCount > 1) return;

        var g = UICamera.hoveredObject;
        // && binds tighter than ||, so the map pans when the hovered object belongs to this map or
        // when the pointer is not over any UI.
        if (g != null && g.GetComponentInParent<MainBase>() != null || !UICamera.isOverUI)
        {
            this.bgContainer.gameObject.transform.position = ClampPosition(this.bgContainer.gameObject.transform.position + panGesture.WorldDeltaPosition);
            // A manual pan cancels any pending smooth CenterOn.
            moveMapToTargetPosition = Vector3.zero;
        }
    }

    public void Init()
    {
        this.panGesture = this.GetComponent<PanGesture>();
        panGesture.StateChanged += OnPanMapHandler;

        this.world2D = GameObject.FindObjectOfType(typeof(World2D)) as World2D;
        this.world2D.ResetLayer();
        this.gameObject.layer = this.world2D.gameObject.layer;

        bounds = NGUIMath.CalculateAbsoluteWidgetBounds(world2D.viewBounds.transform);
        // Centering runs before CalculateBackgroundDimensions resets the scale to 1, and it uses
        // this object's collider rather than the background totals.
        CenterOn(this.buildingContainers[0].gameObject, false);
        CalculateBackgroundDimensions();

        // Smallest scale at which the background still covers the view on both axes, e.g. view
        // 1000x600 over 2000x1000 pixels gives max(0.5, 0.6) = 0.6.
        this.zoomOutMinValue = Mathf.Max(world2D.viewBounds.width / totalBgWidthPixels, world2D.viewBounds.height / totalBgHeightPixels);
        // When the view exceeds the background on either axis, the upper limit is the smaller
        // screen-to-background ratio; otherwise it is 1.
        if (world2D.viewBounds.width > totalBgWidthPixels || world2D.viewBounds.height > totalBgHeightPixels)
            this.zoomInMaxValue = Mathf.Min((float)Screen.width / totalBgWidthPixels, (float)Screen.height / totalBgHeightPixels);
        else
            this.zoomInMaxValue = 1;

        float zoom = PlayerPrefs.GetFloat("BASE_ZOOM", 1);
        bgContainer.transform.localScale = new Vector3(zoom, zoom, 1);
        // Scale(0) clamps the restored zoom into the range, re-clamps the position and saves the
        // clamped value back.
        Scale(0);

        // Must exist before the first UpdateData loop, which runs with inited still false and
        // looks up prefabs here.
        rendererMap = new Dictionary<BuildingType, GameObject>
        {
            { BuildingType.Airfield, airportPrefab },
            { BuildingType.BattleArena, arenaPrefab }
        };

        bgContainer.transform.position =  ClampPosition(bgContainer.transform.position);
    }

    private void CalculateBackgroundDimensions()
    {
        // Reset to scale 1 so the measured absolute bounds are unscaled.
        this.bgContainer.transform.localScale = new Vector3(1, 1, 1);
        totalBgWidth = totalBgHeight = totalBgWidthPixels = totalBgHeightPixels = 0;
        for (int i = 0; i < bgTextures.Length; i++)
        {
            if (i < TEXTURES_PER_ROW)
            {
                totalBgWidth += NGUIMath.CalculateAbsoluteWidgetBounds(bgTextures[i].gameObject.transform).size.x;
                totalBgWidthPixels += this.bgTextures[i].width;
            }
            // Indices 0, 2, 4… are the first column; with four textures, width comes from 0 and 1
            // and height from 0 and 2.
            if ((i % TEXTURES_PER_ROW) == 0)
            {
                totalBgHeight += NGUIMath.CalculateAbsoluteWidgetBounds(bgTextures[i].gameObject.transform).size.y;
                totalBgHeightPixels += this.bgTextures[i].height;
            }
        }
    }

    public void UpdateData()
    {
        // Reuses the callbacks stored by the last call; this overload is also what each renderer
        // receives as its refresh callback.
        UpdateData(onBeginnerPackClick, onBattleArenaClick);
    }

    public void UpdateData(Action onBeginnerPackClick, Action onBattleArenaClick)
    {
        // inited becomes true only after the loop, so the first call both runs Init and creates
        // the renderers.
        if (!this.inited)
            Init();

        this.onBeginnerPackClick = onBeginnerPackClick;
        this.onBattleArenaClick = onBattleArenaClick;
        int index = 0;
        List<Zone> zones = Query.instance.zones ?? new List<Zone>();
        foreach (Zone zone in zones)
        {
            int lvl = zone.zone;
            if (lvl <= 0) continue;
            if (Query.instance.CurrentUser.IsZoneOpened(lvl))
            {
                List<UserBuilding> buildings = Query.instance.GetUserBuildingsByZone(lvl);
                foreach (UserBuilding ub in buildings)
                {
                    // Buildings beyond the number of containers are not shown.
                    if (index > this.buildingContainers.Length - 1) break;
                    if (!inited)
                    {
                        GameObject prefab;
                        if (!rendererMap.TryGetValue(ub.type, out prefab))
                            prefab = buildingPrefab;

                        var renderer = NGUITools.AddChild(this.buildingContainers[index].gameObject, prefab);
                        buildingRenderers.Add(renderer.GetComponent<BaseBuildingRenderer>());
                        NGUIToolsExt.BringForwardInParent(this.buildingContainers[index].gameObject, renderer);
                    }
                    // Later calls reuse renderers by slot index, so each slot's content follows
                    // zone order and building order within a zone.
                    this.buildingRenderers[index].gameObject.SetActive(true);
                    this.buildingRenderers[index].SetData(ub, UpdateData);
                    index++;
                }
            }
            else
            {
                // Closed zones show placeholders whose levels come from the zone config entry at
                // index 1, paired by position with zone.buildingIds.
                int[] bLvls = Query.instance.GetZoneConfig(lvl)[1].buildingIds;
                for (var i = 0; i < zone.buildingIds.Length; i++)
                {
                    if (index > this.buildingContainers.Length - 1) break;

                    if (!inited)
                    {
                        var renderer = NGUITools.AddChild(this.buildingContainers[index].gameObject, buildingPrefab);
                        buildingRenderers.Add(renderer.GetComponent<BaseBuildingRenderer>());
                        NGUIToolsExt.BringForwardInParent(this.buildingContainers[index].gameObject, renderer);
                    }

                    Building prefab = Query.instance.GetBuildingByLevel(bLvls[i], (BuildingType)zone.buildingIds[i]);
                    // The placeholder has zone and type from the looked-up building and is
                    // upgraded three times with that building before display.
                    UserBuilding mock = new UserBuilding(0, zone.zone, (int)prefab.type, -1, 0, false, 0);
                    mock.OnUpgradeBuilding(prefab);
                    mock.OnUpgradeBuilding(prefab);
                    mock.OnUpgradeBuilding(prefab);
                    this.buildingRenderers[index].gameObject.SetActive(true);
                    this.buildingRenderers[index].SetData(mock, UpdateData);
                    index++;
                }
            }
        }

        inited = true;
    }

    public void ClaimReward(bool isBestLevelReward, int sector)
    {
        if (isBestLevelReward)
        {
            // Only the error callback is supplied; a failed claim shows the localized error key
            // through OnClaimError.
            ArenaService.Instance.ClaimBattleBestLevelReward(null, null, OnClaimError);
        }
        else
        {
            ArenaService.Instance.ClaimBattleReward(Query.instance.GetRankInfoBySector(sector), null, null, OnClaimError);
        }
    }

    private void OnClaimError(RequestResult result)
    {
        DialogScreen.ShowInfo(Localization.Get(result.ErrorKey));
    }

    private void OnCollect(string result, UserBuilding ub, GameObject renderer, int collectedResources)
    {
        // Clicks are unlocked whatever the outcome, undoing OnCollectingStart; a non-null result
        // is a localization key for an error, and the popup appears only for a positive amount.
        renderer.GetComponent<BaseBuildingRenderer>().lockClicks = false;
        if (result != null)
        {
            DialogScreen.ShowInfo(Localization.Get(result));
            return;
        }

        if (collectedResources > 0)
            ResourceCollectionRenderer.Show(renderer, collectedResources, BuildingHelper.GetBuildingBonusByBuildingType(ub.type));
    }

    private void OnCollectingStart(GameObject renderer)
    {
        renderer.GetComponent<BaseBuildingRenderer>().lockClicks = true;
    }

    private void OnDestroy()
    {
        // Drops texture references when the map is destroyed.
        foreach (UITexture bgTexture in this.bgTextures)
        {
            bgTexture.mainTexture = null;
        }
    }

    private void OnScaleMapHandler(object sender, GestureStateChangeEventArgs args)
    {
        // Applies the gesture's local delta scale once, when the gesture ends.
        if (args.State != Gesture.GestureState.Ended) return;
        Scale(scaleGesture.LocalDeltaScale);
    }

    public void Update()
    {
        // The wheel changes zoom by 0.1 per frame; below, a pinch changes it by 0.03 per frame
        // according to the sign of the change in finger distance, not its size.
        if (UnityEngine.Input.GetAxis("Mouse ScrollWheel") > 0)
        {
            Scale(0.1f);
        }
        if (UnityEngine.Input.GetAxis("Mouse ScrollWheel") < 0)
        {
            Scale(-0.1f);
        }
        float mag = 0;
        Vector2 prevTouchDelta = new Vector2(0, 0);
        Vector2 touchDelta = new Vector2(0, 0);
        if (Input.touchCount > 1)
        {
            Touch touchZero = Input.GetTouch(0);
            touchDelta = touchZero.position - Input.GetTouch(1).position;
            Touch touchOne = Input.GetTouch(0);

            // Find the distance between the touches in the previous frame.
            prevTouchDelta = touchOne.position - Input.GetTouch(0).deltaPosition - (Input.GetTouch(1).position - Input.GetTouch(1).deltaPosition);

            // Find the difference in the distance between the touches in each frame.
            mag = touchDelta.magnitude - prevTouchDelta.magnitude;
            Debug.Log(mag);

            if (mag < 0)
                Scale(-0.03f);
            if (mag > 0)
                Scale(0.03f);
        }
    }

    /// <summary>
    /// Only x is tracked and copied to y, so scaling stays uniform. Example: scale 1.0, delta 0.1,
    /// range 0.6 to 1 gives 1.1 clamped to 1.
    /// </summary>
    private void Scale(float delta)
    {
        var scale = bgContainer.transform.localScale;
        scale.x += delta;
        scale.x = Mathf.Clamp(scale.x, this.zoomOutMinValue, this.zoomInMaxValue);
        bgContainer.transform.localScale = new Vector3(scale.x, scale.x, 1);

        // Re-clamped because the new scale changes the extents ClampPosition uses.
        bgContainer.transform.position = ClampPosition(bgContainer.transform.position);

        // Saved on every call, including Scale(0) from Init.
        PlayerPrefs.SetFloat("BASE_ZOOM", scale.x);
    }

    public void CenterOn(GameObject zone, bool smoothMove = false)
    {
        CenterOn(zone, bounds.center, smoothMove);
    }

    private void CenterOn(GameObject zone, Vector3 viewCenter, bool smoothMove = false)
    {
        // Offsets the map so the zone lands on the view center, then clamps with this object's
        // collider half-size so its edges stay outside the view bounds.
        Vector3 size = this.gameObject.transform.collider.bounds.size;

        float dw = size.x / 2;
        float dy = size.y / 2;

        Vector3 viewOffset = viewCenter - zone.transform.position;

        Vector3 centerPosition = this.gameObject.transform.position + viewOffset;
        if (centerPosition.x - dw >= bounds.min.x)
            centerPosition.x = bounds.min.x + dw;
        else if (centerPosition.x + dw <= bounds.max.x)
            centerPosition.x = bounds.max.x - dw;

        if (centerPosition.y - dy >= bounds.min.y)
            centerPosition.y = bounds.min.y + dy;
        else if (centerPosition.y + dy <= bounds.max.y)
            centerPosition.y = bounds.max.y - dy;

        // Smooth moves only set the target that FixedUpdate approaches; otherwise the container
        // jumps at once.
        if (smoothMove)
            moveMapToTargetPosition = centerPosition;
        else
            bgContainer.transform.position = centerPosition;
    }

    private void FixedUpdate()
    {
        // Unity's Vector3 == is approximate, so the move ends once it is close enough; each step
        // covers fixedDeltaTime * MOVEMENT_SPEED of the remaining distance, e.g. 0.02 * 5 = 0.1.
        if (moveMapToTargetPosition == Vector3.zero || bgContainer.transform.position == moveMapToTargetPosition) return;
        
        bgContainer.transform.position = Vector3.Lerp(bgContainer.transform.position, moveMapToTargetPosition, Time.fixedDeltaTime * MOVEMENT_SPEED);
    }
}
