/*
 * Keeps a scene-persistent ad object that initializes Unity Ads once and plays a rewarded video.
 * It then grants the reward chosen beforehand. A caller picks the reward with ShowAd(type, args),
 * which stores the type and a positional argument array in statics. HandleShowResult reads them
 * when the video ends and resets reward to none on finished, skipped or failed results. The gold
 * and event rewards show a waiting screen, call a server helper, and hide the screen on success or
 * error. Their success handlers run callbacks taken from args.
 */
using UnityEngine;
using UnityEngine.Advertisements;

public class AdManager : MonoBehaviour
{
    public enum AdRewardType
    {
        none,
        fuel,
        scanattempt,
        eventfuel,
        eventbonus,
        goldbonus
    }

	private const string SlotId = "YOUR_UNITY_ADS_GAME_ID";
	public const string placementId = "rewardedVideo";
	/// <summary>
	/// Defaults to fuel. After a show result it becomes none until a caller sets it again.
	/// </summary>
	public static AdRewardType reward = AdRewardType.fuel;

    /// <summary>
    /// Positional payload read by the reward handlers. The scanattempt and goldbonus rewards expect
    /// an Action at 0. The eventbonus reward expects an int id at 0, an int bonus type at 1, and an
    /// Action at 2.
    /// </summary>
    private static object[] args;

    private readonly object _syncRoot = new object();
    private static AdManager instance;
    public static AdManager Instance
    {
        get
        {
            return instance ?? (instance = new AdManager());
        }
    }

    private void Awake()
    {
        // Assigned in Awake, and GiveGoldBonus relies on this instance.
        instance = this;
        DontDestroyOnLoad(gameObject);
    }

    private void Start()
    {
        AdInit();
    }

	public static bool AdInited;
	public void  AdInit()
	{
		// The flag is set before the support check, so Initialize is tried at most once per run.
		// The false argument is the test-mode switch.
		if (!AdInited)
		{
			AdInited = true;
			if (Advertisement.isSupported)
			{
                Debug.Log("AdInit");
                Advertisement.Initialize(SlotId, false);
			}
			else
			{
				Debug.Log("Platform not supported");
			}
		}
	}

	public void ShowAd()
    {
        // When the SDK is not initialized, nothing plays and the stored reward and args remain as
        // set.
        if(Advertisement.isInitialized)
        {
            StartCoroutine(WaitForAd());
        }
        else
        {
            Debug.Log("Init failed");
        }
    }

    private System.Collections.IEnumerator WaitForAd()
    {
        // Polls once per frame until the placement is ready, with no time limit.
        while(!Advertisement.IsReady(placementId))
        {
            Debug.Log("Adv not ready");
            yield return null;
        }

        ShowOptions options = new ShowOptions();
        options.resultCallback = HandleShowResult;

        Advertisement.Show(placementId, options);
    }

    private void HandleShowResult(ShowResult result)
    {
		switch (result)
		{
			case ShowResult.Finished:
				Debug.Log("The ad was successfully shown.");
                // A reward of none matches no case, so a finished ad then grants nothing.
                switch (reward)
                {
                    case AdRewardType.goldbonus:
                        GiveGoldBonus();
                        break;
                    case AdRewardType.eventbonus:
                        GiveEventBonus();
                        break;
                    case AdRewardType.eventfuel:
                        RestoreEventFuel();
                        break;
                    case AdRewardType.fuel:
                        Query.instance.SetThirdFuel(null);
                        break;
					case AdRewardType.scanattempt:
                        ((System.Action)args[0])();
						break;
                }
			    reward = AdRewardType.none;
				break;
			case ShowResult.Skipped:
				Debug.Log("The ad was skipped before reaching the end.");
				reward = AdRewardType.none;
				break;
			case ShowResult.Failed:
				reward = AdRewardType.none;
				Debug.LogError("The ad failed to be shown.");
				break;
		}
	}

    public void ShowAd(AdRewardType type, params object[] args)
    {
        // Overwrites the previous payload, so a result that arrives later reads whatever was
        // stored last.
        AdManager.args = args;
        reward = type;
        ShowAd();
    }

    private void ShowInterstitialAd(AdRewardType type)
    {

    }

    private static void GiveEventBonus()
    {
        ActionScreen.Show(Localization.Get("WAIT"), "", "");
        // Takes the id and bonus type from args, and on success hides the waiting screen and runs
        // args[2].
        EventService.Instance.BuyBonus(
            (int)args[0],
            (Cell.BonusType)(int)args[1],
            false,
            null,
            (result) =>
            {
                ActionScreen.Hide();
                ((System.Action)args[2])();
            },
            (errorResult) =>
            {
                ActionScreen.Hide();
                DialogScreen.ShowInfo(Localization.Get(errorResult.ErrorKey));
            },
            null);
    }


    private static void GiveGoldBonus()
    {
        ActionScreen.Show(Localization.Get("WAIT"), "", "");
        instance.GetFreeGold(null,
        (result) =>
        {
            ActionScreen.Hide();
            ((System.Action)args[0])();
        },
        (errorResult) =>
        {
            ActionScreen.Hide();
            DialogScreen.ShowInfo(Localization.Get(errorResult.ErrorKey));
        },
        null);
    }

    private static void RestoreEventFuel()
    {
        ActionScreen.Show(Localization.Get("WAIT"), "", "");
        // On success it only hides the waiting screen.
        EventService.Instance.BuyFuel(
            false, 
            true, 
            null,
            (result) =>
            {
                ActionScreen.Hide();
            },
            (errorResult) =>
            {
                ActionScreen.Hide();
                DialogScreen.ShowInfo(Localization.Get(errorResult.ErrorKey));
            },
             null);
    }

	public void GetFreeGold(System.Action onComplete = null, System.Action<RequestResult> onGet = null, System.Action<RequestResult> onError = null, System.Action<string> onFail = null)
	{
		// Sends an empty dictionary serialized to JSON as the request body.
		System.Collections.Generic.Dictionary<string, string> conData = new System.Collections.Generic.Dictionary<string, string>();
		
		NetworkHelper.SendReceiveData<RequestResult>("GetFreeGold", JsonHelper.ToJson<System.Collections.Generic.Dictionary<string, string>>(conData), (receivedData, serverTime) =>
		                                             {
			// Runs for any reply, before the null check on the received data.
			if(onComplete != null) onComplete();
			if(receivedData != null)
			{
				// Adds 5 gold through the method named WithoutLimits.
				Query.instance.CurrentUser.AddGoldWithoutLimits(5);
				// The counter increase happens only when fewer than three FreeGold ad attempts are
				// recorded. Math.Pow(10, 7) casts to 10000000.
				if(EventService.Instance.GetBonusAdsAttempt(Cell.BonusType.FreeGold) < 3)
				{
					Query.instance.CurrentUser.EventFuelRestoreAttempt += (int)System.Math.Pow(10d, 7d);
				}
				// Fires once, after both changes to the user.
				Query.instance.MoneyChanged();
				if(onGet != null) onGet(receivedData);
			}
		}, onError, null);
	}
}
