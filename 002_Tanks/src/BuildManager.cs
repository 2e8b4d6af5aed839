/*
 * Runs a battle scene: it finds the build platforms, snaps cursor hits to a grid, spawns player,
 * bot and CPU tanks with computed stats, and creates power-up units such as planes, artillery and
 * mines. Awake registers the component as the static buildManager, resets the counters and turns
 * multiplayer oil sectors into control points. Start then calls InitPlatform to fill the static
 * per-side platform arrays that GetUserPlatform and the grid methods read, so those calls need
 * Start to have run first. Spawning goes GetCalculatedTankParams → TankParamsToObject (Photon
 * data) → SetTankParams → InitTower → Init. Bots take waypoints from a checkpoint cache keyed by
 * side and team.
 */
using Assets.Scripts.MapTriggers;
using RAIN.Navigation.Targets;
using System;
using System.Collections.Generic;
using System.Linq;
using Tanks;
using UnityEngine;

/// <summary>
/// Unity adds a LayerManager when this component is attached; the platform layer index used by
/// every raycast and overlap mask here comes from LayerManager.
/// </summary>
[RequireComponent(typeof(LayerManager))]
public class BuildManager : MonoBehaviour
{
    /// <summary>
    /// Prefabs cloned by InitiateSampleTower; index i here matches sampleTower[i] and the ID passed
    /// to ShowSampleTower.
    /// </summary>
    public UnitTower[] towers;

    #region Auto build config
    /// <summary>
    /// InitPlatform sets this to null first, so inspector values are discarded; it is then filled
    /// by the layer search or by SetDefPlatformsIfEmpty from the side-tagged objects.
    /// </summary>
    public Transform[] platforms;
    /// <summary>
    /// Platform components kept in the same order as platforms; SetIndicator and CheckBuildPoint
    /// scan it for the transform the ray hit.
    /// </summary>
    private Platform[] buildPlatforms;
    /// <summary>
    /// When true, InitPlatform treats every collider on the platform layer as a platform, whatever
    /// its tag.
    /// </summary>
    public bool autoSearchForPlatform;
    #endregion

    #region Grid config
    /// <summary>
    /// Awake clamps this to 0.5..3 (for example 5 becomes 3 and 0.2 becomes 0.5) before copying it
    /// to _gridSize.
    /// </summary>
    public float gridSize = 2.0f;
    public bool autoAdjstTextureToGrid = true;
    public bool enableTileIndicator = true;
    /// <summary>
    /// Static copy read by the static grid methods; it stays 0 until Awake runs, so GetGridSize
    /// returns 0 before then.
    /// </summary>
    private static float _gridSize = 0;
    #endregion

    /// <summary>
    /// Besides the plane's spawn height, this value also serves as the multiplier of 10 in the
    /// platform-size and grid-cell math in InitPlatform, SetIndicator and CheckBuildPoint.
    /// </summary>
    public const float AIR_PLANE_ALTITUDE = 10;
    public const float AIR_PLANE_SHADOW_ALTITUDE = 4;
    /// <summary>
    /// A plane starts this far behind its start point, measured back along its flight direction.
    /// </summary>
    public const float AIR_PLANE_APPEAR_DISTANCE = 50;

    /// <summary>
    /// The artillery gun spawns this far behind the current platform, on the side away from its aim
    /// point.
    /// </summary>
    public const float ARTILLERY_GUN_APPEAR_DISTANCE = 30;

    /// <summary>
    /// Running spawn counter; each spawn does towerCount += 1 and hands the new value to InitTower,
    /// so the first unit in a scene gets 1 after Awake resets it to 0.
    /// </summary>
    private static int towerCount = 0;
    public bool retainPrefabShaderForSamples = false;

    public static bool bombsInPoolManager = false;
    public static bool bombArtilleryInPoolManager = false;

    /// <summary>
    /// Reserves the next index without spawning anything, for example 4 becomes 5 and 5 is
    /// returned.
    /// </summary>
    public static int PrePlaceTower() { return towerCount += 1; }
    public static int GetTowerCount() { return towerCount; }

    /// <summary>
    /// Assigned in Awake; the static methods go through it, so calling them before Awake throws.
    /// </summary>
    public static BuildManager buildManager;
    /// <summary>
    /// Written only by a successful CheckBuildPoint and cleared by ClearBuildPoint; the typed
    /// CheckBuildPoint overloads and _ShowSampleTower read it.
    /// </summary>
    static BuildableInfo currentBuildInfo;
    /// <summary>
    /// -1 means no terrain layer. At 0 or above, that layer joins the mask the overlap test
    /// excludes, so terrain does not count as an obstacle.
    /// </summary>
    public int terrainColliderLayer = -1;
    public static UnitTower lastTower;

    /// <summary>
    /// Maps each side-tagged platform to its 1-based position within its own side; both sides
    /// restart at 1, so a side A platform and a side B platform can share a number.
    /// </summary>
    private Dictionary<Platform, int> teamNumberByPlatform = new Dictionary<Platform, int>();

    public Transform selectObject;
    /// <summary>
    /// Always refers to the dictionary returned by the latest GetCheckpointsFor call, whether
    /// cached or newly built.
    /// </summary>
    public static Dictionary<TankType, List<Vector3>> botCheckpoints = new Dictionary<TankType, List<Vector3>>();
    /// <summary>
    /// Keyed by side, team number and neutral flag; static, so Start clears it to stop one scene's
    /// points being reused in the next.
    /// </summary>
    private static Dictionary<string, Dictionary<TankType, List<Vector3>>> botCheckpointsByTeam = new Dictionary<string, Dictionary<TankType, List<Vector3>>>();

    /// <summary>
    /// Клановая конфигурация юнитов. Массив HangarUnit с полями unit,crew,shell_type,shell_num,extra_shell_type,extra_shell_num
    /// </summary>
    public static HangarUnit[] defaultHangarUnits;

    /// <summary>
    /// Awake sets up shared state before any Start runs: the singleton, the battle menu, control
    /// points, the win/lose building count, grid size, default hangar units and cached checkpoints.
    /// </summary>
    private void Awake()
    {
        buildManager = this;
        Heap.menu = _Menu.Battle;
        Heap.ReloadResultsInSingle();

        // Collected before control points are created; only buildings with a win or lose trigger
        // are counted further down.
        TriggerBuilding[] impBuildings = FindObjectsOfType<TriggerBuilding>();
        // Oil sectors become control points only in multiplayer DeathMatch and Tournament.
        if (Heap.GameMode == _GameMode.Multi && (Heap.currentBattleType == BattleType.DeathMatch || Heap.currentBattleType == BattleType.Tournament))
        {
            GameObject[] all = FindObjectsOfType<GameObject>();
            if (all != null)
            {
                // The prefab is loaded once, outside the loop, and reused for every sector.
                var controlPointPrefab = Resources.Load("Elements/ControlPoint");
                foreach (var go in all)
                {
                    // Matched by exact object name; each match is replaced by a control point at
                    // its position and then deactivated, so only the control point stays visible.
                    if (go.name == "OILsector")
                    {
                        GameObject point = Instantiate(controlPointPrefab, go.transform.position, Quaternion.identity) as GameObject;                        
                        controlPoints.Add(point.GetComponent<ControlPoint>());
                        go.SetActive(false);                        
                    }
                }
                // RTMModel.controlPoints is replaced only when at least one sector was found;
                // otherwise the earlier value stays.
                if (controlPoints.Count > 0)
                {
                    RTMModel.controlPoints = controlPoints.ToArray();
                    // Ids are array positions 0..n-1, in the order FindObjectsOfType returned the
                    // sectors.
                    for (int i = 0; i < RTMModel.controlPoints.Length; i++)
                    {
                        RTMModel.controlPoints[i].id = i;
                    }
                }
            }
        }

        // Reset, then count only buildings whose TriggerUnit event is MissionLose or MissionWin;
        // buildings with no TriggerUnit add nothing.
        RTMModel.buildingsOnScene = 0;
        if (impBuildings != null)
        {
            foreach (var b in impBuildings)
            {
                Assets.Scripts.MapTriggers.TriggerUnit triggerUnit = b.GetComponent<Assets.Scripts.MapTriggers.TriggerUnit>();
                if (triggerUnit != null)
                {
                    if (triggerUnit.eventType == TriggerClass.EventType.MissionLose || triggerUnit.eventType == TriggerClass.EventType.MissionWin)
                    {
                        RTMModel.buildingsOnScene++;
                    }
                }
            }
        }

        // Reset so tower indices start again at 1 in each battle scene.
        towerCount = 0;

        gridSize = Mathf.Clamp(gridSize, 0.5f, 3.0f);
        _gridSize = gridSize;

        // Loaded only when the user data is ready; otherwise GetHangarUnitByName loads the list on
        // first use.
        if (Query.instance.UserLoaded)
            defaultHangarUnits = Query.instance.GetAllDefaultUnitsToHangar(false);

        // Cached for the AddBotAIMemoryItems fallback, which picks a checkpoint by tank index.
        checkPoints = GameObject.FindGameObjectsWithTag("checkpoint");
    }

