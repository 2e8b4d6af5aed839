/*
 * Turns touch and mouse input into camera moves, zoom, unit selection, drawn paths, group moves
 * and power-up targeting for the player's tanks. Gesture handlers and the per-frame TouchControls
 * resolve a screen point either to a unit through Select or to a ground point through getCoord,
 * where Vector3.zero means nothing was hit. Ground points go to MoveTanks, which places tanks on a
 * formation table keyed by heading plus group size and then runs the MoveAllTanks coroutine.
 * Camera steps pass through GetMoveWithRestrictions, which tests the screen against corner markers
 * that Awake builds from the map size. Selections live in RTMModel, and static fields share the
 * instance, the game state and the block flags.
 */
using System;
using System.Runtime.CompilerServices;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Tanks;
using Pathfinding;
using UnityEngine;
using TouchScript.Gestures;

public class GameControl : MonoBehaviour
{
	/// <summary>
	/// Raised at the end of a touch that drew a path, after the route has been handed to the
	/// selected vehicle and the line renderer has been cleared.
	/// </summary>
	public event Action onDrawPathComplete;
	/// <summary>
	/// Raised from singleTap with the tapped tower's tv whenever a tap hits a unit away from the
	/// UI, before any attack or targeting logic runs.
	/// </summary>
	public event Action<TankVehicle> onTapUnit;
	
	/// <summary>
	/// All three weights scale vectors that MoveAllTanks sums and then clamps to the vehicle's
	/// MaxSpeed, so once the sum exceeds that speed only their ratio changes the result.
	/// </summary>
	public static float _cohesion_weight = 60.0f; 			// the larger the value, the stronger the pull the boids have towards the centroid of the flock
	public static float _alignment_weight = 2000.0f; 		// the larger the value, the stronger the tendency of each boid will imitate the velocity of other boids in the flock
	public static float _separation_weight = 1000.0f;		// the larger the value, the stronger is the boids' tendency to avoid each other
	
	/// <summary>
	/// Offsets keyed by heading angle plus group size: keys 1-5 are for heading 0, 91-95 for 90,
	/// 181-185 for 180 and 271-275 for 270. MoveTanks scales each entry by formationScale.
	/// </summary>
	public static Dictionary<int, List<Vector3>> TankFormation = new Dictionary<int, List<Vector3>>();
	/// <summary>
	/// Uses the same keys as TankFormation but lays units out in a row; MakeLineFormation adds
	/// these offsets without scaling them.
	/// </summary>
	public static Dictionary<int, List<Vector3>> LineTankFormation = new Dictionary<int, List<Vector3>>();
	
	
	/// <summary>
	/// TouchControls and singleTap only act while this is Started; Awake resets it to Idle, so
	/// input stays inert until other code switches it.
	/// </summary>
	public static _GameState gameState = _GameState.Idle;
	
	/// <summary>
	/// Last destination passed to MoveTanks. MakeLineFormation reuses it, and falls back to the
	/// first tank's position while it is still zero.
	/// </summary>
	private Vector3 cachedDestination = Vector3.zero;
	/// <summary>
	/// Multiplies the TankFormation offsets, so an offset of (1.2, 0, 1) puts a tank at (1.8, 0,
	/// 1.5) from the destination.
	/// </summary>
	private float formationScale = 1.5f;
	
	public int playerLife = 10;
	public int playerResource = 100;
	
	public float sellTowerRefundRatio = 0.5f;

	#region Building physics

	
	/// <summary>
	/// These three values are handed to OverlayManager once in Awake; changing them later does not
	/// reach OverlayManager through this class.
	/// </summary>
	public float buildingBarWidthModifier = 1f;
	public float buildingBarHeightModifier = 1f;
	public Vector3 buildingBarPosOffset = new Vector3(0f, -0.5f, 0f);

#endregion	

	#region private "global" fields
	/// <summary>
	/// World points gathered while a path is being dragged. They mirror the line renderer's
	/// vertices, and the list is cleared when the touch ends.
	/// </summary>
	private List<Vector3> poly = new List<Vector3>();
	
	/// <summary>
	/// Limits on the camera's orthographic size. Awake uses the tablet pair by default and the
	/// phone pair when the screen diagonal is under 6 inches.
	/// </summary>
	private const int ZOOM_IN_TABLET = 4;
	private const int ZOOM_IN_PHONE = 3;
	private const int ZOOM_OUT_TABLET = 12;
	private const int ZOOM_OUT_PHONE = 9;
	/// <summary>
	/// Radius of the sphere cast in Select, so a tap can hit a unit up to half a unit away from the
	/// exact ray.
	/// </summary>
	private const float Radius = 0.5f;
	
	/// <summary>
	/// Static so that the static CamZP and CamZM can read them; they are zero until Awake runs.
	/// </summary>
	private static int maxZoomOut;
	private static int minZoomIn;
	
	/// <summary>
	/// Corners of the map rectangle on the XZ plane, set from the map size in Awake. CheckBounds
	/// uses them for its margin, and the corner markers are placed outward from them.
	/// </summary>
	private Vector3 leftUpCorner;
	private Vector3 rightUpCorner;
	private Vector3 leftDownCorner;
	private Vector3 rightDownCorner;
	
	private float flickTimePC = 0.2f;
	/// <summary>
	/// Longest press, in seconds, whose release still counts as a flick.
	/// </summary>
	private float flickTime = 0.5f;
	
	/// <summary>
	/// World-space camera bounds for flick scrolling: TouchControls zeroes a flick step on an axis
	/// if it would take camera x outside (-30, 70) or camera y outside (10, 80).
	/// </summary>
	private int shiftX1 = 70;
	private int shiftY1 = 10;
	private int shiftX2 = -30;
	private int shiftY2 = 80;
	
	/// <summary>
	/// Heading picked by the last MoveTanks call (0, 90, 180 or 270); MakeLineFormation adds the
	/// group size to it to build its key.
	/// </summary>
	private int cachedAngle = 0;
	
	public double deviceSize;
	#endregion
	
	#region public "global" fields
	[HideInInspector] public bool drawPathOn = true;
	#endregion

	#region Select zone fields
	[HideInInspector]	public LayerManager layerManager;

	/// <summary>
	/// Awake overwrites any inspector value with a fresh instance of the effects prefab, parented
	/// under this object and hidden.
	/// </summary>
	public RangeIndicator	rangeIndicatorH;
	public RangeIndicator	targetRangeIndicator;
	
	/// <summary>
	/// When assigned, Awake replaces these with clones parented here and with their renderer off.
	/// ShowGroupRange and ShowSelection use rangeIndicatorF's renderer directly, so it must be
	/// assigned before any unit is selected.
	/// </summary>
	public Transform		rangeIndicatorF;
	public Transform		targetIndicator;
	
	private Vector3 rangeIndicatorOffset = new Vector3(0f, 0.2f, 0f);
	
	/// <summary>
	/// World point the camera eases toward every Update. Vector3.zero means there is no target, so
	/// the world origin itself cannot serve as a target.
	/// </summary>
	[HideInInspector] public Vector3		camTarget;
	#endregion
	
	#region private fields

	/// <summary>
	/// The line renderer on this object draws the path being dragged; vertexCount tracks how many
	/// of its positions are in use.
	/// </summary>
	private LineRenderer lr;
	private int vertexCount = 0;
	
	/// <summary>
	/// Set to the latest instance in Awake; singleTap goes through it to clear evMapScroll.
	/// </summary>
	public static GameControl gameControl;
	
	#endregion
	
	// variables
    [HideInInspector] public	bool	evMapScroll		    = false;
	/// <summary>
	/// evMapScroll is set by any drag of more than one pixel and raises camFollowTarget's
	/// multiplier from 0.3 to 3.5. evDrawPath is set when a press starts on one of the player's
	/// tanks, and turns that drag into path drawing instead of scrolling. While startBuildUnitDrag
	/// is true, taps and single-touch handling are skipped.
	/// </summary>
	[HideInInspector] public	bool	evSelect		    = false;
	[HideInInspector] public	bool	evFastPress		    = false;
	[HideInInspector] public	bool	unitSelected        = false;
	[HideInInspector] public	bool	startBuildUnitDrag  = false;
	[HideInInspector] public	bool	pressOnBuildUnitPanel = false;
	[HideInInspector] public	bool	evDrawPath			= false;
	
	/// <summary>
	/// Set on any moved touch. Together with a short press time, it decides whether a release
	/// starts a flick.
	/// </summary>
	private	bool	evMoved;
	private	bool	evFlick;
	
	/// <summary>
	/// Flick endpoints are in screen pixels; vFlick is their difference per second, negated so the
	/// camera moves against the finger.
	/// </summary>
	private	Vector3	startFlickPoint;
	private	Vector3	endFlickPoint;
	private	Vector2	vFlick;
	
	/// <summary>
	/// Starts at 0.06 on a flick and drops by 0.0008 each frame, so a flick decays over about 75
	/// frames.
	/// </summary>
	private float speedFlick;
	private float speedScrollMap;
	private float speedZoom;
	
	/// <summary>
	/// Screen centre in pixels. It is computed with integer division, so a width of 1081 gives 540.
	/// </summary>
	private Vector2 screenResolD2 = Vector2.zero;
	private Vector3 vMove = Vector3.zero;
	private Vector3 vScr = Vector3.zero;
	private Vector2 vNewPos = Vector2.zero;
	
	/// <summary>
	/// Screen projections of the four corner markers, refreshed by UpdateCameraRestrictions; the p
	/// fields are the screen's own corners in pixels.
	/// </summary>
	private Vector3 vLT = Vector3.zero;
	private Vector3 vRT = Vector3.zero;
	private Vector3 vLB = Vector3.zero;
	private Vector3 vRB = Vector3.zero;
	private Vector2 pLT = Vector2.zero;
	private Vector2 pRT = Vector2.zero;
	private Vector2 pLB = Vector2.zero;
	private Vector2 pRB = Vector2.zero;
	/// <summary>
	/// Correction computed by CheckZoomOutOffset; it is reset to zero as soon as it has been
	/// applied.
	/// </summary>
	private Vector2 offs = Vector2.zero;
	
	/// <summary>
	/// Side values from GetSidePoint, one per screen corner against one marker edge. A negative
	/// value means that corner lies past the edge. For example, an edge from (100,800) to (900,800)
	/// with corner (0,1000) gives -160000.
	/// </summary>
	private float top;
	private float right;
	private float left;
	private float bottom;

