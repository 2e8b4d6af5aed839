// Stand-in for the Stan's Assets native dialogs, notifications and utilities (AndroidNativeUtility,
// AndroidRateUsPopUp, AN_PoupsProxy, AndroidMessage, AndroidNotificationManager,
// IOSNotificationController, ISN_LocalNotification). There is no phone UI: messages go to the log,
// the rate-us popup never answers, notifications are accepted and shown nowhere, and the system never
// reports low memory.
using System;
using SA.Common.Pattern;
using UnityEngine;

public enum AndroidDialogResult
{
    RATED,
    REMIND,
    DECLINED
}

public enum AndroidDialogTheme
{
    DEFAULT,
    ThemeDeviceDefaultDark
}

public static class AndroidNativeUtility
{
    /// <summary>Raised on a low-memory warning from the system; none comes here.</summary>
    public static event Action onLowMemory;
}

public static class AN_PoupsProxy
{
    public static void showMessage(string title, string message, AndroidDialogTheme theme)
    {
        Debug.Log(title + ": " + message);
    }
}

public class AndroidMessage
{
    public static AndroidMessage Create(string title, string message)
    {
        Debug.Log(title + ": " + message);
        return new AndroidMessage();
    }
}

public class AndroidRateUsPopUp
{
    /// <summary>Raised with the player's choice; no popup is shown, so it is never raised.</summary>
    public event Action<AndroidDialogResult> ActionComplete;

    public static AndroidRateUsPopUp Create(string title, string message, string url)
    {
        return new AndroidRateUsPopUp();
    }
}

public class AndroidNotificationManager : Singleton<AndroidNotificationManager>
{
    private int lastId;

    /// <summary>Accepts the notification and returns its id; nothing is shown.</summary>
    public int ScheduleLocalNotification(string title, string message, int seconds)
    {
        return ++lastId;
    }

    public void CancelAllLocalNotifications()
    {
    }
}

public class ISN_LocalNotification
{
    public ISN_LocalNotification(DateTime time, string message, bool useSound)
    {
    }
}

public class IOSNotificationController : ISN_Singleton<IOSNotificationController>
{
    private int lastId;

    /// <summary>Accepts the notification and returns its id; nothing is shown.</summary>
    public int ScheduleNotification(ISN_LocalNotification notification)
    {
        return ++lastId;
    }

    public void CancelLocalNotificationById(int id)
    {
    }

    public void ShowNotificationBanner(string title, string message)
    {
        Debug.Log(title + ": " + message);
    }
}