    /// <summary>
    /// Called once from Start. Order matters: side tags are read first, then the optional layer
    /// search, team numbers, the fallback list, and finally each platform's scale and texture are
    /// normalized.
    /// </summary>
    void InitPlatform()
    {
        platforms = null;

        string tagA = Platform.GetTagPlatformBySide(_PlayerSide.SideA);
        platformsSideA = GameObject.FindGameObjectsWithTag(tagA);

        string tagB = Platform.GetTagPlatformBySide(_PlayerSide.SideB);
        platformsSideB = GameObject.FindGameObjectsWithTag(tagB);

        // A sphere of infinite radius at the origin returns every collider on the platform layer
        // in the scene.
        if (autoSearchForPlatform)
        {
            LayerMask layerMask = 1 << LayerManager.LayerPlatform(); // Only Platform Layer
            Collider[] found = Physics.OverlapSphere(Vector3.zero, Mathf.Infinity, layerMask);
            platforms = new Transform[found.Length];
            for (int i = 0; i < found.Length; i++)
                platforms[i] = found[i].transform;
        }

        // Dictionary.Add throws on a null or duplicate key, so every side-tagged object needs a
        // Platform component and may appear only once across both sides.
        InitTeamNumberByPlatform(platformsSideA, platformsSideB);
        // Falls back to the side-tagged platforms, side A first, only when the layer search was
        // off or found nothing.
        SetDefPlatformsIfEmpty();
        buildPlatforms = new Platform[platforms.Length];

        int cnt = 0;
        foreach (Transform platform in platforms)
        {
            Platform bp = platform.gameObject.GetComponent<Platform>();
            // Automatically add Platform attributes if not existed
            if (bp == null)
            {
                // Platforms without the component get one with a 7-slot buildable array; only the
                // first two slots are set and the rest keep the enum's default value.
                bp = platform.gameObject.AddComponent<Platform>();
                bp.buildableType = new _TowerType[7];
                bp.buildableType[0] = _TowerType.TurretTower;
                bp.buildableType[1] = _TowerType.AttackUnit;
            }
            buildPlatforms[cnt] = bp;

            // Make sure all platform have flat orientation
            platform.eulerAngles = new Vector3(0, platform.rotation.eulerAngles.y, 0);

            // Include root scale to adjust it's own gridSize
            float safeScaleX = Mathf.Floor(platform.GetWorldScale().x * AIR_PLANE_ALTITUDE / gridSize) * gridSize * 0.1f;
            float safeScaleZ = Mathf.Floor(platform.GetWorldScale().z * AIR_PLANE_ALTITUDE / gridSize) * gridSize * 0.1f;
            if (safeScaleX == 0)
                safeScaleX = gridSize * 0.1f;
            if (safeScaleZ == 0)
                safeScaleZ = gridSize * 0.1f;
            // Y scale is forced to 1; only the X and Z footprint is snapped.
            platform.localScale = new Vector3(safeScaleX, 1, safeScaleZ);

            // Adjust texture to make it seamlessly in grid shape
            if (autoAdjstTextureToGrid)
            {
                // Reading renderer.material gives this platform its own material instance, so
                // changing the tiling does not touch other platforms that share the asset.
                Material mat = platform.renderer.material;
                // Tiling is computed after the resize, so it gives one texture repeat per cell
                // (for example 1.2*10/2 = 6), and the 0.5 offset shifts the pattern by half a
                // tile.
                float scaleX = platform.GetWorldScale().x * AIR_PLANE_ALTITUDE / gridSize;
                float scaleY = platform.GetWorldScale().z * AIR_PLANE_ALTITUDE / gridSize;
                mat.mainTextureOffset = new Vector2(0.5f, 0.5f);
                mat.mainTextureScale = new Vector2(scaleX, scaleY);
            }
            cnt++;
        }
    }

    /// <summary>
    /// Example: three side A platforms get 1, 2, 3 and two side B platforms get 1, 2, following the
    /// order FindGameObjectsWithTag returned them.
    /// </summary>
    private void InitTeamNumberByPlatform(GameObject[] _platformsSideA, GameObject[] _platformsSideB)
    {
        int i = 1;
        foreach (GameObject go in _platformsSideA)
        {
            Platform platform = go.GetComponent<Platform>();
            teamNumberByPlatform.Add(platform, i);
            i++;
        }
        i = 1;
        foreach (GameObject go in _platformsSideB)
        {
            Platform platform = go.GetComponent<Platform>();
            teamNumberByPlatform.Add(platform, i);
            i++;
        }
    }

    /// <summary>
    /// Throws KeyNotFoundException for platforms that were not side-tagged, such as ones found only
    /// by the layer search.
    /// </summary>
    public int GetTeamNumberByPlatform(Platform platform)
    { return teamNumberByPlatform[platform]; }

    private void SetDefPlatformsIfEmpty()
    {
        if (platforms == null || platforms.Length == 0)
        {
            List<Transform> platformTransforms = new List<Transform>();
            foreach (GameObject go in platformsSideA)
            {
                platformTransforms.Add(go.transform);
            }
            foreach (GameObject go in platformsSideB)
            {
                platformTransforms.Add(go.transform);
            }
            platforms = platformTransforms.ToArray();
        }
    }

    /// <summary>
    /// Filled in Awake, which runs before Start; it must be ready before Awake adds to it.
    /// </summary>
    private List<ControlPoint> controlPoints = new List<ControlPoint>();

    /// <summary>
    /// Static so static helpers such as GetUserPlatform can read them; they are filled in
    /// InitPlatform during Start.
    /// </summary>
    private static GameObject[] platformsSideA;
    private static GameObject[] platformsSideB;
    /// <summary>
    /// Checkpoint objects in scene order; AddBotAIMemoryItems indexes them by the bot's index.
    /// </summary>
    private static GameObject[] checkPoints;

    private void Start()
    {
        // Resumes dispatch of queued Photon messages, except in reconnected play, where the queue
        // is left as it is.
        if (!Heap.reconnectedPlay)
        {
            PhotonNetwork.isMessageQueueRunning = true;
        }

        // The checkpoint caches are static and outlive the scene, so they are emptied before any
        // bot asks for a waypoint.
        botCheckpoints.Clear();
        botCheckpointsByTeam.Clear();
        // Must come before GetUserPlatform below and before any grid query, since those read the
        // arrays it fills.
        InitPlatform();

        // init pool Effects
        if (Effects.instance.Leaves != null)
            ObjectPoolManager.New(Effects.instance.Leaves, 3);
        if (Effects.instance.zaborDestruction != null)
            ObjectPoolManager.New(Effects.instance.zaborDestruction, 5);
        if (Effects.instance.metalDestruction != null)
            ObjectPoolManager.New(Effects.instance.metalDestruction, 5);

        // Two indicator quads: indicator marks the build point confirmed by CheckBuildPoint, and
        // indicator2 follows the cursor via SetIndicator. Their colliders are destroyed so they
        // never block the platform raycast or show up in the occupancy overlap.
        if (buildManager.enableTileIndicator)
        {
            indicator = GameObject.CreatePrimitive(PrimitiveType.Quad);
            indicator.name = "indicator";
            indicator.SetActive(false);
            indicator.transform.localScale = new Vector3(gridSize, 0.025f, gridSize);
            indicator.transform.renderer.material = (Material)Resources.Load("IndicatorSquare");

            indicator2 = GameObject.CreatePrimitive(PrimitiveType.Quad);
            indicator2.name = "indicator2";
            indicator2.SetActive(false);
            indicator2.transform.localScale = new Vector3(gridSize, 0.025f, gridSize);
            indicator2.transform.renderer.material = (Material)Resources.Load("IndicatorSquare");

            Destroy(indicator.collider);
            Destroy(indicator2.collider);
        }

        Heap.showBattleResult = true;
        Heap.GameStarted = true;

        Heap.awaitingPlayers = false;

        // The camera target and the base spawn coordinate both come from the local player's
        // platform position.
        Platform userPlatform = GetUserPlatform(Heap.side, Heap.currPlatform);
        if (userPlatform != null)
        {
            currentPlatform = userPlatform;
            Vector3 pos = userPlatform.transform.position;
            GameControl.gameControl.camTarget = pos;
            spawnSpotCoord = pos;
        }

        // Single-player battles other than the tutorial spawn the selected units right away.
        if (Heap.GameMode == _GameMode.Single && Heap.currentBattleType != BattleType.SingleTutorial)
        {
            SpawnSelectedPlayerUnits();
        }
    }

    /// <summary>
    /// Base position that SpawnSelectedPlayerUnits shifts by formation offsets.
    /// </summary>
    public static Vector3 spawnSpotCoord;

    /// <summary>
    /// Picks the platform array for the side. An index past the end falls back to 0 (two platforms
    /// with platformNum 3 gives index 0). An empty side logs an error and returns whatever Platform
    /// is found in the scene, which may be null.
    /// </summary>
    public static Platform GetUserPlatform(_PlayerSide side, int platformNum)
    {
        GameObject[] platformsSide = side == _PlayerSide.SideA ? platformsSideA : platformsSideB;
        if (platformsSide == null || platformsSide.Length == 0)
        {
            Debug.LogError("Check SpawnPoints! Side - " + side);
            return FindObjectOfType<Platform>();
        }
        int index = 0;
        if (platformNum < platformsSide.Length)
        {
            index = platformNum;
        }
        return platformsSide[index].GetComponent<Platform>();
    }

    /// <summary>
    /// Drops the current build selection and hides the confirmed-point indicator; indicator2 is
    /// left as it is.
    /// </summary>
    public static void ClearBuildPoint()
    {
        currentBuildInfo = null;
        ClearIndicator();
    }

    public static void ClearIndicator()
    {
        if (indicator != null)
            indicator.SetActive(false);
    }

    public static Platform currentPlatform;

    private static GameObject indicator;
    private static GameObject indicator2;
    /// <summary>
    /// Uses the same grid snapping as CheckBuildPoint, but only moves indicator2 and tints it red
    /// or green; it never touches currentBuildInfo. It returns at once when indicators are off,
    /// since indicator2 then does not exist.
    /// </summary>
    public static void SetIndicator(Vector3 pointer)
    {
        if (!buildManager.enableTileIndicator)
            return;

        // The raycast sees only platforms, while the overlap below uses the complement of platform
        // plus terrain, so only other objects count as obstacles.
        LayerMask platformLayerMask = 1 << LayerManager.LayerPlatform();

        LayerMask layerMask = 1 << LayerManager.LayerPlatform();
        // add Terrain
        if (buildManager.terrainColliderLayer >= 0)
            layerMask = layerMask | (1 << (buildManager.terrainColliderLayer & 0x1F));

        Ray targetRay = Camera.main.ScreenPointToRay(pointer);
        RaycastHit hit;

        if (Physics.Raycast(targetRay, out hit, Mathf.Infinity, platformLayerMask))
        {
            for (int i = 0; i < buildManager.buildPlatforms.Length; i++)
            {
                Transform platform = buildManager.buildPlatforms[i].thisT;
                if (hit.transform == platform)
                {
                    // Cell count modulo 2: 1 for an odd number of cells and 0 for an even one, for
                    // example 5 cells gives 1 and 6 gives 0; it picks whether cell centers sit on
                    // whole or half-cell offsets.
                    float bieldN = platform.GetWorldScale().x * AIR_PLANE_ALTITUDE / _gridSize % 2;
                    float bieldM = platform.GetWorldScale().z * AIR_PLANE_ALTITUDE / _gridSize % 2;

                    // The yaw from the platform center to the hit, minus the platform's yaw, is
                    // the angle in the platform's frame; sine and cosine times the distance give
                    // the local right (x) and forward (y) offsets.
                    Quaternion hitPointToCenter = Quaternion.LookRotation(hit.point - platform.position);
                    float hitPositionDist = Vector3.Distance(hit.point, platform.position);
                    float x = (Mathf.Sin((hitPointToCenter.eulerAngles.y - platform.rotation.eulerAngles.y)
                                        * Mathf.Deg2Rad)) * hitPositionDist;
                    float y = (Mathf.Cos((hitPointToCenter.eulerAngles.y - platform.rotation.eulerAngles.y)
                                        * Mathf.Deg2Rad)) * hitPositionDist;

                    // Sign of each offset, ±1; a hit exactly on a platform axis makes x or y zero
                    // and this division NaN.
                    float nn = x / Mathf.Abs(x);
                    float mm = y / Mathf.Abs(y);

                    // Even count, grid 2, x = 3.4: (3.4 - 1)/2 = 1.2 rounds to 1, restoredX = 1,
                    // center 1*2 + 1 = 3 (cell 2..4). Odd count: 3.4/2 = 1.7 rounds to 2,
                    // restoredX = 0, center 4 (cell 3..5).
                    float n = Mathf.Round((x + ((bieldN - 1) * (nn * (_gridSize / 2)))) / _gridSize);
                    float m = Mathf.Round((y + ((bieldM - 1) * (mm * (_gridSize / 2)))) / _gridSize);

                    float restoredX = -(bieldN - 1) * (nn * (_gridSize / 2));
                    float restoredY = -(bieldM - 1) * (mm * (_gridSize / 2));

                    // TransformDirection applies only the platform's rotation, not its scale, so
                    // the offsets stay in world units before the platform position is added.
                    Vector3 posInPlatform1 = platform.TransformDirection(new Vector3(n, 0, m) * _gridSize);
                    posInPlatform1 = posInPlatform1 + platform.TransformDirection(new Vector3(restoredX, 0, restoredY));
                    Vector3 posInPlatform = posInPlatform1 + platform.position;

                    indicator2.SetActive(true);
                    indicator2.transform.position = posInPlatform;
                    indicator2.transform.rotation = platform.rotation;

                    // The sphere radius is 0.45 of a cell (0.9 for grid 2); any collider outside
                    // the platform and terrain layers makes the cell show red.
                    var colliders = Physics.OverlapSphere(posInPlatform, _gridSize / 2 * 0.9f, ~layerMask);
                    if (colliders.Length > 0)
                        indicator2.renderer.material.SetColor("_TintColor", Color.red);
                    else
                        indicator2.renderer.material.SetColor("_TintColor", Color.green);
                }
            }
        }
        else
        {
            // Hidden when the ray misses every platform. A hit on a platform-layer object missing
            // from buildPlatforms leaves the indicator unchanged.
            indicator2.SetActive(false);
        }
    }

