/*
 * Builds a playable battle map at runtime and starts its scenarios. A persistent singleton stores
 * the requested map name in a Scene, switches Unity to an empty scene, and once that level has
 * loaded runs the builder chosen at request time. One builder assembles prefabs listed in a
 * MapInfo from ScenesManager; the other parses a text map config line by line, instantiating
 * prefabs into a sector hierarchy and applying per-object properties. Afterwards scenario
 * GameObjects are queued on the Scene and handed to a new ScenarioManager, and the status moves
 * from Load to Run.
 */
using UnityEngine;
using System.IO;
using System.Collections.Generic;
using System;
using System.Xml.Serialization;
using Assets.Scripts.MapTriggers;
using System.Runtime.CompilerServices;
using System.Linq;

using BehaviorDesigner.Runtime;

using Pathfinding;

public class ScenesLoader : MonoBehaviour
{
    public const string EMPTY_SCENE = "EmptyScene";
    public const string GAME_OBJECT_NAME = "_ScenesLoader";
    public const string MANAGERS_LOCATION = "Scenes/Managers/";
    public const string MAPS_LOCATION = "Scenes/Maps/";
    public const string MAP_OBJECTS_LOCATION = "Scenes/MapObjects/";
    public const string SCENARIOS_LOCATION = "Scenes/Scenarios/";
    /// <summary>
    /// Prefab instantiated at the start of every scenario load and queued ahead of the map's own
    /// scenario.
    /// </summary>
    public const string START_DIALOG_SCENARIO_LOCATION = SCENARIOS_LOCATION + "OnMatchStartSpeech";
	/// <summary>
	/// Prefab carrying a BehaviorTree that receives a DLC ExternalBehavior when no scenario prefab
	/// exists in Resources.
	/// </summary>
	public const string START_EXTERNAL_SCENARIO_LOCATION = ScenesLoader.SCENARIOS_LOCATION + "RunExternalScenario";
    public const string SCENARIO_MANAGER = SCENARIOS_LOCATION + "ScenarioManager";
    public const string ASTAR_CACHE_LOCATION = "Scenes/AstarCache/";
    public const string MAP_CONFIG_LOCATION = "MapsConfig/";
    /// <summary>
    /// Suffix Unity's Instantiate adds to copy names; stripped while parsing so objects keep the
    /// name written in the config.
    /// </summary>
    public const string CLONE = "(Clone)";
    public const string WOOD = "Wood";
    public const string WINTER = "Winter";
    /// <summary>
    /// Searched in list order, so a prefab present under both Wood and Winter resolves to the Wood
    /// copy.
    /// </summary>
    public static readonly List<string> subFoldersForResources = new List<string>{WOOD, WINTER};

    /// <summary>
    /// Builder signature; the level index is passed through from OnLevelWasLoaded.
    /// </summary>
    private delegate void LoadingScene(int levelIndex);
    public GameObject CurrentMap;
    /// <summary>
    /// Filled when a config "mapInfo" line is parsed; it is not reset between loads, so a config
    /// without that line leaves the previous map's value here.
    /// </summary>
    public ScenesManager.MapInfo MapInfo{ get; set; }
    /// <summary>
    /// Builder picked by Load or LoadSceneFromPrefabs and called from OnLevelWasLoaded once the
    /// empty scene is in.
    /// </summary>
    private LoadingScene loadingScene;
    private Scene CurrentScene
    {
        get;
        set;
    }