	private float speedScroll = 0.15f;
	/// <summary>
	/// Drag-scroll state: the press position recentred on the screen centre, the current finger
	/// position, the world point at the screen centre when the press began, and the finger's offset
	/// from the centre.
	/// </summary>
	private Vector3 startMouseScrollPos = Vector3.zero;
	private Vector3 moveToMouseScrollPos = Vector3.zero;
	private Vector3 mainCamStartScrollPos = Vector3.zero;
	private Vector3 diffStartScrollPos = Vector3.zero;
	/// <summary>
	/// Tank that ShowSelection handled last; comparing against it detects a change of selection.
	/// </summary>
	private Tank selectedTank;

	/// <summary>
	/// True while a single or group selection exists, so rangeIndicatorH.Hide runs only once after
	/// the selection is cleared.
	/// </summary>
	public bool rangeIndicatorOn = false;
	/// <summary>
	/// lastDrawnTarget is the tower currently flagged with SetTargeted(true); currentTarget is the
	/// selected tank's target, read each frame.
	/// </summary>
	private UnitTower lastDrawnTarget;
	private UnitTower currentTarget;
	/// <summary>
	/// Per-call rotations built from degrees times fixedDeltaTime: at 0.02 s the target mark turns
	/// 0.6 degrees per frame and the selection mark 0.3 degrees.
	/// </summary>
	private Vector3 targetMarkRotation;
	private Vector3 selectedMarkRotation;

	/// <summary>
	/// Awake replaces these with new objects placed 18 units diagonally outside the map corners;
	/// camera restrictions test the screen against them.
	/// </summary>
	public Transform leftTop;
	public Transform rightTop;
	public Transform leftBottom;
	public Transform rightBottom;
	
	/// <summary>
	/// When set, CamZP and CamZM do nothing and drag-scrolling leaves camTarget alone.
	/// blockMouseClick is set by PauseGame and stops taps and TouchControls.
	/// </summary>
	[HideInInspector]
	public static bool blockCameraMove = false;
	[HideInInspector]
	public static bool blockMouseClick = false;
	
	//	FFI, workaround for Airstrike effect
	
	[HideInInspector] public Transform plane;
	/// <summary>
	/// Instance of the airstrike direction effect, spawned on press. It is destroyed whenever
	/// evAirstrikeDirection is set to false.
	/// </summary>
	private Transform airstrikeEffect;

	private bool _evAirstrikeDirection;
	/// <summary>
	/// Setting false also destroys the effect, so resetting the flag at the end of a touch removes
	/// the visual whether or not a strike was sent.
	/// </summary>
	private bool evAirstrikeDirection
	{
		set {
			_evAirstrikeDirection = value;
			if(!value && airstrikeEffect != null) {
				Destroy(airstrikeEffect.gameObject);
			}
		}
		get
		{
			return _evAirstrikeDirection;
		}
	}

	/// <summary>
	/// Ground point where the airstrike press began; the strike runs from here to the release
	/// point.
	/// </summary>
	private Vector3 startAirBombEffectPos;
	/// <summary>
	/// Realtime of the touch start; using realtimeSinceStartup keeps flick timing independent of
	/// Time.timeScale.
	/// </summary>
	private float clickTime;
	/// <summary>
	/// Ground point of the last press or the last accepted path vertex; a drag adds a vertex only
	/// after moving more than 0.9 units from it.
	/// </summary>
	private Vector3 currentClickPoint;
	
	#region BehaviourList

	void Awake () 
	{
		// The formation tables are static, and InitTankFormation returns early once they are
		// filled, so a later Awake does not add duplicate keys.
		InitTankFormation();
		
		maxZoomOut = ZOOM_OUT_TABLET;
		minZoomIn = ZOOM_IN_TABLET;
		Heap.IsHD = false;
		// Queries Android's DisplayMetrics through JNI for the pixel size and dpi; these calls
		// rely on the Android player.
		AndroidJavaClass UnityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer");     
		AndroidJavaClass DisplayMetricsClass = new AndroidJavaClass("android.util.DisplayMetrics");
		AndroidJavaObject DisplayMetrics = new AndroidJavaObject("android.util.DisplayMetrics");
		
		AndroidJavaObject currentActivity = UnityPlayer.GetStatic<AndroidJavaObject>("currentActivity");
		AndroidJavaObject windowManager = currentActivity.Call<AndroidJavaObject>("getWindowManager");
		AndroidJavaObject defaultDisplay = windowManager.Call<AndroidJavaObject>("getDefaultDisplay");
		defaultDisplay.Call("getMetrics", DisplayMetrics);
		
		int height = DisplayMetrics.Get<int>("heightPixels");
		int width = DisplayMetrics.Get<int>("widthPixels");       
		float ppix = DisplayMetrics.Get<float>("xdpi");
		float ppiy = DisplayMetrics.Get<float>("ydpi");
		
		// Converts pixels to physical inches. For example, 1080 by 1920 pixels at 440 dpi is 2.45
		// by 4.36 inches, a diagonal of about 5.0, which selects the phone limits below.
		float capiWidth = width / ppix;
		float capiHeight = height / ppiy;

		deviceSize = Math.Sqrt(capiWidth*capiWidth + capiHeight*capiHeight);
		
		if (deviceSize < 6.0) {
			maxZoomOut = ZOOM_OUT_PHONE;
			minZoomIn = ZOOM_IN_PHONE;
			Heap.IsHD = true;
		}
		// The mark rotations are built here because they depend on Time.fixedDeltaTime.
		targetMarkRotation = new Vector3(0.0f, 30.0f * Time.fixedDeltaTime, 0.0f);
		selectedMarkRotation = new Vector3(0.0f, 15.0f * Time.fixedDeltaTime, 0.0f);
		lr = GetComponent<LineRenderer>();
		ObjectPoolManager.Init();
		
		// AudioManager.Init is called only when no AudioManager exists in the scene.
		AudioManager audioManager = (AudioManager)FindObjectOfType(typeof(AudioManager));
		if(audioManager == null) {
			AudioManager.Init();
		}
		
		// Sets the static instance and resets the game state before any handler or Update can read
		// them.
		gameControl = this;	
		gameState = _GameState.Idle;
		
		// Both range indicators come from the same effects prefab; the second is recoloured with
		// SetColor for targets.
		GameObject go = Instantiate(Effects.instance.rangeIndicator) as GameObject;
		go.transform.parent = transform;
		rangeIndicatorH = go.GetComponent<RangeIndicator>();	
		rangeIndicatorH.Hide();
		go = Instantiate(Effects.instance.rangeIndicator) as GameObject;
		go.transform.parent = transform;
		targetRangeIndicator = go.GetComponent<RangeIndicator>();				
		targetRangeIndicator.Hide();
		targetRangeIndicator.SetColor();

		if(rangeIndicatorF) {
			rangeIndicatorF = (Transform) Instantiate(rangeIndicatorF);
			rangeIndicatorF.parent = transform;					
			rangeIndicatorF.renderer.enabled = false;
		}
		
		if(targetIndicator) {
			targetIndicator = (Transform) Instantiate(targetIndicator);
			targetIndicator.parent = transform;					
			targetIndicator.renderer.enabled = false;
		}
		
		OverlayManager.SetModifier(buildingBarWidthModifier, buildingBarHeightModifier);
		OverlayManager.SetOffset(buildingBarPosOffset);

		speedScrollMap		= 0.3f;
		speedScrollMap		= 0.3f;
		speedZoom			= 0.3f;
		
		// Unity screen coordinates start at the bottom-left, so pLT is (0, height) and pRB is
		// (width, 0).
		int screenWidth 	= Screen.width;
		int screenHeight 	= Screen.height;
		screenResolD2.x		= screenWidth / 2;
		screenResolD2.y		= screenHeight / 2;
		pLT					= new Vector2(0.0f, screenHeight);
		pRT = new Vector2(screenWidth, screenHeight);
		pLB = Vector2.zero;
		pRB = new Vector2(screenWidth, 0.0f);
		
		Instantiate (Effects.instance.birds, new Vector3(25, 2f, 25), Quaternion.identity);
		
		// If an object named Plane exists, it is moved to x=26, z=26 and scaled ten times on X and
		// Z.
		GameObject planeObject = GameObject.Find("Plane");
		if(planeObject != null) {
			plane = planeObject.transform;
			Vector3 pos = plane.position;
			pos.x = 26f;
			pos.z = 26f;
			plane.position = pos;
			plane.localScale = new Vector3(10f, 1f, 10f);
		}
		// The map defaults to 50 by 50 unless the current scene has map info, which then supplies
		// the width and height.
		var mapWidth = 50f;
		var mapHeight = 50f;
		
		if(ScenesLoader.instance.GetCurrentScene() != null) {
			if(ScenesManager.Instance.HasMapInfo(ScenesLoader.instance.GetCurrentScene().MapConfig)) {
				var info = ScenesManager.Instance.GetMapInfo(ScenesLoader.instance.GetCurrentScene().MapConfig);
				mapWidth = info.settings.Width;
				mapHeight = info.settings.Height;
			}
		}		
		
		leftUpCorner.x		= 0;
		leftUpCorner.z		= mapHeight;
		leftDownCorner.x	= 0;
		leftDownCorner.z	= 0;
		rightUpCorner.x		= mapWidth;
		rightUpCorner.z		= mapHeight;
		rightDownCorner.x	= mapWidth;
		rightDownCorner.z	= 0;
		
		// The markers are created at runtime, so any inspector-assigned corner transforms are
		// replaced.
		leftTop = new GameObject().transform;
		leftBottom = new GameObject().transform;
		rightBottom = new GameObject().transform;
		rightTop = new GameObject().transform;
		
		// The markers sit 18 units beyond each corner; on a 50 by 50 map, leftTop ends at (-18, 0,
		// 68).
		var magnCam = 18f;
		
		leftTop.position = leftUpCorner + new Vector3(-magnCam, 0, magnCam);
		leftBottom.position = leftDownCorner + new Vector3(-magnCam, 0, -magnCam);
		rightBottom.position = rightDownCorner + new Vector3(magnCam, 0, -magnCam);
		rightTop.position = rightUpCorner + new Vector3(magnCam, 0, magnCam);
	}
	
	/// <summary>
	/// Zooms in by reducing the orthographic size while it is above minZoomIn. One step can pass
	/// the limit: 4.1 minus 0.3 gives 3.8 with the tablet limit of 4.
	/// </summary>
	public static void CamZP (float size) {
		if (blockCameraMove) {
			return;
		}
		if (Camera.main.orthographicSize > minZoomIn)
			Camera.main.orthographicSize -= size;
	}
	
