// Stand-in for the Stan's Assets native dialogs, notifications and utilities (AndroidNativeUtility,
// AndroidRateUsPopUp, AN_PoupsProxy, AndroidMessage, AndroidNotificationManager,
// IOSNotificationController, ISN_LocalNotification). There is no phone UI: messages go to the log,
// the rate-us popup never answers, and the system never reports low memory. Scheduled local
// notifications are kept until cancelled, each as a child object of the manager's object named by its
// title, text and delay, so the player's tree shows them.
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

    /// <summary>Keeps the notification, to be shown in that many seconds; returns its id.</summary>
    public int ScheduleLocalNotification(string title, string message, int seconds)
    {
        ++lastId;
        GameObject shown = new GameObject(title + ": " + message + " (in " + seconds + " s)");
        shown.transform.parent = transform;
        Debug.Log("Notification " + lastId + " scheduled: " + shown.name);
        return lastId;
    }

    public void CancelAllLocalNotifications()
    {
        for (int i = transform.childCount - 1; i >= 0; i--)
            DestroyImmediate(transform.GetChild(i).gameObject);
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
