/*
 * Wraps the tournament server calls and works out tournament timing. Every request goes through
 * NetworkHelper.SendReceiveData under a named action, with parameters as JSON. Its success
 * callback runs onComplete first, then onGet only when a response object arrived. State is shared
 * through the single lazily created instance. It holds the locally tracked invite and reads
 * settings, the current user and the cached tournament on Query.instance. The timing methods turn
 * the server-adjusted clock into a DateTime and compare it with the weekly timetable of start
 * hours and durations.
 */
using System.Collections.Generic;
using Tanks;
using System;
using UnityEngine;

public class TournamentService : AbstractService
{
	/// <summary>
	/// Maps a user tier to its range group: tiers 1–3 give 1, 4–6 give 2, 7–8 give 3 and 9–10 give
	/// 4.
	/// </summary>
	public readonly Dictionary<int, int> tierRanges = new Dictionary<int, int>
	{
		{ 1, 1}, 
		{ 2, 1}, 
		{ 3, 1 }, 
		{ 4, 2 }, 
		{ 5, 2 }, 
		{ 6, 2 }, 
		{ 7, 3 }, 
		{ 8, 3 }, 
		{ 9, 4 }, 
		{ 10, 4 }
	};

	/// <summary>
	/// Created on first access through Instance; the constructor is protected, so nothing outside
	/// this class or its subclasses makes another.
	/// </summary>
	private static TournamentService instance;

	/// <summary>
	/// Locally tracked pending invite. SendInvite sets it, and CancelInvite clears it on every
	/// outcome. RespondInvite clears it on a decline or on any error or failure.
	/// </summary>
	public TournamentInvite invite;

	protected TournamentService()
	{

	}

	public static TournamentService Instance
	{
		get { return instance ?? (instance = new TournamentService()); }
	}

	/// <summary>
	/// Reads the settings already cached on Query.instance; no request is sent.
	/// </summary>
	public TournamentSettings GetTournamentSettings()
	{
		return Query.instance.tournamentSettings;
	}

	public void GetTournament(System.Action onComplete = null, System.Action<Tournament> onGet = null, System.Action<RequestResult> onError = null)
	{
		// The result is cached in the service's cache (read back through GetCache<Tournament>)
		// before onGet runs, so handlers see the new data. No failure handler is passed here.
		NetworkHelper.SendReceiveData<Tournament>("GetTournament", JsonHelper.EmptyParameters, (Tournament receivedData, string serverTime) =>
		{
			ProcessAction(onComplete);
			if (receivedData != null)
			{
				AddCache(typeof(Tournament), receivedData);
				ProcessAction(onGet, receivedData);
			}
		}, onError, null);
	}

	public void SendInvite(int participantUserId, System.Action onComplete = null, System.Action<RequestResult> onGet = null, System.Action<RequestResult> onError = null, System.Action<string> onFail = null)
	{
		Dictionary<string, string> parameters = new Dictionary<string, string>();
		// The id is sent as its decimal string, for example 42 becomes "42".
		parameters.Add("id", string.Empty + participantUserId);

		NetworkHelper.SendReceiveData<RequestResult>("SendTournamentInvite", JsonHelper.ToJson(parameters), (RequestResult receivedData, string str) =>
		{
			// The invite is recorded whenever the call succeeds, even if no response object came
			// back. Its name field is left unset.
			TournamentInvite inv = new TournamentInvite();
			inv.toUserId = participantUserId;
			inv.fromUserId = Query.instance.CurrentUser.id;
			invite = inv;

			ProcessAction(onComplete);

			if (receivedData != null)
			{
				ProcessAction(onGet, receivedData);
			}
		}, onError, onFail);
	}

	public void CancelInvite(int participantUserId, System.Action onComplete = null, System.Action<RequestResult> onGet = null, System.Action<RequestResult> onError = null, System.Action<string> onFail = null)
	{
		Dictionary<string, string> parameters = new Dictionary<string, string>();
		parameters.Add("id", string.Empty + participantUserId);

		NetworkHelper.SendReceiveData<RequestResult>("CancelTournamentInvite", JsonHelper.ToJson(parameters), (RequestResult receivedData, string str) =>
		{
			// onComplete runs before invite is cleared, so a handler in onComplete still sees the
			// invite being cancelled.
			ProcessAction(onComplete);
			invite = null;

			if (receivedData != null)
			{
				ProcessAction(onGet, receivedData);
			}
		}, (result) =>
		{
			invite = null;
			ProcessAction(onError, result);
		}, (result) =>
		{
			invite = null;
			ProcessAction(onFail, result);
		});
	}

	public void RespondInvite(bool accept, System.Action onComplete = null, System.Action<RequestResult> onGet = null, System.Action<RequestResult> onError = null, System.Action<string> onFail = null)
	{
		Dictionary<string, string> parameters = new Dictionary<string, string>();
		// Concatenating a bool gives "True" or "False", so the server receives those strings.
		parameters.Add("b", string.Empty + accept);

		NetworkHelper.SendReceiveData<RequestResult>("RespondTournamentInvite", JsonHelper.ToJson(parameters), (RequestResult receivedData, string str) =>
		{
			ProcessAction(onComplete);

			if (receivedData != null)
			{
				// Only a decline drops the invite, and only when a response arrived. An accepted
				// invite stays recorded.
				if (!accept)
				{
					invite = null;
				}

				ProcessAction(onGet, receivedData);
			}
		}, (result) =>
		{
			invite = null;
			ProcessAction(onError, result);
		}, (result) =>
		{
			invite = null;
			ProcessAction(onFail, result);
		});
	}