	/// <summary>
	/// Zooms out by increasing the orthographic size while it is below maxZoomOut; one step can
	/// also pass this limit.
	/// </summary>
	public static void CamZM (float size) {
		if (blockCameraMove) {
			return;
		}
		if (Camera.main.orthographicSize < maxZoomOut)
			Camera.main.orthographicSize += size;
	}

	void Start () {
		// Puts play back at normal speed in case PauseGame left the time scale at 0.
		Time.timeScale = 1;

		RTMModel.deadEnemyBotUnits = 0;
		SoundManager.PlayRandom(Music.Rtm);
	}
	
	private static void InitTankFormation() {
		// The tables hold 20 entries once filled, so a second call returns at once instead of
		// throwing on duplicate keys.
		if (TankFormation.Count > 14) return;
		
		// Each list holds the offsets for one group size at one heading. For three tanks heading
		// +z, two go in front at z=1 and one behind at z=-1; key 93 turns the same pattern toward
		// +x.
		TankFormation.Add(1, new List<Vector3>() {	// 1
			new Vector3(0, 0, 0)
		});
		TankFormation.Add(2, new List<Vector3>() {	// 2
			new Vector3(-1, 0, 0), new Vector3(1, 0, 0)
		});
		TankFormation.Add(3, new List<Vector3>() {	// 3
			new Vector3(-1.2f, 0, 1), new Vector3(1.2f, 0, 1), new Vector3(0f, 0, -1)
		});
		TankFormation.Add(4, new List<Vector3>() {	// 4
			new Vector3(-1.2f, 0, 1.2f), new Vector3(1.2f, 0, 1.2f), new Vector3(-1.2f, 0, -1.2f), new Vector3(1.2f, 0, -1.2f)
		});
		TankFormation.Add(5, new List<Vector3>() {	// 5
			new Vector3(-1.2f, 0, 1.5f), new Vector3(1.2f, 0, 1.5f), new Vector3(-1.2f, 0, -1.5f), new Vector3(1.2f, 0, -1.5f), new Vector3(0f, 0, 0f)
		});
		// RTM
		TankFormation.Add(91, new List<Vector3>() {	// N
			new Vector3(0, 0, 0)
		});
		TankFormation.Add(92, new List<Vector3>() {	// N
			new Vector3(0, 0, 1), new Vector3(0, 0, -1)
		});
		TankFormation.Add(93, new List<Vector3>() {	// N
			new Vector3(1.2f, 0, 1), new Vector3(1.2f, 0, -1), new Vector3(-1f, 0f, 0)
		});
		TankFormation.Add(94, new List<Vector3>() {	// N
			new Vector3(1.2f, 0, 1.2f), new Vector3(1.2f, 0, -1.2f), new Vector3(-1.2f, 0, 1.2f), new Vector3(-1.2f, 0, -1.2f)
		});
		TankFormation.Add(95, new List<Vector3>() {	// N
			new Vector3(1.2f, 0, 1.5f), new Vector3(1.2f, 0, -1.5f), new Vector3(-1.2f, 0, 1.5f), new Vector3(-1.2f, 0, -1.5f), new Vector3(0f, 0, 0f)
		});
		
		TankFormation.Add(181, new List<Vector3>() {	// N
			new Vector3(0, 0, 0)
		});
		TankFormation.Add(182, new List<Vector3>() {	// N
			new Vector3(-1, 0, 0), new Vector3(1, 0, 0)
		});
		TankFormation.Add(183, new List<Vector3>() {	// N
			new Vector3(-1.2f, 0, -1f), new Vector3(1.2f, 0, -1f), new Vector3(0f, 0, 1f)
		});
		TankFormation.Add(184, new List<Vector3>() {	// N
			new Vector3(-1.2f, 0, -1.2f), new Vector3(1.2f, 0, -1.2f), new Vector3(-1.2f, 0, 1.2f), new Vector3(1.2f, 0, 1.2f)
		});
		TankFormation.Add(185, new List<Vector3>() {	// N
			new Vector3(-1.2f, 0, -1.5f), new Vector3(1.2f, 0, -1.5f), new Vector3(-1.2f, 0, 1.5f), new Vector3(1.2f, 0, 1.5f), new Vector3(0f, 0, 0f)
		});

		TankFormation.Add(271, new List<Vector3>() {	// N
			new Vector3(0, 0, 0)
		});
		TankFormation.Add(272, new List<Vector3>() {	// N
			new Vector3(0, 0, 1), new Vector3(0, 0, -1)
		});
		TankFormation.Add(273, new List<Vector3>() {	// N
			new Vector3(-1.2f, 0, 1f), new Vector3(-1.2f, 0, -1f), new Vector3(1f, 0, 0f)
		});
		TankFormation.Add(274, new List<Vector3>() {	// N
			new Vector3(-1.2f, 0, 1.2f), new Vector3(-1.2f, 0, -1.2f), new Vector3(1.2f, 0, 1.2f), new Vector3(1.2f, 0, -1.2f)
		});
		TankFormation.Add(275, new List<Vector3>() {	// N
			new Vector3(-1.2f, 0, 1.5f), new Vector3(-1.2f, 0, -1.5f), new Vector3(1.2f, 0, 1.5f), new Vector3(1.2f, 0, -1.5f), new Vector3(0f, 0, 0f)
		});

		// For a line, the tanks stand side by side across the heading: five tanks at heading 0 go
		// to x = -4, -2, 0, 2, 4 at z=1.5.
		LineTankFormation.Add(1, new List<Vector3>() {	// 1
			new Vector3(0, 0, 0)
		});
		LineTankFormation.Add(2, new List<Vector3>() {	// 2
			new Vector3(-1, 0, 0), new Vector3(1, 0, 0)
		});
		LineTankFormation.Add(3, new List<Vector3>() {	// 3
			new Vector3(-2f, 0, 1), new Vector3(2f, 0, 1), new Vector3(0f, 0, 1)
		});
		LineTankFormation.Add(4, new List<Vector3>() {	// 4
			new Vector3(-3f, 0, 1.5f), new Vector3(3f, 0, 1.5f), new Vector3(-1, 0, 1.5f), new Vector3(1, 0, 1.5f)
		});
		LineTankFormation.Add(5, new List<Vector3>() {	// 5
			new Vector3(-4f, 0, 1.5f), new Vector3(4f, 0, 1.5f), new Vector3(-2, 0, 1.5f), new Vector3(2, 0, 1.5f), new Vector3(0f, 0, 1.5f)
		});
		// RTM
		LineTankFormation.Add(91, new List<Vector3>() {	// N
			new Vector3(0, 0, 0)
		});
		LineTankFormation.Add(92, new List<Vector3>() {	// N
			new Vector3(0, 0, 1), new Vector3(0, 0, -1)
		});
		LineTankFormation.Add(93, new List<Vector3>() {	// N
			new Vector3(1, 0, 2), new Vector3(1, 0, -2), new Vector3(1, 0, 0f)
		});
		LineTankFormation.Add(94, new List<Vector3>() {	// N
			new Vector3(1.5f, 0, 1), new Vector3(1.5f, 0, -1), new Vector3(1.5f, 0, 3), new Vector3(1.5f, 0, -3)
		});
		LineTankFormation.Add(95, new List<Vector3>() {	// N
			new Vector3(1.5f, 0, 2), new Vector3(1.5f, 0, -2), new Vector3(1.5f, 0, 4), new Vector3(1.5f, 0, -4), new Vector3(1.5f, 0, 0f)
		});
		
		LineTankFormation.Add(181, new List<Vector3>() {	// N
			new Vector3(0, 0, 0)
		});
		LineTankFormation.Add(182, new List<Vector3>() {	// N
			new Vector3(-1, 0, 0), new Vector3(1, 0, 0)
		});
		LineTankFormation.Add(183, new List<Vector3>() {	// N
			new Vector3(-2, 0, -1), new Vector3(2, 0, -1), new Vector3(0, 0, -1)
		});
		LineTankFormation.Add(184, new List<Vector3>() {	// N
			new Vector3(-1, 0, -1.5f), new Vector3(1, 0, -1.5f), new Vector3(-3, 0, -1.5f), new Vector3(3, 0, -1.5f)
		});
		LineTankFormation.Add(185, new List<Vector3>() {	// N
			new Vector3(-2, 0, -1.5f), new Vector3(2, 0, -1.5f), new Vector3(-4, 0, -1.5f), new Vector3(4, 0, -1.5f), new Vector3(0, 0, -1.5f)
		});

		LineTankFormation.Add(271, new List<Vector3>() {	// N
			new Vector3(0, 0, 0)
		});
		LineTankFormation.Add(272, new List<Vector3>() {	// N
			new Vector3(0, 0, 1), new Vector3(0, 0, -1)
		});
		LineTankFormation.Add(273, new List<Vector3>() {	// N
			new Vector3(-1, 0, 2), new Vector3(-1, 0, -2), new Vector3(-1, 0, 0f)
		});
		LineTankFormation.Add(274, new List<Vector3>() {	// N
			new Vector3(-1.5f, 0, 1), new Vector3(-1.5f, 0, -1), new Vector3(-1.5f, 0, 3), new Vector3(-1.5f, 0, -3)
		});
		LineTankFormation.Add(275, new List<Vector3>() {	// N
			new Vector3(-1.5f, 0, 2), new Vector3(-1.5f, 0, -2), new Vector3(-1.5f, 0, 4), new Vector3(-1.5f, 0, -4), new Vector3(-1.5f, 0, 0f)
		});
	}
	
	/// <summary>
	/// For each touch, computes a world step of minus the delta times (orthographic size + 1) /
	/// 100. It skips any touch whose step would put camera x outside (-30, 70) or y outside (10,
	/// 100), and moves by a tenth of the step. At size 9, a 50-pixel delta gives -5 units and a
	/// 0.5-unit move.
	/// </summary>
	public void flickHandler(object sender, GestureStateChangeEventArgs e)
	{
		if (e.State == Gesture.GestureState.Recognized)
		{
			var x1 = 70; 	
			var y1 = 10; 	
			var x2 = -30; 	
			var y2 = 100;
			foreach (var eachTouch in Input.touches)
			{
				if (-eachTouch.deltaPosition.x * (Camera.main.orthographicSize+1) / 100 + Camera.main.transform.position.x <= x2) continue;
				if (-eachTouch.deltaPosition.x * (Camera.main.orthographicSize+1) / 100 + Camera.main.transform.position.x >= x1) continue;
				if (-eachTouch.deltaPosition.y * (Camera.main.orthographicSize+1) / 100 + Camera.main.transform.position.y >= y2) continue;
				if (-eachTouch.deltaPosition.y * (Camera.main.orthographicSize+1) / 100 + Camera.main.transform.position.y <= y1) continue;
				
				Debug.Log (eachTouch.deltaPosition.ToString());

				var vMove = new Vector3(-eachTouch.deltaPosition.x * (Camera.main.orthographicSize+1) / 100 , -eachTouch.deltaPosition.y * (Camera.main.orthographicSize+1) / 100 , 0);

				if (vMove != Vector3.zero) {
					evMapScroll = true;
				}
				
				Camera.main.transform.Translate(vMove * 0.1f);
			}
		}		
	}

