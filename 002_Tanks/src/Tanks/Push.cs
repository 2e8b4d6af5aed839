/*
 * Rebuilds the game's local notification schedule. GetEventsForPush first cancels every pending
 * notification. It then lets each category whose flag in Heap.pushSettings equals 1 add its own
 * reminders, and it always adds a retention reminder. Each generator turns game state into an
 * absolute DateTime and passes it to ScheduleNotification, which turns it into a delay in seconds
 * from now for the Android notification manager. Some generators filter times through
 * CanShowNotification and others schedule regardless. Device registration hands the received push
 * token to Query.
 */
using System;
using System.Linq;
using Tanks;
using SA.Common.Pattern;
using UnionAssets.FLE;


namespace Tanks
{
	public static class Push
	{
		public const int PushSettingStart = 11;

		private static int lastNotificationId;
		/// <summary>
		/// Only buildings whose upgrade finishes within this many seconds (35000, just under ten
		/// hours) get a completion reminder.
		/// </summary>
		public static int SECONDS_TO_NOTIFY =  35000;

		public static void GetEventsForPush()
		{
			// Clearing first stops repeated calls from stacking duplicates, because every
			// generator below only adds notifications.
			CancelAllNotifications();

			//tournament
			if(Heap.pushSettings[0] == 1) GeneratePushTournament();

			//resources
			if(Heap.pushSettings[1] == 1) GeneratePushForResources();

			//daily
			if(Heap.pushSettings[2] == 1) GeneratePushForDailyReminders();

			//events
			if(Heap.pushSettings[3] == 1) GeneratePushEvent();

			//buildings
			if(Heap.pushSettings[4] == 1) GeneratePushForBuildings();

			//for retention
			GeneratePushRetention();
		}

		static bool CanShowNotification(DateTime time)
		{
			// Allows hours 9 through 22 inclusive: 22:45 passes, while 23:00 and 08:59 are
			// rejected.
			return !(time.Hour >= 23 || time.Hour <= 8);   
		}

		static void GeneratePushForBuildings()
		{
			foreach(UserBuilding ub in Query.instance.GetUserBuildingsByZone(0))
			{
				if(ub != null && ub.type >= BuildingType.Name)
				{
					if(ub.IsUnderConstruction())
					{
						if(ub.SecondsLeftToNextLevel() <= SECONDS_TO_NOTIFY)
						{
							string message;
							DateTime time = DateTime.Now.AddSeconds(ub.SecondsLeftToNextLevel());
							// A finish at 22:xx moves to 09:00 the next day, and a finish before
							// 09:00 moves to 09:00 the same day. As a result the
							// CanShowNotification check below passes for every time that reaches
							// it.
							if(time.Hour >= 22)
							{
								DateTime dateAdd = time.AddDays(1);
								time = new DateTime(dateAdd.Year, time.AddDays(1).Month, time.AddDays(1).Day, 9, 0, 0);
							}
							if(time.Hour <= 8)
							{
								time = new DateTime(time.Year, time.Month, time.Day, 9, 0, 0);
							}
							message = string.Format(Localization.Get("PUSH_BUILD"), 
									Localization.Get(ub.type.ToString()));
							if (CanShowNotification(time))
							{
								ScheduleNotification(time, message);
							}
						}
					}
				}
			}
		}

		static void GeneratePushForDailyReminders()
		{
			DateTime time = DateTime.Now;

			// Five reminders at 8, 16, 24, 40 and 72 hours from now, with no quiet-hours
			// filtering.
			ScheduleNotification(time.AddHours(8), Localization.Get("PUSH_DAILY"));
			ScheduleNotification(time.AddHours(16), Localization.Get("PUSH_DAILY"));
			ScheduleNotification(time.AddHours(24), Localization.Get("PUSH_DAILY"));
			ScheduleNotification(time.AddHours(40), Localization.Get("PUSH_DAILY"));
			ScheduleNotification(time.AddHours(72), Localization.Get("PUSH_DAILY"));
		}