    /// <summary>
    /// Returns false, leaving the previous currentBuildInfo in place, when the ray misses, the
    /// snapped cell is occupied, or the hit object is not in buildPlatforms. On success it stores a
    /// new BuildableInfo for the snapped cell and shows the indicator there.
    /// </summary>
    public static bool CheckBuildPoint(Vector3 pointer)
    {
        BuildableInfo info = new BuildableInfo();

        LayerMask platformLayerMask = 1 << LayerManager.LayerPlatform();
        // So we don't collide with ourselves
        LayerMask layerMask = 1 << LayerManager.LayerPlatform();
        // add Terrain
        if (buildManager.terrainColliderLayer >= 0)
            layerMask = layerMask | (1 << (buildManager.terrainColliderLayer & 0x1F));

        Ray targetRay = Camera.main.ScreenPointToRay(pointer);
        RaycastHit hit;

        if (Physics.Raycast(targetRay, out hit, Mathf.Infinity, platformLayerMask))
        {
            for (int i = 0; i < buildManager.buildPlatforms.Length; i++)
            {
                Transform platform = buildManager.buildPlatforms[i].thisT;
                if (hit.transform == platform)
                {
                    float bieldN = platform.GetWorldScale().x * AIR_PLANE_ALTITUDE / _gridSize % 2;
                    float bieldM = platform.GetWorldScale().z * AIR_PLANE_ALTITUDE / _gridSize % 2;

                    Quaternion hitPointToCenter = Quaternion.LookRotation(hit.point - platform.position);
                    float hitPositionDist = Vector3.Distance(hit.point, platform.position);
                    float x = (Mathf.Sin((hitPointToCenter.eulerAngles.y - platform.rotation.eulerAngles.y)
                                        * Mathf.Deg2Rad)) * hitPositionDist;
                    float y = (Mathf.Cos((hitPointToCenter.eulerAngles.y - platform.rotation.eulerAngles.y)
                                        * Mathf.Deg2Rad)) * hitPositionDist;

                    float nn = x / Mathf.Abs(x);
                    float mm = y / Mathf.Abs(y);

                    float n = Mathf.Round((x + ((bieldN - 1) * (nn * (_gridSize / 2)))) / _gridSize);
                    float m = Mathf.Round((y + ((bieldM - 1) * (mm * (_gridSize / 2)))) / _gridSize);
                    float restoredX = -(bieldN - 1) * (nn * (_gridSize / 2));
                    float restoredY = -(bieldM - 1) * (mm * (_gridSize / 2));

                    Vector3 posInPlatform1 = platform.TransformDirection(new Vector3(n, 0, m) * _gridSize);
                    posInPlatform1 = posInPlatform1 + platform.TransformDirection(new Vector3(restoredX, 0, restoredY));
                    Vector3 posInPlatform = posInPlatform1 + platform.position;

                    // check for an object at the build location
                    Collider[] colliders = Physics.OverlapSphere(posInPlatform, _gridSize / 2 * 0.9f, ~layerMask);
                    if (colliders.Length > 0)
                    {
                        return false;
                    }

                    info.buildable = true;
                    info.position = posInPlatform;
                    info.platform = buildManager.buildPlatforms[i];
                    // Array assignment copies the reference, so the info shares the platform's own
                    // buildableType and specialBuildableID arrays.
                    info.buildableType = buildManager.buildPlatforms[i].buildableType;
                    info.specialBuildableID = buildManager.buildPlatforms[i].specialBuildableID;
                    break;
                }
            }
        }
        else
        {

            return false;
        }

        // Still null when the ray hit a platform-layer collider that is not one of buildPlatforms.
        if (info.platform == null)
            return false;

        currentBuildInfo = info;

        if (buildManager.enableTileIndicator)
        {
            indicator.SetActive(true);
            indicator.transform.position = currentBuildInfo.position;
            // The indicator takes the platform's yaw, so it lines up with rotated grids.
            indicator.transform.rotation = currentBuildInfo.platform.thisT.rotation;
        }

        return true;
    }

    public static bool CheckBuildPoint(Vector3 pointer, _TowerType type)
    {
        // -1 means no special ID and selects the normal-platform check.
        return CheckBuildPoint(pointer, type, -1);
    }

    /// <summary>
    /// After the position check, a positive specialID must appear in the platform's
    /// specialBuildableID list. With no special ID, platforms that have any special IDs reject the
    /// build, and the type must be one of buildableType. Only the last failure marks
    /// currentBuildInfo.buildable false.
    /// </summary>
    public static bool CheckBuildPoint(Vector3 pointer, _TowerType type, int specialID)
    {
        if (!CheckBuildPoint(pointer))
            return false;

        // find in special type
        if (specialID > 0)
        {
            if (currentBuildInfo.specialBuildableID != null && currentBuildInfo.specialBuildableID.Length > 0)
            {
                foreach (int id in currentBuildInfo.specialBuildableID)
                {
                    if (id == specialID)
                        return true;
                }
            }
            return false;
        }

        // forbid on normal platform
        if (currentBuildInfo.specialBuildableID != null && currentBuildInfo.specialBuildableID.Length > 0)
            return false;

        foreach (_TowerType buildType in currentBuildInfo.buildableType)
        {
            if (type == buildType)
                return true;
        }

        currentBuildInfo.buildable = false;
        return false;
    }

    /// <summary>
    /// Runs on the master client only, and does nothing in multiplayer without a room. For each bot
    /// entry with units it places every unit in formation on the bot's platform, instantiates it as
    /// a room scene object carrying its packed stats, sets it up, links its battle result, gives it
    /// a waypoint and registers a Tank.
    /// </summary>
    public static void SpawnNetBotUnits()
    {
        if (Heap.GameMode == _GameMode.Multi && PhotonNetwork.room == null)
        {
            return;
        }
        foreach (var result in Heap.bots)
        {
            if (!result.user.IsBot || result.units.Count == 0)
                continue;

            // Checked inside the loop, so on a non-master client every bot entry is skipped.
            if (!PhotonNetwork.isMasterClient)
                continue;

            int i = 0;
            _PlayerSide side = result.user.Side;
            Platform platform = GetUserPlatform(side, result.platformNum);
            Vector3 platformPos = platform.transform.position;

            foreach (UnitBattleResult unitResult in result.units)
            {
                HangarUnit hangarUnit = PhotonHelper.GetBotHangarUnitByDefaultUnitID(unitResult.defaultUnitID);

                if (hangarUnit == null)
                    continue;

                // i counts only units actually spawned, since units without a hangar entry are
                // skipped before it is incremented.
                Vector3 spawnCoordWithOffset = GetSpawnCoordWithOffset(platformPos, platform.thisT.eulerAngles, result.units.Count, i);

                var name = hangarUnit.unit.name;

                // Uses the local user's Tier. With Tier 3, bot units 0 and 1 get level 3 and units
                // from index 2 on get 0.
                hangarUnit.crew.skilllvl1 = i + 1 >= Query.instance.CurrentUser.Tier ? 0 : Query.instance.CurrentUser.Tier;

                // Stats are computed before instantiation so they travel in the instantiation data
                // and are applied locally below.
                var netParams = GetCalculatedTankParams(hangarUnit, side, result.user.ID, result.user.Name);
                // https://doc.photonengine.com/en/onpremise/v4/best-practices/remote-procedure-calls
                var data = TankParamsToObject(netParams);
                // The Y coordinate is fixed at 0.15; InstantiateSceneObject makes the tank a
                // room-owned object rather than one owned by a player.
                var newTank = PhotonNetwork.InstantiateSceneObject(name, new Vector3(spawnCoordWithOffset.x, 0.15f, spawnCoordWithOffset.z), platform.thisT.rotation, 0, data);
                data = null;

                var tower = newTank.GetComponent<UnitTower>();
                
                tower.runtimeInstatiated = true;
                tower.tv.isBot = true;
                tower.spawnPosition = spawnCoordWithOffset;
                tower.side = side;

                // Stats go on before InitTower and Init, so initialization sees the final values.
                SetTankParams(tower, hangarUnit, side, netParams);
                tower.InitTower(towerCount += 1);

                tower.Init();
                tower.tv.Init();

                tower.tv.multiplayerBot = true;

                UnitBattleResult unitBattleResult = null;
                // Appends the unit to the battle result whose user ID matches the bot; with no
                // match, currentResultUnit stays null.
                foreach (var defUnitRes in NetworkMenu.BattleResults)
                {
                    if (result.user.ID == defUnitRes.user.ID)
                    {
                        defUnitRes.units.Add(unitResult);
                        unitResult.currUser = defUnitRes;
                        unitBattleResult = defUnitRes.units.Last();
                        break;
                    }
                }
                tower.currentResultUnit = unitBattleResult;

                AddBotAIMemoryItems(tower, side, platform, i);

                // Side is relative to the local player: another side is Enemy, the same side is
                // Ally.
                Side tankSide = side != Heap.side ? Side.Enemy : Side.Ally;
                Tank tank = new Tank(tower, tower.tv, tankSide);
                RTMModel.AddTank(tank);
                i += 1;
            }
        }
    }