	public void rotateHandler(object sender, GestureStateChangeEventArgs e)
	{
		if (e.State == Gesture.GestureState.Recognized)
		{
			Debug.Log ("rotation test");
		}
	}

	/// <summary>
	/// Compares the current finger spacing with the spacing one frame earlier. If the fingers moved
	/// closer, it zooms out and pulls the view back inside the map; if they moved apart, it zooms
	/// in. With 200 pixels now and 220 before, deltaDist is -20, so it zooms out.
	/// </summary>
	public void zoomHandler(object sender, GestureStateChangeEventArgs e)
	{
		if (e.State == Gesture.GestureState.Recognized)
		{
			float deltaDist = 0;
			Vector2	v1	= new Vector2(0.0f, 0.0f);
			Vector2	v2	= new Vector2(0.0f, 0.0f);
			if (Input.touchCount > 1)
			{
				v1 = Input.GetTouch(0).position - Input.GetTouch(1).position;
				v2 = Input.GetTouch(0).position - Input.GetTouch(0).deltaPosition - (Input.GetTouch(1).position - Input.GetTouch(1).deltaPosition);
				deltaDist = v1.magnitude - v2.magnitude;
				if (deltaDist < 0)
				{
					CamZM(speedZoom);
					CheckZoomOutOffset();
				}
				if (deltaDist > 0)	CamZP(speedZoom);
			}		
		}
	}
	
	/// <summary>
	/// Uses the first touch, or the mouse if there are no touches; a zero position is treated as no
	/// input.
	/// </summary>
	public void doubleTapHandler(object sender, GestureStateChangeEventArgs e)
	{
		if (blockMouseClick) {
			return;
		}
		
		if (e.State == Gesture.GestureState.Recognized)
		{
			Vector3 v1 = Vector3.zero;
			if (Input.touchCount > 0) {
				v1 = Input.GetTouch(0).position;
			} else {
				v1 = Input.mousePosition;
			}
			if (v1.Equals(Vector3.zero)) 
				return;
			
			if (!startBuildUnitDrag)
				doubleTap (v1);
		}
	}

	public void longTapHandler(object sender, GestureStateChangeEventArgs e)
	{
		if (blockMouseClick) {
			return;
		}
		
		if (e.State == Gesture.GestureState.Recognized)
		{
			Debug.Log("Long tap");
		}
	}
	
	/// <summary>
	/// Same position logic as doubleTapHandler, but routes the tap to singleTap; taps are ignored
	/// while a build unit is being dragged.
	/// </summary>
	public void tapHandler(object sender, GestureStateChangeEventArgs e)
	{
		if (blockMouseClick) {
			return;
		}
		
		if (e.State == Gesture.GestureState.Recognized)
		{
			Vector3 v1 = Vector3.zero;
			if (Input.touchCount > 0) {
				v1 = Input.GetTouch(0).position;
			} else {
				v1 = Input.mousePosition;
			}
			if (v1.Equals(Vector3.zero)) 
				return;
			
			if (!startBuildUnitDrag) 
				singleTap (v1);
			
			
		}		
	}
	
	/// <summary>
	/// Loops until stopped, showing the selected tower's aim cone 4 units ahead of it once a
	/// second; RTMModel.selectedTower must stay non-null while it runs.
	/// </summary>
	IEnumerator RotateTank ()
	{
		while (true)
		{
			Vector3 tap = getCoord(Input.mousePosition);
			Vector3 trg = RTMModel.selectedTower.thisT.position + RTMModel.selectedTower.thisT.forward * 4;
			RTMModel.selectedTower.ShowAimCone(trg);
			yield return new WaitForSeconds(1);
		}
	}


	void OnEnable()
	{
		// The event is static, so unsubscribing in OnDisable stops it from calling into a disabled
		// or destroyed instance.
		UnitTower.onDestroyE += OnTowerDestroy;
	}

	void OnDisable()
	{
		UnitTower.onDestroyE -= OnTowerDestroy;
	}

	/// <summary>
	/// Drops the selection if the destroyed tower was selected, and clears the selected tower's
	/// target if that target was the one destroyed.
	/// </summary>
	void OnTowerDestroy(UnitTower tower)
	{
		UnitTower selectedTower = RTMModel.selectedTower;
		if (selectedTower == tower) {
			RTMModel.SelectTank(null);
		}
		if (selectedTower != null && selectedTower.target == tower) {
			selectedTower.target = null;
		}
	}

	/// <summary>
	/// Takes the target's pixel offset from the screen centre and scales it by fixedDeltaTime*2 and
	/// by (size + 1) / 100. It then restricts the step and multiplies it by 0.3, or by 3.5 while
	/// scrolling. For a target 200 pixels right at 0.02 s and size 9: 8 pixels, then 0.8, then 0.24
	/// units. Following stops within 5 pixels.
	/// </summary>
	public void camFollowTarget() {
		vScr = Camera.main.WorldToScreenPoint(camTarget);
		vNewPos.x = vScr.x - screenResolD2.x;
		vNewPos.y = vScr.y - screenResolD2.y;
		
		vNewPos *= Time.fixedDeltaTime * 2f;
		
		var mx = (Camera.main.orthographicSize + 1f) / 100f;
		vMove.x = vNewPos.x * mx;
		vMove.y = vNewPos.y * mx;
		vMove.z = 0f;
		
		vMove = GetMoveWithRestrictions (vMove);
		Camera.main.transform.Translate(vMove * (evMapScroll == false ? speedScrollMap : 3.5f));
		if (Vector2.Distance(new Vector2(vScr.x, vScr.y), screenResolD2) < 5f) {
			camTarget = Vector3.zero;
			evFlick = false;
		}
	}
	
	void Update () {
		if (camTarget != Vector3.zero) {
			camFollowTarget ();
		}

		// A single selection shows its own range and target; a group shows one range circle
		// covering every member.
		if (RTMModel.SelectedTank != null)
		{
			rangeIndicatorOn = true;
			
			ShowIndicator(RTMModel.SelectedTank.tower);
			ShowSelection(RTMModel.SelectedTank);
			
		} else if (RTMModel.SelectedTanks.Count > 0)
		{
			// Deduplicates the target marks so that a mark shared by several tanks rotates once
			// per frame, not once per tank.
			List<Transform> targets = new List<Transform>();
			foreach (var tank in RTMModel.myTanks) {
				if(tank != null && tank.tower != null && tank.tower.target != null && !targets.Contains(tank.tower.target.targetMark))
				{
					targets.Add(tank.tower.target.targetMark);
				}
			}	
			
			foreach (var target in targets) {
				target.Rotate(targetMarkRotation);			
			}
			
			targets = null;
			
			rangeIndicatorOn = true;
			ShowGroupRange();
		}	
		else 
		{
			// Hides the indicator once, on the first frame without a selection.
			if (rangeIndicatorOn)
			{
				rangeIndicatorH.Hide();
			}
			rangeIndicatorOn = false;
		}

		// Updates the target lines of every player tank each frame, whether or not it is selected.
		foreach (Tank tank in RTMModel.myTanks){
			ShowIndicator(tank.tower);
		}

		if (gameState == _GameState.Started && !blockMouseClick) {
			TouchControls ();
		}
		
		// Holding L re-issues the line formation every frame. MakeLineFormation then needs 1 to 5
		// tanks and, while cachedDestination is zero, at least one tank.
		if (Input.GetKey(KeyCode.L)) {
			MakeLineFormation(RTMModel.myTanks);
		}
	}
	
	void OnGUI () {
	}
	////////////
	//	AIRSTRIKE
	///////////
	private bool AirStrikeDirectionPress(Vector3 pos) {
		// Starts airstrike aiming only while an Airstrike power-up waits for activation and the
		// press hit the ground; the effect appears at the press point.
		if (RTMModel.powerUpActivationWait && RTMModel.currentPowerUp != null && RTMModel.currentPowerUp.type == PowerUpType.Airstrike && pos != Vector3.zero) {
			GameObject effect = Instantiate(Effects.instance.bombFallDirectPowerUp) as GameObject;
			airstrikeEffect	= effect.transform;
			airstrikeEffect.position = pos;
			evAirstrikeDirection = true;
			startAirBombEffectPos = pos;
			return true;
		}
		return false;
	}
	/// <summary>
	/// Points the effect from the press point toward the drag point. While the drag is within 0.1
	/// units it shrinks the effect to 0.3 scale, since there is no usable direction yet.
	/// </summary>
	private bool AirStrikeDirectionMove(Vector3 endPoint) {
		if(evAirstrikeDirection && airstrikeEffect != null) {
			if (Vector3.Distance(startAirBombEffectPos, endPoint) > 0.1f) {
				this.airstrikeEffect.rotation = Quaternion.LookRotation (endPoint - startAirBombEffectPos);
				this.airstrikeEffect.localScale = new Vector3(1f,1f,1f);
			} else {
				this.airstrikeEffect.localScale = new Vector3(0.3f,0.3f,0.3f);
			}
			return true;
		}
		return false;
	}
	private bool AirStrikeDirectionUp() {
		// Sends the strike from the press point to the release point only if the release hit the
		// ground at least 0.1 units away. Otherwise it returns false, and TouchControls still
		// clears the direction flag.
		if(RTMModel.powerUpActivationWait && evAirstrikeDirection && RTMModel.currentPowerUp != null && RTMModel.currentPowerUp.type ==PowerUpType.Airstrike) {
			Vector3 startLocation = getCoord(Input.mousePosition);
			if (startLocation != Vector3.zero && Vector3.Distance(startAirBombEffectPos, startLocation) > 0.1f) {
				RTMModel.SendAndAirstrike(startAirBombEffectPos, startLocation);
				evAirstrikeDirection = false;
				return true;
			}
		}
		return false;
	}
	
	/// <summary>
	/// Two-dimensional cross product of v1→v2 with v1→p, ignoring z; its sign tells which side of
	/// the line p lies on, and zero means p is on it.
	/// </summary>
	private float GetSidePoint(Vector3 v1, Vector3 v2, Vector2 p) {
		return (p.x - v1.x) * (v2.y - v1.y) - (p.y - v1.y) * (v2.x - v1.x);
	}
	