    private static ScenesLoader _instance;
    /// <summary>
    /// Resolves the singleton in three steps: the cached field, then any ScenesLoader already in
    /// the scene, then a new "_ScenesLoader" GameObject kept across level loads.
    /// </summary>
    public static ScenesLoader instance 
    {
        get
        {
            if(_instance != null){
                return _instance;
            }
            _instance = FindObjectOfType(typeof(ScenesLoader)) as ScenesLoader; 
            if (_instance != null){
                return _instance;
            }
            var container = new GameObject(GAME_OBJECT_NAME);
            DontDestroyOnLoad(container);
            _instance = container.AddComponent<ScenesLoader>();
            return _instance;
        }
    }
    public Scene GetCurrentScene(){
        return CurrentScene;
    }
    /// <summary>
    /// The first instance to wake claims the singleton and survives level loads; later copies leave
    /// _instance unchanged, and the name check logs an error when the kept instance sits on an
    /// object not named GAME_OBJECT_NAME.
    /// </summary>
    void Awake()
    {
        if (_instance == null) {
            _instance = this;
            DontDestroyOnLoad(gameObject);
        }
			
		if (_instance.gameObject.name != GAME_OBJECT_NAME) {
			Debug.LogError("Keep 'Scenes Loader' at gameObject: _ScenesLoader, remove copies");
		}
    }
    /// <summary>
    /// Same request flow as Load but builds from the serialized MapInfo prefab list and leaves the
    /// battle flag untouched.
    /// </summary>
    public void LoadSceneFromPrefabs(string mapConfigName){
        CurrentScene = new Scene(mapConfigName);
        CurrentScene.CurrentStatus = Scene.Status.Load;
        loadingScene = LoadingSceneFromPrefabs;
        Application.LoadLevel(ScenesLoader.EMPTY_SCENE);
    }
    /// <summary>
    /// Only records the request and marks it Load; all building happens in OnLevelWasLoaded after
    /// EMPTY_SCENE finishes loading, so the new map is built into a fresh scene.
    /// </summary>
    public void Load(string mapConfigName)
    {
        CurrentScene = new Scene(mapConfigName);
        CurrentScene.CurrentStatus = Scene.Status.Load;
        loadingScene = LoadingSceneFromConfig;
        Tanks.Heap.isInBattle = true;
        Application.LoadLevel(EMPTY_SCENE);
    }

    /// <summary>
    /// Builds straight into the current scene without a level switch; no scenario or
    /// ScenarioManager is added, so the Scene status stays Load.
    /// </summary>
    public void LoadTemplate(string mapConfigName){
        CurrentScene = new Scene(mapConfigName);
        CurrentScene.CurrentStatus = Scene.Status.Load;
        LoadingSceneFromConfig(0);
    }
    /// <summary>
    /// Unity calls this after every level load; the guards let only a pending Load request build
    /// anything, so loads after Clean or after this one has finished are ignored.
    /// </summary>
    void OnLevelWasLoaded(int levelIndex){
        if(CurrentScene == null){
            return;
        }
        if(CurrentScene.CurrentStatus != Scene.Status.Load || string.IsNullOrEmpty(CurrentScene.MapConfig)){
            Dbg.LogEditor("Can not load level:" + CurrentScene + ", loading status:" + CurrentScene.CurrentStatus);
            return;
        }
        Dbg.LogEditor("LevelWasLoaded:" + levelIndex);

        // Order matters: the map is built first, then scenarios are queued, then the
        // ScenarioManager receives the Scene holding that queue, and only then is the status set
        // to Run.
        loadingScene(levelIndex);
        LoadScenario(CurrentScene.Scenario);
        AddAndInitScenarioManager(CurrentScene);
        CurrentScene.CurrentStatus = Scene.Status.Run;
    }
    
    /// <summary>
    /// Needs a MapInfo entry whose Name equals the requested map; the map prefab is required, while
    /// the map-objects and scenario prefabs are instantiated only when their names are non-empty.
    /// </summary>
    private void LoadingSceneFromPrefabs(int levelIndex){
        var mapInfo = ScenesManager.Instance.GetMapInfoFor(CurrentScene.MapConfig);
        if(!isMapInfoValid(mapInfo)){
            Debug.LogError("Can not load scene. Invalid data");
            return;
        }

        Instantiate(Resources.Load<GameObject>(ScenesLoader.MAPS_LOCATION + mapInfo.Map));
        if(!string.IsNullOrEmpty(mapInfo.MapObjects)){
            Instantiate(Resources.Load<GameObject>(ScenesLoader.MAP_OBJECTS_LOCATION + mapInfo.MapObjects));
        }
        if(!string.IsNullOrEmpty(mapInfo.Scenario))
        {
            Instantiate(Resources.Load<GameObject>(ScenesLoader.SCENARIOS_LOCATION + mapInfo.Scenario));
        }
        LoadManagers(mapInfo.GetManagers());
        LoadAstarCache(mapInfo.AstarCache);
    }
    