    /// <summary>
    /// Fallback waypoint: the i-th cached checkpoint, or the tank's own position (so it holds
    /// still) when there are none or i is past the end. Each checkpoint used needs a
    /// NavigationTargetRig.
    /// </summary>
    public static void AddBotAIMemoryItems(UnitTower towerCom, int i)
    {
        AddBotAICommonData(towerCom);

        if (checkPoints == null || checkPoints.Length == 0 || i >= checkPoints.Length)
            towerCom.tv.mem.target = towerCom.thisT.position;
        else            
            towerCom.tv.mem.target = checkPoints[i].GetComponent<NavigationTargetRig>().Target.Position;
    }

    /// <summary>
    /// add RAIN memory items for our bots
    /// </summary>
    public static void AddBotAIMemoryItems(UnitTower unitTower, _PlayerSide side, Platform platform, int tankIndex)
    {
        // Vector3.zero stands for no point found, so a checkpoint placed exactly at the origin
        // triggers the index-based fallback. The team number lookup throws for platforms that were
        // not side-tagged.
        Vector3 targetPoint = GetTargetPointForBot(side, buildManager.GetTeamNumberByPlatform(platform), unitTower.tankType);        
        if (targetPoint != Vector3.zero)
        {
            unitTower.tv.mem.target = targetPoint;
            AddBotAICommonData(unitTower);
        }
        else
            AddBotAIMemoryItems(unitTower, tankIndex);
    }

    /// <summary>
    /// Both waypoint paths end here: bot flag, MoveTo mode and the alliance string; artillery also
    /// switches to guarding.
    /// </summary>
    public static void AddBotAICommonData(UnitTower unitTower)
    {
        unitTower.tv.isBot = true;
        unitTower.tv.mem.mode = AI.AIBehavior.MoveTo;
        unitTower.tv.mem.alliance = "A_01";
        if (unitTower.tankType == TankType.Artillery)
            unitTower.towerBehavior = _TowerBehavior.Guarding;
    }

    /// <summary>
    /// Get best Target Point for bot.
    /// </summary>
    public static Vector3 GetTargetPointForBot(_PlayerSide side, int teamNumber, TankType type = TankType.None, bool useNeutral = false)
    {
        Dictionary<TankType, List<Vector3>> checkpointList = GetCheckpointsFor(side, teamNumber, false);
        List<Vector3> pointList = new List<Vector3>();
        Vector3 result = Vector3.zero;

        switch (type)
        {
            case TankType.AntiTank:
                if (checkpointList.TryGetValue(TankType.AntiTank, out pointList))
                    result = pointList.FirstOrDefault();
                break;
            case TankType.Artillery:
                if (checkpointList.TryGetValue(TankType.Artillery, out pointList))
                    result = pointList.FirstOrDefault();
                break;
            case TankType.Car:
            case TankType.Light:
                if (checkpointList.TryGetValue(TankType.Car, out pointList))
                    result = pointList.FirstOrDefault();
                break;
            case TankType.Medium:
                if (checkpointList.TryGetValue(TankType.Medium, out pointList))
                    result = pointList.FirstOrDefault();
                break;
            case TankType.Heavy:
                if (checkpointList.TryGetValue(TankType.Heavy, out pointList))
                    result = pointList.FirstOrDefault();
                break;
            case TankType.None:
                if (checkpointList.TryGetValue(TankType.None, out pointList))
                    result = pointList.FirstOrDefault();
                break;
        }
        // pointList is the list held in the cache, so this removal lasts. Example: Medium [P1, P2]
        // gives P1 to the first bot and leaves [P2].
        if (result != Vector3.zero)
            pointList.Remove(result);
        return result;
    }

    /// <summary>
    /// The key joins the enum name, team number and flag, for example "SideA_2_False". On a miss,
    /// the empty dictionary is cached first and then filled with the positions of checkpoints whose
    /// CheckPointSettings.IsValid accepts this side and team, grouped by tankType in scene order.
    /// </summary>
    public static Dictionary<TankType, List<Vector3>> GetCheckpointsFor(_PlayerSide side, int teamNumber, bool useNeutral = false)
    {
        string key = side + "_" + teamNumber + "_" + useNeutral;
        Dictionary<TankType, List<Vector3>> cached;
        if (botCheckpointsByTeam.TryGetValue(key, out cached))
        {
            botCheckpoints = cached;
            return cached;
        }
        botCheckpoints = new Dictionary<TankType, List<Vector3>>();
        botCheckpointsByTeam.Add(key, botCheckpoints);

        // Objects without a NavigationTargetRig or without CheckPointSettings are skipped.
        GameObject[] all = GameObject.FindGameObjectsWithTag("checkpoint");
        
        List<NavigationTargetRig> navPointList = new List<NavigationTargetRig>();
        foreach (GameObject go in all)
        {
            var nav = go.GetComponent<NavigationTargetRig>();
            if (nav == null)
                continue;
            navPointList.Add(nav);
        }

        foreach (var nav in navPointList)
        {
            CheckPointSettings pointSettings = nav.GetComponent<CheckPointSettings>();
            if (pointSettings == null)
                continue;
            if (pointSettings.IsValid(side, teamNumber, useNeutral))
            {
                List<Vector3> positions = null;
                if (botCheckpoints.TryGetValue(pointSettings.tankType, out positions))
                    positions.Add(nav.Target.Position);
                else
                    botCheckpoints.Add(pointSettings.tankType, new List<Vector3>() { nav.Target.Position });
            }
        }

        return botCheckpoints;
    }

    /// <summary>
    /// TankBuilder builds the tank at pos; the rotation is applied only when a tank came back, and
    /// null is passed on to the caller.
    /// </summary>
    public static GameObject SpawnTank(string name, Vector3 pos, Quaternion rot)
    {
        GameObject tank = TankBuilder.GetTank(name, pos);
        if (tank != null)
            tank.transform.rotation = rot;
        return tank;
    }

    /// <summary>
    /// The trigger side sets the player side: Enemy maps to SideB and anything else to SideA. A
    /// name that matches a default hangar unit goes through SpawnCPU with computed stats; otherwise
    /// the bare prefab is loaded from Resources and given a placeholder result entry.
    /// </summary>
    public static Transform SpawnCPUUnitByName(string name, Vector3 pos, float rotY, TriggerClass.Side _TrSide, bool isBot)
    {
        //rotY 90grad = 90*Pi/180 = 1.57079633
        bool isEnemy = _TrSide == TriggerClass.Side.Enemy;
        _PlayerSide side = isEnemy ? _PlayerSide.SideB : _PlayerSide.SideA;
        HangarUnit hangarUnit = GetHangarUnitByName(name);
        if (hangarUnit == null)
        {
            GameObject prefab = Resources.Load(name) as GameObject;
            if (prefab == null)
            {
                Debug.LogError("Prefab " + name + " not found");
                return null;
            }
            GameObject tank = (GameObject)Instantiate(prefab, pos, Quaternion.EulerAngles(0, rotY * Mathf.PI / 180, 0));
            tank.GetComponent<TankVehicle>().isBot = isBot;
            UnitTower tower = tank.GetComponent<UnitTower>();
            tower.spawnPosition = pos;
            tower.side = side;
            tower.InitTower(towerCount += 1);
            tower.Init();
            tower.tv.Init();
            tower.side = side;
            tower.userID = -1;
            tower.ApplyCrewStats();
            UnitBattleResult unitBattleResult = new UnitBattleResult(name, -1, 100, 100, 1, 1, 0, 0, 0, 0, 0, 0, 0, 0, TankType.Car, -1, string.Empty, 0);
            // Index 0 holds the ally results and 1 the enemy results, so this path needs
            // NetworkMenu.BattleResults to hold at least two entries.
            NetworkMenu.BattleResults[!isEnemy ? 0 : 1].units.Add(unitBattleResult);
            unitBattleResult.currUser = NetworkMenu.BattleResults[!isEnemy ? 0 : 1];
            tower.currentResultUnit = unitBattleResult;
            return tower.transform;
        }
        else
        {
            return SpawnCPU(hangarUnit.unit.name, pos, Quaternion.EulerAngles(0, rotY * Mathf.PI / 180, 0), side, hangarUnit, hangarUnit.unit, isBot, isEnemy);
        }
    }

    /// <summary>
    /// Loads the default units on first use if Awake did not, then returns the first unit whose
    /// unit name matches exactly, or null.
    /// </summary>
    public static HangarUnit GetHangarUnitByName(string name)
    {
        if (defaultHangarUnits == null)
            defaultHangarUnits = Query.instance.GetAllDefaultUnitsToHangar(false);

        foreach (HangarUnit hu in defaultHangarUnits)
        {
            if (hu.unit.name == name)
                return hu;
        }
        return null;
    }

    /// <summary>
    /// In multiplayer only the master client instantiates, and other clients get null. CPU units
    /// use user ID -1 and the name "Enemy", and their result entry is added to the last
    /// BattleResults entry.
    /// </summary>
    public static Transform SpawnCPU(string name, Vector3 pos, Quaternion rot, _PlayerSide _side, HangarUnit hangarUnit, DefaultUnit defaultUnit, bool isBot, bool cpu)
    {
        int userID = -1;
        string userName = "Enemy";
        NetworkTankParams netParams = GetCalculatedTankParams(hangarUnit, _side, userID, userName);
        GameObject newTank;
        if (Heap.GameMode == _GameMode.Multi)
        {
            if (PhotonNetwork.isMasterClient)
            {
                var data = TankParamsToObject(netParams);
                newTank = PhotonNetwork.Instantiate(name, pos, rot, 0, data);
                data = null;
            }
            else
                return null;
        }
        else
        {
            newTank = SpawnTank(name, pos, rot);
        }

        newTank.GetComponent<TankVehicle>().isBot = isBot;

        UnitTower tower = newTank.GetComponent<UnitTower>();
        tower.spawnPosition = pos;

        // Here InitTower runs before SetTankParams, the reverse of the order in BuildTowerNew and
        // SpawnNetBotUnits.
        tower.InitTower(towerCount += 1);

        SetTankParams(tower, hangarUnit, _side, netParams);
        tower.side = _side;

        // cache result link
        UnitBattleResult unitBattleResult = new UnitBattleResult(hangarUnit.GetName(), hangarUnit.id, hangarUnit.GetHp(), hangarUnit.GetBaseMaxHp(),
                hangarUnit.shell_num, hangarUnit.extra_shell_num, 0, 0, 0, 0, 0, 0, 0, 0, hangarUnit.unit.type, hangarUnit.unit.id, hangarUnit.GetJSONStats(), hangarUnit.power);
        // Ensures BattleResults exists and has an enemy entry, so LastOrDefault below is either
        // the appended "Enemy" entry or the second placeholder.
        InitUserResultIfNULL();
        NetworkMenu.BattleResults.LastOrDefault().units.Add(unitBattleResult);
        unitBattleResult.currUser = NetworkMenu.BattleResults.LastOrDefault();
        tower.currentResultUnit = unitBattleResult;

        ClearBuildPoint();

        tower.Init();
        tower.tv.Init();
        // Written again after Init, so these values win over anything Init assigns.
        tower.side = _side;
        tower.userID = -1;
        return tower.transform;
    }