	/// <summary>
	/// Turns the line into ax + by + c = 0 passing through v1, and takes the signed distance from
	/// vp. It returns the unit vector from vp toward the midpoint of vLT and vRB, scaled by
	/// |dist|/10 and capped at 15: 60 pixels gives 6.
	/// </summary>
	private Vector2 GetZoomOffset(Vector3 v1, Vector3 v2, Vector2 vp) {
		float lineA = v2.y - v1.y;
		float lineB = v1.x - v2.x;
		float lineC = -v1.x * (v2.y - v1.y) + v1.y * (v2.x - v1.x);
		float dist = (lineA * vp.x + lineB * vp.y + lineC) / Mathf.Sqrt(lineA * lineA + lineB * lineB);
		
		Vector2 toCenter = new Vector2((vLT.x + vRB.x) / 2f, (vLT.y + vRB.y) / 2f) - vp;
		toCenter.Normalize();
		return toCenter * Mathf.Clamp(Mathf.Abs(dist) / 10f, 0f, 15f);
	}
	
	private void UpdateCameraRestrictions() {
		// Projects the markers to screen space each call, because zoom and camera moves change the
		// projection.
		vLT = Camera.main.WorldToScreenPoint(leftTop.position);
		vRT = Camera.main.WorldToScreenPoint(rightTop.position);
		vLB = Camera.main.WorldToScreenPoint(leftBottom.position);
		vRB = Camera.main.WorldToScreenPoint(rightBottom.position);
		
		top		= GetSidePoint(vLT, vRT, pLT);
		right	= GetSidePoint(vRT, vRB, pRT);
		left	= GetSidePoint(vLB, vLT, pLB);
		bottom	= GetSidePoint(vRB, vLB, pRB);
	}
	
	/// <summary>
	/// Returns the step unchanged when a marker is missing. The x step toward -x is zeroed when top
	/// or left is negative, toward +x when right or bottom is; the y step is zeroed the same way
	/// with right/top and left/bottom. The early return is reached only when v.x is NaN.
	/// </summary>
	private Vector3 GetMoveWithRestrictions(Vector3 v) {
		if (leftTop == null || rightTop == null || leftBottom == null || rightBottom == null) {
			return v;
		}
		UpdateCameraRestrictions();
		
		if (v.x <= 0f) {
			if (top < 0f || left < 0f) {
				v.x = 0f;
			}
		} else if (v.x > 0f) {
			if (right < 0f || bottom < 0f) {
				v.x = 0f;
			}
		} else {
			return v;
		}
		
		if (v.y >= 0f) {
			if (right < 0f || top < 0f) {
				v.y = 0f;
			}
		} else if (left < 0f || bottom < 0f) {
			v.y = 0f;
		}
		return v;
	}
	
	/// <summary>
	/// After a zoom out, checks the edges in the order top, right, left, bottom, and computes a
	/// push toward the view centre for the first edge that is violated. The push is itself
	/// restricted and applied at half strength.
	/// </summary>
	private void CheckZoomOutOffset() {
		if (leftTop != null && rightTop != null && leftBottom != null && rightBottom != null) {
			UpdateCameraRestrictions();
			if (top < 0f) {
				offs = GetZoomOffset(vLT, vRT, pLT);
			} else if (right < 0f) {
				offs = GetZoomOffset(vRT, vRB, pRT);
			} else if (left < 0f) {
				offs = GetZoomOffset(vLB, vLT, pLB);
			} else if (bottom < 0f) {
				offs = GetZoomOffset(vRB, vLB, pRB);
			}
		}
		
		if (offs != Vector2.zero) {
			Vector3 move = new Vector3(offs.x, offs.y, 0f);
			offs = Vector2.zero;
			move = GetMoveWithRestrictions(move);
			Camera.main.transform.Translate(move * 0.5f);
		}
	}
	
	public Vector3 getCoord(Vector3 mposition)
	{
		// Only the platform layer is hit. A miss returns Vector3.zero, which callers treat as "no
		// ground", so a real hit at the origin looks like a miss.
		LayerMask layerMask =  1 << LayerManager.LayerPlatform();
		Ray click = Camera.main.ScreenPointToRay (mposition);
		
		RaycastHit hit;		
		if (Physics.Raycast(click, out hit, Mathf.Infinity, layerMask))
		{
			return hit.point;
		}
		else
			return Vector3.zero;		
	}	
	
	public void doubleTap(Vector3 position) {

		Debug.Log("test!");
		Vector3 cPoint = getCoord (position);
		if (cPoint == Vector3.zero)
			return;
		
		// Replaces the selection with every player tank within 5 units of the tapped ground point,
		// which can be an empty list.
		RTMModel.SelectedTanks.Clear();
		
		List<Tank> TanksToSelect = new List<Tank>();
		foreach(Tank myT in RTMModel.myTanks) {
			if (Vector3.Distance(myT.vehicle.thisT.position, cPoint) < 5.0f) {
				TanksToSelect.Add(myT);
			}
		}
		RTMModel.SelectManyTanks(TanksToSelect);
		RTMScreen.instance.btnSelectAllState.Select(true);
	}
	
	/// <summary>
	/// Handles, in order: power-up placement, resolving the tapped unit, attacking an enemy,
	/// targeting a building, targeting another unit, and otherwise moving the selection to the
	/// tapped ground.
	/// </summary>
	public void singleTap(Vector3 position, UnitTower tower = null) {
		if (gameState != _GameState.Started) {
			return;
		}
		
		if (RTMModel.powerUpActivationWait) {
			bool OverUI = UICamera.isOverUI;
			// An Airstrike tap away from the UI is swallowed, because aiming runs through press,
			// drag and release in TouchControls.
			if (RTMModel.currentPowerUp.type == PowerUpType.Airstrike && !OverUI)
				return;

			if (RTMModel.currentPowerUp.type == PowerUpType.Exploring && !OverUI)
			{
				Vector3 PowerUpLocation = getCoord(position);
				if (PowerUpLocation == Vector3.zero) 
					return;
				RTMModel.SendAndExploreRegion(PowerUpLocation, false);
				return;
			}

			if (RTMModel.currentPowerUp.type == PowerUpType.Artillery && !OverUI)
			{
				Vector3 PowerUpLocation = getCoord(position);
				if (PowerUpLocation == Vector3.zero) 
					return;
				RTMModel.SendAndArtilleryStrike(PowerUpLocation);
				return;
			}

			if (RTMModel.currentPowerUp.type == PowerUpType.MineField && !OverUI)
			{
				Vector3 PowerUpLocation = getCoord(position);
				if (PowerUpLocation == Vector3.zero) return;
				RTMModel.SendMineFieldStrike(PowerUpLocation);
				return;
			}
		}
		// Callers can pass an already resolved tower; otherwise the screen point is sphere-cast.
		if (tower == null) {
			tower = Select (position);
		}
		if (tower != null)
		{
			if (!UICamera.isOverUI) {
				if (onTapUnit != null) {
					onTapUnit(tower.tv);
				}
				UnitTower selectedTower = RTMModel.selectedTower;
				// An enemy attack unit becomes the only enemy marked selectedByEnemy. Then the
				// selected tower, or else each selected tank, attacks it. With no selection the
				// method returns here, skipping the evMapScroll reset.
				if (tower.type == _TowerType.AttackUnit && tower.side != Heap.side) {
					foreach (var enemy in RTMModel.enemyTanks) {
						enemy.tower.selectedByEnemy = false;
					}
					
					tower.selectedByEnemy = true;
					Debug.Log ("Selected enemy = " + tower.name);
					
					Vector3 cp = getCoord(position);
					Vector3 cPoint = Vector3.zero;
						if (selectedTower != null) {
							selectedTower.tv.Attack (tower);
						} else if (RTMModel.SelectedTanks.Count > 0) {
							foreach (Tank tank in RTMModel.SelectedTanks)
								tank.vehicle.Attack (tower);
						} else {
							return;
						}
				}
				
				if (tower.type == _TowerType.Building) {
					// Tapping the player's own military base does nothing; other buildings become
					// the target of each selected tank that is alive and visible.
					if (tower.buildingType == _BuildingType.MilitaryBase && tower.side == Heap.side) {
						return;
					}
					
					if (RTMModel.SelectedTanks != null && RTMModel.SelectedTanks.Count > 0) {
						foreach (Tank tank in RTMModel.SelectedTanks) {
							if (tank.tower != null && !tank.tower.IsDead() && tank.tower.GetVisible()) {
								tank.tower.AssignTarget (tower);
								tank.tower.playerChoise = true;
							}
						}
					} else if (selectedTower != null && selectedTower.GetVisible()) {
						selectedTower.AssignTarget (tower);
						selectedTower.playerChoise = true;
					}
				} else {
					// Any other unit, enemy attack units included after Attack, goes through
					// CheckForTarget with the tap point, and playerChoise is set only where that
					// check succeeds.
					if (RTMModel.SelectedTanks != null && RTMModel.SelectedTanks.Count > 0) {
						foreach (Tank tank in RTMModel.SelectedTanks) {
							if (tank.tower != null && !tank.tower.IsDead() && tank.tower.CheckForTarget (position, true)) {
								tank.tower.playerChoise = true;
							}
						}
					} else if (selectedTower != null && selectedTower.side != tower.side && selectedTower.CheckForTarget (position, true)) {
						selectedTower.aip.endReachedDistance = 1f;
						selectedTower.playerChoise = true;

					}
				}
			}
		} else {
			// Ground taps first clear follow targets so the move replaces any following; MoveTanks
			// runs only if the tap hit the ground.
			if (!UICamera.isOverUI) {
				Vector3 cPoint = getCoord (position);
				
				if (RTMModel.SelectedTank != null && RTMModel.SelectedTank.vehicle != null) {
					RTMModel.SelectedTank.vehicle.followTarget = null;
				} else if (RTMModel.SelectedTanks.Count > 0) {
					foreach (Tank t in RTMModel.SelectedTanks) {
						if (t != null && t.vehicle != null) {
							t.vehicle.followTarget = null;
						}
					}
				}
				if (cPoint != Vector3.zero)
					MoveTanks (RTMModel.SelectedTanks, cPoint);
			}
		}
		// Clears the scroll flag so the next camera follow uses the slow multiplier.
		gameControl.evMapScroll = false;
		
		showLineWhenTargetUnvisible ();
	}
	
