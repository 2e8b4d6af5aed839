/*
 * Sets up the persistent application object: it keeps a static instance, survives scene loads,
 * caps the frame rate at 30 and creates the Google Play manager. Outside the editor it sets up a
 * logger and collects distinct error and exception messages. When Google Play connects,
 * OnAwakingDevice starts analytics and may fetch chat history, and pausing stops the session. It
 * also sends logs to the server, shows a log overlay in dev builds and opens a prefilled support
 * email with device details.
 */
using System.Collections.Generic;
using System.IO;
using System.Text;
using UnityEngine;
using Tanks;

public class ApplicationManager : MonoBehaviour
{
    /// <summary>
    /// Holds each distinct Error or Exception message once; entries are never removed here.
    /// </summary>
    static List<string> errorsList = new List<string>();              // List of exceptions and errors

    private const string MailAddressTo = "support@game-support.example";
    private const string MailSubject = "Issue";
    public static ApplicationManager instance;
    /// <summary>
    /// Static, and null in the editor, where Init skips creating it; OnGUI returns there before
    /// reading it.
    /// </summary>
    static Logger logger;
    Vector3 scrollPosition = Vector3.zero;

    public delegate void OnDeviceAwakeDelegate(bool awakeState);
    public event OnDeviceAwakeDelegate OnDeviceAwake;

    void Awake()
    {
        instance = this;
        DontDestroyOnLoad(gameObject);

        // Init runs before the Google Play manager is created, so the log callback is in place for
        // that manager's messages.
        Init();

        Application.targetFrameRate = 30;

        AndroidGPManager.instance.Init();

        AndroidNativeUtility.onLowMemory += OnReceiveMemoryWarning;
    }

    void Init()
    {
        CheckAndClearLog();

        if (!Application.isEditor)
        {
            logger = new Logger();

            logger.Init(GetLogFilePath());

            Application.RegisterLogCallback(HandleLog);

            logger.Append(System.DateTime.UtcNow.ToLongDateString());
        }
    }

    void OnApplicationPause(bool pauseStatus)
    {
        // Only pausing with a loaded client stops analytics and queues push events; resuming does
        // nothing here, and StartSession is called only from OnAwakingDevice.
        if (pauseStatus && Query.instance.ClientLoaded)
        {
            AnaliticsManager.StopSession();            
            Push.GetEventsForPush();
        }
    }

    public void OnAwakingDevice()
    {
        Debug.Log("Device Awaked!");
        ActionScreen.Hide();

        AnaliticsManager.StartSession();
        if ((Application.loadedLevelName == "MainScene") && !ChatManager.Instance.IsConnected())
        {
            // Remove(0, 1) drops the first character of the global channel name, so #global
            // becomes global; the clan ID is the second channel.
            ChatManager.Instance.GetChatHistory(new string[] { ChatManager.GetGlobalChannel().Remove(0, 1), Query.instance.CurrentUser.clan_id.ToString() });
        }
    }

    void OnGUI()
    {
        if (!Heap.isDev || Application.isEditor)
        {
            return;
        }

        if (!SuperAdmin.show_log)
        {
            return;
        }

        // Pushes the 100-pixel-high scroll view down to 85% of the screen height, so a
        // 1920-pixel-high screen leaves 1632 pixels of space.
        GUILayout.Space((float)(Screen.height*0.85));

        scrollPosition = GUILayout.BeginScrollView(scrollPosition, false, true, GUILayout.Width((float)Screen.width), GUILayout.Height(100));

        GUILayout.Label(logger.buffer);

        GUILayout.EndScrollView();
    }

    void CloseLog()
    {
        if (logger != null)
        {
            logger.Dispose();
        }
    }

    void CheckAndClearLog()
    {
    }

    void OnApplicationQuit()
    {
        CloseLog();
    }

