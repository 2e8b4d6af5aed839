/*
 * Fills the workers row of the construction queue panel and opens the add-worker popup on click.
 * The literal 3 acts as the cap in both methods: at that queue limit the buy button is hidden, the
 * label switches to the max-workers text and clicks do nothing.
 */
using System;
using System.Collections.Generic;
using Tanks;
using UnityEngine;

public class ConstructionQueueWorkersRenderer : MonoBehaviour
{
    public UILabel workersCountLabel;
    public UILabel workersStatusLabel;
    public UIWidget buyButton;

    public void UpdateData()
    {
        int limit = Query.instance.GetBuildingQueueLimit();
        List<UserBuilding> constructing = Query.instance.GetConstructingUserBuildings();
        buyButton.gameObject.SetActive(limit < 3);
        workersStatusLabel.text = Localization.Get(limit < 3 ? "buildingAddWorker.addWorker" : "buildingAddWorker.maxWorkers");
        // The format gets the constructing count and the limit, e.g. 1 building under way with
        // limit 2 fills the two slots with 1 and 2.
        workersCountLabel.text = String.Format(Localization.Get("buildingAddWorker.workerInfo"), constructing.Count, limit);
        this.gameObject.SetActive(true);
    }

    public void OnClick()
    {
        if (Query.instance.GetBuildingQueueLimit() >= 3)
            return;
        // Show receives false only when the user lacks the BeginnerPack flag and still has
        // beginner seconds left.
        bool showFreeWorker = !Query.instance.CurrentUser.HasFlag(Flags.BeginnerPack) && Query.instance.CurrentUser.GetBeginnerSecondsLeft() > 0;
        BuildingAddWorkerPopup.Show(!showFreeWorker);
    }
}