    /// <summary>
    /// Instantiates one combined managers prefab from MANAGERS_LOCATION.
    /// </summary>
    private void LoadManagers(IEnumerable<string> managers){
        Instantiate(Resources.Load<GameObject>(ScenesLoader.MANAGERS_LOCATION + "AllManagers"));
    }
    /// <summary>
    /// Looks for the "&lt;name&gt;_astar" cache first in Resources, then through DLCManager. If
    /// DLCManager returns no asset, reading .bytes throws a NullReferenceException that the catch
    /// turns into a warning, so a missing cache never stops the map build.
    /// </summary>
    private void LoadAstarCache(string astarCachName){
        if(string.IsNullOrEmpty(astarCachName)){
            return;
        }
        try{
            TextAsset astarTextAsset = Resources.Load<TextAsset>(ScenesLoader.ASTAR_CACHE_LOCATION + astarCachName + ScenesManager.POSTFIX_FOR_ASTAR);
            // Unity's overloaded == also treats a destroyed asset as null here.
            byte[] bytes = !(astarTextAsset == null) ? astarTextAsset.bytes : null;

            if(bytes == null){
                bytes = DLCManager.GetData<TextAsset>(astarCachName + ScenesManager.POSTFIX_FOR_ASTAR).bytes;
            }

            if(bytes == null){
                Dbg.LogEditor("Astar for:" + astarCachName + " not found");
                return;
            }
            
            Dbg.LogEditor("Loaded astar cache for map:" + astarCachName);

            // Graphs are deserialized from the cache first, and Scan then recalculates them
            // against the freshly built map.
            AstarPath.active.astarData.DeserializeGraphs(bytes);
            AstarPath.active.Scan();
        }
        catch(NullReferenceException){
            Debug.LogWarning("Astar cache not found:"+ astarCachName);
        }
    }
    /// <summary>
    /// Queues scenarios in a fixed order: the start dialog always first, then either a scenario
    /// prefab from Resources or, failing that, a DLC behavior tree named scenario + "_bt". For a
    /// scenario "Map01" the lookups are "Scenes/Scenarios/Map01" and then "Map01_bt".
    /// </summary>
    private void LoadScenario(string scenario){
        try{
            //load start dialog
            GameObject startDialogScenario = (GameObject)Instantiate(Resources.Load<GameObject>(START_DIALOG_SCENARIO_LOCATION));
            // The ScenarioManager later reads this queue, so enqueue order is the order scenarios
            // are handed over.
            CurrentScene.GetScenarios.Enqueue(startDialogScenario);
   
            //load map scenario
            GameObject scenarioPrefab = Resources.Load<GameObject>(SCENARIOS_LOCATION + scenario);
            GameObject scenarioGameObject = scenarioPrefab != null ? Instantiate(scenarioPrefab) as GameObject : null;

            if(scenarioGameObject != null){
                CurrentScene.GetScenarios.Enqueue(scenarioGameObject);
            }
            else{
                
            //else try get scenario from script
                String externalScenarioBT = scenario + ScenesManager.POSTFIX_FOR_BEHAVIOR_TREE;
                ExternalBehavior externalScenarioBehavior = DLCManager.GetData<ExternalBehavior>(externalScenarioBT);

                if(externalScenarioBehavior != null){
                    GameObject externalScenarioGameObject = (GameObject)Instantiate(Resources.Load<GameObject>(START_EXTERNAL_SCENARIO_LOCATION));
                    BehaviorTree externalScenarioBehaviorComponent = externalScenarioGameObject.GetComponent<BehaviorTree>();
                    if(externalScenarioBehaviorComponent != null){
                        externalScenarioBehaviorComponent.ExternalBehavior = externalScenarioBehavior;
                        CurrentScene.GetScenarios.Enqueue(externalScenarioGameObject);
                    }
                }
            }
        }
        catch(Exception){
            Debug.LogWarning("Scenario for scene:" + CurrentScene + " not found");
        }
    }
    /// <summary>
    /// Parses the text config: lines are trimmed and dispatched by prefix; "#[" lines set the
    /// current sector, "name" lines create the current object, and the property lines that follow
    /// modify that object until the next "name" line. A property line before any object, or after a
    /// prefab that failed to load, only logs a warning.
    /// </summary>
    private void LoadingSceneFromConfig(int levelIndex){

        string mapConfig = GetMapConfig(CurrentScene.MapConfig);
        if(mapConfig == null){
            Debug.LogError("Can not load scene:" + CurrentScene);
            return;
        }
        
        // Covers Windows, Unix and old Mac line endings; blank lines are dropped before the loop.
        string [] splitResult = mapConfig.Split(new string[] { "\r\n", "\n", "\r", Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);
        // Sector names read from "#[" lines must match the child names created here, because
        // objects are parented via transform.Find on that name.
        GameObject mapTemplate = ScenesManager.CreateMapTemplate();
        string currentSectorName = null;
        GameObject currentGameObject = null;
        LayerManager.clearStart();
        foreach(string s in splitResult){
            string currentString = s.Trim();
            if(currentString.StartsWith("#[")){
                currentSectorName = FormatToStringUtils.GetSection(currentString);
                Dbg.LogEditor("Read from:" + currentSectorName);
            }
            else if(currentString.StartsWith("mapInfo")){
                string stringMapInfo = FormatToStringUtils.GetValueFrom(currentString);
                // The parsed MapInfo is registered under the config name; ScenesManager keeps the
                // first registration, and LoadMapBorder later reads its Width and Height.
                MapInfo = JsonHelper.JsonTo<ScenesManager.MapInfo>(stringMapInfo);
                ScenesManager.Instance.AddMapInfo(CurrentScene.MapConfig, MapInfo);
                LoadManagers(MapInfo.GetManagers());
            }
            else if (currentString.StartsWith("name")) {
                string GameObjectName = FormatToStringUtils.GetValueFrom (currentString);
                // The sector also selects the Resources folder the prefab is looked up in.
                currentGameObject = GetMapObject (GameObjectName, FormatToStringUtils.GetPathBySector(currentSectorName));
                if(currentGameObject != null){
                    currentGameObject.transform.parent = mapTemplate.transform.Find(currentSectorName);
                    if(currentGameObject.name.EndsWith(CLONE)){
                        currentGameObject.name = GameObjectName;
                    }
                }
			} 
            else if(currentGameObject == null){
                Debug.LogWarning("Can not find correct GameObject for map initialization");
            } 
            else if (currentString.StartsWith("position")) {
				currentGameObject.transform.position = FormatToStringUtils.GetVector3FromProperty (currentString);
			} 
            else if(currentString.StartsWith("path_point_position")){
                TanksPath path = currentGameObject.GetComponent<TanksPath>();
                Vector3 pointPathPosition = FormatToStringUtils.GetVector3FromProperty(currentString);
                path.AddPoint(pointPathPosition);
            }
            else if (currentString.StartsWith("point_position")) {
                Vector3 pointPosition = FormatToStringUtils.GetVector3FromProperty(currentString);
                RAIN.Navigation.Targets.NavigationTargetRig point = currentGameObject.GetComponent<RAIN.Navigation.Targets.NavigationTargetRig> ();
                RAIN.Navigation.Targets.NavigationTarget navTarget = point.Target;
                // The RAIN navigation target is mounted on a new "Target" child, then the rig is
                // serialized so the edited target is stored.
                GameObject targetPoint = new GameObject("Target");
                targetPoint.transform.parent = currentGameObject.transform;
                navTarget.MountPoint = targetPoint.transform;
                navTarget.Position = pointPosition;
                point.Serialize();
            }
            else if (currentString.StartsWith("cpSide")) {
                string cpSide = FormatToStringUtils.GetValueFrom(currentString);
                CheckPointSettings cpSettings = currentGameObject.GetComponent<CheckPointSettings>();
                // Enum.Parse throws on a name that is not a member of the enum, as int.Parse does
                // below for non-numeric values; the colour is refreshed only after the side is
                // assigned.
                cpSettings.side = (Tanks._PlayerSide)Enum.Parse(typeof (Tanks._PlayerSide), cpSide);
                cpSettings.SetColorBySide();
            }
            else if (currentString.StartsWith("cpTeamNumber")) {
                string cpTeamNumber = FormatToStringUtils.GetValueFrom(currentString);
                CheckPointSettings cpSettings = currentGameObject.GetComponent<CheckPointSettings>();
                cpSettings.teamNumber = int.Parse(cpTeamNumber);
            }
            else if (currentString.StartsWith("cpType")) {
                string cpType = FormatToStringUtils.GetValueFrom(currentString);
                CheckPointSettings cpSettings = currentGameObject.GetComponent<CheckPointSettings>();
                cpSettings.tankType = (Tanks.TankType)Enum.Parse(typeof (Tanks.TankType), cpType);
            }
			else if (currentString.StartsWith ("rotation")){
				Vector3 eulerRotation = FormatToStringUtils.GetVector3FromProperty (currentString); 
				currentGameObject.transform.rotation = Quaternion.Euler (eulerRotation.x, eulerRotation.y, eulerRotation.z);
			}
            else if (currentString.StartsWith ("scenarioElementId")) {
                string id = FormatToStringUtils.GetValueFrom(currentString); 
                ScenarioElement element = currentGameObject.GetComponent<ScenarioElement>();

                if(element == null){
                    // Adds the component when the prefab lacks one, so any object can carry a
                    // scenario id.
                    element = currentGameObject.AddComponent<ScenarioElement>();
                }

                element.id = id;
            }
			else if (currentString.StartsWith ("scale")){
				currentGameObject.transform.localScale = FormatToStringUtils.GetVector3FromProperty (currentString);
			}
			else if (currentString.StartsWith ("tag")){
				currentGameObject.tag = FormatToStringUtils.GetValueFrom (currentString);
			}
            else if (currentString.StartsWith ("layer")){
				currentGameObject.layer = int.Parse( FormatToStringUtils.GetValueFrom (currentString));
			}
            else if(currentString.StartsWith("boxColliderIsTrigger")){
                // Each of the three box-collider lines adds the collider when it is missing, so
                // they may come in any order.
                AddBoxColliderIfNotExist (currentGameObject);
                currentGameObject.GetComponent<BoxCollider>().isTrigger = bool.Parse(FormatToStringUtils.GetValueFrom(currentString));
            }
            else if(currentString.StartsWith("boxColliderCenter")){
                AddBoxColliderIfNotExist (currentGameObject);
                currentGameObject.GetComponent<BoxCollider>().center = FormatToStringUtils.GetVector3FromProperty(currentString);
            }
            else if(currentString.StartsWith("boxColliderSize")){
                AddBoxColliderIfNotExist (currentGameObject);
                currentGameObject.GetComponent<BoxCollider>().size = FormatToStringUtils.GetVector3FromProperty(currentString);
            }
            else if (currentString.StartsWith ("postConstruction")){
				// The value is passed to the object's PostConstruction component; objects without
				// one ignore this line.
				ExecutePostConstruction (currentGameObject, FormatToStringUtils.GetValueFrom (currentString));
			}
            else if(currentString.StartsWith("[script]"))
            {
                string scriptName = FormatToStringUtils.GetScriptName(currentString);
                string scriptViewsJsonString = FormatToStringUtils.GetValueFrom(currentString);
                Type scriptType = JsonHelper.GetTriggerType(scriptName);

                if(scriptType == typeof(TriggerObjectView)){

                    TriggerObjectView objectView = JsonHelper.JsonTo<TriggerObjectView>(scriptViewsJsonString);
                    Assets.Scripts.MapTriggers.TriggerObject trigger = currentGameObject.GetComponent<Assets.Scripts.MapTriggers.TriggerObject>();
                    trigger.SetData(objectView);
                }

                if(scriptType == typeof(TriggerUnitView))
                {
                    
                    TriggerUnitView unitView = JsonHelper.JsonTo<TriggerUnitView>(scriptViewsJsonString);
                    Assets.Scripts.MapTriggers.TriggerUnit trigger = currentGameObject.GetComponent<Assets.Scripts.MapTriggers.TriggerUnit>();
                    trigger.SetData(unitView);
                }

                if(scriptType == typeof(TriggerObjectTurretTowerView))
                {
                    TriggerObjectTurretTowerView view = JsonHelper.JsonTo<TriggerObjectTurretTowerView>(scriptViewsJsonString);
                    TriggerObjectTurretTower trigger = currentGameObject.GetComponent<TriggerObjectTurretTower>();
                    trigger.SetData(view);
                }

                if(scriptType == typeof(TriggerZoneView))
                {
                    TriggerZoneView view = JsonHelper.JsonTo<TriggerZoneView>(scriptViewsJsonString);    
                    Assets.Scripts.MapTriggers.TriggerZone trigger = currentGameObject.GetComponent<Assets.Scripts.MapTriggers.TriggerZone>();
                    trigger.SetData(view);
                }

                if(scriptType == typeof(SpawnUnitBoxView))
                {
                    SpawnUnitBoxView view = JsonHelper.JsonTo<SpawnUnitBoxView>(scriptViewsJsonString);
                    SpawnUnitBox trigger = currentGameObject.GetComponent<SpawnUnitBox>();
                    trigger.SetData(view);
                }


                if(scriptType == typeof(TriggerMilitaryBaseView))
                {
                    TriggerMilitaryBaseView view = JsonHelper.JsonTo<TriggerMilitaryBaseView>(scriptViewsJsonString);
                    TriggerMilitaryBase trigger = currentGameObject.GetComponent<TriggerMilitaryBase>();
                    trigger.SetData(view);
                }

                if(scriptType == typeof(TriggerBaseDestroyerView))
                {
                    TriggerBaseDestroyerView view = JsonHelper.JsonTo<TriggerBaseDestroyerView>(scriptViewsJsonString);
                    TriggerBaseDestroyer trigger = currentGameObject.GetComponent<TriggerBaseDestroyer>();
                    trigger.SetData(view);
                }

                if(scriptType == typeof(TriggerIDView))
                {
                    TriggerIDView view = JsonHelper.JsonTo<TriggerIDView>(scriptViewsJsonString);
                    TriggerIDClass trigger = currentGameObject.GetComponent<TriggerIDClass>();
                    trigger.SetData(view);
                }

            }
		}
        
        // The A* cache is looked up by the map config name, not by a name stored in MapInfo.
        LoadAstarCache(CurrentScene.MapConfig);
        LoadMapBorder();
        // Frees Resources assets that nothing references after the build, such as the config text.
        Resources.UnloadUnusedAssets();
    }

    
    /// <summary>
    /// Instantiates the ScenarioManager prefab and gives it the Scene whose queue LoadScenario has
    /// just filled.
    /// </summary>
    private void AddAndInitScenarioManager(Scene scene){
        GameObject playerActionHandler = (GameObject)Instantiate(Resources.Load<GameObject>(SCENARIO_MANAGER));
        ScenarioManager comp = playerActionHandler.GetComponent<ScenarioManager>();
        comp.SetSceneToProcess(scene);
    }
    private void AddBoxColliderIfNotExist(GameObject target){
        if (target.GetComponent<BoxCollider> () == null) {
            target.AddComponent<BoxCollider>();
        }
    }

    /// <summary>
    /// Skipped when the object is null or has no PostConstruction component; otherwise the config
    /// value is forwarded to it.
    /// </summary>
    private void ExecutePostConstruction(GameObject go, string newGameObjectName){
		if(go == null){
			return;
		}
        PostConstruction postConstruction = go.GetComponent<PostConstruction>();
		if(postConstruction == null){
			return;
		}
        postConstruction.PostConstructionAction(newGameObjectName);
    }
    
	/// <summary>
	/// Tries Resources (the sector folder, then its subfolders) before DLCManager, and returns a
	/// new instance, or null after logging an error when neither source has the prefab.
	/// </summary>
	private GameObject GetMapObject(string prefabName, string path){

        GameObject prefab = GetMapObjectFromFolderOrSubFolder(prefabName, path);

        if (prefab == null) {
            prefab = DLCManager.GetData<GameObject>(prefabName);
        }

        if (prefab == null) {
            Debug.LogError("Can not load prefab from Resources and AssetBundles:" + prefabName);
            return null;
        }


        return (GameObject)Instantiate(prefab);
	}

    private GameObject GetMapObjectFromFolderOrSubFolder( string prefabName, string path)
    {
        GameObject prefab = Resources.Load<GameObject>(path + prefabName);
        if(prefab == null){
            foreach(var subFolder in subFoldersForResources){
                // With path "P/" and prefab "Tree" the attempts are "P/Tree", "P/Wood/Tree" and
                // "P/Winter/Tree"; AltDirectorySeparatorChar is '/', the separator Resources paths
                // use.
                string pathToSubFolder = path + subFolder + System.IO.Path.AltDirectorySeparatorChar + prefabName;
                prefab = Resources.Load<GameObject>(pathToSubFolder);
                if(prefab != null){
                    return prefab;
                }
            }
        }
        return prefab;
    }

    /// <summary>
    /// Returns the text of "&lt;mapName&gt;_mapConfig" from MapsConfig in Resources or from
    /// DLCManager, or null after logging an error.
    /// </summary>
    public string GetMapConfig(string mapName){
        TextAsset mapConfig = Resources.Load<TextAsset> (MAP_CONFIG_LOCATION + mapName + ScenesManager.POSTFIX_FOR_MAP_CONFIG);

        if(mapConfig == null){
            mapConfig = DLCManager.GetData<TextAsset>(mapName + ScenesManager.POSTFIX_FOR_MAP_CONFIG);
        }

        if(mapConfig == null){
            Debug.LogError("Config file for map:" + mapName + " not found.(" + mapName + ScenesManager.POSTFIX_FOR_MAP_CONFIG + ")");
            return null;
        }
        return mapConfig.text;
    }
    /// <summary>
    /// Requires the map and map-objects names to be present; an empty string passes, only null
    /// fails.
    /// </summary>
    private bool isMapInfoValid(ScenesManager.MapInfo mapInfo){
        return mapInfo.Map != null && mapInfo.MapObjects != null && mapInfo.GetManagers() != null;
    }
    /// <summary>
    /// Load creates a new Scene for the same map name, so the previous scenario queue is discarded.
    /// </summary>
    public void Restart(){
        Clean();
        Load(this.CurrentScene.MapConfig);
    }
    /// <summary>
    /// Setting the status to None makes OnLevelWasLoaded ignore level loads until the next Load
    /// request.
    /// </summary>
    public void Clean(){
        Dbg.LogEditor("ScenesLoader.instance.Clear()");
        CurrentScene.CurrentStatus = Scene.Status.None;
        Tanks.Heap.isInBattle = false;
    }

    /// <summary>
    /// Runs only when a MapInfo was registered for this map; the border prefab is sized from its
    /// Settings Width and Height.
    /// </summary>
    private void LoadMapBorder()
    {
        if (ScenesManager.Instance.HasMapInfo(CurrentScene.MapConfig))
        {
            ScenesManager.MapInfo mapInfo = ScenesManager.Instance.GetMapInfo(CurrentScene.MapConfig);
            
            GameObject go = Instantiate(Resources.Load<GameObject>("Prefabs/BorderMap")) as GameObject;
            BorderMap borderMap = go.GetComponent<BorderMap>();

            if (borderMap != null)
            {
                borderMap.Init(mapInfo.settings.Width, mapInfo.settings.Height);
            }
        }
    }
}
/// <summary>
/// Carries one load request from Load through OnLevelWasLoaded to the ScenarioManager: the map
/// name, its progress status and the scenario queue.
/// </summary>
public class Scene{
    public enum Status{
        None,
        Load,
        Run,
        Stoped
    }
    private string mapConfig;
    /// <summary>
    /// Filled by ScenesLoader.LoadScenario and handed to the ScenarioManager.
    /// </summary>
    private Queue<GameObject> scenarios = new Queue<GameObject>();
    public Scene(string mapConfig){
        this.mapConfig = mapConfig;
    }
    
    public Status CurrentStatus{
        get;set;
    }
    public string MapConfig{
        get{
            return mapConfig;
        }
    }
    
    /// <summary>
    /// Returns the map config name, so a map's scenario is looked up under the same name as the
    /// map.
    /// </summary>
    public string Scenario{
        get{
            return mapConfig;
        }
    }
    public Queue<GameObject> GetScenarios{
        get {
            return scenarios;
        }
    }
}
