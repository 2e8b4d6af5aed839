/*
 * Keeps one persistent Google Play component that connects on startup, reacts to the connection
 * result and submits leaderboard scores. The instance getter finds or creates the component. Its
 * Awake subscribes to connection results and disconnects, and Start then connects, so each
 * lifetime begins with a fresh connection attempt. A successful connection hands control to
 * ApplicationManager.OnAwakingDevice and may flag that account linking is needed. The score
 * methods look up a leaderboard through GooglePlayManager first and submit nothing when
 * GetLeaderBoard returns null.
 */
using Tanks;
using UnityEngine;
using UnionAssets.FLE;
using SA.Common.Pattern;

public class AndroidGPManager : MonoBehaviour {

    /// <summary>
    /// Each member name maps to a consecutive value from 1 through 43, with None as 0.
    /// </summary>
    enum ReferenceID
    {
        None = 0,
        CgkIi77s57QLEAIQAg = 1,
        CgkIi77s57QLEAIQAw = 2,
        CgkIi77s57QLEAIQBA = 3,
        CgkIi77s57QLEAIQBQ = 4,
        CgkIi77s57QLEAIQBg = 5,
        CgkIi77s57QLEAIQBw = 6,
        CgkIi77s57QLEAIQCA = 7,
        CgkIi77s57QLEAIQCQ = 8,
        CgkIi77s57QLEAIQCg = 9,
        CgkIi77s57QLEAIQCw = 10,
        CgkIi77s57QLEAIQDA = 11,
        CgkIi77s57QLEAIQDQ = 12,
        CgkIi77s57QLEAIQDg = 13,
        CgkIi77s57QLEAIQDw = 14,
        CgkIi77s57QLEAIQEA = 15,
        CgkIi77s57QLEAIQEQ = 16,
        CgkIi77s57QLEAIQEg = 17,
        CgkIi77s57QLEAIQEw = 18,
        CgkIi77s57QLEAIQFA = 19,
        CgkIi77s57QLEAIQFQ = 20,
        CgkIi77s57QLEAIQFg = 21,
        CgkIi77s57QLEAIQFw = 22,
        CgkIi77s57QLEAIQGA = 23,
        CgkIi77s57QLEAIQGQ = 24,
        CgkIi77s57QLEAIQGg = 25,
        CgkIi77s57QLEAIQGw = 26,
        CgkIi77s57QLEAIQHA = 27,
        CgkIi77s57QLEAIQHQ = 28,
        CgkIi77s57QLEAIQHg = 29,
        CgkIi77s57QLEAIQHw = 30,
        CgkIi77s57QLEAIQIA = 31,
        CgkIi77s57QLEAIQIQ = 32,
        CgkIi77s57QLEAIQIg = 33,
        CgkIi77s57QLEAIQIw = 34,
        CgkIi77s57QLEAIQJA = 35,
        CgkIi77s57QLEAIQJQ = 36,
        CgkIi77s57QLEAIQJg = 37,
        CgkIi77s57QLEAIQJw = 38,
        CgkIi77s57QLEAIQKA = 39,
        CgkIi77s57QLEAIQKQ = 40,
        CgkIi77s57QLEAIQKg = 41,
        CgkIi77s57QLEAIQKw = 42,
        CgkIi77s57QLEAIQLA = 43,
    }

    /// <summary>
    /// Only the ID constants, not the name constants, are passed to GetLeaderBoard and
    /// SubmitScoreById in this class.
    /// </summary>
    public const string GP_LEADERBOARD_NAME_POWER = "leaderboard_the_most_powerful_squad";
    public const string GP_LEADERBOARD_ID_POWER = "YOUR_POWER_LEADERBOARD_ID";
    public const string GP_LEADERBOARD_NAME_ARENA = "leaderboard_arena_boss";
    public const string GP_LEADERBOARD_ID_ARENA = "YOUR_ARENA_LEADERBOARD_ID";

    /// <summary>
    /// The singleton instance of AndroidGPManager.
    /// </summary>
    private static AndroidGPManager mInstance = null;

    /// <summary>
    /// Set to true only by a successful achievements-loaded result; nothing in this class resets
    /// it.
    /// </summary>
    private bool achievementsLoaded = false;

    /// <summary>
    /// Gets the singleton instance.
    /// </summary>
    public static AndroidGPManager instance
    {
        get
        {
            // Lookup order is the cached field, then any AndroidGPManager already in the loaded
            // scenes, then a new one on its own GameObject.
            if (mInstance == null)
            {
                mInstance = FindObjectOfType(typeof(AndroidGPManager)) as AndroidGPManager;
                if (mInstance == null)
                {
                    // No AndroidGPManager, we create one
                    GameObject socialManagerGO = new GameObject("_AndroidGPManager");
                    // The new object survives scene loads, so later calls hit the cached instance
                    // instead of creating duplicates.
                    DontDestroyOnLoad(socialManagerGO);
                    // AddComponent runs Awake immediately, so the connection handler is subscribed
                    // before the instance is returned.
                    mInstance = socialManagerGO.AddComponent<AndroidGPManager>();
                }
            }

            return mInstance;
        }
    }

