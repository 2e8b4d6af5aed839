/*
 * Wraps the radar server calls in a singleton that is created on first use. Each request packs its
 * arguments into a string dictionary with short keys, turns it into JSON and sends it through
 * NetworkHelper, then calls the caller's callbacks. Fuel spending waits for the server's reply,
 * then updates the headquarters' local fuel timer using the time string from that reply.
 * Completing a mission sends the selected squad and a battle result string. On an OK reply it
 * applies the result locally, removes the finished mission from the user's list and resumes the
 * game. The file also holds plain data types for the global map reply and for battle log entries.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using Tanks;

public class RadarService : AbstractService
{
	#region service stuff

	/// <summary>
	/// Created on first access of Instance; the protected constructor means only this class or a
	/// subclass can make another one.
	/// </summary>
	static RadarService instance;

	protected RadarService()
	{
	}

	public static RadarService Instance
	{
		get {
			return instance ?? (instance = new RadarService());
		}
	}

	#endregion

	/// <summary>
	/// onComplete runs on every reply and before onGetMissions, which is skipped when the reply has
	/// no data. The bool goes out as its C# text, True or False.
	/// </summary>
	public void GetRadarMissions(int power, bool isFreeScan, Action onComplete = null, Action<NewMission[]> onGetMissions = null, 
	                             Action<RequestResult> onError = null, Action<string> onFail = null)
	{
		var data = new Dictionary<string, string>();
		data.Add("u", string.Empty + power);
		data.Add("b", string.Empty + isFreeScan);
        NetworkHelper.SendReceiveData<NewMission[]>("GetRadarMissions", JsonHelper.ToJson(data), delegate(NewMission[] receivedData, string str)
		{
			if (onComplete != null) { onComplete(); }
			if (receivedData != null && onGetMissions != null) { onGetMissions(receivedData); }
		}, onError, onFail);
	}

	/// <summary>
	/// Like GetRadarMissions, onComplete fires on every reply and onGet only when the reply holds
	/// data.
	/// </summary>
	public void GetGlobalMapState(int power, Action onComplete = null, Action<GlobalMapStateRequestResult> onGet = null, 
	                              Action<RequestResult> onError = null, Action<string> onFail = null)
	{
		var data = new Dictionary<string, string>();
		data.Add("u", string.Empty + power);
		NetworkHelper.SendReceiveData<GlobalMapStateRequestResult>("GetGlobalMapState", JsonHelper.ToJson(data), delegate(GlobalMapStateRequestResult receivedData, string time)
		{
			if (onComplete != null) { onComplete(); }
			if (receivedData != null && onGet != null) { onGet(receivedData); }
		}, onError, onFail);
	}

	/// <summary>
	/// The server is asked first; only after a non-null reply are onGet and then the local
	/// headquarters fuel update run, using the reply's time string.
	/// </summary>
	public void SpendFuel(int count, Action onComplete = null, 
		Action<RequestResult> onGet = null, Action<RequestResult> onError = null, Action<string> onFail = null)
	{
		var data = new Dictionary<string, string>();
		data.Add("f", string.Empty + count);
        NetworkHelper.SendReceiveData<RequestResult>("SpendFuel", JsonHelper.ToJson(data), delegate(RequestResult receivedData, string str)
		{
			if (onComplete != null) { onComplete(); }
			if (receivedData != null) 
			{
				if (onGet != null) { onGet(receivedData); }
				SpendFuel(BuildingType.HeadQuarters, count, str);
			}
		}, onError, onFail);
	}

	public void CompleteMission(int id, int missionId, int pos, bool win, int zoneId, int victimId, int userPower,
								Action onComplete = null, Action<RequestResult> onGet = null, 
	                            Action<RequestResult> onError = null, Action<string> onFail = null, bool switchGame = true)
    {
		// The squad becomes comma-separated unitId:power pairs, skipping empty slots (0) and ids
		// the hangar does not know; for example units 5 (power 120) and 7 (power 80) give
		// 5:120,7:80.
		string units = string.Empty;
		foreach (var select in Heap.selectedUnits)
        {
			if (select == 0)
				continue;

			HangarUnit unit = Query.instance.GetHangarUnitByID(select);
			if (unit == null)
                continue;
			
			if (units.Length > 0)
				units += ",";
			units += unit.unit.id + ":" + unit.power;
        }

		var data = new Dictionary<string, string>();
		data.Add("d", string.Empty + id);
        data.Add("id", string.Empty + missionId);
        data.Add("f", string.Empty + pos);
        data.Add("b", string.Empty + win);
        data.Add("nm", string.Empty + units);
        data.Add("t", string.Empty + zoneId);
        data.Add("u", string.Empty + victimId);
		data.Add("q", string.Empty + userPower);

		string resultStr = Query.instance.CompleteBattleResult(Heap.currentResultUser);
        {
            string jsonData = JsonHelper.ToJson(data);
            // Drops the closing brace of the JSON and appends an s field whose value is the result
            // string wrapped in brackets and quotes.
            jsonData = jsonData.Substring(0, jsonData.Length - 1) + ",\"s\":\"[" + resultStr + "]\"}";

            if (Heap.isDev)
                Debug.Log("complete radar mission:\n" + jsonData);

            NetworkHelper.SendReceiveData<RequestResult>("CompleteRadarMission", jsonData, delegate(RequestResult receivedData, string str)
            {
                if (receivedData != null)
                {
                    // onGet runs for every non-null reply, including error replies; the steps
                    // below run only when the server answered OK.
                    if (onGet != null)
                        onGet(receivedData);
			
					if (receivedData.ErrorKey != "OK")
						return;
                
                	JSONObject battleResult = FightService.Instance.ProcessBattleResult(receivedData.Data);
					if (win)
					{
						Heap.refreshItemInventory = true;
					}
					// The callback's second argument is the server time, parsed as a number for
					// applying the result.
					Query.instance.ApplyCompleteBattleResult(resultStr, battleResult, false, Convert.ToDouble(str), 0, 0, false);
					if (win && Heap.currentNewMission.difficulty == 3) {
						TodoService.Instance.ProcessTodoStep(TodoService.TodoStepType.WinRadarMissionHard);
					}
				
                	Query.instance.MoneyChanged();
				
                	// Matches by reference, so only the exact object held in
                	// Heap.currentNewMission is removed.
                	int i = Query.instance.userNewMissions.FindIndex(delegate(NewMission mission) { return mission == Heap.currentNewMission; });
                	if (i > -1)
                    	Query.instance.userNewMissions.RemoveAt(i);
                
                	if (switchGame)
                    	RTMModel.switchGameStatus(true);
                
					if (onComplete != null)
                    	onComplete();
                }
            }, onError, delegate(string s) {
                // On failure the game status is switched back whatever switchGame says.
                RTMModel.switchGameStatus(true);
                if (onFail != null)
                    onFail(s);
            });
        }
    }

	/// <summary>
	/// Lowers a building's local fuel only when its collectable fuel covers the amount; building
	/// types other than headquarters and event tower are left unchanged.
	/// </summary>
	public void SpendFuel(BuildingType buildingType, int amount, string time)
	{
		var building = Query.instance.userBuildings.Find(delegate(Tanks.UserBuilding c) { return c.type == buildingType; });

		int currFuel = building.CollectableResourses(0d)[0];
		if (currFuel >= amount)
		{
			if (buildingType == BuildingType.HeadQuarters)
			{
                // Headquarters caps fuel with GetLimitFuel, while the event tower uses
                // LimitEventFuel.
                building.SetTime(amount, Convert.ToDouble(time), Query.instance.GetLimitFuel(), true);
			}
			else if (buildingType == BuildingType.EventTower)
			{
				building.SetTime(amount, Convert.ToDouble(time), Query.instance.LimitEventFuel, true);
			}
		}
	}
}

/// <summary>
/// Reply shape for GetGlobalMapState: the missions on the map and the number of scan attempts.
/// </summary>
public class GlobalMapStateRequestResult
{
    public GlobalMapStateRequestResult()
    {
    }

    public GlobalMapStateRequestResult(List<NewMission> missionsData, int scanAttempt)
    {
        this.missionsData = missionsData;
        this.scanAttempts = scanAttempt;
    }
    public List<NewMission> missionsData;
    public int scanAttempts;
}

/// <summary>
/// One battle log entry; logType says whether the user defended or attacked.
/// </summary>
public class UserBattleLog
{
    public enum Type: int 
    { 
        Defence, 
        Attack 
    }

    public int id;
    public int userId;
    public int enemyId;
    public string enemyName;
    public int enemyLvl;
    public string enemyClan;
    public int enemySquadPower;
    public Type logType;
    public List<DataHolder<int, Tanks.DefaultUnit>> enemySquad;
    public DateTime timestamp;
    public bool win;
    public int ratingDelta;
    public string enemyClanIcon;
}