	public void GetBattleConfirm(System.Action onComplete = null, System.Action<ConfirmedBattleRequestResult> onGet = null, System.Action<RequestResult> onError = null, System.Action<string> onFail = null)
	{
		NetworkHelper.SendReceiveData<ConfirmedBattleRequestResult>("GetTournamentBattleConfirm", JsonHelper.EmptyParameters, (ConfirmedBattleRequestResult receivedData, string str) =>
		{
			ProcessAction(onComplete);

			if (receivedData != null)
			{
				ProcessAction(onGet, receivedData);
			}
		}, onError, onFail);
	}

	public void AcceptConfirmedInvite(int invitedUserId, System.Action onComplete = null, System.Action<RequestResult> onGet = null, System.Action<RequestResult> onError = null, System.Action<string> onFail = null)
	{
		Dictionary<string, string> parameters = new Dictionary<string, string>();
		parameters.Add("id", string.Empty + invitedUserId);

		NetworkHelper.SendReceiveData<RequestResult>("AcceptTournamentConfirmedInvite", JsonHelper.ToJson(parameters), (RequestResult receivedData, string str) =>
		{
			ProcessAction(onComplete);

			if (receivedData != null)
			{
				ProcessAction(onGet, receivedData);
			}
		}, onError, onFail);
	}

	public void ConfirmBattle(int offerUserId, System.Action onComplete = null, System.Action<RequestResult> onGet = null, System.Action<RequestResult> onError = null, System.Action<string> onFail = null)
	{
		Dictionary<string, string> parameters = new Dictionary<string, string>();
		parameters.Add("id", string.Empty + offerUserId);

		NetworkHelper.SendReceiveData<RequestResult>("ConfirmTournamentBattle", JsonHelper.ToJson(parameters), (RequestResult receivedData, string str) =>
		{
			ProcessAction(onComplete);

			if (receivedData != null)
			{
				ProcessAction(onGet, receivedData);
			}
		}, onError, onFail);
	}

	public void CancelConfirmBattle(int offerUserId, System.Action onComplete = null, System.Action<RequestResult> onGet = null, System.Action<RequestResult> onError = null, System.Action<string> onFail = null)
	{
		Dictionary<string, string> parameters = new Dictionary<string, string>();
		parameters.Add("id", string.Empty + offerUserId);

		NetworkHelper.SendReceiveData<RequestResult>("CancelConfirmTournamentBattle", JsonHelper.ToJson(parameters), (RequestResult receivedData, string str) =>
		{
			ProcessAction(onComplete);

			if (receivedData != null)
			{
				ProcessAction(onGet, receivedData);
			}
		}, onError, onFail);
	}

	public void OfferSelf(bool offerSelf, System.Action onComplete = null, System.Action<RequestResult> onGet = null, System.Action<RequestResult> onError = null, System.Action<string> onFail = null)
	{
		Dictionary<string, string> parameters = new Dictionary<string, string>();
		parameters.Add("b", string.Empty + offerSelf);

		NetworkHelper.SendReceiveData<RequestResult>("TournamentOfferSelf", JsonHelper.ToJson(parameters), (RequestResult receivedData, string str) =>
		{
			ProcessAction(onComplete);

			if (receivedData != null)
			{
				ProcessAction(onGet, receivedData);
			}
		}, onError, onFail);
	}

	public void SaveUnitsState(int[] userUnits, System.Action onComplete = null, System.Action<RequestResult> onGet = null, System.Action<RequestResult> onError = null, System.Action<string> onFail = null)
	{
		// The value type is object so the int array is serialized as an array rather than a
		// string.
		Dictionary<string, object> parameters = new Dictionary<string, object>();
		parameters.Add("a", userUnits);

		NetworkHelper.SendReceiveData<RequestResult>("SaveTournamentUnitsState", JsonHelper.ToJson(parameters), (RequestResult receivedData, string str) =>
		{
			ProcessAction(onComplete);

			if (receivedData != null)
			{
				ProcessAction(onGet, receivedData);
			}
		}, onError, onFail);
	}

	public void AcceptOffer(int offerUserId, System.Action onComplete = null, System.Action<RequestResult> onGet = null, System.Action<RequestResult> onError = null, System.Action<string> onFail = null)
	{
		Dictionary<string, string> parameters = new Dictionary<string, string>();
		parameters.Add("id", string.Empty + offerUserId);

		NetworkHelper.SendReceiveData<RequestResult>("AcceptTournamentOffer", JsonHelper.ToJson(parameters), (RequestResult receivedData, string str) =>
		{
			ProcessAction(onComplete);

			if (receivedData != null)
			{
				ProcessAction(onGet, receivedData);
			}
		}, onError, onFail);
	}

