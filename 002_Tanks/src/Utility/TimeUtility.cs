/*
 * Time helpers: milliseconds since the Unix epoch, a day-boundary check against the current time
 * converted through Query, and localized duration strings. The formatters split a span into days,
 * hours, minutes and seconds. They show either the largest nonzero unit with the next smaller one,
 * or the largest unit alone, with unit labels and format strings taken from localization keys.
 */
using System;
using UnityEngine;

namespace Utility
{
    public class TimeUtility
    {
        private static readonly DateTime UnixTimeStart = new DateTime(1970, 1, 1, 0, 0, 0);
        public static long GetMs()
        {
            // DateTime subtraction ignores Kind, so this gives UTC milliseconds since the epoch.
            return (long)(DateTime.UtcNow - UnixTimeStart).TotalMilliseconds;
        }
		
		public static DateTime GetLocalDateTime()
		{
			// Adds the value converted by Query.LocalTimeToServer to the epoch.
			return GetNewUnixTimeStart().AddMilliseconds(Query.LocalTimeToServer(GetMs()));
		}
		
		public static DateTime GetNewUnixTimeStart()
		{
			DateTime oldTime = UnixTimeStart;
			// Midnight on the epoch's year, month and day.
			return new DateTime(oldTime.Year, UnixTimeStart.Month, UnixTimeStart.Day, 0, 0, 0);
		}
		
		/// <summary>
		/// 24 × 60 × 60 × 1000.
		/// </summary>
		public const double MillisecondsInDay = 86400000.0;
		
		public static bool IsNewDay(double milliseconds)
		{
			TimeSpan startSpan = TimeSpan.FromMilliseconds(milliseconds);
			// Compares whole day counts after truncation: 86,399,999 is day 0, so the result is
			// true once the converted current time reaches 86,400,000, which is day 1.
			return (int)startSpan.TotalDays < (int)(TimeSpan.FromMilliseconds(Query.LocalTimeToServer(Query.GetTimeNow()))).TotalDays;
		}

        public static string TimeAgo(DateTime formatTime)
        {
            // Measured against local DateTime.Now, so formatTime is expected in local time. Only
            // the largest nonzero unit is shown, so 1 day 5 hours reads as days alone; under a
            // minute, or a negative span, gives the "now" text.
            var ts = DateTime.Now - formatTime;
            if (ts.Days > 0)
            {
                return string.Format("{0}{1} {2}", ts.Days, Localization.Get("timeShort.days"), Localization.Get("time.smallAgo"));
            }
            if (ts.Hours > 0)
            {
                return string.Format("{0}{1} {2}", ts.Hours, Localization.Get("timeShort.hours"), Localization.Get("time.smallAgo"));
            }
            if (ts.Minutes > 0)
            {
                return string.Format("{0}{1} {2}", ts.Minutes, Localization.Get("timeShort.minutes"), Localization.Get("time.smallAgo"));
            }

            return Localization.Get("time.smallNow");
        }

        public static string TimeAgo(TimeSpan timeSpan)
        {
            // Chooses the unit the same way as the DateTime overload, for a span already computed.
            if (timeSpan.Days > 0)
            {
                return string.Format("{0}{1} {2}", timeSpan.Days, Localization.Get("timeShort.days"), Localization.Get("time.smallAgo"));
            }
            if (timeSpan.Hours > 0)
            {
                return string.Format("{0}{1} {2}", timeSpan.Hours, Localization.Get("timeShort.hours"), Localization.Get("time.smallAgo"));
            }
            if (timeSpan.Minutes > 0)
            {
                return string.Format("{0}{1} {2}", timeSpan.Minutes, Localization.Get("timeShort.minutes"), Localization.Get("time.smallAgo"));
            }

            return Localization.Get("time.smallNow");
        }

        public static string FormatTimeShort(int secondsValue)
        {
            var ts = TimeSpan.FromSeconds(secondsValue);
            // Example: 3,700 s is 1 h 1 min 40 s, so buildingTimeHours receives 1 and 1.
            if (ts.Days > 0)
            {
                return string.Format(Localization.Get("buildingTimeDays"), ts.Days, ts.Hours);
            }
            if (ts.Hours > 0)
            {
                return string.Format(Localization.Get("buildingTimeHours"), ts.Hours, ts.Minutes);
            }
            return string.Format(Localization.Get("buildingTimeMinutes"), ts.Minutes, ts.Seconds);
        }
        public static string FormatTimeShort(double secondsValue)
        {
            var ts = TimeSpan.FromSeconds(secondsValue);
            if (ts.Days > 0)
            {
                return string.Format(Localization.Get("buildingTimeDays"), ts.Days, ts.Hours);
            }
            if (ts.Hours > 0)
            {
                return string.Format(Localization.Get("buildingTimeHours"), ts.Hours, ts.Minutes);
            }
            return string.Format(Localization.Get("buildingTimeMinutes"), ts.Minutes, ts.Seconds);
        }

        public static string FormatTimeLong(int secondsValue)
        {
            var ts = TimeSpan.FromSeconds(secondsValue);
            if (ts.Days > 0)
            {
                // Uses days, hours and minutes from one day up, and hours, minutes and seconds
                // below that.
                return string.Format(Localization.Get("timeFormatDhm"), ts.Days, ts.Hours, ts.Minutes);
            }
            return string.Format(Localization.Get("timeFormatHms"), ts.Hours, ts.Minutes, ts.Seconds);
        }
		
		public static string FormatSingleTime(int secondsValue)
		{
			var ts = TimeSpan.FromSeconds(secondsValue);
            // Shows only the largest unit; anything under an hour reports minutes, so 45 s gives 0
            // with the minutes label.
            if (ts.Days > 0)
            {
                return string.Format("{0}{1}", ts.Days, Localization.Get("timeShort.days"));
            }
            if (ts.Hours > 0)
            {
                return string.Format("{0}{1}", ts.Hours, Localization.Get("timeShort.hours"));
            }
            return string.Format("{0}{1}", ts.Minutes, Localization.Get("timeShort.minutes"));
		}
    }
}