	/// <summary>
	/// A destination in the ring from the collider's half-width to 2 units beyond it, outside path
	/// drawing, uses a short direct move that may reverse. For half-width 0.8 that ring is 0.8 to
	/// 2.8 units. Other destinations get a one-point route, except Vector3.zero, which is ignored.
	/// </summary>
	public void MoveTankToPoint (TankVehicle vehicle, Vector3 destination){
		Vector3 currentPos = vehicle.thisT.position;
		float checkDistance = vehicle.thisT.collider.bounds.extents.x;
		
		if (Vector3.Distance(currentPos, destination) > checkDistance && Vector3.Distance(currentPos, destination) < checkDistance + 2f
			&& !evDrawPath){
			vehicle.simpleMove = true;
			vehicle.CanMove = true;
			vehicle.checkBackwardMove(destination);
			vehicle.simpleMove = false;
		} else
		{
			if (destination != Vector3.zero) {
				vehicle.moveBackward = false;
				vehicle.CanMove = true;			
				vehicle.route.Clear();
				vehicle.route.Add(destination);
				vehicle.CalcRoute();
				vehicle.movePosition = destination;
			}
		}
	}
	
	public void MoveTanks(List<Tank> tanks, Vector3 destination)
	{
		// Cached before the group branch, so MakeLineFormation can reuse it even when only a
		// single tank moved.
		cachedDestination = destination;
		
		// With an empty list, the single selected tank moves alone, and its target marker is
		// shown.
		if (RTMModel.SelectedTank != null && tanks.Count == 0) {
			TankVehicle vehicle = RTMModel.SelectedTank.vehicle;
			vehicle.followTarget = null;
			vehicle.ShowTargetMarker = true;
			MoveTankToPoint(vehicle, destination);
		}
		
		if (tanks != null && tanks.Count > 0) 
		{
			int idx = 0;
			List<int> list = new List<int>();
			var goTargets = new List<Transform>();
			var targetsDistance = new Dictionary<Transform, float>();

			// Clamps the destination 2 units inside the map before the formation offsets are
			// added; the offsets can still push a tank outside that margin.
			destination = CheckBounds(destination);
			Vector3 tmpDest = Vector3.zero;

			idx = 0;
			int statsHP = 0;
			float speed = 10f;
			Vector3 dest = destination;
			// Finds the slowest living tank, capped at 10, and gives every tank that speed so the
			// group arrives together.
			foreach (var tank in tanks) {
				statsHP += (int) tank.tower.HPAttribute.HP;
				if (tank.tower.GetSpeed() < speed && !tank.dead)
					speed = tank.tower.GetSpeed();
				idx++;
			}
			
			if (tanks.Any(t => t.vehicle.MaxSpeed != speed)) {
				foreach(var tank in tanks) {
					tank.vehicle.MaxSpeed = speed;
				}
			}
			
			int angle = 0;
			
			idx = 0;
			// Picks the heading along the dominant axis from the first tank to the destination.
			// From (10,0,10) to (30,0,15), dx 20 beats dz 5 and x grows, so the angle is 90 and
			// three tanks use key 93. More than five tanks has no key.
			Vector3 currentPos = tanks[0].vehicle.thisT.position;
			if (Math.Abs(currentPos.x - destination.x) > Math.Abs(currentPos.z - destination.z)){
				if (destination.x > currentPos.x){
					angle = 90;
				} else {
					angle = 270;
				}
			} else {
				if (destination.z > currentPos.z){
					angle = 0;
				} else {
					angle = 180;
				}
			}
			cachedAngle = angle;
			
			idx = 0;
			UnitTower first = null;
			UnitTower second = null;
			// Compares each tank with RTMModel.SelectedTanks by index, so the list must hold the
			// same tanks in the same order.
			foreach (var tank in tanks) {
				Vector3 pointPos = destination;
				pointPos += GameControl.TankFormation[angle + tanks.Count][idx] * formationScale;

				tank.vehicle.route.Clear();
				
				// The first two selected tanks route straight to their formation slots.
				if (tanks.Count > 1 && tank.Equals(RTMModel.SelectedTanks[0])){
					tank.vehicle.route.Add(pointPos);
					tank.vehicle.CalcRoute();
					first = tank.tower;
					tank.vehicle.ShowTargetMarker = true;
				} else if (tanks.Count > 1 && tank.Equals(RTMModel.SelectedTanks[1])) {
					tank.vehicle.route.Add(pointPos);
					tank.vehicle.CalcRoute();
					second = tank.tower;
					tank.vehicle.ShowTargetMarker = true;
				} else if (first != null && tanks.Count > 2 && tank.Equals(RTMModel.SelectedTanks[2])){
					if (Vector3.Distance(first.thisT.position, destination) > Vector3.Distance(tank.vehicle.thisT.position, destination)){
						tank.vehicle.route.Add(pointPos);
						tank.vehicle.CalcRoute();
						tank.vehicle.ShowTargetMarker = true;
					} else {
						tank.vehicle.followTarget = first;
						tank.vehicle.ShowTargetMarker = false;
					}
				} else if (second != null && tanks.Count > 3 && tank.Equals(RTMModel.SelectedTanks[3])){
					if (Vector3.Distance(second.thisT.position, destination) > Vector3.Distance(tank.vehicle.thisT.position, destination)){
						tank.vehicle.route.Add(pointPos);
						tank.vehicle.CalcRoute();
						tank.vehicle.ShowTargetMarker = true;
					} else {
						tank.vehicle.followTarget = second;
						tank.vehicle.ShowTargetMarker = false;
					}
				} else if (tanks.Count == 5 && tank.Equals(RTMModel.SelectedTanks[4])) {
					tank.vehicle.route.Add(pointPos);
					tank.vehicle.CalcRoute();
					tank.vehicle.CanMove = false;
					tank.vehicle.ShowTargetMarker = true;
				} else if (tanks.Count == 1) {
					tank.vehicle.route.Add(destination);
					tank.vehicle.CalcRoute();
					tank.vehicle.ShowTargetMarker = true;
				}
				
				// Stored so that later code can resend the tank to its slot.
				tank.vehicle.movePosition = pointPos;
				
				// Pathing is paused here and resumed by MoveAllTanks.
				tank.vehicle.ap.canMove = false;
				
				idx++;
			}
			
			StartCoroutine(MoveAllTanks(tanks));
		}
	}

	/// <summary>
	/// Rotates the point in the XY plane by the angle in radians and keeps z; an angle of 0 returns
	/// the input unchanged.
	/// </summary>
	private Vector3 rotate(Vector3 point, double angle) { 
		if (angle == 0) return point; 
		
		Vector3 newPoint; 
		newPoint.x = point.x * (float) Math.Cos(angle) - point.y * (float) Math.Sin(angle); 
		newPoint.y = point.x * (float) Math.Sin(angle) + point.y * (float) Math.Cos(angle); 
		newPoint.z = point.z;
		return newPoint;
	}
	
	private IEnumerator MoveAllTanks (List<Tank> tanks) {
		var rotFlag = true;
		float timer = Time.time + 30;
		
		// A copy is kept for the settle phase, which removes tanks from it as they stop.
		var newTanks = new List<Tank>();
		newTanks.AddRange(tanks);
		
		// Releases every tank except the fifth of a five-tank group.
		foreach (Tank tank in tanks)
		{
			if (tanks.Count == 5 && tanks[4].Equals(tank))
			{
			} else 
			{
				if (tank.vehicle == null)
					continue;
				tank.vehicle.CanMove = true;
				tank.vehicle.moveBackward = false;
				tank.vehicle.ap.canMove = true;
			}
		}


		while(rotFlag)
		{
			rotFlag = false;
			foreach (var tank in tanks)
			{ 
                if (tank.vehicle == null)
                    continue;
				// Sums the weighted cohesion, alignment and separation, clamps the result to
				// MaxSpeed and flattens it to the ground plane.
				Vector3 acceleration = tank.vehicle.Cohesion(tanks) * _cohesion_weight;
				acceleration += tank.vehicle.Alignment(tanks) * _alignment_weight;
				acceleration += tank.vehicle.Separation(tanks) * _separation_weight;
			
				acceleration = Vector3.ClampMagnitude(acceleration, tank.vehicle.MaxSpeed);
				acceleration.y = 0;
				tank.vehicle.Velocity = acceleration;
				
				// Only the first selected tank keeps this velocity, and only while it is more than
				// 2 units from its path target; every other tank has its velocity set back to
				// zero. The loop ends when the leader arrives or after 30 seconds.
				if (RTMModel.SelectedTanks[0].Equals(tank) && Vector3.Distance(tank.vehicle.thisT.position, tank.vehicle.ap.target.position) > 2)
				{
					rotFlag = true;
				}
				else
				{
					tank.vehicle.Velocity = Vector3.zero;
				}
			}
			
			if (Time.time > timer) 
				break;
			yield return new WaitForSeconds(0.5f);
			
			// The fifth tank is released after the first half-second wait, so it starts behind the
			// others.
			if (tanks.Count == 5)
			{
				tanks[4].vehicle.CanMove = true;
				tanks[4].vehicle.moveBackward = false;
				tanks[4].vehicle.ap.canMove = true;
			}					
		}
		
		// Tanks that were following the single selected tank are sent to their own stored slots
		// instead.
		foreach (var tank in newTanks)
		{
			if (RTMModel.SelectedTank != null && tank.vehicle.followTarget == RTMModel.SelectedTank.tower) {
				tank.vehicle.followTarget = null;
				MoveTankToPoint(tank.vehicle, tank.vehicle.movePosition);
			}
		}
		
		// Checks only the first remaining tank every half second, so tanks are removed in list
		// order once each stands with an empty path.
		while(newTanks.Any())
		{
			var currentTank = newTanks.First();
			if (currentTank.vehicle.EventStand && currentTank.vehicle.path.Count == 0) 
			{
				currentTank.vehicle.followTarget = null;
				newTanks.Remove(currentTank);
			}
			
			yield return new WaitForSeconds(0.5f);
		}
		
		if (Heap.isDev)
			Debug.Log("Done");
	}

	public void MakeLineFormation(List<Tank> tanks)
	{
		int idx = 0;
		
		// The line keys are cachedAngle plus the tank count, so the line faces the heading of the
		// last group move.
		Vector3 dest = cachedDestination;
		if (dest == Vector3.zero) {
			dest = tanks[0].vehicle.thisT.position;
		}
		
		foreach (var tank in tanks) {
			Vector3 pointPos = dest;
			pointPos += GameControl.LineTankFormation[cachedAngle + tanks.Count][idx];
			
			// A slot that is not near walkable ground is skipped, and that tank keeps its current
			// orders.
			if (CheckPointOnTerrain(pointPos)) {
				tank.vehicle.followTarget = null;
				tank.vehicle.ShowTargetMarker = true;
				MoveTankToPoint(tank.vehicle, pointPos);
			}
			
			idx++;
		}
	}
	