	public void GetOffers(System.Action onComplete = null, System.Action<TournamentParticipant[]> onGet = null, System.Action<RequestResult> onError = null, System.Action<string> onFail = null)
	{
		NetworkHelper.SendReceiveData<TournamentParticipant[]>("GetTournamentOffers", JsonHelper.EmptyParameters, (TournamentParticipant[] receivedData, string str) =>
		{
			ProcessAction(onComplete);

			if (receivedData != null)
			{
				ProcessAction(onGet, receivedData);
			}
		}, onError, onFail);
	}

	public void GetTop(System.Action onComplete = null, System.Action<TournamentDivisionTop[]> onGet = null, System.Action<RequestResult> onError = null, System.Action<string> onFail = null)
	{
		NetworkHelper.SendReceiveData<TournamentDivisionTop[]>("GetTournamentTop", JsonHelper.EmptyParameters, (TournamentDivisionTop[] receivedData, string str) =>
		{
			ProcessAction(onComplete);

			if (receivedData != null)
			{
				ProcessAction(onGet, receivedData);
			}
		}, onError, onFail);
	}

	public bool IsTournamentActive()
	{
		var timeTable = Query.instance.tournamentSettings.timeTable;
		// The millisecond count returned for the server's current time is added to the DateTime
		// from GetNewUnixTimeStart, giving the moment compared against the timetable.
		var timeNow = Utility.TimeUtility.GetNewUnixTimeStart().AddMilliseconds(Query.LocalTimeToServer(Query.GetTimeNow()));

		var tierRange = GetTierRange(Query.instance.CurrentUser.Tier);

		List<DataHolder<int, int, int>> hours = null;
		// Only the current weekday's entries are consulted. Each entry starts at Value1 o'clock
		// and lasts Value3 minutes.
		if (timeTable.TryGetValue(timeNow.DayOfWeek, out hours))
		{
			foreach (var hour in hours) {
				var startTime = timeNow.Date.AddHours(hour.Value1);
				var endTime = startTime.AddMinutes(hour.Value3);

				// Both ends are inclusive. For example, Value1 = 18 and Value3 = 90 count as
				// active from 18:00:00 through 19:30:00.
				if (timeNow >= startTime && timeNow <= endTime)
				{
					return true;
				}
			}
		}

		return false;
	}

	public int GetTimeUntilTournamentEnd()
	{
		var timeTable = Query.instance.tournamentSettings.timeTable;
		var timeNow = Utility.TimeUtility.GetNewUnixTimeStart().AddMilliseconds(Query.LocalTimeToServer(Query.GetTimeNow()));

		var tierRange = GetTierRange(Query.instance.CurrentUser.Tier);

		List<DataHolder<int, int, int>> hours = null;
		if (timeTable.TryGetValue(timeNow.DayOfWeek, out hours))
		{
			foreach (var hour in hours) {
				var startTime = timeNow.Date.AddHours(hour.Value1);
				var endTime = startTime.AddMinutes(hour.Value3);

				if (timeNow >= startTime && timeNow <= endTime)
				{
					// Remaining seconds are truncated toward zero. At 19:29:59.6 in the
					// 18:00–19:30 slot this returns 0.
					return (int)(endTime - timeNow).TotalSeconds;
				}
			}
		}

		// Also 0 when no slot is running or the weekday has no entry, so callers cannot tell
		// "ending now" from "not active".
		return 0;
	}

	public int GetTimeUntilNextTournament()
	{
		var timeTable = Query.instance.tournamentSettings.timeTable;
		var timeNow = Utility.TimeUtility.GetNewUnixTimeStart().AddMilliseconds(Query.LocalTimeToServer(Query.GetTimeNow()));
		List<DataHolder<int, int, int>> hours = null;

		// Scans eight days, today through the same weekday next week. A slot earlier today that
		// has already passed is therefore found again seven days on.
		for (int i = (int)timeNow.DayOfWeek; i <= ((int)timeNow.DayOfWeek) + 7; i++)
		{
			// Wraps the index into DayOfWeek values. For example, on Friday (5) i runs 5..12, and
			// i = 8 maps to Monday (1), three days ahead.
			var day = i <= 6 ? i : i - 7;
			if (timeTable.TryGetValue((DayOfWeek)day, out hours))
			{
				foreach (var hour in hours)
				{
					int dayCount = i - (int)timeNow.DayOfWeek;
					var startTime = timeNow.Date.AddDays(dayCount).AddHours(hour.Value1);

					// Returns the first entry in list order that has not started yet, so it is the
					// nearest slot only when each day's list is sorted by start hour. A slot
					// starting exactly now yields 0.
					if (timeNow <= startTime)
					{
						return (int)(startTime - timeNow).TotalSeconds;
					}
				}
			}
		}

		// Reached only when the timetable has no entries for any weekday.
		return 0;
	}

	public int GetTierRange(int tier)
	{
		// The dictionary indexer throws KeyNotFoundException for tiers outside 1–10.
		return tierRanges[tier];
	}
}
