/*
 * Holds build and server settings in one asset, loaded lazily from Resources and read through
 * static properties. Every access goes through Instance, which caches the loaded object in a
 * static field. If no asset loads, a fresh in-memory object holding the field initializers below
 * is used instead. Each setter compares against the current value and calls DirtyEditor only on a
 * real change. IsDev and environment both derive their answer from the server field alone.
 */
using System;
using UnityEngine;

/// <summary>
/// As a ScriptableObject its private serialized fields live in an asset and show in the Inspector.
/// Game code reaches them only through the static properties.
/// </summary>
public class SC : ScriptableObject {
    /// <summary>
    /// Selects which backend settings apply. DEVELOP makes IsDev true and environment return "dev";
    /// every other value counts as production.
    /// </summary>
    public enum _SERVER {
        DEVELOP,
        PROD
    }

    private const string sSettingsAssetName = "tree5";
    private const string sSettingsPath = "Resources/Elements";
    private const string sSettingsAssetExtension = ".asset";
    /// <summary>
    /// Static cache filled by the first Instance access. Once it is set, every later access reuses
    /// it without loading again.
    /// </summary>
    private static SC instance;

    /// <summary>
    /// The initializers in this block are the values a newly created asset, or the fallback object
    /// built by Instance, starts with.
    /// </summary>
    [SerializeField]
    private _SERVER server;
    [SerializeField]
    private string bundleId = "com.valnebex.zaltenix";

    [SerializeField]
    private bool isQA = true;
    [SerializeField]
    private string version = "0.1.0";
    [SerializeField]
    private string build = "66";
    [SerializeField]
    private string newsDate = "09/16/2014";
    [SerializeField]
    private string appId = string.Empty;
    [SerializeField]
    private string secret = string.Empty;
    [SerializeField]
    private string devURL = string.Empty;
    [SerializeField]
    private string prodURL = string.Empty;
    [SerializeField]
    private string testURL = string.Empty;
    [SerializeField]
    private string skey = string.Empty;
    [SerializeField]
    private string rkey = string.Empty;
    [SerializeField]
    private bool isTutorialEnabled = true;

    /// <summary>
    /// Resources.Load returns null when nothing exists at the path, and the as cast also gives null
    /// for an asset of another type. In either case CreateInstance builds an object that exists
    /// only in memory and is not saved as an asset.
    /// </summary>
    private static SC Instance {
        get {
            if (instance == null) {
                instance = Resources.Load("Elements/" + "tree5") as SC;
                if (instance == null) {
                    // If not found, autocreate the asset object.
                    instance = CreateInstance<SC>();
                }
            }
            return instance;
        }
    }

    /// <summary>
    /// Every setter below follows this pattern: the inequality check keeps a repeated assignment of
    /// the same value from reaching DirtyEditor.
    /// </summary>
    public static bool IsQA {
        get { return Instance.isQA; }
        set {
            if (Instance.isQA != value) {
                Instance.isQA = value;
                DirtyEditor();
            }
        }
    }

    public static string Version {
        get { return Instance.version; }
        set {
            if (Instance.version != value) {
                Instance.version = value;
                DirtyEditor();
            }
        }
    }

    public static string Build {
        get { return Instance.build; }
        set {
            if (Instance.build != value) {
                Instance.build = value;
                DirtyEditor();
            }
        }
    }

    public static string BundleId {
        get { return Instance.bundleId; }
        set {
            if (Instance.bundleId != value) {
                Instance.bundleId = value;
                DirtyEditor();
            }
        }
    }

    public static string AppId {
        get { return Instance.appId; }
        set {
            if (Instance.appId != value) {
                Instance.appId = value;
                DirtyEditor();
            }
        }
    }

    public static string NewsDate {
        get { return Instance.newsDate; }
        set {
            if (Instance.newsDate != value) {
                Instance.newsDate = value;
                DirtyEditor();
            }
        }
    }

    public static _SERVER Server {
        get { return Instance.server; }
        set {
            if (Instance.server != value) {
                Instance.server = value;
                DirtyEditor();
            }
        }
    }

    /// <summary>
    /// Uses the same test as environment, so IsDev is true exactly when environment returns "dev".
    /// </summary>
    public static bool IsDev {
        get {
            return Instance.server == _SERVER.DEVELOP;
        }
    }

    public static string environment {
        get {
            // Only DEVELOP maps to "dev". PROD, or any integer cast into the enum outside its
            // members, falls through to "prod".
            switch (Instance.server) {
            case _SERVER.DEVELOP:
                return "dev";
            }
            return "prod";
        }
    }

    public static string Secret {
        get { return Instance.secret; }
        set {
            if (Instance.secret != value) {
                Instance.secret = value;
                DirtyEditor();
            }
        }
    }

    public static string DevURL {
        get { return Instance.devURL; }
        set {
            if (Instance.devURL != value) {
                Instance.devURL = value;
                DirtyEditor();
            }
        }
    }

    public static string ProdURL {
        get { return Instance.prodURL; }
        set {
            if (Instance.prodURL != value) {
                Instance.prodURL = value;
                DirtyEditor();
            }
        }
    }

    public static string TestURL {
        get { return Instance.testURL; }
        set {
            if (Instance.testURL != value) {
                Instance.testURL = value;
                DirtyEditor();
            }
        }
    }

    public static string Skey {
        get { return Instance.skey; }
        set {
            if (Instance.skey != value) {
                Instance.skey = value;
                DirtyEditor();
            }
        }
    }

    public static string Rkey {
        get { return Instance.rkey; }
        set {
            if (Instance.rkey != value) {
                Instance.rkey = value;
                DirtyEditor();
            }
        }
    }

    public static bool IsTutorialEnabled {
        get { return Instance.isTutorialEnabled; }
        set {
            if (Instance.isTutorialEnabled != value) {
                Instance.isTutorialEnabled = value;
                DirtyEditor();
            }
        }
    }

    /// <summary>
    /// Invoked by every setter, and only after the stored value has actually changed.
    /// </summary>
    private static void DirtyEditor() {
  }
}