	/// <summary>
	/// Switches Stop/Fire mode for each of tanks
	/// </summary>
	/// <param name='tanks'>
	/// Tanks.
	/// </param>
	public void SwitchStopFire(List<Tank> tanks)
	{
		foreach (var tank in tanks) {
			tank.tower.HoldFire();
		}
	}

	/// <summary>
	/// Gets the nearest path point.
	/// </summary>
	/// <returns>
	/// The nearest path point.
	/// </returns>
	/// <param name='cp'>
	/// Cp.
	/// </param>
	public Vector3 GetNearestPathPoint(Vector3 cp) {
		
		// The result is the centre of the closest walkable node on the active A* graph; it can be
		// far from cp, and is zero when the query finds no node.
		NNConstraint nnc = new NNConstraint();
		nnc.walkable = true;
		NNInfo nni = AstarPath.active.GetNearest(cp, nnc);
		GraphNode gn = nni.node;
		if (gn == null) {
			return Vector3.zero;
		}
		Vector3 newPos = (Vector3) gn.position;
		
		return newPos;
	}
	
	/// <summary>
	/// True only when the nearest walkable node lies within 0.6 units of cp, so a point 1 unit from
	/// the closest node fails.
	/// </summary>
	public bool CheckPointOnTerrain(Vector3 cp) {
		NNConstraint nnc = new NNConstraint();
		nnc.walkable = true;
		NNInfo nni = AstarPath.active.GetNearest(cp, nnc);
		GraphNode gn = nni.node;
		if (gn == null) {
			return false;
		}
		Vector3 newPos = (Vector3) gn.position;
		
		if (gn.Walkable && Vector3.Distance(cp, newPos) < 0.6f) {
			return true;
		}
		return false;
	}
	
	/// <summary>
	/// Keeps x and z at least 2 units inside the map and leaves y unchanged. On a 50 by 50 map,
	/// (-5, 0, 60) becomes (2, 0, 48).
	/// </summary>
	private Vector3 CheckBounds (Vector3 cp) {
		Vector3 dest = cp;
		if (dest.x < leftUpCorner.x + 2.0f){
			dest.x = leftUpCorner.x + 2.0f;
		}
		if (dest.x > rightUpCorner.x - 2.0f){
			dest.x = rightUpCorner.x - 2.0f;
		}
		if (dest.z < leftDownCorner.z + 2.0f){
			dest.z = leftDownCorner.z + 2.0f;
		}
		if (dest.z > rightUpCorner.z - 2.0f){
			dest.z = rightUpCorner.z - 2.0f;
		}
		return dest;
	}
	
	private void showLineWhenTargetUnvisible () {
		
		UnitTower selectedTower = RTMModel.selectedTower;
		
		if (selectedTower != null && selectedTower.targetInLOS && !selectedTower.targetVisible && selectedTower.target != null) {
		} 
				
		if (RTMModel.SelectedTanks != null && RTMModel.SelectedTanks.Count > 0) {

			foreach(Tank tank in RTMModel.SelectedTanks) {
				if (tank.tower.targetInLOS && !tank.tower.targetVisible && tank.tower.target != null) {
				} 
			}
			
		}
	}
	
	private void TouchControls() {
		
		// World units per pixel of drag: at orthographic size 9 this is 0.1.
		var koeffallaround = (Camera.main.orthographicSize + 1) / 100;
	
		// A flick step is vFlick times speedFlick times that factor, and the move applies
		// speedFlick again. An axis is zeroed if the step would leave the shift bounds.
		if (evFlick && gameState == _GameState.Started)
		{
			Vector2 flick = vFlick * speedFlick;
		
			var vMove = new Vector3(flick.x * koeffallaround, flick.y * koeffallaround, 0);
			#region not(!) to go beyond limits
			if (flick.x * koeffallaround + Camera.main.transform.position.x < shiftX2) vMove.x = 0;
			if (flick.x * koeffallaround + Camera.main.transform.position.x > shiftX1) vMove.x = 0;
			if (flick.y * koeffallaround + Camera.main.transform.position.y > shiftY2) vMove.y = 0;
			if (flick.y * koeffallaround + Camera.main.transform.position.y < shiftY1) vMove.y = 0;
			#endregion
			
			Camera.main.transform.Translate(vMove * speedFlick);
		    speedFlick = speedFlick - 0.0008f;

			if (speedFlick < 0) 
			{
				evFlick = false;
			}
		}
		
		UnitTower selectedTower = RTMModel.selectedTower;
		
		if (!startBuildUnitDrag)
		{
			// The phases are checked in separate blocks, and a touch has one phase per frame, so
			// only one block acts on it.
			if (Input.touchCount == 1) 
			{
				if (Input.GetTouch(0).phase == TouchPhase.Began) 
				{


					// Records the finger's offset from the screen centre, then recentres the start
					// point. The world point at the screen centre is taken with z equal to the
					// orthographic size.
					startMouseScrollPos = Input.mousePosition;
					diffStartScrollPos.x = startMouseScrollPos.x - screenResolD2.x;
					diffStartScrollPos.y = startMouseScrollPos.y - screenResolD2.y;
					startMouseScrollPos.x = screenResolD2.x;
					startMouseScrollPos.y = screenResolD2.y;
					Vector3 pointer = startMouseScrollPos;
					pointer.z = Camera.main.orthographicSize;
					mainCamStartScrollPos = Camera.main.ScreenToWorldPoint(pointer);
					// A new press cancels camera following.
					camTarget = Vector3.zero;
					currentClickPoint = getCoord(Input.mousePosition);
					if(AirStrikeDirectionPress(currentClickPoint)) {
						return;
					}
					// A press within 1.2 units of a living player tank selects it, and the drag
					// becomes path drawing.
					foreach (Tank tank in RTMModel.myTanks) {
						if (tank.dead) 
							continue;
						Transform towerFromArray = tank.tower.gameObject.transform;
						if (Vector3.Distance(towerFromArray.position, currentClickPoint) < 1.2f) 
						{
							RTMModel.SelectTank (tank);	
							evDrawPath = true;
							break;
						}
					}
					clickTime = Time.realtimeSinceStartup;
					startFlickPoint = Input.GetTouch(0).position;
					evFlick = false;
				}
			}
			
			if (Input.touchCount == 1) 
			{
				if (Input.GetTouch(0).phase == TouchPhase.Stationary) 
				{
					evMapScroll = false;
				}
			} 
			if (Input.touchCount == 1) 
			{
				if (Input.GetTouch(0).phase == TouchPhase.Moved) 
				{
					// Moves of 1 pixel or less do not mark the drag as a scroll.
					if (Input.GetTouch(0).deltaPosition.magnitude > 1) {
						evMapScroll = true;
					}
				}
			}
			if (Input.touchCount == 1) 
			{
				if (Input.GetTouch(0).phase == TouchPhase.Moved && drawPathOn) 
				{
					evMoved = true;
					endFlickPoint = Input.GetTouch(0).position;					
					Vector3 endPoint = getCoord(Input.mousePosition);
					
					if(AirStrikeDirectionMove(endPoint)) {
						return;
					}
					
					//for drawing selection / path line to show movement direction of selected units
					if (selectedTower != null && evDrawPath && !startBuildUnitDrag)
					{
						// Appends a path vertex each time the drag moves more than 0.9 units, but
						// only on walkable ground.
						if (Vector3.Distance(currentClickPoint, endPoint) > 0.9f){
							currentClickPoint = endPoint;					
							if (currentClickPoint != Vector3.zero && CheckPointOnTerrain(currentClickPoint))
							{
								lr.SetVertexCount(++vertexCount);
								lr.SetPosition(vertexCount - 1, currentClickPoint);
								poly.Add(currentClickPoint);
								evSelect = true;
							}									
						}
					}
					
					//for scrolling the map with the camera
					if (!UICamera.isOverUI && !startBuildUnitDrag && !evDrawPath)
					{
						// The offset equals the finger's total movement since the press. The
						// camera target becomes the world point under the press-time centre
						// shifted against that movement, so the map moves with the finger.
						moveToMouseScrollPos = Input.mousePosition;
						Vector3 diffVector = Camera.main.WorldToScreenPoint(mainCamStartScrollPos);
						
						Vector3 offset = moveToMouseScrollPos - diffStartScrollPos - startMouseScrollPos;
						diffVector -= offset;
						diffVector.z = Camera.main.orthographicSize;
						Vector3 mainCamEndScrollPos = Camera.main.ScreenToWorldPoint(diffVector);
						
						if (diffVector != Vector3.zero) {
							evMapScroll = true;
						}
						
						if (!blockCameraMove)
							camTarget = mainCamEndScrollPos;
					}				
				}
			}
			
			// ENDING to draw path and move Unit going through it
			if (Input.touchCount == 1) 
			{
				// Airstrike release is checked first; if a strike is sent, the flag resets below
				// are skipped.
				if (Input.GetTouch(0).phase == TouchPhase.Ended) 
				{
					if(AirStrikeDirectionUp()) {
						return;
					}
					
					var upClickTime = Time.realtimeSinceStartup;
					var diffTime = upClickTime - clickTime;
					
					// A release within 0.5 s after movement, outside path drawing, starts a flick:
					// 300 pixels in 0.2 s gives 1500 pixels per second.
					if (diffTime < flickTime && evMoved && !evDrawPath) 
					{ 
						vFlick = (endFlickPoint - startFlickPoint) / diffTime;	
						vFlick = new Vector2(-vFlick.x, -vFlick.y);
						speedFlick = 0.06f;
					}
					
					// evSelect is set only while selectedTower is non-null. If the path ends
					// within 0.7 units of a player tank, the vehicle follows that tank, and the
					// last match wins. The first collected point is removed, and the rest becomes
					// the route.
					if (evSelect)
					{
						if (poly.Count > 0)
						{
							TankVehicle tv = selectedTower.GetComponent<TankVehicle>();
							tv.followTarget = null;
							foreach (Tank tank in RTMModel.myTanks){
								if (Vector3.Distance(poly[poly.Count-1], tank.vehicle.thisT.position) < 0.7f) {
									tv.followTarget = tank.tower;
								}
							}
							selectedTower.tv.moveBackward = false;
							tv.route.Clear();
							poly.RemoveAt(0);
							tv.route.InsertRange(0, poly);
							tv.CalcRoute();
						}
						
						vertexCount = 0;
						
						lr.SetVertexCount(vertexCount);
						poly.Clear ();
						
						evSelect = false;
						
						if (onDrawPathComplete != null)
							onDrawPathComplete();
					}
					
					// Cleared on every release, so each new touch starts from a neutral state.
					evMoved				= false;					
					evDrawPath 			= false;
					evAirstrikeDirection = false;
				}
			}
			
			
			#region worked Pinch, scale and slope
			var maxHintanceFromCenter = 4;
	
			var pinchSenzetiv = 5.0f;
			
			var travelRate = 0f;
			Vector2	v1		= new Vector2(0.0f, 0.0f);
			Vector2	v2		= new Vector2(0.0f, 0.0f);
			var		key		= 0f;
			var directPos = 0f;
			Vector2 posCurr = new Vector2(0f,0f);
			if (Input.touchCount == 2) 
			{
				if (Input.GetTouch(0).phase == TouchPhase.Moved)
				{
					if (Input.GetTouch(1).phase == TouchPhase.Moved)
					{					
						posCurr = new Vector2((Input.GetTouch(0).position.x + Input.GetTouch(1).position.x) / 2, (Input.GetTouch(0).position.y - Input.GetTouch(1).position.y) / 2);
					}
				}
			}
			
			// Uses the same spacing comparison as zoomHandler but only when both fingers moved
			// this frame; it clears camTarget so following does not fight the zoom.
			if (Input.touchCount == 2) 
			{
				if (Input.GetTouch(0).phase == TouchPhase.Moved)
				{
					if (Input.GetTouch(1).phase == TouchPhase.Moved)
					{					
						v1 = Input.GetTouch(0).position - Input.GetTouch(1).position;
						v2 = Input.GetTouch(0).position - Input.GetTouch(0).deltaPosition - (Input.GetTouch(1).position - Input.GetTouch(1).deltaPosition);
						
						var deltaDist = v1.magnitude - v2.magnitude;
						if ((Input.GetTouch(0).position.x - Input.GetTouch(1).position.x) > (Input.GetTouch(0).position.y - Input.GetTouch(1).position.y)) {
							key = -1;
						}
						if ((Input.GetTouch(0).position.x - Input.GetTouch(1).position.x) < (Input.GetTouch(0).position.y - Input.GetTouch(1).position.y)) {
							key = 1;
						}
						
						if (deltaDist < 0)
						{
							camTarget = Vector3.zero;
							CamZM(speedZoom);
							CheckZoomOutOffset();
						}
						if (deltaDist > 0)	
						{
							camTarget = Vector3.zero;
							CamZP(speedZoom);
						}
					}
				}
			}
			#endregion
		}
	}
	
