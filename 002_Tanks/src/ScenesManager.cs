/*
 * Holds map metadata and builds the empty map hierarchy that runtime loading fills. A
 * ScriptableObject singleton comes from the "Elements/scenesManager" resource, or is created in
 * memory when that asset is absent. It keeps two stores: the serialized mapsInfo list, searched by
 * name for prefab-based loading, and a private dictionary filled at runtime from parsed map
 * configs. MapInfo turns its enable flags into the names of the managers a map needs, and
 * CreateMapTemplate produces the "Map" root whose child names ScenesLoader matches against config
 * sectors.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using Pathfinding;

public class ScenesManager: ScriptableObject
{
    public const string MAP = "Map";
    public const string TILES = "Tiles";
    public const string GREENERY = "Greenery";
    public const string STRUCTURE = "Structure";
    public const string SPAWN_PLANES = "SpawnPlanes";
    public const string RUINS = "Ruin";
    public const string MODELS = "Models";
    public const string PATHS = "Paths";
    public const string CHECKPOINTS = "Checkpoints";
    public const string MANAGERS = "Managers";
    public const string TRIGGERS = "Triggers";

    /// <summary>
    /// The path constants and postfixes pair with ScenesLoader lookups: a map "M" is read as
    /// "MapsConfig/M_mapConfig" and its A* cache as "M_astar".
    /// </summary>
    public const string MAPS_CONFIG_PATH = "Assets/Resources/MapsConfig";
    public const string ASTAR_CACHE_PATH = "Assets/Resources/Scenes/AstarCache";
    public const string POSTFIX_FOR_MAP_CONFIG = "_mapConfig";
    public const string POSTFIX_FOR_ASTAR = "_astar";
    public const string POSTFIX_FOR_BEHAVIOR_TREE = "_bt";

    const string sSettingsAssetName = "scenesManager";
    const string sSettingsPath = "Resources/Elements";
    const string sSettingsAssetExtension = ".asset";


    public const string PATH = "Path";
    public const string TARGET_POINT = "TargetPoint";
    public const string PREFABS = "Prefabs/";
    private static ScenesManager instance;
    /// <summary>
    /// Serialized list edited on the asset; searched linearly by GetMapInfoFor.
    /// </summary>
    public List<MapInfo> mapsInfo = new List<MapInfo>();
    /// <summary>
    /// Runtime-only registry keyed by map config name and filled by AddMapInfo while configs are
    /// parsed.
    /// </summary>
    private Dictionary<string, MapInfo> mapsInfos = new Dictionary<string, MapInfo>();
    
    public static ScenesManager Instance
    {
        get 
        {
            if (instance == null) {
                instance = Resources.Load("Elements/" + ScenesManager.sSettingsAssetName) as ScenesManager;
                if (instance == null)
                {
                    instance = ScriptableObject.CreateInstance<ScenesManager> ();
                }
            }
            return instance;
        }
    }
    /// <summary>
    /// Empty names or null infos are refused with an error; an existing key is never overwritten,
    /// so the first MapInfo registered for a map wins.
    /// </summary>
    public void AddMapInfo(string mapName, MapInfo mapInfo){
        if(string.IsNullOrEmpty(mapName) || mapInfo == null){
            Debug.LogError("Cannot save mapInfo");
            return;
        }
        if(!mapsInfos.ContainsKey(mapName)){
            mapsInfos.Add(mapName, mapInfo);
        }
    }
    /// <summary>
    /// Throws KeyNotFoundException for an unknown map, so callers check HasMapInfo first.
    /// </summary>
    public MapInfo GetMapInfo(string mapName){
        return mapsInfos[mapName];
    }
    public bool HasMapInfo(string mapName){
        return mapsInfos.ContainsKey(mapName);
    }
    /// <summary>
    /// Returns the first list entry with that Name, or null when none matches.
    /// </summary>
    public MapInfo GetMapInfoFor(string mapName)
    {
        foreach (MapInfo mi in mapsInfo) {
            if (mi.Name == mapName) {
                return mi;
            }
        }
        return null;
    }
    public Settings GetSettingsFor(string sceneName){
        MapInfo mapInfo = GetMapInfoFor(sceneName);
        if(mapInfo != null){
            return mapInfo.settings;
        }
        return null;
    }
    public List<string> GetMapsName(){
        List<string> result = new List<string>();
        foreach(MapInfo mi in mapsInfo){
            result.Add(mi.Name);
        }
        return result;
    }
    
    /// <summary>
    /// Appends an entry using the same name for every lookup field; nothing stops duplicate names,
    /// and lookups then return the first.
    /// </summary>
    public void AddMapInfo(string name){
        MapInfo mapInfo = new MapInfo {
            Name = name,
            Map = name,
            MapObjects = name,
            Scenario = name,
            AstarCache = name
        };

        mapsInfo.Add (mapInfo);
    }
    [Serializable]
    public class MapInfo{
        public string Name;

        public string Map;

        public string MapObjects;

        public string Scenario;

        public string AstarCache;

        public bool Effects = true;

        public bool Astar = true;
        
        public bool TouchScriptManager = true;

        public bool GameControl = true;

        public bool Tilemap = true;

        public bool Photon = true;

		public bool RTM_UI = true;

		public bool BuildManager = true;

		public bool OverlayManager = true;

		public bool FOWProjecter = true;

		public bool Camera = true;

		public bool AI = true;

		public bool TutorUI = true;

        public bool DirectionalLight = true;

        public Settings settings = new Settings();

        /// <summary>
        /// Adds one name per enabled flag in a fixed order that differs from field order
        /// (BuildManager comes before GameControl); with the defaults all 14 are enabled and
        /// returned.
        /// </summary>
        public List<string> GetManagers(){
           
            List<string> managers = new List<string>();
            if(Effects){ 
                managers.Add(BaseManagers.Effects);
            }
            if(Astar){
                managers.Add(BaseManagers.Astar);
            }
            if(TouchScriptManager){
                managers.Add(BaseManagers.TouchScriptManager);
            }
            if(BuildManager){
                managers.Add(BaseManagers.BuildManager);
            }
            if(GameControl){
                managers.Add(BaseManagers.GameControl);
            }
			if(RTM_UI){
				managers.Add(BaseManagers.RTM_UI);
			}
			if(Camera){
				managers.Add(BaseManagers.Camera);
			}
			if(FOWProjecter){
				managers.Add(BaseManagers.FOWProjecter);
			}
            if (Tilemap) {
                managers.Add(BaseManagers.Tilemap);
            }

            if(Photon){
                managers.Add(BaseManagers.Photon);
            }
			if(OverlayManager){
				managers.Add(BaseManagers.OverlayManager);
			}
			if(AI){
				managers.Add(BaseManagers.AI);
			}
			if(TutorUI){
				managers.Add(BaseManagers.TutorUI);
			}
            if(DirectionalLight){
                managers.Add(BaseManagers.DirectionalLight);
            }

            return managers;
        }
    }

	   /// <summary>
	   /// Values are resource names and sometimes differ from the constant names, such as "RTM UI"
	   /// and "FOW Projector".
	   /// </summary>
	   public struct BaseManagers{
		   public const string Effects       = "Effects";
		   public const string Astar         = "Astar";
		   public const string TouchScriptManager   = "TouchScript";
		   public const string GameControl   = "GameControl";
           public const string Tilemap   = "Tilemap";
		   public const string Photon        = "Photon";
		   public const string RTM_UI        = "RTM UI";
		   public const string BuildManager  = "BuildManager";
		   public const string OverlayManager = "OverlayManager";
		   public const string FOWProjecter  = "FOW Projector";
		   public const string Camera        = "Camera";
		   public const string AI       = "AI";
		   public const string TutorUI  = "TutorUI";
           public const string DirectionalLight = "DirectionalLight";
	   }
    [Serializable]
    public class Settings{
        public float Width;
        public float Height;
    }

    /// <summary>
    /// Creates a "Map" root with nine sector children; sector names in a config must match these
    /// strings exactly, e.g. "Ruin", not "Ruins". Tiles gets CombineChildren and SpawnPlanes an A*
    /// UnityReferenceHelper.
    /// </summary>
    public static GameObject CreateMapTemplate()
    {
        GameObject map = new GameObject(MAP);

        GameObject tiles = new GameObject(TILES);
        tiles.transform.parent = map.transform;
        tiles.AddComponent<CombineChildren>();

        GameObject greenery = new GameObject(GREENERY);
        greenery.transform.parent = map.transform;

        GameObject structure = new GameObject(STRUCTURE);
        structure.transform.parent = map.transform;

        GameObject models = new GameObject(MODELS);
        models.transform.parent = map.transform;

        GameObject ruins = new GameObject(RUINS);
        ruins.transform.parent = map.transform;

        GameObject spawn_planes = new GameObject(SPAWN_PLANES);
        spawn_planes.gameObject.AddComponent<UnityReferenceHelper>();
        spawn_planes.transform.parent = map.transform;

        GameObject triggers = new GameObject(TRIGGERS);
        triggers.transform.parent = map.transform;

        GameObject paths = new GameObject(PATHS);
        paths.transform.parent = map.transform;

        GameObject checkpoints = new GameObject(CHECKPOINTS);
        checkpoints.transform.parent = map.transform;

        SetDefPos(map.transform);
        return map;
    }

    /// <summary>
    /// Recursively resets local position, rotation and scale of the node and every descendant.
    /// </summary>
    static void SetDefPos(Transform tr)
    {
        tr.localPosition = Vector3.zero;
        tr.localRotation = Quaternion.identity;
        tr.localScale = Vector3.one;
        foreach (Transform child in tr)
        {
            SetDefPos(child);
        }
    }
}
