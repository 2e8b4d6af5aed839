/*
 * Runs the login screen: Awake restores the last player's name, level, tier and tag from
 * PlayerPrefs and shows which social network was used, and the buttons start a plain, Facebook, VK
 * or OK sign-in. Each social path builds an id such as "fb" plus the user id, then
 * Query.instance.Bundle leads to ProcessLogin. ProcessLogin makes sure DLC bundles and
 * localization are ready before StartLogin sends the request. LoginComplete handles the server
 * reply. playButton is disabled while a sign-in is pending, and ButtonsOnErrorLogin re-enables it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Linq;
using System.Net.Security;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.RegularExpressions;
using com.playGenesis.VkUnityPlugin;
using Facebook;
using Bravadex;
using Tanks;
using UnityEngine;
using Random = UnityEngine.Random;

public class LoginNew : MonoBehaviour
{
	public UIButton playButton;

	public GameObject defaultLoginContainer;
	public GameObject additionalLoginContainer;
	public UIGrid socilBtnsGrid;
	public GameObject btnVk;
	public GameObject btnFb;
	public GameObject btnOk;
	public UILabel labelLoggedWith;

	public UILabel levelLabel;
	public UILabel loginLabel;
	public UILabel newsTitleLabel;
	public UILabel newsTextLabel;
	public UILabel versionLabel;
	public UILabel newsDateLabel;

	public UILabel readMoreLabel;
	public UILabel labelBattleTag;
	public UILabel labelTier;

	public UIScrollView newsScrollView;

	private bool buttonsInited;
	/// <summary>
	/// Remembers which vkapi instance already carries this screen's handlers, so repeated VK clicks
	/// do not subscribe them twice.
	/// </summary>
	private object vkHandlersOwner;

	private void Awake()
	{
		Query.instance.Init(string.Empty, string.Empty, false);
		TouchScreenKeyboard.hideInput = true;
		
		if (!FB.IsInitialized) 
		{
			FB.Init(OnFacebookInitComplete, OnHideUnity);
		}
		else
		{
			FB.ActivateApp();
		}
		
		versionLabel.text = String.Format(Localization.Get("loginMenu.labelVersion"), Heap.version);
		
		string readMoreNewsLink =  Localization.Get("loginMenu.readMoreNewsLink");
		readMoreLabel.gameObject.SetActive(!string.IsNullOrEmpty(readMoreNewsLink));
		
		levelLabel.text = PlayerPrefs.GetString("PlayerLevel", "1");
		loginLabel.text = PlayerPrefs.GetString("PlayerName", "Guest");
		// The saved tier indexes Heap.romanTierSymbols directly and defaults to 1 when nothing was
		// saved.
		labelTier.text = Heap.romanTierSymbols[PlayerPrefs.GetInt("PlayerTier", 1)];
		var battleTag = PlayerPrefs.GetString("PlayerTag", string.Empty);
		labelBattleTag.text = !string.IsNullOrEmpty(battleTag) ? "#" + battleTag : string.Empty;

		var lastLogged = SocialManager.GetSocialTypeByLoginPrefix();
		var fbLogged = lastLogged == SocialManager.SocialType.FB;
		var vkLogged = lastLogged == SocialManager.SocialType.VK;
		var okLogged = lastLogged == SocialManager.SocialType.OK;

		// Only one container is visible: the default one when no FB, VK or OK login prefix was
		// found, otherwise the additional one with the "logged with" label.
		defaultLoginContainer.SetActive(!(fbLogged || vkLogged || okLogged));
		additionalLoginContainer.SetActive(fbLogged || vkLogged || okLogged);
		string networkType = String.Empty;
		if (fbLogged)
		{
			networkType = Localization.Get("loginMenu.labelFacebook");
		}
		else if (vkLogged)
		{
			networkType = Localization.Get("loginMenu.labelVk");
		} 
		else if (okLogged)
		{
			networkType = Localization.Get("loginMenu.labelOk");
		} 
		
		labelLoggedWith.text = String.Format(Localization.Get("loginMenu.labelLogged"), networkType);
		newsDateLabel.text = Heap.newsDate;

		// Removed again in OnDestroy so the ApplicationManager event stops calling this screen
		// once it is gone.
		ApplicationManager.instance.OnDeviceAwake += HandleApplicationManagerOnDeviceAwake;
	}

	void HandleApplicationManagerOnDeviceAwake(bool awakeState)
	{
		if (awakeState)
		{
			ApplicationManager.instance.OnAwakingDevice();
		}
	}

	private void OnDestroy()
	{
		if (ApplicationManager.instance != null)
			ApplicationManager.instance.OnDeviceAwake -= HandleApplicationManagerOnDeviceAwake;
	}

	void Start()
	{
		newsScrollView.ResetPosition();
		QualitySettings.SetQualityLevel(1);
		SoundManager.MusicVolume = 1f;
		SoundManager.PlayLoginMusic();

		ApplicationManager.SetAllowSleep(false);

		// Stops .NET HTTP requests from sending an Expect: 100-continue header and waiting for the
		// server's interim reply.
		ServicePointManager.Expect100Continue = false;
	    btnFb.SetActive(!new List<SystemLanguage> { SystemLanguage.Russian, SystemLanguage.Ukrainian, SystemLanguage.Belarusian }.Contains(Application.systemLanguage));
		btnVk.SetActive(true);
		btnFb.SetActive(true);
		btnOk.SetActive(true);
	    socilBtnsGrid.Reposition();
	}

	void Update()
	{

		if (Input.GetKeyUp(KeyCode.Escape))
		{
			DialogScreen.Show(Localization.Get("EXITGAME"), Localization.Get("ACTION"), Application.Quit);
		}
	}

	#region buttons

	/*
	 * Вход
	 * */

	public void OnBtnClickLogin()
	{

		PopupManager.CloseAll();
		// Social init runs only when no login is stored for this test-device prefix, or when the
		// stored login equals the device hash.
		if(PlayerPrefs.GetString("PlayerLogin" + SuperAdmin.testDevicePrefix,"") == "" || PlayerPrefs.GetString("PlayerLogin" + SuperAdmin.testDevicePrefix) == Query.instance.HashDevice())
		{
			SocialManager.Instance.Init(SocialManager.Instance.GetSocialType());
			SocialManager.Instance.CheckGPLink();
		}

		ActionScreen.Show(Localization.Get("WAIT"), Localization.Get("LOAD"));
		
		// With no arguments, the bundle callback ends in StartLogin with soctype 0.
		Query.instance.Bundle(()=>{ OnLoadBundleInfo(); });
		
	}
	/*
	 * Вход через Фейсбук
	 * */
	
	public void OnBtnClickFb()
	{
		SocialManager.Instance.Init(SocialManager.SocialType.FB);
		PopupManager.CloseAll();
		playButton.isEnabled = false;
		
		if (FB.IsLoggedIn)
		{
			// Any existing Facebook session is logged out before FB.Login asks for the listed
			// permissions.
			FB.Logout();
		}
		ActionScreen.Show(Localization.Get("WAIT"), Localization.Get("LOAD"));

		FB.Login("email,user_friends,public_profile" , FacebookLoginReslt0);
	}
	
	
	/*
	 * Вход через ВКонтакте
	 **/
	public void OnBtnClickVk()
	{
		SocialManager.Instance.Init(SocialManager.SocialType.VK);
		PopupManager.CloseAll();
		playButton.isEnabled = false;
		ActionScreen.Show(Localization.Get("WAIT"), Localization.Get("LOAD"));
		// Reference comparison detects a new vkapi instance, which needs its own LoggedIn and
		// AccessDenied handlers.
		if (!object.ReferenceEquals(vkHandlersOwner, SocialManager.Instance.vkapi))
		{
			vkHandlersOwner = SocialManager.Instance.vkapi;
			SocialManager.Instance.vkapi.LoggedIn += VKLoggedIn;
			// AccessDenied only hides the wait screen and re-enables the play button; its code and
			// description are ignored.
			SocialManager.Instance.vkapi.AccessDenied += (errorcode, error_description) => ButtonsOnErrorLogin();
		}
		SocialManager.Instance.VKLogin();
	}

	/*
	 * Вход через одноклассников
	 * */

	public void OnBtnClickOk()
	{
		PopupManager.CloseAll();
		playButton.isEnabled = false;
		ActionScreen.Show(Localization.Get("WAIT"), Localization.Get("LOAD"));
		SocialManager.Instance.Init(SocialManager.SocialType.OK);
		SocialManager.Instance.OKLogin(success =>
		{
		    if (!success)
		    {
		        ButtonsOnErrorLogin();
		        return;
		    }
            SocialManager.Instance.GetOKUserInfo(okUser =>
		    {
				ActionScreen.Hide();
                string loggedWith = "ok" + okUser.uid;
		        // A null or empty uid leaves the id as just "ok", which is treated as a failed
		        // login.
		        if (loggedWith=="ok") { ButtonsOnErrorLogin(); return; }

                ActionScreen.Show(Localization.Get("WAIT"), Localization.Get("LOAD"));

                Query.instance.Bundle(() => { OnLoadBundleInfo(loggedWith, 1); });   
		    });
		});
	}

	/*
	 * Игры из твиттера
	 * */
	
	public void OnBtnClickTwitter()
	{
		Application.OpenURL(Localization.Get("loginMenu.twitterLink"));
	}

	public void OnBtnClickVersion()
	{
		// On confirmation, clears Unity's asset cache and deletes Static.txt from the data path if
		// it exists.
		DialogScreen.Show("This action will clear your cache, are you sure?", Localization.Get("ACTION"), delegate
		{
			Debug.Log("version click! Ahtung, cache will be destroyed!");
			Caching.CleanCache ();
			string staticPath = Application.dataPath + "/Static.txt";
			if(File.Exists(staticPath))
				File.Delete(staticPath);
		});
	}

	public void OnBtnClickPatrnet()
	{

	}

	public void OnBtnClickCompany()
	{
	}

	public void OnBtnClickReadMore()
	{
		Application.OpenURL(String.Format(Localization.Get("loginMenu.readMoreNewsLink"), Localization.language));
	}

	public void OnBtnClickTermsAndConditions()
	{
		Application.OpenURL(String.Format(Localization.Get("loginMenu.termsAndConditionLink"), Localization.language));
	}


	#endregion

	#region login

	private void ButtonsOnErrorLogin()
	{
		ActionScreen.Hide();
		playButton.isEnabled = true;
	}

	public void FBlink()
	{
		Application.OpenURL(Localization.Get("loginMenu.facebookLink"));
	}
	
	private void StartLogin(String login = null, int soctype = 0, string name = "")
	{
		
		playButton.isEnabled = false;
		bool linkAsk = false;

		//если залогинен был через бота, то здесь мы меняем тогда логин на тот же акк как для соц сети, но без aim и привязки к соц сети
		if(soctype == 0 && (PlayerPrefs.GetString("AutoLink","")!=""))
		{
			soctype=2;//это для бота соц сеть такая
			login=PlayerPrefs.GetString("AutoLink");
		}

		// Request fields: t is the network type, v carries the login only for soctype 1 and w only
		// for soctype 2, nm is the display name and lc the bundle id. Example: VK login "vk123"
		// with soctype 1 gives v = "vk123" and w = "".
		var parameters = new Dictionary<string,object>();
		parameters.Add("t",soctype);
		parameters.Add("v",soctype==1?login:"");
		parameters.Add("w",soctype==2?login:"");
		parameters.Add("nm",name);
	   parameters.Add("lc", SC.BundleId);

		// Soctype 0 logs in straight away. Other types first register the account link through
		// AccountLinked and log in from its callback, with loginCallback set beforehand.
		if (soctype == 0)
		{
		    NetworkUtility.Login(UserType.Email, null, JsonHelper.ToJson(parameters), LoginComplete);
		}
		else
		{
			NetworkUtility.loginCallback = LoginComplete;
			Query.instance.Init(String.Empty, String.Empty, true);
			Query.instance.AccountLinked(soctype, login, name, true, linkAsk, ()=>{StartLoginProcess(JsonHelper.ToJson(parameters), login, soctype);});
		}
	}

	private void StartLoginProcess(String data, String login = null, int soctype = 0) 
	{
		NetworkUtility.Login(UserType.Email, null, data, LoginComplete);
	}

	private void LoginComplete(LoginResult result)
	{
		ButtonsOnErrorLogin();

		// Only unsuccessful results are handled here. "NOUSER" registers a Guest account and
		// routes that reply back into this method, other error text is shown localized, and a
		// failure without error text enters the game.
		if (!result.s)
		{
			if (result.error != null)
			{
				if (result.error == "NOUSER")
				{
					NetworkUtility.RegisterUser(UserType.Email, "Guest", "{}", LoginComplete);
				}
				else
				{
					DialogScreen.ShowInfo(Localization.Get(result.error));
				}
			}
			else
			{
				EnterGame();
			}
		}
	}
	#endregion

	#region VK

	private void VKLoggedIn()
	{
		ActionScreen.Hide();
		if (SocialManager.Instance.vkapi.isUserLoggedIn)
		{
			string loggedWith = "vk" + SocialManager.Instance.GetMyVKid();
			// An empty VK id leaves just "vk", which is treated as a failed login.
			if (loggedWith=="vk") { ButtonsOnErrorLogin(); return; }

			ActionScreen.Show(Localization.Get("WAIT"), Localization.Get("LOAD"));

			Query.instance.Bundle(() => { OnLoadBundleInfo(loggedWith, 1); });
		}
		else
		{
			ButtonsOnErrorLogin();
		}

	}

	#endregion

	#region Facebook
	
	private void FacebookLoginReslt0(FBResult result)
	{
		ActionScreen.Hide();

	    // Without an error and with a non-empty FB.UserId, the first name is fetched next.
	    // Otherwise the dialog shows the SDK error, or the generic password error when there is no
	    // user id.
	    if (String.IsNullOrEmpty(result.Error) && FB.UserId != String.Empty)
		    FB.API("me?fields=first_name", HttpMethod.GET, FacebookLoginReslt);
		else
		    DialogScreen.ShowInfo((FB.UserId != String.Empty) ? result.Error : Localization.Get("ERRPWD"), "FACEBOOK", "Ok", ErrFacebook);
    }

	private void FacebookLoginReslt(FBResult result)
	{
		ButtonsOnErrorLogin();
        string uname = String.Empty;
	    try
        {
            var jsonObject = new JSONObject(result.Text);
            string resultStr = jsonObject.GetField("first_name").str;
            var bytes = Encoding.UTF8.GetBytes(Regex.Unescape(resultStr));
            string firstName = Encoding.UTF8.GetString(bytes);

            if (firstName != null && !firstName.Contains("\\"))
            {
                uname = firstName;
            }
            else
            {
                uname = "";
            }

            // Names over 15 characters are cut to 15, then back to the last space if it sits after
            // index 3. Example: "Alexandria Maria" becomes "Alexandria Mari", then "Alexandria".
            // Only names shortened this way are stored in FBName1.
            if (uname.Length > 15)
            {
                uname = uname.Substring(0, 15);
                int lastSpaceIndex = uname.LastIndexOf(' ');
                if (lastSpaceIndex > 3 && lastSpaceIndex <= 15) uname = uname.Substring(0, lastSpaceIndex);
                PlayerPrefs.SetString("FBName1", uname);
            }
        }
        catch (Exception ex)
        {
            // A parse failure is logged, and login goes on with whatever name was set before the
            // exception.
            Debug.LogException(ex);
        }

		if(String.IsNullOrEmpty(result.Error) && FB.UserId != String.Empty)
		{
			ActionScreen.Show(Localization.Get("WAIT"), Localization.Get("LOAD"));
			Query.instance.Bundle(() => { OnLoadBundleInfo("fb" + FB.UserId, 1, uname); });
		}
		else
		{
			DialogScreen.ShowInfo((FB.UserId != String.Empty) ? result.Error : Localization.Get("ERRPWD"), "FACEBOOK", "Ok", ErrFacebook);
		}
	}
	
	private void OnFacebookInitComplete()
	{
		if (FB.IsInitialized)
		{
			FB.ActivateApp();
		}
		else
		{
			Debug.Log("Failed to Initialize the Facebook SDK");
		}
	}
	
	/// <summary>
	/// Pauses game time while the Facebook UI hides the game and restores normal speed when the
	/// game is shown again.
	/// </summary>
	private void OnHideUnity(bool isGameShown)
	{
		if (!isGameShown)
		{
			Time.timeScale = 0;
		}
		else
		{
			Time.timeScale = 1;
		}
	}

	private void ErrFacebook()
	{
		ButtonsOnErrorLogin();
		
	}
	#endregion
	
	#region Game Center
	
	private void ErrGameCenter()
	{
		DialogScreen.ShowInfo(Localization.Get("ERRPWD"), "GAMECENTER", "Ok");
		ButtonsOnErrorLogin();
	}

	private void EnterGame()
	{
		ActionScreen.Show(Localization.Get("WAIT"), Localization.Get("LOAD"));
		Heap.LoadStartMenu(() => { });
	}
	#endregion

	#region  GooglePlay
	
	private void GameCenterLoginOK()
	{
		GCLogin();
	}
	
	private void GCLogin()
	{
		ActionScreen.Show(Localization.Get("WAIT"), Localization.Get("LOAD"));
		
		// Logs in as soctype 2 with the Game Center player id as the login.
		StartLogin(GameCenterManager.Player.Id, 2);
	}
	
	private void GameCenterLoginFail()
	{
		ErrGameCenter();
		
	}
	
	#endregion

	private void OnLoadBundleInfo(String login = null, int soctype = 0, String name="")
	{
		ProcessLogin(login, soctype, name);
	}
	
	/// <summary>
	/// QA and dev builds see the raw download error; other builds get the localized DLC_ERROR text.
	/// </summary>
	private void OnInternetConnectionProblemes(string error)
	{
		ActionScreen.Hide();
		if (SC.IsQA || SC.IsDev)
		{
			DialogScreen.ShowInfo(String.Format("DLC error:\n{0}", error));
		}
		if (!SC.IsQA && !SC.IsDev)
		{
			DialogScreen.ShowInfo(Localization.Get("DLC_ERROR"));
		}
	}

	private void ProcessLogin(String login = null, int soctype = 0, String name="")
	{
		// Keeps the screen awake through the download and login that follow.
		Screen.sleepTimeout = SleepTimeout.NeverSleep;

		// Three cases end in StartLogin. Not downloaded: full load with a progress screen, then
		// localization and sounds. Downloaded and all bundles cached: localization only.
		// Downloaded but not all cached: reload without a progress screen, then localization and
		// sounds. Only the first case passes OnInternetConnectionProblemes as the error handler.
		Query.instance.InitBundlesForMapInfo(() =>
		{
			if (!DLCManager.instance.IsDownloaded())
			{
				DLCManager.instance.LoadAll(ActionScreen.ShowDownload(), delegate
				{
					PrepareLocalization();
					ActionScreen.Show(Localization.Get("WAIT"), Localization.Get("LOAD"));
					SoundManager.instance.PrepareSounds();
					StartLogin(login, soctype, name);
				}, OnInternetConnectionProblemes);
			}
			else
			{
				ActionScreen.Show(Localization.Get("WAIT"), Localization.Get("LOAD"));
				if (DLCManager.instance.IsAllBundlesCached())
				{
					PrepareLocalization();
					StartLogin(login, soctype, name);
				}
				else
				{
					DLCManager.instance.LoadAll(null, delegate
					{
						PrepareLocalization();
						SoundManager.instance.PrepareSounds();
						StartLogin(login, soctype, name);
					});
				}
			}
		});
	}
	
	/// <summary>
	/// Outside dev builds, loads the language file named by the Language preference from DLC data
	/// and keeps the current strings if it is missing. Hints are initialised in both cases.
	/// </summary>
	private static void PrepareLocalization()
	{
		if (!Heap.isDev)
		{
			TextAsset textAsset = DLCManager.GetData<TextAsset>(PlayerPrefs.GetString("Language"));
			if (textAsset != null)
			{
				Localization.Load(textAsset);
			}
		}

		HintService.Instance.Init();
	}
}