	public static UnitTower Select(Vector3 pointer)
	{
		// Sphere-casts against both creep layers and the building layer. It returns the UnitTower
		// on the first object hit, which is null when nothing is hit or that object has none.
		LayerMask creepsLayerB 	= 1 << LayerManager.LayerCreepB();
		LayerMask creepsLayerA 	= 1 << LayerManager.LayerCreepA();
		LayerMask towersLayer 	= 1 << LayerManager.LayerBuilding();
		LayerMask tanksLayer 	= creepsLayerB | creepsLayerA | towersLayer;
		
		Ray ray					= Camera.main.ScreenPointToRay(pointer);
		RaycastHit hit = new RaycastHit();
		if (!Physics.SphereCast(ray, Radius, out hit, Mathf.Infinity, tanksLayer))
		{
			return null;
		}
		UnitTower towerScript	= hit.transform.gameObject.GetComponent<UnitTower> () as UnitTower;
		
		return towerScript;
	}
	
	/// <summary>
	/// Grows one circle that encloses every living selected tank's range circle. With r=5 at the
	/// origin and then r=5 at (4,0,0): d=9, l1=(9,0,0), l2=(-5,0,0), so the new r is 7 and the
	/// centre is (2,0,0). It is drawn only when SuperAdmin.showRTM is set.
	/// </summary>
	private void ShowGroupRange()
	{
 		bool begin = false;
		float r = 0f;
		Vector3 center = Vector3.zero;		
		foreach(Tank tank in RTMModel.SelectedTanks) 
		{
			if (tank.tower != null && !tank.tower.IsDead()) {
				float rr = tank.tower.GetRange();
				Vector3 cc = tank.tower.thisT.position;
				
				if (!begin) {
					r = rr;
					center = cc;
					begin = true;
				} else {
					float d = Vector3.Distance(cc, center) + rr;
					if (d > r) {
						Vector3 n = Quaternion.LookRotation(cc - center) * Vector3.forward;
						Vector3 l1 = center + n * d;
						Vector3 l2 = center - n * r;
						if (Vector3.Distance(l2, cc) < rr) {
							l2 = cc - n * rr;
						}
						r = Vector3.Distance(l1, l2) / 2;
						center = l2 + n * r;
					}
				}
			}						
		}
		rangeIndicatorF.renderer.enabled = false;

		float range = r;
		if (rangeIndicatorH != null && SuperAdmin.showRTM)
		{
			rangeIndicatorH.ShowIndicator(center, range);
		}
	}
	
	private void ShowSelection(Tank selectedTank)
	{				
		if (selectedTank == null) {
			return;
		}
		
		// Indicator visibility is refreshed only when the selection changes; rotations and ranges
		// update every frame.
		if (selectedTank != this.selectedTank) {
			UpdateSelectedTank(selectedTank);
		} 

		if (selectedTank != null && selectedTank.tower != null)
		{
			UnitTower tank = selectedTank.tower;
			this.currentTarget = tank.target;

			if (tank.selectedMark != null) {
				tank.selectedMark.Rotate(selectedMarkRotation);	// selected unit mark					
			}
			if (currentTarget != null)
			{
				// Buildings use their AOE radius, and units use their range. The ring is drawn
				// only around a military base target while SuperAdmin.showRTM is set.
				float range = currentTarget.type != _TowerType.Building ? currentTarget.GetRange() : currentTarget.GetAoeRadius();
				if(currentTarget.buildingType == _BuildingType.MilitaryBase && SuperAdmin.showRTM) {
					targetRangeIndicator.ShowIndicator(currentTarget.thisT.position, range);
				}
				currentTarget.targetMark.Rotate(targetMarkRotation);
			}
			
			Transform srcTransform = tank.transform;
			
			rangeIndicatorF.renderer.enabled = false;
			
			float r = tank.GetRange();
			if (rangeIndicatorH != null && SuperAdmin.showRTM)
			{
				rangeIndicatorH.ShowIndicator(srcTransform.position, r);
			}
		}	
	}
	
	/// <summary>
	/// Deselecting turns both indicators off. Selecting turns on the F indicator, and the H
	/// indicator only when SuperAdmin.showRTM is set.
	/// </summary>
	private void UpdateSelectedTank(Tank selectedTank) {
		this.selectedTank = selectedTank;
		if (selectedTank == null) {
			currentTarget = null;
			if (rangeIndicatorH != null) {
				rangeIndicatorH.gameObject.SetActive(false);
			}
			if (rangeIndicatorF != null) {
				rangeIndicatorF.renderer.enabled = false;
			}
		} else {
			this.currentTarget = null;
			this.currentTarget = selectedTank.tower.target;
			if (rangeIndicatorF != null) {
				rangeIndicatorF.renderer.enabled = true;
			}
			if (rangeIndicatorH != null && SuperAdmin.showRTM) {
				rangeIndicatorH.gameObject.SetActive(true);
			}
		}
	}

	/// <summary>
	/// Keeps at most one tower flagged at a time by unflagging the previous one before flagging the
	/// new one.
	/// </summary>
	private void UpdateSelectedTarget(UnitTower src, UnitTower target) {
		if (lastDrawnTarget != null) {
			lastDrawnTarget.SetTargeted (false);
		}
		lastDrawnTarget = target;
		
		bool isThereNewTarget = lastDrawnTarget != null;
		if (isThereNewTarget) {
			lastDrawnTarget.SetTargeted (true);
		}
	}
	
	private void ShowIndicator(UnitTower src)
	{
		if (src == null)
			return;
		
		// The highlight follows currentTarget, not src's own target; ShowSelection sets
		// currentTarget.
		if (currentTarget != lastDrawnTarget) {
			UpdateSelectedTarget(src, currentTarget);
		}
		
		// The target line is drawn only when both src and its target are alive; otherwise the
		// spline is turned off.
		if (!src.IsDead() && src.target != null && !src.target.IsDead()) {
			src.ShowTargetLine();
		} else {
			src.spline.active = false;
		}		
	}
	
	public void PauseGame (Boolean	pause)
	{
		// Only single-player mode pauses. Pausing sets the time scale to 0 and blocks clicks, and
		// resuming restores 1.
		if (Heap.GameMode == _GameMode.Single)
		{	
			var PauseVar = 0;
			if (pause) 
				PauseVar = 0;
		
			else PauseVar = 1;
		
			Time.timeScale = PauseVar;
			blockMouseClick = pause;
		}
	}
	
	public void Shake(float offset = 1)
	{
		StartCoroutine(Shake(Camera.main.transform.parent, offset));
	}
	
	/// <summary>
	/// Jitters the camera's parent on XZ within a radius that shrinks linearly over one second from
	/// 1/offset to 0: with offset 1, the radius is 0.5 at halfway. The parent ends at the world
	/// origin.
	/// </summary>
	IEnumerator Shake(Transform tr, float offset)
	{
		float duration = 1;
		float endTime = Time.time + duration;
			
		while (Time.time < endTime)
		{
			Vector2 v2 = UnityEngine.Random.insideUnitCircle * ((endTime - Time.time) / offset) / duration;
			tr.position = new Vector3(v2.x, 0, v2.y);
			yield return null;	
		}
		tr.position = Vector3.zero;
	}

	public void Push(Vector3 forward) {
		StartCoroutine(Push(Camera.main.transform.parent, forward));
	}

	/// <summary>
	/// Runs two passes of 0.1 s. Because t falls from 2 to 0, PingPong goes 0→1→0, so each pass
	/// moves out and back: first to -1.25 along forward, then to +0.625. The parent ends at the
	/// origin.
	/// </summary>
	IEnumerator Push(Transform tr, Vector3 forward) {
		float pushDistance = 1.25f;
		float duration = 0.1f;
		float koeff = -pushDistance;
		for(int i = 0; i < 2; i++) {
			float endTime = Time.time + duration;
			while(Time.time < endTime)
			{
				float t = (endTime - Time.time) / duration * 2;
				float v2 = koeff * Mathf.PingPong(t, 1);
				tr.position = forward * v2;				
				yield return null;
			}
			koeff = pushDistance / 2;
		}
		tr.position = Vector3.zero;
	}
	#endregion
}
