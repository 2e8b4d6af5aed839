/*
 * Runs a capture point for a team battle: tanks entering its trigger sphere are tracked, and the
 * side that alone occupies it starts a timed capture. When the timer runs out the point changes
 * owner, retargets its base destroyer turret and earns points for the owner every period. Only the
 * master client, or the single-player game, decides these changes and broadcasts them. Other
 * clients apply them through ReceiveNetworkControlPoint. All timestamps come from GetTime, so
 * local and received times share one clock.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Tanks;
using Assets.Scripts.MapTriggers;
using Random = UnityEngine.Random;

public class ControlPoint : MonoBehaviour
{
	/// <summary>
	/// Speed-up per number of capturers, indexed by Clamp(count - 2, 0, 3): two tanks use 0.1176,
	/// and five or more use 0.3529.
	/// </summary>
	private float[] captureSpeedPercent = { 0.1176f, 0.2353f, 0.2941f, 0.3529f };

	private static float CAPTURE_DURATION =
	Heap.currentBattleType != BattleType.Tournament ? 45.0f : 17.0f;
	
	/// <summary>
	/// Overwritten in Awake with CAPTURE_DURATION, so this default is not used at runtime.
	/// </summary>
	public double captureDuration = 5;

	public double periodTime = 3;

	public int pointsPerPeriod = 1;

	public string controlPointID;

	public GameObject flagPoint;

	public _PlayerSide side = _PlayerSide.Neutral;

	public ControlPointState state;

	public Transform radiusObject;

	public float radius = 2;

	public _PlayerSide startCaptureSide = _PlayerSide.Neutral;

	/// <summary>
	/// Filled and emptied by the trigger callbacks, with no duplicates. Dead tanks can stay listed,
	/// so GetCaptureSide skips them.
	/// </summary>
	private List<Tank> tanksInside = new List<Tank>();
	// список объектов танков

	private double startCaptureProcessTime;

	private double lastCapturedTime;

	[HideInInspector]
	public int id;

	private Transform thisT;

	private Renderer flag;

	private Vector2 offset = new Vector2(0f, 0f);

	private GameObject controlPointTimer;

	private TextMesh text;

	private Renderer clock;

	private TextMesh id_text;

	private GameObject range10,
		range20,
		range30;

	public UnitTower baseDestroyer;

	/// <summary>
	/// Throttles the state logic in Update to once per second of GetTime.
	/// </summary>
	private double nextUpdateTime;

	private double nextAddPointTime;
	
	void Awake()
	{
		thisT = transform;

		// The flag renderer must be found before ChangeFlagColor, which writes its material.
		flag = flagPoint.transform.FindChild("Plane029").renderer;
		ChangeFlagColor();

		range10 = radiusObject.FindChild("C-10u").gameObject;
		range20 = radiusObject.FindChild("C-20u").gameObject;
		range30 = radiusObject.FindChild("C-30u").gameObject;

		// The range rings are looked up first because UpdateRadius toggles them.
		UpdateRadius(radius);

		// The trigger collider uses the same radius as the drawn ring, so enter and exit events
		// match what players see.
		GetComponent<SphereCollider>().radius = radius;
		
		// Evaluated again here because the static initializer runs only once, and the battle type
		// can differ per scene.
		CAPTURE_DURATION = Heap.currentBattleType != BattleType.Tournament ? 45.0f : 17.0f;
		captureDuration = CAPTURE_DURATION;
	}
	
	void Start()
	{
		controlPointTimer = Instantiate(Effects.instance.controlPointTimer) as GameObject;
		controlPointTimer.transform.parent = flagPoint.transform;
		controlPointTimer.transform.localPosition = new Vector3(0f, 3, 0f);
		text = controlPointTimer.transform.Find("text").GetComponent<TextMesh>();
		clock = controlPointTimer.transform.Find("clock").renderer;
		
		id_text = thisT.FindChild("id_text").GetComponent<TextMesh>();
		// The label shows the id one-based.
		id_text.text = (id+1).ToString();
		
		controlPointTimer.SetActive(false);
	}

	void Update()
	{
		if(RTMModel.gameEndStatus != GameEndStatus.Empty || NetworkMenu.pauseOnPlayerConnect)
			return;

		double progress = GetCaptureProgress();

		// The clock texture animates every frame, while state changes and the number text update
		// only on the one-second tick.
		if(state == ControlPointState.Capture)
			ShowClock(progress);

		if(GetTime() > nextUpdateTime)
		{
			bool isMaster = PhotonNetwork.isMasterClient || Heap.GameMode == _GameMode.Single;

			nextUpdateTime = GetTime() + 1;

			_PlayerSide sideStatus = GetCaptureSide();

			// set fog of war
			if(side == Heap.side)
				FogOfWar.AddRevealer(thisT, radius + 1);
			else
				FogOfWar.RemoveRevealer(thisT);

			// otrimati ochki
			if(side != _PlayerSide.Neutral)
			{
				// Points come roughly every periodTime seconds, rounded up to the next one-second
				// tick. For example, with 3 and 1, the owner gains 1 point about every 3 s.
				if(isMaster && GetTime() > nextAddPointTime)
				{
					nextAddPointTime = GetTime() + periodTime;
					RTMModel.sideAPoints += side == _PlayerSide.SideA ? pointsPerPeriod : 0;
					RTMModel.sideBPoints += side == _PlayerSide.SideB ? pointsPerPeriod : 0;
					NetworkInterface.Instance.OnChangedPointsCount();
				}
			}

			switch(state)
			{
				case ControlPointState.Idle:
				{
					// A capture starts only when one side alone occupies the point and does not
					// already own it.
					if(side != sideStatus)
					{
						if(sideStatus != _PlayerSide.Neutral)
						{
							if(isMaster)
							{
								state = ControlPointState.Capture;
								startCaptureSide = sideStatus;
								startCaptureProcessTime = GetTime();
								// Recomputed so ShowTimer below displays the new countdown on this
								// same tick.
								progress = GetCaptureProgress();
								NetworkInterface.Instance.SendControlPointState(ControlPointNetworkCode.StartCapture, id, startCaptureProcessTime, sideStatus);
								NetworkInterface.Instance.OnStartCaptureControlPoint(this);
							}
						}
					}
				}
					break;
				case ControlPointState.Capture:
				{
					if(startCaptureSide == sideStatus)
					{
						// GetCaptureProgress clamps at 0, so 0 means the countdown has run out.
						if(progress == 0)
						{
							if(isMaster)
							{
								side = sideStatus;
								state = ControlPointState.Idle;
								lastCapturedTime = GetTime();
								nextAddPointTime = GetTime() + periodTime;
								ChangeFlagColor();

								// Once a destroyer is known it is reassigned directly. Otherwise
								// ChangeTurretSide searches the area for one.
								if(baseDestroyer != null)
								{
									baseDestroyer.side = sideStatus;
								}
								else
								{
									ChangeTurretSide(sideStatus);
								}

								ChangeTarget(sideStatus);

								NetworkInterface.Instance.SendControlPointState(ControlPointNetworkCode.Captured, id, lastCapturedTime, sideStatus);
								NetworkInterface.Instance.OnControlPointCaptured(this);
							}
						}
					}
					else if(isMaster)
					{
						state = ControlPointState.Idle;
						NetworkInterface.Instance.SendControlPointState(ControlPointNetworkCode.BreakCapture, id, GetTime(), side);
						NetworkInterface.Instance.OnBreakCaptureControlPoint(this);
					}
				}
					break;
			}

			ShowTimer(progress);
		}
	}

	void OnTriggerEnter(Collider col)
	{
		// Only tagged unit box colliders that carry a UnitTower are counted.
		if(col.GetType() == typeof(BoxCollider) && col.CompareTag("Unit"))
		{
			UnitTower tower = col.GetComponent<UnitTower>();

			if(tower != null)
			{
				tower.currentControlPoint = this;

				Tank tank = RTMModel.GetTankForTower(tower);

				if(tank != null && !tanksInside.Contains(tank))
					tanksInside.Add(tank);
			}
		}
	}

	public void OnTriggerExit(Collider col)
	{
		if(col.GetType() == typeof(BoxCollider) && col.CompareTag("Unit"))
		{
			UnitTower tower = col.GetComponent<UnitTower>();

			if(tower != null)
			{
				tower.currentControlPoint = null;

				Tank tank = RTMModel.GetTankForTower(tower);

				if(tank != null && tanksInside.Contains(tank))
					tanksInside.Remove(tank);
			}
		}
	}

	void ShowTimer(double progress)
	{
		if(state == ControlPointState.Capture)
		{
			controlPointTimer.SetActive(true);
			text.text = ((int)progress).ToString();
		}
		else controlPointTimer.SetActive(false);
	}

	/// <summary>
	/// The clock texture is a 25-frame strip with steps of 0.04. With captureDuration 45, delta is
	/// 1.8. Progress 18 gives frame 10 and offset 0.56; progress 44 gives frame 24 and offset 0.
	/// </summary>
	void ShowClock(double progress)
	{
		double delta = captureDuration / 25d;
		double val = progress / delta;
		double vali = ((int)val)*0.04f;
		offset.x = Mathf.Clamp(0.96f-(float)vali,0f,0.96f);
		clock.material.SetTextureOffset("_MainTex",offset);
	}

	/// <summary>
	/// countA counts the local player's side, not SideA. The result is that side, the opposing
	/// side, or Neutral when the point is empty or contested.
	/// </summary>
	_PlayerSide GetCaptureSide()
	{
		int countA = 0;
		int countB = 0;

		foreach(Tank tank in tanksInside)
		{
			if(tank.tower == null) continue;
			if(tank.tower.IsDead()) continue;

			if(tank.tower.side == Heap.side)
				countA++;
			else countB++;
		}

		if(countA > 0 && countB == 0)
			return Heap.side;

		if(countB > 0 && countA == 0)
			return Heap.side == _PlayerSide.SideA ? _PlayerSide.SideB : _PlayerSide.SideA;

		return _PlayerSide.Neutral;
	}

	/// <summary>
	/// Returns the seconds left in the capture. It counts the tanks in the list by their relative
	/// side, without the dead-tower checks used in GetCaptureSide.
	/// </summary>
	public double GetCaptureProgress()
	{
		int capturedFriendlyInsideCount = 0;
		int capturedEnemyInsideCount = 0;

		foreach(Tank tank in tanksInside)
		{
			if(tank.side == Side.Self ||
			   tank.side == Side.Ally)
				capturedFriendlyInsideCount++;
			else if(tank.side == Side.Enemy)
				capturedEnemyInsideCount++;
		}

		int insideCount = 0;
		double currentCaptureDuration = captureDuration;
		// Outside a capture insideCount stays 0, so the full duration is used.
		if(state == ControlPointState.Capture)
		{
			insideCount = startCaptureSide == Heap.side ? capturedFriendlyInsideCount : capturedEnemyInsideCount;
		}

		// Example: three capturers with a duration of 45 use index 1, giving 45 / 1.2353, about
		// 36.4 s.
		if(insideCount > 1)
		{
			insideCount = Mathf.Clamp(insideCount - 2, 0, 3);
			currentCaptureDuration /= 1 + captureSpeedPercent[insideCount];
		}

		double process = (startCaptureProcessTime + currentCaptureDuration) - GetTime();
		// Capped at captureDuration - 1, so a 45 s capture counts down from 44.
		process = Mathf.Clamp((float)process, 0f, (float)(captureDuration-1));

		return process;
	}

	/// <summary>
	/// The flag is green when owned by the local player's side, red when owned by the other side,
	/// and gray when neutral.
	/// </summary>
	public void ChangeFlagColor()
	{
		Color color = Color.gray;

		if(side == _PlayerSide.Neutral)
		{
			color = Color.gray;
		}
		else
		{
			flagPoint.animation.Play("Stand");
			color = side == Heap.side ? Color.green : Color.red;
		}
		flag.material.SetColor("_Color", color);
	}
	
	/// <summary>
	/// Applies state broadcast by the master. Callbacks fire only on a real state change and not
	/// during the connect pause, so a repeated message does not fire them twice.
	/// </summary>
	public void ReceiveNetworkControlPoint(ControlPointNetworkCode receivedCode, double receivedTime, _PlayerSide receivedWhoCapture)
	{
		bool changed = false;

		switch(receivedCode)
		{
			case ControlPointNetworkCode.StartCapture:
			{
				changed = state != ControlPointState.Capture;

				state = ControlPointState.Capture;
				startCaptureSide = receivedWhoCapture;
				startCaptureProcessTime = receivedTime;

				if(changed && !NetworkMenu.pauseOnPlayerConnect)
					NetworkInterface.Instance.OnStartCaptureControlPoint(this);
			}
				break;
			case ControlPointNetworkCode.BreakCapture:
			{
				// The local variable shadows the field. The message carries the current owner,
				// which is written back.
				_PlayerSide side = receivedWhoCapture;

				this.side = side;
				changed = state != ControlPointState.Idle;

				state = ControlPointState.Idle;

				if(changed && !NetworkMenu.pauseOnPlayerConnect)
					NetworkInterface.Instance.OnBreakCaptureControlPoint(this);
			}
				break;
			case ControlPointNetworkCode.Captured:
			{
				side = receivedWhoCapture;

				if(baseDestroyer != null)
				{
					baseDestroyer.side = side;
				}
				else
				{
					ChangeTurretSide(side);
				}

				ChangeTarget(side);

				changed = state != ControlPointState.Idle;

				state = ControlPointState.Idle;
				lastCapturedTime = receivedTime;

				// Aligns the points timer with the master's capture time, so points stay in step
				// if this client becomes master.
				nextAddPointTime = receivedTime + periodTime;

				ChangeFlagColor();

				if(changed && !NetworkMenu.pauseOnPlayerConnect)
					NetworkInterface.Instance.OnControlPointCaptured(this);
			}
				break;
		}
	}

	/// <summary>
	/// Stores the last BaseDestroyer tower found within radius, so later captures take the direct
	/// branch.
	/// </summary>
	void ChangeTurretSide(_PlayerSide turretSide)
	{
		Collider[] colliders = Physics.OverlapSphere(thisT.position, radius);

		if(colliders != null)
		{
			foreach(var col in colliders)
			{
				UnitTower tower = col.GetComponent<UnitTower>();
				
				if(tower != null && tower.type == _TowerType.BaseDestroyer)
				{
					baseDestroyer = tower;
					baseDestroyer.side = turretSide;
				}
			}
		}
	}

	/// <summary>
	/// Points the destroyer at a military base not owned by the capturing side. If several match,
	/// the last one wins.
	/// </summary>
	void ChangeTarget(_PlayerSide turretSide)
	{
		foreach(TriggerMilitaryBase militaryBase in RTMModel.militaryBases)
		{
			if(militaryBase.side != turretSide && baseDestroyer != null)
				baseDestroyer.target = militaryBase.baseObject;
		}
	}

	/// <summary>
	/// Photon's shared clock is used in multiplayer so that time values sent to other clients match
	/// their own.
	/// </summary>
	private double GetTime()
	{
		return Heap.GameMode == _GameMode.Multi ? PhotonNetwork.time : Time.time;
	}

	/// <summary>
	/// The ring models are sized for 10, 20 and 30 units. Radius 2 shows C-10u at scale 0.2, and
	/// radius 12 shows C-20u at 0.6.
	/// </summary>
	void UpdateRadius(float rad)
	{
		float curRad = 1;
		if(rad < 10)
		{
			range10.SetActive(true);
			range20.SetActive(false);
			range30.SetActive(false);
			curRad = rad/10;
		}
		else if(rad < 15)
		{
			range10.SetActive(false);
			range20.SetActive(true);
			range30.SetActive(false);
			curRad = rad/20;
		}
		else
		{
			range10.SetActive(false);
			range20.SetActive(false);
			range30.SetActive(true);
			curRad = rad/30;
		}
		radiusObject.localScale = new Vector3(curRad, 1, curRad);
	}
}