    /// <summary>
    /// Has no body; calling it through instance is what forces the getter to find or create the
    /// component.
    /// </summary>
    public void Init()
    {
    }

    void Awake()
    {
        // Subscribing here, before Start calls Connect, makes sure the result of that connection
        // reaches the handler.
        GooglePlayConnection.ActionConnectionResultReceived += ActionConnectionResultReceived;

        GooglePlayConnection.Instance.Disconnect();
    }


    void OnDestroy()
    {
        // The unsubscribe is skipped once the GooglePlayManager singleton has been torn down.
        if (!Singleton<GooglePlayManager>.IsDestroyed)
        {
            GooglePlayConnection.ActionConnectionResultReceived -= ActionConnectionResultReceived;
        }

        if (!Singleton<GoogleCloudMessageService>.IsDestroyed)
        {
        }
    }


    void Start()
    {
        GooglePlayConnection.Instance.Connect();
    }

    public void UpRatingLeaderBoard(long score)
    {
        GPLeaderBoard bareLeader = GooglePlayManager.Instance.GetLeaderBoard(GP_LEADERBOARD_ID_ARENA);//arena_boss
        if (bareLeader != null)
        {
            // Adds the delta to the player's all-time friends-collection score, so a stored 120
            // plus a score of 30 submits 150; the submitted value is a total, not an increment.
            long correction = bareLeader.GetCurrentPlayerScore(GPBoardTimeSpan.ALL_TIME, GPCollectionType.FRIENDS).score + score;
            GooglePlayManager.Instance.SubmitScoreById(GP_LEADERBOARD_ID_ARENA, correction);
        }
    }

    public void SubmitNewPower()
    {
        // Total power comes from Query and is submitted as the score only when the power
        // leaderboard is found.
        int totalPower = Query.instance.TotalPower();

        GPLeaderBoard leaderBoard = GooglePlayManager.Instance.GetLeaderBoard(GP_LEADERBOARD_ID_POWER); //the_most_powerful_squad

        if (leaderBoard != null)
        {
            GooglePlayManager.Instance.SubmitScoreById(GP_LEADERBOARD_ID_POWER, totalPower);
        }
    }

    public void IncrementAchievement(iOSGCManager.Achievements achieve, int numsteps)
    {
    }

    public int GetAchievementProgress(iOSGCManager.Achievements achieve)
    {
        // Returns 0 for every achievement.
        return 0;
    }

    void LoadLeaderBoard()
    {
        
    }

    private void OnLeaderBoardsLoaded(CEvent e)
    {
    }

    private void ActionConnectionResultReceived(GooglePlayConnectionResult result)
    {
        if (result.IsSuccess)
        {
            Debug.Log("Connected!");

            if (Heap.isDev)
            {
                AN_PoupsProxy.showMessage("Connected!", string.Empty, AndroidDialogTheme.DEFAULT);
            }

            // Starts the analytics session and may fetch chat history through ApplicationManager.
            ApplicationManager.instance.OnAwakingDevice();

            // An empty or missing PlayerTWID preference sets GPNeedLink; an existing value leaves
            // the flag as it was.
            if (string.IsNullOrEmpty(PlayerPrefs.GetString("PlayerTWID", string.Empty)))
            {
                Heap.GPNeedLink = true;
            }
        }
        else
        {
            Debug.Log("Connection failed with code: " + result.code.ToString());
        }
    }

    void loadAchievements()
    {

    }

    void OnAchievementsLoaded(CEvent e)
    {
        GooglePlayResult res = e.data as GooglePlayResult;

        if (res.IsSucceeded)
        {
            achievementsLoaded = true;
        }
    }

    void OnAchievementUpdated(CEvent e)
    {
        
    }
    
    void OnScoreSubmited(CEvent e)
    {
        GooglePlayResult res = e.data as GooglePlayResult;

        GPLeaderBoard bareleader = GooglePlayManager.Instance.GetLeaderBoard(GP_LEADERBOARD_ID_ARENA);
        // BPR stays 0 when the arena leaderboard is not found.
        long BPR = 0;

        if (bareleader != null)
        {
            BPR = bareleader.GetCurrentPlayerScore(GPBoardTimeSpan.ALL_TIME, GPCollectionType.FRIENDS).score;
        }

    }
    
    void OnRegFailed()
    {
        // Outside the editor, error-level messages like this one are also added to
        // ApplicationManager's deduplicated errors list.
        Debug.LogError("Reg Failed");
    }
    
    void OnNotificationIdLoaded(int notificationid)
    {

    }
    
    void OnRegstred()
    {
        GoogleCloudMessageService cloud = GoogleCloudMessageService.Instance;
        // Logged at error level, so outside the editor the registration ID is also captured by
        // ApplicationManager's error collection.
        Debug.LogError(cloud.registrationId);
    }
    
    void OnMessageLoaded()
    {
       
    }
}