    /// <summary>
    /// A null list becomes two empty placeholder entries. A non-empty list without user ID -1 gets
    /// an "Enemy" entry appended. An empty list is left empty, and LastOrDefault in SpawnCPU then
    /// returns null.
    /// </summary>
    private static void InitUserResultIfNULL()
    {
        if (NetworkMenu.BattleResults == null)
        {
            List<UserBattleResult> battleResults = new List<UserBattleResult>();
            battleResults.Add(new UserBattleResult(string.Empty, false));
            battleResults.Add(new UserBattleResult(string.Empty, false));
            NetworkMenu.BattleResults = battleResults;
            return;
        }
        else if (NetworkMenu.BattleResults.Count > 0)
        {
            var hasEnemy = NetworkMenu.BattleResults.Exists(a => a.user.ID == -1);
            if (!hasEnemy)
                NetworkMenu.BattleResults.Add(new UserBattleResult("Enemy", true));
        }
    }

    #region Spawn Player Units
    /// <summary>
    /// DO NOT set exact rotation as in 360 mode it will lead to incorrect placement of tanks. 
    /// </summary>
    public static void SpawnSelectedPlayerUnits()
    {
        // Places each selected hangar unit on the local platform in formation, registers it as a
        // Self tank, and updates event-mission state.
        if (Heap.selectedUnits == null)
            return;

        // photon online still not init
        if (Heap.GameMode == _GameMode.Multi && PhotonNetwork.room == null)
        {
            return;
        }

        int cnt = 0;

        // myTanks is emptied before spawning. The old tanks are added back only if the combined
        // count stays under 6: 3 new plus 2 old keeps them, 4 plus 2 drops them.
        var previousTanks = new List<Tank>();
        previousTanks.AddRange(RTMModel.myTanks);
        RTMModel.myTanks.Clear();

        foreach (int id in Heap.selectedUnits)
        {
            // An id of 0 is an empty selection slot.
            if (id == 0)
            {
                continue;
            }

            // The result is used without a null check, so every non-zero id must resolve to a
            // hangar unit.
            HangarUnit hangarUnit = Query.instance.GetHangarUnitByID(id);

            // not spawn dead units
            if (Heap.currentBattleType == BattleType.EventMission && EventService.Instance.IsDead(Heap.userMissionEvent, hangarUnit.id, Heap.eventCellIndex))
            {
                continue;
            }

            Vector3 spawnCoord = spawnSpotCoord;
            // The formation count is the number of units in the current user's result (capped at 5
            // inside), and cnt picks the slot.
            spawnCoord = GetSpawnCoordWithOffset(spawnCoord, currentPlatform.thisT.eulerAngles, Heap.currentResultUser.units.Count, cnt);

            Transform unitTower = BuildTowerNew(hangarUnit.unit.name, new Vector3(spawnCoord.x, 0.15f, spawnCoord.z), currentPlatform, Heap.side, hangarUnit);

            Tank tank = new Tank(unitTower.gameObject.GetComponent<UnitTower>(), unitTower.gameObject.GetComponent<TankVehicle>(), Side.Self);
            RTMModel.AddTank(tank);

            if (Heap.currentBattleType == BattleType.EventMission)
            {
                EventService.Instance.SetUnitStateFromUserMissionEvent(Heap.userMissionEvent, Heap.eventCellIndex, hangarUnit.id);
            }

            cnt += 1;
        }

        if (RTMModel.myTanks.Count + previousTanks.Count < 6)
        {
            RTMModel.myTanks.AddRange(previousTanks);
        }

        // The flag is stored per user id by concatenating the id to the key.
        PlayerPrefs.SetInt("multi_player_spawned_units" + Query.instance.CurrentUser.id, 1);
    }

    /// <summary>
    /// Multiplayer uses PhotonNetwork.Instantiate, so the tank belongs to the local player, with
    /// the platform's rotation. Stats are applied before InitTower and Init. The battle result is
    /// then looked up by the unit's hangar id.
    /// </summary>
    public static Transform BuildTowerNew(string name, Vector3 pos, Platform platform, _PlayerSide _side, HangarUnit hangarUnit)
    {
        NetworkTankParams netParams = GetCalculatedTankParams(hangarUnit, _side);

        GameObject newTank;
        if (Heap.GameMode == _GameMode.Multi)
        {
            var data = TankParamsToObject(netParams);
            newTank = PhotonNetwork.Instantiate(name, pos, platform.thisT.rotation, 0, data);
            data = null;
        }
        else
        {
            newTank = SpawnTank(name, pos, platform.thisT.rotation);
        }

        UnitTower tower = newTank.GetComponent<UnitTower>();
        tower.runtimeInstatiated = true;
        tower.spawnPosition = pos;
        tower.side = _side;

        SetTankParams(tower, hangarUnit, _side, netParams);

        tower.InitTower(towerCount += 1);

        tower.Init();
        tower.tv.Init();

        UnitBattleResult unitResult = FindUnitInResult(NetworkMenu.BattleResults.FirstOrDefault(u => u.user.ID == Query.instance.CurrentUser.id), tower.hangarUnit.id);
        if (unitResult != null)
            tower.currentResultUnit = unitResult;
        else
            Debug.Log("Levy tank = " + name);
        return tower.transform;
    }

    /// <summary>
    /// Searches every user entry in NetworkMenu.BattleResults, skipping null unit lists, and
    /// returns the first unit with a matching hangarId, or null when none matches.
    /// </summary>
    public static UnitBattleResult FindUnitInResult(UserBattleResult user, int hangarID)
    {
        UnitBattleResult ubr = null;
        foreach (var u in NetworkMenu.BattleResults)
        {
            if (u.units == null) continue;
            ubr = u.units.FirstOrDefault(un => un.hangarId == hangarID);
            if (ubr != null)
                return ubr;
        }
        return null;
    }

    /// <summary>
    /// Copies computed params onto the tower, fills both shell slots from the hangar unit, then
    /// applies crew stats last, so crew modifiers see the final base values.
    /// </summary>
    public static void SetTankParams(UnitTower tower, HangarUnit hangarUnit, _PlayerSide _side, NetworkTankParams p)
    {
        tower.hangarUnit = hangarUnit;
        tower.defaultUnit = hangarUnit.unit;
        if (tower.hangarUnit == null)
            return;
        UserCrew crew = tower.hangarUnit.crew;
        if (crew != null)
        {
            tower.crew = crew;
            // For tier-3 units in multiplayer, the tower gets a new UserCrew that copies the
            // identity and skill ids but puts literal values in the remaining slots; the hangar
            // unit's own crew object is left unchanged.
            if (hangarUnit.unit.Tier == 3 && Heap.GameMode == _GameMode.Multi)
            {
                tower.crew = new UserCrew(crew.id, crew.user, crew.crewId, crew.level, crew.experience, crew.tier, crew.name, (int)crew.side, crew.eliteSkillId,
                    crew.skillId1, crew.skillId2, crew.skillId3, crew.skillId4, crew.skillId5, 9, 3, 1, 0, 0, crew.eliteSkilllvl);
            }
            // A skill level of 0 is looked up as level 1, but lvl keeps the raw value, which may
            // be 0.
            Skills activeSkill = new Skills(Query.instance.GetSkill(crew.skillId2, crew.skilllvl2 != 0 ? crew.skilllvl2 : 1));
            activeSkill.lvl = crew.skilllvl2;
            tower.activeAbilityNew = activeSkill;

            Skills autoSkill = new Skills(Query.instance.GetSkill(crew.skillId5, crew.skilllvl5 != 0 ? crew.skilllvl5 : 0));
            tower.autoAbilityNew = autoSkill;
        }
        // SetFullHP fills to the maximum, then HP is overwritten, so a damaged unit starts
        // damaged, for example 350 of 500.
        tower.SetFullHP(p.maxHP);
        tower.HPAttribute.baseMaxHP = p.maxHP;
        tower.HPAttribute.HP = p.HP;

        tower.baseStat.turretTurnSpeed = p.turret_turn_speed;
        tower.baseStat.aimingTime = p.aiming_time;
        tower.baseStat.cooldown = p.cooldown;
        tower.baseStat.reloadDuration = p.reload_duration;
        tower.baseStat.clipSize = p.clipsize;
        tower.baseStat.visibilityR = p.visibility_radius;
        tower.baseStat.speed = p.speed;
        tower.baseStat.frontArmor = p.front_armor;
        tower.baseStat.backArmor = p.back_armor;
        tower.baseStat.sideArmor = p.side_armor;
        tower.baseStat.accuracyMin = p.min_accuracy;
        tower.baseStat.accuracyMax = p.max_accuracy;
        tower.baseStat.armorKoef = p.armorKoeff;
        tower.rigidbody.mass = p.mass;
        tower.tankType = p.type;
        tower.baseStat.range = p.base_range;
        tower.power = p.power;
        tower.unitName = p.unitname;
        tower.baseStat.turnSpeed = p.turn_speed;
        tower.size = p.size;
        tower.hangarID = p.hangarID;
        tower.userID = p.userID;
        tower.baseStat.damage = p.base_damage;
        tower.baseStat.minDamage = p.base_damage;
        tower.baseStat.armorPiercing = p.base_piercing;
        // Slot 0 is the main shell and slot 1 the extra shell. A null shell leaves that slot's
        // stats as they are, but its ShellsCount is still set.
        ApplyShellStats(tower, tower.hangarUnit.shell_type, 0);
        tower.upgradeStat[0].ShellsCount = tower.hangarUnit.shell_num;
        ApplyShellStats(tower, tower.hangarUnit.extra_shell_type, 1);
        tower.upgradeStat[1].ShellsCount = tower.hangarUnit.extra_shell_num;

        tower.ApplyCrewStats();
    }

