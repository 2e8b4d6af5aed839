/*
 * Downloads, caches and unloads Unity asset bundles through one shared component, and lets callers
 * fetch individual assets by name. LoadForMap and LoadAbsent narrow the bundle list and pass it to
 * LoadAll, which queues one Request per bundle and calls Execute. The Download coroutine then
 * drains the queue one request at a time. Each completion handler stores the loaded bundle in the
 * static data map and records every asset name listed in the bundle's text main asset in
 * assetsList. GetData resolves an asset name to its bundle through assetsList, then looks the
 * bundle up in data. Both maps are static, so they outlive the component instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.ServerTypes;
using UnityEngine;
using System.Collections;

public class DLCManager : MonoBehaviour, IDisposable {

	public delegate void OnDownloadComplete ( WWW www );

	public delegate void OnDownloadProgress ( string url, float progress, int size );

	/// <summary>
	/// Backing field for the instance property; stays null until the first lookup.
	/// </summary>
	private static DLCManager mInstance;

	/// <summary>
	/// True while the Download coroutine is draining the queue; Execute and AddSingle rely on it to
	/// avoid a second coroutine or a duplicate request.
	/// </summary>
	private bool isDownloading;
	private Queue<Request> requests;
	/// <summary>
	/// The request currently downloading; FixedUpdate reads it to report progress.
	/// </summary>
	private Request request;
	private WWW www;
	/// <summary>
	/// Loaded bundles keyed by FormatUrl(url), which returns the url unchanged.
	/// </summary>
	private static Dictionary<string, AssetBundleRef> data = new Dictionary<string, AssetBundleRef> ();

	//<asset name, asset bundle url>
	private static Dictionary<string, string> assetsList = new Dictionary<string, string> ();

	public Action OnFinish { get; set; }

	public Action<string> OnFail { get; set; }

	/// <summary>
	/// Lazy singleton: it returns the cached field, else an existing component found in the scene,
	/// else a new "_DLCManager" object kept across scene loads.
	/// </summary>
	public static DLCManager instance
	{
		get
		{
			if ( null != mInstance )
			{
				return mInstance;
			}

			mInstance = FindObjectOfType( typeof ( DLCManager ) ) as DLCManager;
			if ( null != mInstance )
			{
				return mInstance;
			}

			GameObject infoObj = new GameObject( "_DLCManager" );
			mInstance = infoObj.AddComponent<DLCManager>();

			DontDestroyOnLoad( infoObj );

			return mInstance;
		}
	}


    /// <summary>
    /// Unloads every bundle together with its loaded objects, forgets all asset names and empties
    /// Unity's disk cache, so the next load downloads again.
    /// </summary>
    public void Reset()
    {
        UnloadAll();
        assetsList.Clear();
        Caching.CleanCache();
    }

    void Awake()
    {
        requests = new Queue<Request>();
    }

	public bool HasCachedBundles()
	{
		return (data.Count > 0);
	}

	public bool IsAllBundlesCached()
	{
        // Compares counts only: 3 loaded bundles against 3 bundle infos counts as all cached,
        // whichever bundles they are.
        return data.Keys.Count >= Query.instance.BundleInfo.Count;
	}

    /// <summary>
    /// Checks Unity's disk cache for each url and version pair rather than the in-memory map; an
    /// empty or null list gives false.
    /// </summary>
    public bool IsDownloaded()
    {
        List<Tanks.BundleInfo> bundleInfos = Query.instance.BundleInfo;
        if (bundleInfos == null|| bundleInfos.Count == 0)
            return false;

        foreach (var bundleInfo in bundleInfos)
        {
            if(!Caching.IsVersionCached(FormatUrl(bundleInfo.url), bundleInfo.version))
            {
                return false;
            }
        }

        return true;
    }

	public void LoadForMap(string map, ActionScreen downloadingMenu = null, Action onFinish = null,
						   Action<string> onFail = null)
	{
		List<BundlesForMapInfo> bundlesForMapInfo = Query.instance.GetBundleForMapInfo();
		List<string> bundlesName = null;
		foreach (var bfmi in bundlesForMapInfo)
		{
			// Stops at the first entry that returns true; its out value supplies the names of the
			// bundles to load.
			if (bfmi.GetBundlesIfForMap(map, out bundlesName))
				break;
		}

		// With no name list there is nothing to fetch for this map, so success is reported at
		// once.
		if (bundlesName == null)
		{
			if (onFinish != null)
				onFinish();

			return;
		}

		var bundles = Query.instance.BundleInfo;
		var filteredBundles = bundles.Where(bundleInfo => bundlesName.Contains(bundleInfo.name)).ToList();

		LoadAbsent(downloadingMenu, onFinish, onFail, filteredBundles);
	}

	/// <summary>
	/// Skips bundles already held in memory (the data map), not ones merely present in the disk
	/// cache; a null list does nothing and raises no callback.
	/// </summary>
	public void LoadAbsent(ActionScreen downloadingMenu = null, Action onFinish = null,
						   Action<string> onFail = null, List<Tanks.BundleInfo> bundles = null)
	{
		if (bundles == null)
			return;

		List<Tanks.BundleInfo> bundlesToLoad = new List<Tanks.BundleInfo>();
		foreach (var bundleInfo in bundles)
		{
			if (IsCachedAssetBundle(bundleInfo.url))
				continue;
			
			bundlesToLoad.Add(bundleInfo);
		}

		LoadAll(downloadingMenu, onFinish, onFail, bundlesToLoad);
	}

	public void LoadAll(ActionScreen downloadingMenu = null, Action onFinish = null,
						Action<string> onFail = null, List<Tanks.BundleInfo> bundles = null)
	{
		// The callbacks are stored on the singleton, whose coroutine raises OnFinish after the
		// last request.
		var _instance = DLCManager.instance;
		_instance.OnFinish = onFinish;
		_instance.OnFail = onFail;

		// Captured by every closure below, it counts completed downloads for the progress display.
		int currentBundleIndex = 0;
		List<Tanks.BundleInfo> bundleInfos;

		if (bundles == null)
		{
			// Without an explicit list, only bundles flagged for loading at login are fetched.
			bundleInfos = Query.instance.BundleInfo ?? new List<Tanks.BundleInfo>();
			bundleInfos = bundleInfos.Where(bundleInfo => bundleInfo.IsLoadOnLogin()).ToList();
		}
		else
		{
			bundleInfos = bundles;
		}

		if (downloadingMenu != null)
			downloadingMenu.UpdateState(0, currentBundleIndex, bundleInfos.Count, CurrentSize);

		foreach (var bundleInfo in bundleInfos)
		{
			var keyName = FormatUrl(bundleInfo.url);
			var version = bundleInfo.version;
			var downloadUrl = bundleInfo.url;
			AddSingle(new Request(keyName, bundleInfo.version,
								  onDownloadComplete: www =>
								  {
									  // download error
									  if (!string.IsNullOrEmpty(www.error))
									  {
										  if (OnFail != null)
										  {
											  OnFail(www.error);
										  }

										  // Dispose stops this component's coroutines and clears
										  // the queue, so the remaining bundles are not fetched
										  // and OnFinish is not raised.
										  Dispose();
										  return;
									  }

									  currentBundleIndex++;

									  // download success
									  AssetBundleRef assetBundleRef = new AssetBundleRef(keyName, version, www.assetBundle);

									  TextAsset textAsset = www.assetBundle.mainAsset as TextAsset;
									  if (textAsset != null)
									  {
										  var names = textAsset.text.Split('\n');
										  foreach (var name in names)
										  {
											  if (String.IsNullOrEmpty(name))
												  continue;
											  
											  // Drops the extension: "Tank.prefab" becomes "Tank"
											  // and "a.b.c" becomes "a.b", while ".cfg" (dot at
											  // index 0) stays whole.
											  var pos = name.LastIndexOf(".");
											  var innerName = pos <= 0 ? name : name.Substring(0, pos);

											  string val;
											  // A name listed by several bundles maps to whichever
											  // bundle finished last.
											  if (assetsList.TryGetValue(innerName, out val))
											  {
												  assetsList[innerName] = downloadUrl;
											  }
											  else
											  {
												  assetsList.Add(innerName, downloadUrl);
											  }
										  }
									  }

									  if (assetsList == null)
									  {
										  Caching.CleanCache();
									  }

									  // a later login loads the login's bundles again: the new copy replaces the one kept
									  data[keyName] = assetBundleRef;

									  if (downloadingMenu != null)
										  downloadingMenu.UpdateState(1, currentBundleIndex, bundleInfos.Count, CurrentSize);
								  },

								  onDownloadProgress: (url, progress, size) =>
								  {
									  if (downloadingMenu != null)
										  downloadingMenu.UpdateState(progress, currentBundleIndex, bundleInfos.Count,
																	  CurrentSize);
								  },

								  cache: true
					  	));
		}

		_instance.Execute();
	}

	/// <summary>
	/// retrive cached asset
	/// </summary>
	/// <typeparam name="T">cached type</typeparam>
	/// <param name="key">assetName to load asset</param>
	/// <returns>if not exist return null</returns>
	public static T GetData<T> ( string key ) where T : class
	{
		// Resolves name to bundle url through assetsList, then url to the loaded bundle; it
		// returns null if either step fails or the bundle holds no asset of type T.
		if ( string.IsNullOrEmpty ( key ) )
		{
			return null;
		}

		string url;
		if ( assetsList.TryGetValue ( key, out url ) )
		{
			AssetBundle assetBundle = GetAssetBundle ( url );
			if ( assetBundle == null )
			{
				return null;
			}

			var asset = assetBundle.Load ( key, typeof ( T ) ) as T;
			if (asset == null)
			{
				Debug.Log("Data not found:" + typeof(T));
			}
			return asset;
		}
		return null;
	}

	public static bool IsCachedAssetBundle(string url)
	{
		return GetAssetBundle(url) != null;
	}

	private static AssetBundle GetAssetBundle ( string url )
	{
		string keyName = FormatUrl ( url );

		AssetBundleRef assetBundleRef;
		if ( data.TryGetValue ( keyName, out assetBundleRef ) )
		{
			return assetBundleRef.AssetBundleData;
		}

		return null;
	}

	private class AssetBundleRef
	{
		public AssetBundleRef ( string url, int version, AssetBundle assetBundle )
		{
			Url = url;
			Version = version;
			AssetBundleData = assetBundle;
		}

		public AssetBundle AssetBundleData { get; set; }
		public int Version { get; private set; }
		public string Url { get; private set; }
	}

	public class Request
	{
		public Request ( string url, int version, OnDownloadComplete onDownloadComplete = null,
			OnDownloadProgress onDownloadProgress = null, bool cache = true )
		{
			Url = url;
			Version = version;
			OnDownloadComplete = onDownloadComplete;
			OnDownloadProgress = onDownloadProgress;
			Cache = cache;
		}

		public string Url { get; private set; }
		public int Version { get; private set; }
		public bool Cache { get; private set; }
		public OnDownloadComplete OnDownloadComplete { get; private set; }
		public OnDownloadProgress OnDownloadProgress { get; private set; }
		public WWW Create()
		{
            // With caching on, the url and version pair is looked up in Unity's disk cache first;
            // raising the version forces a fresh download.
            return Cache ? WWW.LoadFromCacheOrDownload(Url, Version) : new WWW(Url);
		}
	}

	/// <summary>
	/// When allObjects is true, assets already loaded from the bundle are destroyed too; the entry
	/// is removed, so GetData returns null for its assets.
	/// </summary>
	public static void Unload ( string url, bool allObjects )
	{
		string keyName = FormatUrl ( url );

		AssetBundleRef assetBundleRef;
		if ( data.TryGetValue ( keyName, out assetBundleRef ) )
		{
			assetBundleRef.AssetBundleData.Unload ( allObjects );
			assetBundleRef.AssetBundleData = null;
			data.Remove( keyName );
		}
	}

	public static void UnloadAtlas( string name = "" )
	{
        Debug.Log("test");
		AssetBundleRef assetBundleRef;
		// An empty name falls back to a fixed default bundle key.
		string keyName = string.IsNullOrEmpty ( name ) ? "http://tanks.tallaria.com/dev_assets/assetbundle_atlas.web.eot" : FormatUrl ( name );
		data.TryGetValue ( keyName, out assetBundleRef );
		if (assetBundleRef == null)
			return;

		// Passing false frees the bundle but keeps assets already loaded from it alive.
		assetBundleRef.AssetBundleData.Unload(false);
		assetBundleRef.AssetBundleData = null;
		data.Remove( keyName );
	}

	public static void UnloadAll ()
	{
		foreach ( var kvp in data )
		{
			kvp.Value.AssetBundleData.Unload ( true );
		}

		data.Clear ();
	}

	public static string FormatUrl ( string url )
	{
		return url;
	}

	public float CurrentProgress
	{
		get
		{
			return ( null == www ) ? 0f : www.progress;
		}
	}

	public int CurrentSize
	{
		get { return 0; }
	}

	public void Add ( Request req )
	{
		requests.Enqueue ( req );
	}

	/// <summary>
	/// Ignores a request whose url is already queued or is downloading right now.
	/// </summary>
	public void AddSingle ( Request req )
    {
        if (!requests.Any ( r => r.Url == req.Url ) && !(isDownloading && request != null && request.Url == req.Url))
        {
            Add(req);
        }     
	}

	/// <summary>
	/// Safe to call repeatedly: requests added during a running download are picked up because the
	/// loop re-checks the queue count on each pass.
	/// </summary>
	public void Execute ()
    {
        if (isDownloading)
            return;

		StartCoroutine ( Download () );
	}

	private IEnumerator Download ()
	{
		if (requests.Count == 0)
			yield return true;

		isDownloading = true;
		// Turns FixedUpdate on so progress is reported while downloading.
		enabled = true;

		while (requests.Count > 0)
		{
			request = requests.Dequeue ();
			www = request.Create ();
			yield return www;
			// Invoked without a null check, so every queued request needs a completion callback.
			request.OnDownloadComplete ( www );

			www.Dispose ();
		}

		isDownloading = false;
		if ( null != OnFinish )
		{
			OnFinish ();
		    // Cleared after the call, so each OnFinish runs once.
		    OnFinish = null;
		}

		enabled = false;
	}

	void FixedUpdate ()
	{
		// Turns itself off once downloading ends, but still reports the current request's progress
		// on this step.
		if ( !isDownloading )
			enabled = false;

		if ( request != null && request.OnDownloadProgress != null )
			request.OnDownloadProgress ( request.Url, CurrentProgress, CurrentSize );
	}

	public void Dispose ()
	{
		isDownloading = false;
		StopAllCoroutines ();
		if ( null != www )
			www.Dispose ();

		requests.Clear ();
		request = null;
		OnFinish = null;
		OnFail = null;
	}
}