    public static void SetAllowSleep(bool allow, int? sleepTimeOut = null)
    {
        Debug.Log("SetAllowSleep:"+allow+", scene:"+Application.loadedLevelName);
        // Allowing with no timeout uses the system setting, allowing with 60 sets 60 seconds, and
        // disallowing means never sleep whatever timeout is passed.
        Screen.sleepTimeout = allow ? (sleepTimeOut.HasValue ? sleepTimeOut.Value : SleepTimeout.SystemSetting) : SleepTimeout.NeverSleep;
    }


    public static string GetFilePath()
    {
        string filePath = "/";

        return filePath;
    }

    private string GetLogFilePath()
    {
        // Since GetFilePath returns /, the log path is /Log.txt.
        return GetFilePath() + "Log.txt";
    }

    void HandleLog(string logString, string stackTrace, LogType type)
    {
        switch (type)
        {
            case LogType.Error:
                // Error and Exception share the same deduplicated list; warnings, asserts and
                // plain logs are ignored.
                if (!errorsList.Contains(logString))
                {
                    errorsList.Add(logString);
                }
                break;
            case LogType.Exception:
                if (!errorsList.Contains(logString))
                {
                    errorsList.Add(logString);
                }
                break;
        }
    }

    public void SendLogsToServer(
       string data, 
       System.Action onComplete = null, 
       System.Action<RequestResult> onGet = null,
       System.Action<RequestResult> onError = null,
       System.Action<string> onFail = null)
    {
        Dictionary<string, string> hash = new Dictionary<string, string>();

        hash.Add("s", "" + data);

        NetworkHelper.SendReceiveData<RequestResult>("SaveUserLogs", JsonHelper.ToJson(hash),
           delegate(RequestResult receivedData, string str)
           {
               // onComplete fires on every success callback, even when the data is null. onGet
               // fires only for non-null data, and onError is passed straight to the request.
               if (onComplete != null)
               {
                   onComplete();

               }

               if (receivedData != null)
               {
                   if (onGet != null)
                       onGet(receivedData);
               }
           }, onError);
    }

    void OnMailSuccess()
    {
        Debug.Log("Test success");
    }

    void OnMailFail()
    {
        Debug.Log("Test fail");
    }

    public void SendReport()
    {
        StringBuilder emailString = new StringBuilder();

        emailString.AppendLine("Name: " + Query.instance.CurrentUser.name);
        emailString.AppendLine("Tag: #" + TriHex.GetCode(Query.instance.CurrentUser.id));
        emailString.AppendLine("Version: " + Heap.version);
        emailString.AppendLine("Device: " + SystemInfo.deviceModel);
        emailString.AppendLine("OS:" + SystemInfo.operatingSystem);
        emailString.AppendLine("RAM: " + SystemInfo.systemMemorySize);
        emailString.AppendLine("Language: " + Application.systemLanguage);
        emailString.AppendLine("Screen: " + Screen.width + 'x' + Screen.height);

        if (File.Exists(GetLogFilePath()))
        {
            // The logger is closed before the mail app opens and reopened by Init afterward, both
            // only when the log file exists.
            CloseLog();
        }

        // EscapeURL encodes spaces as +, which mailto bodies would show literally, so they are
        // rewritten as %20.
        string emailURL = string.Format("mailto:{0}?subject={1}&body={2}", MailAddressTo, WWW.EscapeURL(MailSubject), WWW.EscapeURL(emailString.ToString()).Replace("+", "%20"));
        
        Application.OpenURL(emailURL);

        if (File.Exists(GetLogFilePath()))
        {
            Init();
        }
    }

    private void OnReceiveMemoryWarning()
    {
        Debug.Log("Low memory warning!");
        Resources.UnloadUnusedAssets();
    }

    class Logger
    {
        public StreamWriter streamWriter;
        public string buffer;
        string lastEvent;

        public void Init(string path)
        {
        }

        public void Append(string data)
        {
        }

        public void Dispose()
        {
        }
    }
}