    /// <summary>
    /// Piercing, damage and range are the base stat plus the shell bonus; koefPiercing, aoe radius,
    /// type and icon are taken straight from the shell. Example: base damage 100 plus maxdamage 20
    /// gives 120, and baseShellMaxDamage is also 120. baseStat must be set before this call.
    /// </summary>
    public static void ApplyShellStats(UnitTower tower, ShellShop sh, int ind)
    {
        if (sh == null) return;
        tower.upgradeStat[ind].koefPiercing = sh.koef_piercing;
        tower.upgradeStat[ind].armorPiercing = tower.baseStat.armorPiercing + sh.armor_piercing;
        tower.upgradeStat[ind].minDamage = tower.baseStat.minDamage + sh.mindamage;
        tower.upgradeStat[ind].damage = tower.baseStat.damage + sh.maxdamage;
        tower.upgradeStat[ind].aoeRadius = sh.aoeRadius;
        tower.upgradeStat[ind].range = tower.baseStat.range + sh.range;
        tower.upgradeStat[ind].shellType = (_ShellType)sh.type;
        tower.upgradeStat[ind].icon = sh.icon;
        tower.upgradeStat[ind].baseShellKoefPiercing = tower.upgradeStat[ind].koefPiercing;
        tower.upgradeStat[ind].baseShellArmorPiercing = tower.upgradeStat[ind].armorPiercing;
        tower.upgradeStat[ind].baseShellMaxDamage = tower.upgradeStat[ind].damage;
        tower.upgradeStat[ind].baseShellMinDamage = tower.upgradeStat[ind].minDamage;
        tower.upgradeStat[ind].baseShellAoeRadius = tower.upgradeStat[ind].aoeRadius;
        tower.upgradeStat[ind].baseShellRange = tower.upgradeStat[ind].range;
    }

    /// <summary>
    /// Fixed 39-slot layout that ObjectToTankParams reads back by index. Any new field needs the
    /// same index on both sides and a larger array; enums travel as int.
    /// </summary>
    public static object[] TankParamsToObject(NetworkTankParams p)
    {
        object[] data = new object[39];
        data[0] = p.userID;
        data[1] = p.userName;
        data[2] = p.hangarID;
        data[3] = p.unitname;
        data[4] = p.maxHP;
        data[5] = p.HP;
        data[6] = p.front_armor;
        data[7] = p.back_armor;
        data[8] = p.side_armor;
        data[9] = p.armorKoeff;
        data[10] = p.mass;
        data[11] = p.speed;
        data[12] = p.visibility_radius;
        data[13] = p.power;
        data[14] = p.cooldown;
        data[15] = p.reload_duration;
        data[16] = p.aiming_time;
        data[17] = p.clipsize;
        data[18] = p.turn_speed;
        data[19] = p.turret_turn_speed;
        data[20] = p.shell_num;
        data[21] = p.extra_shell_num;
        data[22] = (int)p.type;
        data[23] = (int)p.side;
        data[24] = (int)p.size;
        data[25] = p.wounds;
        data[26] = p.crewManeuver;
        data[27] = p.crewDetection;
        data[28] = p.crewAiming;
        data[29] = p.crewReloading;
        data[30] = p.defaultUnitID;
        data[31] = p.shellID;
        data[32] = p.extraShellID;
        data[33] = p.base_piercing;
        data[34] = p.base_range;
        data[35] = p.min_accuracy;
        data[36] = p.max_accuracy;
        data[37] = p.base_damage;
        data[38] = p.jsonStats;

        return data;
    }

    /// <summary>
    /// Each cast unboxes the exact stored type (int mass, double crew values, int enums), so the
    /// array must keep those types; a float where an int is expected throws InvalidCastException.
    /// </summary>
    public static NetworkTankParams ObjectToTankParams(object[] data)
    {
        NetworkTankParams p = new NetworkTankParams();
        p.userID = (int)data[0];
        p.userName = (string)data[1];
        p.hangarID = (int)data[2];
        p.unitname = (string)data[3];
        p.maxHP = (int)data[4];
        p.HP = (int)data[5];
        p.front_armor = (float)data[6];
        p.back_armor = (float)data[7];
        p.side_armor = (float)data[8];
        p.armorKoeff = (float)data[9];
        p.mass = (int)data[10];
        p.speed = (float)data[11];
        p.visibility_radius = (float)data[12];
        p.power = (int)data[13];
        p.cooldown = (float)data[14];
        p.reload_duration = (float)data[15];
        p.aiming_time = (float)data[16];
        p.clipsize = (int)data[17];
        p.turn_speed = (float)data[18];
        p.turret_turn_speed = (float)data[19];
        p.shell_num = (int)data[20];
        p.extra_shell_num = (int)data[21];
        p.type = (TankType)(int)data[22];
        p.side = (_PlayerSide)(int)data[23];
        p.size = (TankSize)(int)data[24];
        p.wounds = (string)data[25];
        p.crewManeuver = (double)data[26];
        p.crewDetection = (double)data[27];
        p.crewAiming = (double)data[28];
        p.crewReloading = (double)data[29];
        p.defaultUnitID = (int)data[30];
        p.shellID = (int)data[31];
        p.extraShellID = (int)data[32];
        p.base_piercing = (float)data[33];
        p.base_range = (float)data[34];
        p.min_accuracy = (float)data[35];
        p.max_accuracy = (float)data[36];
        p.base_damage = (float)data[37];
        p.jsonStats = (string)data[38];
        return p;
    }

    /// <summary>
    /// Starts from the unit's base values, adds the hangar upgrades (aiming time and reload
    /// subtract), and for the local user's own units in a clan adds percentage bonuses. It ends
    /// with floors and clamps. A null hangar unit returns default params.
    /// </summary>
    public static NetworkTankParams GetCalculatedTankParams(HangarUnit hu, _PlayerSide _side, int userID = 0, string userName = "")
    {
        NetworkTankParams p = new NetworkTankParams();
        if (hu != null)
        {
            p.min_accuracy = hu.unit.min_accuracy;
            p.max_accuracy = hu.unit.max_accuracy;
            p.base_range = hu.unit.range;
            
            // A userID of 0 or an empty name means the current user; bots pass their own IDs and
            // CPU units pass -1 with "Enemy".
            p.userID = userID != 0 ? userID : Query.instance.CurrentUser.id;
            p.userName = userName != string.Empty ? userName : Query.instance.CurrentUser.name;
            p.hangarID = hu.id;
            // get base defaults by hangar unit
            p.unitname = hu.GetName();
            p.maxHP = hu.GetBaseMaxHp();
            p.HP = hu.GetHp();
            p.front_armor = hu.unit.front_armor;
            p.back_armor = hu.unit.back_armor;
            p.side_armor = hu.unit.side_armor;

            p.type = hu.unit.type;
            // Scaled by 1000 and truncated, so 12.5 becomes 12500.
            p.mass = (int)(hu.unit.mass * 1000);
            p.speed = hu.unit.speed;
            p.visibility_radius = hu.unit.visiblityRadius;
            p.power = hu.power;

            p.cooldown = hu.unit.cooldown;
            p.reload_duration = hu.unit.reloadDuration;
            p.aiming_time = hu.unit.aiming_time;
            p.clipsize = hu.unit.clipsize;
            p.turn_speed = hu.unit.turn_speed;
            p.turret_turn_speed = hu.unit.turret_turn_speed;
            p.shell_num = hu.shell_num;
            p.extra_shell_num = hu.extra_shell_num;
            p.side = _side;
            p.armorKoeff = hu.unit.koef_reflect_armor;
            p.size = hu.unit.size;

            p.defaultUnitID = hu.unit.id;
            // 0 when no shell is assigned.
            p.shellID = hu.shell_type != null ? hu.shell_type.id : 0;
            p.extraShellID = hu.extra_shell_type != null ? hu.extra_shell_type.id : 0;
            p.base_damage = hu.unit.damage;
            p.base_piercing = hu.unit.piercing;


            // Hardcoded Upgrade
            p.front_armor += hu.GetParamUpgrade(UpgradeType.frontArmor);
            p.back_armor += hu.GetParamUpgrade(UpgradeType.backArmor);
            p.side_armor += hu.GetParamUpgrade(UpgradeType.sideArmor);
            p.speed += hu.GetParamUpgrade(UpgradeType.speed);
            p.turn_speed += hu.GetParamUpgrade(UpgradeType.turnSpeed);
            p.aiming_time -= hu.GetParamUpgrade(UpgradeType.aimingTime);
            p.reload_duration -= hu.GetParamUpgrade(UpgradeType.reloadDuration);
            p.min_accuracy += hu.GetParamUpgrade(UpgradeType.minAccuracy);
            p.max_accuracy += hu.GetParamUpgrade(UpgradeType.maxAccuracy);
            p.visibility_radius += hu.GetParamUpgrade(UpgradeType.visibilityRadius);
            p.base_range += hu.GetParamUpgrade(UpgradeType.range);
            // The maxHP upgrade raises both current and maximum HP by the same amount.
            p.HP += (int)hu.GetParamUpgrade(UpgradeType.maxHP);
            p.maxHP += (int)hu.GetParamUpgrade(UpgradeType.maxHP);
            p.base_damage += hu.GetParamUpgrade(UpgradeType.damage);
            p.base_piercing += hu.GetParamUpgrade(UpgradeType.piercing);

            // CLAN skill bonus
            if (Query.instance.clan != null && p.userID == Query.instance.CurrentUser.id)
            {
                int skillHP = 0;
                int skillRechargeBonus = 0;
                switch (hu.unit.type)
                {
                    case TankType.Car:
                        skillHP = Query.instance.CurrentUser.GetCurrentSkillBonus(Clan.Skills.CurrentMaterialsCars);
                        break;
                    case TankType.Light:
                    case TankType.Medium:
                    case TankType.AntiTank:
                        skillHP = Query.instance.CurrentUser.GetCurrentSkillBonus(Clan.Skills.CurrentMaterialsMiddle);
                        break;
                    case TankType.Heavy:
                    case TankType.Artillery:
                        skillHP = Query.instance.CurrentUser.GetCurrentSkillBonus(Clan.Skills.CurrentMaterialsHeavy);
                        break;
                    default:
                        break;
                }
                switch (hu.unit.type)
                {
                    case TankType.Car:
                    case TankType.Light:
                        skillRechargeBonus = Query.instance.CurrentUser.GetCurrentSkillBonus(Clan.Skills.RechargeCarsLight);
                        break;
                    default:
                        skillRechargeBonus = Query.instance.CurrentUser.GetCurrentSkillBonus(Clan.Skills.RechargeOthers);
                        break;
                }
                int skillVisibilityRadius = Query.instance.CurrentUser.GetCurrentSkillBonus(Clan.Skills.SensorSystems);
                int skillSpeed = Query.instance.CurrentUser.GetCurrentSkillBonus(Clan.Skills.CurrentSuspension);
                // Bonuses are percentages of the unit's base values, not of the upgraded ones.
                // Example: base max HP 400 with skillHP 10 adds 40 to both HP values; a 5 s reload
                // with 20% recharge loses 1 s.
                int hpBonus = (int)(hu.GetBaseMaxHp() * (skillHP / 100f));
                p.maxHP += hpBonus;
                p.HP += hpBonus;

                p.reload_duration -= hu.unit.reloadDuration * (skillRechargeBonus / 100f);
                p.visibility_radius += hu.unit.visiblityRadius * (skillVisibilityRadius / 100f);
                p.speed += hu.unit.speed * (skillSpeed / 100f);
            }

            // Gives the hangar unit an empty crew when it has none, a change SetTankParams later
            // relies on.
            if (hu.crew == null)
                hu.crew = new UserCrew();

            p.wounds = string.Empty;
            p.crewManeuver = 0;
            p.crewDetection = 0;
            p.crewAiming = 0;
            p.crewReloading = 0;
            // Reload and aiming are floored at 0.1 after the subtractions, and min accuracy is
            // capped at max accuracy, so an upgrade can never push them past those limits.
            p.aiming_time = Mathf.Max(0.1f, p.aiming_time);
            p.reload_duration = Mathf.Max(0.1f, p.reload_duration);
            p.min_accuracy = Mathf.Min(p.min_accuracy, p.max_accuracy);
            p.jsonStats = hu.GetJSONStats();
        }

        return p;
    }
    #endregion Spawn Player Units

