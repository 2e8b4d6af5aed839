/*
 * Starts the app: it picks HD or SD atlases by device memory, waits two seconds, keeps the screen
 * awake, then chooses and loads a localization language. It then initializes Query, whose callback
 * fetches the bundle list, may download a locale bundle, downloads any bundles flagged for app
 * start behind a wait screen, and finally opens the login menu. On the first run it also asks
 * SocialManager whether the user came from OK and stores the answer in PlayerPrefs.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Tanks;

public class GamePreload : MonoBehaviour
{
	public UITexture logo;

	public List<UIAtlas> atlasReferences;
	public List<UIAtlas> hdAtlases;
	public List<UIAtlas> sdAtlases;

    public Dictionary<string, string> LangDictionary = new Dictionary<string, string>()
    {
        { "Russian", "RU" },
        { "English", "EN" },
        { "Spanish", "ES" },
        { "German", "DE" }
    };

	IEnumerator Start()
	{
        Debug.Log(SC.Version);

		InitAtlasReferences();

		yield return new WaitForSeconds(2);

		Debug.Log(Application.systemLanguage.ToString());
        Screen.sleepTimeout = SleepTimeout.NeverSleep;

        string lang = PlayerPrefs.GetString("Language");
        if (string.IsNullOrEmpty(lang))
        {
            // A system language missing from the map leaves lang null, which the next check
            // replaces with the first supported language; French, for example, falls through to
            // supportedLanguages[0].
            LangDictionary.TryGetValue(Application.systemLanguage.ToString(), out lang);
        }
        if (!SupportedLanguages.supportedLanguages.Contains(lang))
        {
            lang = SupportedLanguages.supportedLanguages[0];
        }
        Localization.language = lang;

        Localization.Load(Resources.Load<TextAsset>(lang));

		InitQuery();

        // The key is written only inside the nested callbacks, so the check runs again on later
        // launches until those callbacks have fired.
        if (!PlayerPrefs.HasKey("isOkUser"))
        {
            SocialManager.OkInit(b =>
            {
                SocialManager.IsUserFromOk(isOkUser =>
                {
                    Debug.Log("Is OKuser? " + isOkUser);
                    PlayerPrefs.SetInt("isOkUser", isOkUser ? 1 : 0);
                });
            });
        }
	}

	void InitQuery()
	{
		Query.instance.Init(string.Empty, string.Empty, false, LoadBundleAndLocale);
	}

	void InitAtlasReferences()
	{
		// systemMemorySize is in megabytes, and exactly 512 counts as a low-end device.
		bool isHighDevice = SystemInfo.systemMemorySize > 512;

		Debug.Log("Atlases references replacement:isHighDevice=" + isHighDevice);

		// The three lists are parallel by index, so hdAtlases and sdAtlases need at least as many
		// entries as atlasReferences.
		for (int i = 0; i < atlasReferences.Count; i++)
            atlasReferences[i].replacement = !isHighDevice ? sdAtlases[i] : hdAtlases[i];
	}

	void LoadBundleAndLocale()
	{
		Query.instance.Bundle(() =>
		{
			// The locale bundle is fetched only outside dev mode and when the network is
			// reachable; otherwise the locale loaded from Resources stays in use.
			if (IsLoadOnProd())
			{
				BundleInfo data = Query.instance.BundleInfo.Find(bundleInfo => bundleInfo.name.Contains("assetbundle_locale"));

				if(data != null)
				{
					DLCManager.instance.AddSingle(new DLCManager.Request(DLCManager.FormatUrl(data.url), data.version, www => 
					{
						if (string.IsNullOrEmpty(www.error))
	                    {
	                        Localization.Load(www.assetBundle.Load(Localization.language) as TextAsset);
							Query.instance.BundleInfo.Remove(data);
						}
					}, null, true));
				}
			}
			
			List<BundleInfo> downloadBundles = Query.instance.BundleInfo.FindAll(bundleInfo => bundleInfo.IsLoadOnAppStart());
			if(downloadBundles.Count > 0)
			{
				ActionScreen.Show(Localization.Get("WAIT"), Localization.Get("LOAD"), string.Empty);
				// The menu opens whether the batch download completes or its failure callback
				// fires, so the app is never left on the wait screen.
				DLCManager.instance.LoadAll(null, () =>
				{
					ActionScreen.Hide();
					LoadMenu();
				}
				, a =>
				{
					ActionScreen.Hide();
					LoadMenu();
				}
				, downloadBundles);
			}
			else
			{
				LoadMenu();
			}
		}, () =>
		{
			// The second callback also opens the menu, so startup goes on without the bundle list.
			LoadMenu();
		});
	}

	bool IsLoadOnProd()
	{
		if (Heap.isDev || Application.internetReachability == NetworkReachability.NotReachable)
			return false;

		return true;
	}

	void LoadMenu()
	{
        AnaliticsManager.AppStart();
	    Heap.DefaultLoadLoginMenu();
	}
}
