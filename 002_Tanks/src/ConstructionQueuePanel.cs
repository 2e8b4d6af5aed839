/*
 * Shows a slide-out panel listing the building construction queue. Awake anchors the collider
 * layer to the UI root, subscribes UpdateData to the queue-changed event and hides the panel;
 * OnDestroy removes that subscription. Expand slides the panel in or out by its own widget width,
 * and it marks the panel expanded and fills the grid only after the slide-in finishes. UpdateData
 * rebuilds the grid from scratch: first a workers row, then the zone-0 user buildings with
 * under-construction ones first, then one entry per building of each positive zone the user has
 * not opened.
 */
using System.Collections.Generic;
using Tanks;
using UnityEngine;

public class ConstructionQueuePanel : MonoBehaviour
{
    public UIGrid grid;
    public UIScrollView scrollView;
    public UISprite downArrow;
    public UISprite upArrow;
    public UIRect colliderLayer;
    public GameObject buildingRendererPrefab;
    public GameObject workersRendererPrefab;
    private bool isTweening = false;
    private bool isWindowCollapsed = true;

    public void Awake()
    {
        UIRoot root = GameObject.FindObjectOfType<UIRoot>();
        colliderLayer.SetAnchor(root.gameObject, 0, 0, 0, 0);
        Query.onBuildingQueueChanged += UpdateData;        
        this.gameObject.SetActive(false);
    }

    public void OnDestroy()
    {
        Query.onBuildingQueueChanged -= UpdateData;
    }

    public void UpdateData()
    {
        // A collapsed panel skips the rebuild; because Expand calls UpdateData when its slide-in
        // ends, queue changes made while hidden still appear on the next open.
        if (isWindowCollapsed) return;
        UIUtility.ClearUIGridOrTable(this.grid.transform);
        GameObject rendererObject = NGUITools.AddChild(this.grid.gameObject, workersRendererPrefab);
        rendererObject.GetComponent<ConstructionQueueWorkersRenderer>().UpdateData();

        // Sorting: "Under Construction" at top
        var userBuildings = new List<UserBuilding>(Query.instance.GetUserBuildingsByZone(0));
        // List.Sort is not stable, so within each group (under construction or not) rows may not
        // keep the order the query returned.
        userBuildings.Sort(Sorter);
        foreach (UserBuilding userBuilding in userBuildings)
        {
            rendererObject = NGUITools.AddChild(this.grid.gameObject, buildingRendererPrefab);
            // Each row receives Expand as its callback, so invoking it from a row toggles this
            // panel.
            rendererObject.GetComponent<ConstructionQueueBuildingRenderer>().SetData(userBuilding, Expand);
            rendererObject.AddComponent<UIDragScrollView>().scrollView = scrollView;
        }

        foreach (Zone zone in Query.instance.zones)
        {
            int lvl = zone.zone;
            if (lvl <= 0 || Query.instance.CurrentUser.IsZoneOpened(lvl)) continue;

            // Levels come from the zone config entry at index 1 and are paired by position with
            // zone.buildingIds, so that array must be at least as long as zone.buildingIds.
            int[] buildingLvls = Query.instance.GetZoneConfig(lvl)[1].buildingIds;
            for (int i = 0; i < zone.buildingIds.Length; i++)
            {
                Building lockedBuilding = Query.instance.GetBuildingByLevel(buildingLvls[i], (BuildingType)zone.buildingIds[i]);
                rendererObject = NGUITools.AddChild(this.grid.gameObject, buildingRendererPrefab);
                rendererObject.GetComponent<ConstructionQueueBuildingRenderer>().SetData(lockedBuilding, lvl);
                rendererObject.AddComponent<UIDragScrollView>().scrollView = scrollView;
            }
        }

        this.grid.Reposition();
        scrollView.ResetPosition();
    }

    // Sorting: "Under Construction" at top
    private int Sorter(UserBuilding b1, UserBuilding b2)
    {
        return (b1.IsUnderConstruction() && !b2.IsUnderConstruction()) ? -1 : ((!b1.IsUnderConstruction() && b2.IsUnderConstruction()) ? 1 : 0);
    }

    public void Expand()
    {
        float dur = 0.2f;
        // Calls made during a slide are ignored, so repeated clicks cannot stack tweens and shift
        // the panel by extra widths.
        if (isTweening) return;
        if (isWindowCollapsed)
        {
            // Activated before the tween so it is visible while sliding in; the collapse path
            // deactivates only after its slide-out finishes.
            this.gameObject.SetActive(true);
            isTweening = true;
            TweenPosition.Begin(this.gameObject, dur, new Vector3(gameObject.transform.localPosition.x - GetComponent<UIWidget>().width,
               gameObject.transform.localPosition.y, gameObject.transform.localPosition.z)).SetOnFinished(
                 () =>
                 {
                     isWindowCollapsed = false;
                     isTweening = false;
                     UpdateData();
                 }
                );
        }
        else
        {
            isTweening = true;
            TweenPosition.Begin(this.gameObject, dur, new Vector3(gameObject.transform.localPosition.x + GetComponent<UIWidget>().width,
               gameObject.transform.localPosition.y, gameObject.transform.localPosition.z)).SetOnFinished(
                 () =>
                 {
                     this.gameObject.SetActive(false);
                     isWindowCollapsed = true;
                     isTweening = false;
                 }
                );
        }
    }
}