    #region Sample Tower
    /// <summary>
    /// Filled by InitiateSampleTower in the same order as towers.
    /// </summary>
    public UnitTower[] sampleTower;

    /// <summary>
    /// Must run before ShowSampleTower. Each clone gets additive materials unless the prefab shader
    /// is kept, loses all its colliders so it cannot block raycasts or the occupancy overlap, and
    /// starts inactive.
    /// </summary>
    public static void InitiateSampleTower()
    {
        buildManager.sampleTower = new UnitTower[buildManager.towers.Length];
        for (int i = 0; i < buildManager.towers.Length; i++)
        {
            GameObject sampleObject = (GameObject)Instantiate(buildManager.towers[i].gameObject);
            buildManager.sampleTower[i] = sampleObject.GetComponent<UnitTower>();

            if (!buildManager.retainPrefabShaderForSamples)
                UnitUtility.SetMat2AdditiveRecursively(buildManager.sampleTower[i].thisT);


            if (sampleObject.collider != null)
                Destroy(sampleObject.collider);
            UnitUtility.DestroyColliderRecursively(sampleObject.transform);

            sampleObject.SetActive(false);
        }
    }

    public static void ShowSampleTower(int ID)
    {
        buildManager._ShowSampleTower(ID);
    }

    public void _ShowSampleTower(int ID)
    {
        // Does nothing when the same ID is already shown or no build point is selected; a
        // different sample already shown is hidden first.
        if (currentSampleID == ID || currentBuildInfo == null)
            return;
        else if (currentSampleID >= 0)
            ClearSampleTower();

        bool isBuildable = false;
        // Green when the sample's type is allowed on the selected platform, red otherwise; the
        // tint is skipped when prefab shaders are kept.
        foreach (_TowerType buildType in currentBuildInfo.buildableType)
        {
            if (buildType == sampleTower[ID].type)
            {
                isBuildable = true;
                break;
            }
        }
        if (!retainPrefabShaderForSamples)
        {
            if (isBuildable)
                UnitUtility.SetAdditiveMatColorRecursively(sampleTower[ID].thisT, Color.green);
            else
                UnitUtility.SetAdditiveMatColorRecursively(sampleTower[ID].thisT, Color.red);
        }
        currentSampleID = ID;
        sampleTower[ID].thisT.position = currentBuildInfo.position;
        sampleTower[ID].thisObj.SetActive(true);
    }

    public static void ClearSampleTower()
    {
        buildManager._ClearSampleTower();
    }

    public void _ClearSampleTower()
    {
        if (currentSampleID < 0)
            return;

        sampleTower[currentSampleID].thisObj.SetActive(false);

        currentSampleID = -1;
    }
    #endregion

    #region Public API
    /// <summary>
    /// -1 means no sample is shown; _ClearSampleTower resets it to this value.
    /// </summary>
    private int currentSampleID = -1;

    #endregion

    public static BuildableInfo GetBuildInfo()
    {
        return currentBuildInfo;
    }

    public static UnitTower[] GetTowerList()
    {
        return buildManager.towers;
    }

    public static float GetGridSize()
    {
        return _gridSize;
    }

    void OnDrawGizmos()
    {

    }

    public GameObject triggerParent;
    /// <summary>
    /// Runs every TriggerScene under triggerParent, then every TriggerObject in the scene. If
    /// triggerParent is null, neither group runs.
    /// </summary>
    public void GenerateSceneEvent(TriggerClass.EventCondition type)
    {
        if (triggerParent != null)
        {
            TriggerScene[] trigger = triggerParent.GetComponentsInChildren<TriggerScene>();

            foreach (TriggerScene tr in trigger)
                tr.Execute(type);

            Assets.Scripts.MapTriggers.TriggerObject[] triggerObjects = FindObjectsOfType<Assets.Scripts.MapTriggers.TriggerObject>();
            foreach (Assets.Scripts.MapTriggers.TriggerObject tObj in triggerObjects)
                tObj.Execute(type);
        }
    }

    public static UnitTower InstantiateAirPlane(Vector3 startPos, Vector3 endPos, PowerUp powerUp)
    {
        string towerName = "Bomber";
        Vector3 forward = Vector3.zero;

        if (Heap.GameMode == _GameMode.Multi)
        {
            // In multiplayer airstrikes, the tier is worked out from the selected units (ids of 0
            // or less skipped); at tier 3 the power-up's bomb shell id is overwritten in place,
            // which changes the shared shell object.
            if (powerUp.type == PowerUpType.Airstrike)
            {
                List<HangarUnit> hus = new List<HangarUnit>();
                foreach (int id in Heap.selectedUnits)
                {
                    if (id <= 0)
                        continue;
                    hus.Add(Query.instance.GetHangarUnitByID(id));
                }
                int tier = FightService.Instance.CalculateTierByUnits(hus);

                if (tier == 3 && powerUp.bombIdShell != null)
                {
                    powerUp.bombIdShell.id = 596;
                }
            }
        }

        // Airstrikes fly from start toward end. Scouts shift the end point by ±1 on x and z at
        // random (Range(0, 2) returns 0 or 1). Other types leave forward at zero.
        if (powerUp.type == PowerUpType.Airstrike)
        {
            forward = endPos - startPos;
        }
        else if (powerUp.type == PowerUpType.Exploring)
        {
            towerName = "AirScout";
            endPos.x += UnityEngine.Random.Range(0, 2) != 1 ? -1 : 1;
            endPos.z += UnityEngine.Random.Range(0, 2) != 0 ? -1 : 1;
            forward = endPos - startPos;
        }
        forward.Normalize();

        Quaternion planeRot = Quaternion.LookRotation(forward);
        // Example: start (0,0,0) with forward (1,0,0) gives a spawn point at (-50,10,0).
        Vector3 planePos = startPos + Vector3.up * AIR_PLANE_ALTITUDE - forward * AIR_PLANE_APPEAR_DISTANCE;

        GameObject plane;
        if (Heap.GameMode == _GameMode.Multi)
        {
            // Order: shell id (0 if none), bomb count, range 500, power-up type, side, start
            // position, user id, spread range, working time as float; the receiving component
            // reads by these positions.
            var data = new object[]  {
                    powerUp.bombIdShell == null ? 0 : powerUp.bombIdShell.id,
                    powerUp.bombNum,
                    500,
                    (int)powerUp.type,  // PowerUpType                    
                    (int)Heap.side,
                    startPos,
                    Query.instance.CurrentUser.id,
                    powerUp.range,
                    (float)powerUp.workingTime };
            plane = PhotonNetwork.Instantiate(towerName, planePos, planeRot, 0, data);
        }
        else
        {
            GameObject prefab = Resources.Load(towerName) as GameObject;
            plane = (GameObject)Instantiate(prefab, planePos, planeRot);
        }

        UnitTower tower = plane.GetComponent<UnitTower>();
        tower.runtimeInstatiated = true;
        tower.spawnPosition = startPos;
        tower.powerUPtype = powerUp.type;
        tower.side = Heap.side;
        tower.userID = Query.instance.CurrentUser.id;
        #region Add Shadow
        if (tower.shadow != null)
        {
            // The shadow is detached to the scene root, so it no longer follows the plane's
            // transform.
            tower.shadow.transform.parent = null;
        }
        #endregion
        if (powerUp.type == PowerUpType.Airstrike)
        {
            // A throwaway hangar unit carries the bomb shell, so ApplyShellStats adds the shell's
            // bonuses to the fixed base range of 500.
            HangarUnit hu = new HangarUnit();
            hu.shell_type = powerUp.bombIdShell;
            hu.shell_num = powerUp.bombNum;
            tower.upgradeStat[0].ShellsCount = powerUp.bombNum;
            tower.hangarUnit = hu;
            tower.baseStat.range = 500;
            ApplyShellStats(tower, hu.shell_type, 0);
        }

        tower.Init();
        tower.tv.Init();

        Animation planeAnim = tower.GetComponentInChildren<Animation>();
        if (planeAnim != null)
            planeAnim.Play("Fly");

        // Airstrikes start bombing right after Init; scouts only fly.
        if (powerUp.type == PowerUpType.Airstrike)
        {
            tower.BombAttack(Vector3.zero, 0, 0);
        }

        return tower;
    }

