// Stand-in for the Stan's Assets Google Play plugin (GooglePlayConnection, GooglePlayManager,
// GoogleCloudMessageService and their results). Sign-in is not rebuilt: Connect signs in the player
// that the settings file names (see SignInSettings); leaderboards and achievements keep nothing and show
// nothing; registering for cloud messages gives the device a token.
using System;
using SA.Common.Pattern;
using UnityEngine;

public enum GPConnectionState
{
    STATE_DISCONNECTED,
    STATE_CONNECTED
}

public enum GP_ConnectionResultCode
{
    SUCCESS,
    SIGN_IN_REQUIRED
}

public enum GP_PlayServicesStatus
{
    SUCCESS
}

public enum GPBoardTimeSpan
{
    ALL_TIME
}

public enum GPCollectionType
{
    FRIENDS
}

public class GooglePlayConnectionResult
{
    public GP_ConnectionResultCode code;

    public GooglePlayConnectionResult(GP_ConnectionResultCode code)
    {
        this.code = code;
    }

    public bool IsSuccess
    {
        get { return code == GP_ConnectionResultCode.SUCCESS; }
    }
}

public class GooglePlayResult
{
    public bool IsSucceeded;
}

public class GooglePlayerTemplate
{
    public string playerId;

    public GooglePlayerTemplate(string playerId)
    {
        this.playerId = playerId;
    }
}

public class GPScore
{
    public long score;
}

/// <summary>A leaderboard; the stand-in keeps none, so GooglePlayManager.GetLeaderBoard gives null.</summary>
public class GPLeaderBoard
{
    public GPScore GetCurrentPlayerScore(GPBoardTimeSpan timeSpan, GPCollectionType collection)
    {
        return new GPScore();
    }
}

public class GooglePlayConnection : Singleton<GooglePlayConnection>
{
    public static event Action<GooglePlayConnectionResult> ActionConnectionResultReceived;

    public static GPConnectionState State { get; private set; }

    public bool IsInitialized
    {
        get { return true; }
    }

    /// <summary>Signs in the Google Play player named by the settings file and reports the result.</summary>
    public void Connect()
    {
        string id = SignInSettings.Get("googleplay", "id");
        GooglePlayConnectionResult result;
        if (string.IsNullOrEmpty(id))
        {
            State = GPConnectionState.STATE_DISCONNECTED;
            result = new GooglePlayConnectionResult(GP_ConnectionResultCode.SIGN_IN_REQUIRED);
        }
        else
        {
            State = GPConnectionState.STATE_CONNECTED;
            GooglePlayManager.Instance.player = new GooglePlayerTemplate(id);
            result = new GooglePlayConnectionResult(GP_ConnectionResultCode.SUCCESS);
        }
        if (ActionConnectionResultReceived != null)
            ActionConnectionResultReceived(result);
    }

    public void Disconnect()
    {
        State = GPConnectionState.STATE_DISCONNECTED;
        if (GooglePlayManager.HasInstance)
            GooglePlayManager.Instance.player = null;
    }
}

public class GooglePlayManager : Singleton<GooglePlayManager>
{
    /// <summary>The signed-in player, null until GooglePlayConnection.Connect succeeds.</summary>
    public GooglePlayerTemplate player;

    public GP_PlayServicesStatus GetPlayServicesStatus()
    {
        return GP_PlayServicesStatus.SUCCESS;
    }

    /// <summary>No leaderboards are kept, so there is none to give.</summary>
    public GPLeaderBoard GetLeaderBoard(string leaderboardId)
    {
        return null;
    }

    public void SubmitScoreById(string leaderboardId, long score)
    {
    }

    public void ShowAchievementsUI()
    {
    }

    public void ShowLeaderBoardsUI()
    {
    }
}

public class GoogleCloudMessageService : Singleton<GoogleCloudMessageService>
{
    /// <summary>The device's token once registered, empty before.</summary>
    public string registrationId = string.Empty;

    /// <summary>Raised with the device's token (the event's data, a string) when the device is registered.</summary>
    public event System.Action<UnionAssets.FLE.CEvent> TokenReceived;

    /// <summary>Registers the device for push messages: push messaging is not rebuilt, so the device's token is
    /// made here, one for the run, and handed to the listeners.</summary>
    public void RgisterDevice()
    {
        if (registrationId == string.Empty)
            registrationId = "device-" + System.Guid.NewGuid().ToString("N");
        if (TokenReceived != null)
            TokenReceived(new UnionAssets.FLE.CEvent(registrationId));
    }
}
