/*
 * Displays event-tower fuel as current/max plus a countdown to the next barrel. It refreshes when
 * Query raises onMoneyChanged and about once a second from FixedUpdate. A click opens the event
 * fuel popup only while fuel is below its limit.
 */
using System;
using Tanks;
using UnityEngine;

public class EventFuelMenuRenderer : MonoBehaviour {
    private const float fxUpdateFrequency = 1.0f;

    public UILabel labelFuelCurrent;
    public UILabel nextFuelInMessage;
    private float fxUpdateTime = 0;

	void Awake () {
        // The handler is removed in OnDestroy. Without that, the event would keep calling into a
        // destroyed renderer.
        Query.onMoneyChanged += UpdateData;
        UpdateData();
    }

	void OnDestroy () {
        Query.onMoneyChanged -= UpdateData;
    }

    public void UpdateData() {
        int max = Query.instance.LimitEventFuel;
        int current = Query.instance.GetFuel(BuildingType.EventTower);
        UserBuilding eventTower = Query.instance.userBuildings.Find(c => c.type == BuildingType.EventTower);
        // With no event tower owned, both labels keep their previous text.
        if (eventTower == null) return;
        int seconds = eventTower.SecondsLeftToNextFuelBarrel();

        if (seconds == 0)
        {
            nextFuelInMessage.text = string.Empty;
        }
        else
        {
            nextFuelInMessage.text = Utility.TimeUtility.FormatTimeShort(seconds);
        }

        labelFuelCurrent.text = String.Format("{0}/{1}", current, max);
    }

    void FixedUpdate()
    {
        fxUpdateTime += Time.deltaTime;

        if (fxUpdateTime >= fxUpdateFrequency)
        {
            fxUpdateTime -= 1;
            UpdateData();
        }
    }

    //@Explanation - Привязка срабатывания анонимных событий из NGUI
    public void OnFuelClick() {
        if (Query.instance.LimitEventFuel > Query.instance.GetFuel(BuildingType.EventTower)) {
            FillFuelPopup.ShowEvent();
        }
    }
}