    public static UnitTower InstantiateArtilleryGun(Vector3 bombPos, PowerUp powerUp, bool mines = false)
    {
        string towerName = "ArtilleryGun";
        if (Heap.GameMode == _GameMode.Multi)
        {
            List<HangarUnit> hus = new List<HangarUnit>();
            foreach (int id in Heap.selectedUnits)
            {
                if (id <= 0)
                    continue;
                hus.Add(Query.instance.GetHangarUnitByID(id));
            }
            int tier = FightService.Instance.CalculateTierByUnits(hus);

            // At tier 3 the shell id is overwritten with no null check, so multiplayer calls need
            // powerUp.bombIdShell set.
            if (tier == 3)
            {
                powerUp.bombIdShell.id = 596;
            }
        }

        // The aim direction uses the GameControl plane's position, or (26,0,26) when there is
        // none, not bombPos.
        Vector3 artilleryPos = new Vector3(26, 0, 26);
        if (GameControl.gameControl.plane != null)
            artilleryPos = GameControl.gameControl.plane.position;

        // Example: platform at the origin and aim (26,0,26) give forward ≈ (0.707,0,0.707), so the
        // gun spawns at about (-21.2,0,-21.2), facing the aim point.
        Vector3 forward = (artilleryPos - currentPlatform.transform.position).normalized;
        Vector3 spawnPos = currentPlatform.transform.position - forward * ARTILLERY_GUN_APPEAR_DISTANCE;

        Quaternion rot = Quaternion.LookRotation(forward);

        GameObject plane;

        if (Heap.GameMode == _GameMode.Multi)
        {
            var data = new object[] { powerUp.bombIdShell == null ? 0 : powerUp.bombIdShell.id, //0 по умолчанию тот что начальный у бомбера.. 
                    powerUp.bombNum, 
                    500,
                    (int)powerUp.type, 
                    (int)Heap.side, 
                    bombPos, 
                    Query.instance.CurrentUser.id, 
                    powerUp.range /* радиус разброса - 30 метров, x2 радиус зоны поражения - 2*30 метров */, 
                    powerUp.reloadDuration 
            /* время перезарядки (на случай нескольких таких вызовов, чтоб блокировать клиентскую и серверную часть, чтоб != колдауна - не кастовали) */ };
            plane = PhotonNetwork.Instantiate(towerName, spawnPos, rot, 0, data);
        }
        else
        {
            GameObject prefab = Resources.Load(towerName) as GameObject;
            plane = (GameObject)Instantiate(prefab, spawnPos, rot);
        }

        UnitTower tower = plane.GetComponent<UnitTower>();
        tower.runtimeInstatiated = true;
        // For this unit spawnPosition holds the target point, not where the gun appears.
        tower.spawnPosition = bombPos;
        tower.powerUPtype = powerUp.type;
        tower.side = Heap.side;        
        tower.userID = Query.instance.CurrentUser.id;

        HangarUnit hu = new HangarUnit();
        hu.shell_type = powerUp.bombIdShell;        
        hu.shell_num = powerUp.bombNum;
        tower.upgradeStat[0].ShellsCount = powerUp.bombNum;
        tower.hangarUnit = hu;
        tower.baseStat.range = 500;
        ApplyShellStats(tower, hu.shell_type, 0);

        tower.Init();
        tower.tv.Init();

        // Mine mode reads bombIdShell.id directly, so it needs a shell; both modes pass the range,
        // the reload duration and 2f.
        if (mines)
            tower.PlaceMineField(bombPos, powerUp.range, powerUp.reloadDuration, 2f, powerUp.bombIdShell.id);
        else
            tower.ArtilleryStrike(bombPos, powerUp.range, powerUp.reloadDuration, 2f);

        return tower;
    }

    // i - 0..5; total <= 6
    // leads to max 30(count) tank offset from formation position
    private static Vector3 GetSpawnCoordWithOffset(Vector3 pos, Vector3 angles, int count, int i)
    {
        // The formation key is the truncated yaw plus the capped count, for example yaw 90.4 with
        // 3 units gives 93; vectors[i] is the offset. A missing key logs and returns pos
        // unchanged.
        if (count > 5)
            count = 5;

        List<Vector3> vectors = new List<Vector3>();
        if (GameControl.TankFormation.TryGetValue(((int)angles.y + count), out vectors))
            return pos + vectors[i];

        Debug.Log("No tank formation for angle=" + angles.y);
        return pos;
    }

    /// <summary>
    /// Returns null when the prefab is missing. Otherwise stats come from the trigger object, both
    /// shell slots use the same shop entry (a fixed fallback id when the configured one is not
    /// found), and a default crew is applied after InitTower.
    /// </summary>
    public static Transform SpawnTurretTower(ITriggerObjectTurretTower obj)
    {
        _PlayerSide side = obj.Side;
        GameObject prefab = Resources.Load(obj.PrefabName) as GameObject;

        if (prefab != null)
        {
            Debug.Log("spawn turret tower");
            GameObject turretTower = (GameObject)Instantiate(prefab, obj.ThisT.position, obj.ThisT.rotation);

            UnitTower tower = turretTower.GetComponent<UnitTower>();
            tower.spawnPosition = obj.ThisT.position;
            tower.side = side;
            int towerPointID = 0;
            tower.SetFullHP(obj.Hp);
            tower.upgradeStat[0].ShellsCount = obj.ShellCount;
            tower.upgradeStat[1].ShellsCount = obj.ExtraShellCount;
            tower.baseStat.visibilityR = obj.VisibilityR;
            tower.baseStat.range = obj.BaseRange;
            tower.baseStat.cooldown = obj.Cooldown;
            tower.baseStat.reloadDuration = obj.ReloadDuration;
            tower.baseStat.clipSize = obj.ClipSize;
            tower.baseStat.frontArmor = obj.FrontArmor;
            tower.baseStat.backArmor = obj.BackArmor;
            tower.baseStat.sideArmor = obj.SideArmor;
            // Only the first turret point gets the rotation limit.
            tower.towerPoints[towerPointID].maxRotationAngle = obj.MaxRotationAngle;

            ShellShop shop = Query.instance.GetShellShop(obj.ShellShopID);
            if (shop == null)
                shop = Query.instance.GetShellShop(6);

            if (shop != null)
            {
                ApplyShellStats(tower, shop, 0);
                ApplyShellStats(tower, shop, 1);
            }

            tower.InitTower(towerCount += 1);

            // Apply Default Stats.
            tower.crew = new UserCrew();
            tower.ApplyCrewStats();

            return turretTower.transform;
        }
        return null;
    }

    /// <summary>
    /// Names on the fixed list return the Resources prefab asset, not an instance; every other name
    /// returns a tank that TankBuilder builds at pos.
    /// </summary>
    public static GameObject PhotonInstantiate(string prefabName, Vector3 pos)
    {
        if (!isSpawnByTankBuilder(prefabName))
        {
            return Resources.Load(prefabName, typeof(GameObject)) as GameObject;
        }
        else
        {
            return TankBuilder.GetTank(prefabName, pos);
        }
    }

    /// <summary>
    /// False only for the seven listed names, true for any other name, including unknown ones.
    /// </summary>
    public static bool isSpawnByTankBuilder(string prefabName)
    {
        bool ret = false;
        switch (prefabName)
        {
            case "ArtilleryGun":
            case "AirScout":
            case "Bomber":
            case "Base01":
            case "ExplodingCistern01":
            case "BaseDestroyer":
            case "AntiTankMine":
                break;
            default:
                ret = true;
                break;
        }
        return ret;
    }

    #region Объекты, которые инстанцируются однократно, например сетевые переключатели
    /// <summary>
    /// Master client only: collects spawn triggers from the current map or, with no map, the whole
    /// scene, sorts them by GetOrder ascending, and in multiplayer spawns each as a room-owned
    /// scene object with its own data.
    /// </summary>
    public void InstantiateNetworkObjects()
    {
        if (PhotonNetwork.isMasterClient)
        {
            NetworkSpawnTrigger[] scenePointer = null;

            if (ScenesLoader.instance.CurrentMap == null)
            {
                scenePointer = FindObjectsOfType<NetworkSpawnTrigger>();
            }
            else
            {
                scenePointer = ScenesLoader.instance.CurrentMap.GetComponentsInChildren<NetworkSpawnTrigger>();
            }

            if (scenePointer == null)
                return;

            List<NetworkSpawnTrigger> tempList = new List<NetworkSpawnTrigger>();
            tempList.AddRange(scenePointer.OrderBy(o => o.GetOrder()).ToList());

            foreach (NetworkSpawnTrigger networkSpawnTrigger in tempList)
            {
                if (Heap.GameMode == _GameMode.Multi)
                {
                    var pos = networkSpawnTrigger.GetComponent<Transform>();
                    PhotonNetwork.InstantiateSceneObject(networkSpawnTrigger.GetPrefabName(), pos.position, pos.rotation, 0, networkSpawnTrigger.GetNetworkData());
                }
            }
        }
    }
    #endregion Объекты, которые инстанцируются однократно, например сетевые переключатели



    /// <summary>
    /// The mine goes 1.2 units behind the transform. Data slots are side, shell shop id, and the
    /// stats as JSON (empty when none); single-player passes the same array straight to Init, so
    /// both modes get the same payload.
    /// </summary>
    public static void InstantiateAntiTankMine(Transform tr, int shellShopID, _PlayerSide side, Dictionary<Skills.ParamType, double> stats)
    {
        string towerName = "AntiTankMine";

        GameObject tower;
        Vector3 positionGenerate = tr.position - tr.forward * 1.2f;
        object[] data = new object[3];
        data[0] = (int)side;
        data[1] = shellShopID;
        data[2] = stats != null ? JsonHelper.ToJson<Dictionary<Skills.ParamType, double>>(stats) : string.Empty; 
        
        if (Heap.GameMode == _GameMode.Multi)
        {
            tower = PhotonNetwork.Instantiate(towerName, positionGenerate, tr.rotation, 0, data);
        }
        else
        {
            GameObject prefab = Resources.Load(towerName) as GameObject;
            tower = (GameObject)Instantiate(prefab, positionGenerate, tr.rotation);            
            tower.GetComponent<AntiTankMineNetwork>().Init(data);
        }

        // The smoke effect appears at the transform itself, not at the offset mine position.
        ObjectPoolManager.Spawn(Effects.instance.mineSmokeCloud, tr.position, tr.rotation);
    }

    /// <summary>
    /// Same payload as the transform overload, but with an empty stats string and the mine placed
    /// exactly at pos.
    /// </summary>
    public static void InstantiateAntiTankMine(Vector3 pos, int shellShopID, _PlayerSide side)
    {
        string towerName = "AntiTankMine";

        GameObject tower;
        object[] data = new object[3];
        data[0] = (int)side;
        data[1] = shellShopID;
        data[2] = string.Empty;
        if (Heap.GameMode == _GameMode.Multi)
        {
            tower = PhotonNetwork.Instantiate(towerName, pos, new Quaternion(), 0, data);
        }
        else
        {
            GameObject prefab = Resources.Load(towerName) as GameObject;
            tower = (GameObject)Instantiate(prefab, pos, new Quaternion());
            tower.GetComponent<AntiTankMineNetwork>().Init(data);
        }

        ObjectPoolManager.Spawn(Effects.instance.mineSmokeCloud, pos, new Quaternion());
    }
}