		static void GeneratePushForResources()
		{
			UnityEngine.Debug.Log("Test resources push Event");
			System.Collections.Generic.List<UserBuilding> productionBuildings = new System.Collections.Generic.List<UserBuilding>();
			int[] data =  new int[9];
			// The starting value is both a ceiling and a marker. It survives only if no building
			// yields a smaller nonzero estimate, and in that case nothing is scheduled.
			int secondsLeft = 15000;
			int maxZone = 0;

			foreach(UserBuilding ub in Query.instance.GetUserBuildingsByZone(0))
			{
				if(ub.type == BuildingType.Factory || ub.type == BuildingType.Market)
				{
					productionBuildings.Add(ub);
					if(ub.zone > maxZone) maxZone = ub.zone;
				}
			}
			
			// Sums zones 1 through maxZone. Only the first six entries of each ZoneData array are
			// read, though data has room for nine.
			for(int i = 1; i <= maxZone; i++)
			{
				int[] resources = Query.instance.ZoneData(i);
				for(int j=0; j < 6; j++)
				{
					data[j] += resources[j];
				}
			}

			foreach(UserBuilding ub in productionBuildings)
			{
				if(ub.GetProductionRatePerHour() == 0) continue;
				if(ub.type == BuildingType.Market)
				{
					// Example: data[1]=500, data[0]=200 and a rate of 600 per hour give
					// 3600*300/600 = 1800 seconds.
					int seconds = 3600 * (data[1] - data[0]) / ub.GetProductionRatePerHour();
					if(secondsLeft > seconds && seconds != 0) secondsLeft = seconds;
				}
				if(ub.type == BuildingType.Factory)
				{
					int seconds = 3600 * (data[3] - data[2]) / ub.GetProductionRatePerHour();
					if(secondsLeft > seconds && seconds != 0) secondsLeft = seconds;
				}
			}
			// The loop can also store a negative estimate in secondsLeft, so this test drops that
			// case too.
			if((secondsLeft > 0) && (secondsLeft != 15000))
			{
				DateTime time = DateTime.Now.AddSeconds(secondsLeft);
				if(CanShowNotification(time))
				{
					ScheduleNotification(time, Localization.Get("PUSH_RESOURCE"));
				}
			}
		}

		static void GeneratePushTournament()
		{
			// Players with clan_id 0 get no tournament reminder.
			if(Query.instance.CurrentUser.clan_id == 0) return;
			DateTime time = DateTime.Now;
			int diff = TournamentService.Instance.GetTimeUntilNextTournament();
			if(diff > 0) 
			{
				ScheduleNotification(time.AddSeconds(diff), Localization.Get("PUSH_TOURNAMENT"));
			}
		}


		public static void GeneratePushEvent()
		{
			//get last mission event
			UserMissionEvent lastEvent = EventService.Instance.ListUserMissionEvents().FirstOrDefault().Value;
			if(lastEvent == null) return;
		}

		private static void GeneratePushRetention()
		{
			// Scheduled on every rebuild, whatever pushSettings holds.
			DateTime time = DateTime.Now.AddDays(15);

			ScheduleNotification(time, Localization.Get("PUSH_RETENTION"));
		}


		public static void ScheduleNotificationSilet()
		{
			DateTime time = DateTime.Now;
			ISN_Singleton<IOSNotificationController>.Instance.ScheduleNotification(new ISN_LocalNotification(time, "Your Notification Text No Sound", false));
		}

		public static void ScheduleNotification(DateTime time, string message)
		{
			// Convert.ToInt32 rounds the fractional seconds. A time already past gives a delay of
			// zero or less.
			int timeSpan = Convert.ToInt32((time - DateTime.Now).TotalSeconds);
			AndroidNotificationManager.Instance.ScheduleLocalNotification("TANK TACTICS", message, timeSpan);
		}

		public static void CancelAllNotifications()
		{
			AndroidNotificationManager.Instance.CancelAllLocalNotifications();
		}

		public static void CancelLastNotification()
		{
			ISN_Singleton<IOSNotificationController>.Instance.CancelLocalNotificationById(lastNotificationId);
		}

		public static void ShowNotificationBanner()
		{
			ISN_Singleton<IOSNotificationController>.Instance.ShowNotificationBanner("Title", "Message");
		}

		public static void RegDeviceForPushNotifications()
		{
			// The handler is attached before registering so that the token event reaches
			// OnTokenReceived.
			GoogleCloudMessageService.Instance.TokenReceived += OnTokenReceived;
			GoogleCloudMessageService.Instance.RgisterDevice();
		}
		
		private static void OnTokenReceived (UnionAssets.FLE.CEvent e)
		{
			// The event payload is cast to string and passed on as the Android device token.
			Query.instance.InitializeForPush(Query.DevicePlatform.ANDROID, (string)e.data);
		}
	}
}
