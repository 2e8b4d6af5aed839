/*
 * Drives one Unity unit, mostly a ground tank but also an air plane, along paths found by the A*
 * Pathfinding AIPath and Seeker. Init runs after Awake, which leaves attack units disabled; it
 * adds TouchScript gestures, particle effects and Vectrosity splines, enables the component and
 * starts a coroutine that re-plans toward followTarget once per second. Route points are searched
 * one leg at a time, and CalcRoute(Path) densifies each finished leg into the shared path list.
 * Each frame Update turns path into a clamped velocity in dir through CalcVelocity, steers around
 * nearby tanks, rotates the body and switches animations, while FixedUpdate translates the
 * transform by dir. Collision and trigger handlers break scenery, pick up bonuses and start a
 * short reverse after hitting fixed obstacles.
 */
using System;
using UnityEngine;
using System.Collections;
using Pathfinding;
using System.Collections.Generic;
using RAIN.Navigation.Waypoints;
using TouchScript.Gestures;
using Vectrosity;


namespace Tanks
{
    [RequireComponent(typeof(AIPath))]
    public class TankVehicle : MonoBehaviour
    {
        /// <summary>
        /// Trail prefab; InitEffects overwrites it with the small or normal trail from Effects
        /// depending on tankType, and OnDestroy clears it.
        /// </summary>
        public ParticleSystem SledObject;
        /// <summary>
        /// Becomes true only at the end of Init, once the splines and effects exist.
        /// </summary>
        public bool isInited;
        /// <summary>
        /// One trail instance per child whose name starts with "tSled", filled by InitEffects and
        /// switched on a frame later by enableEffects.
        /// </summary>
        List<ParticleSystem> sled = new List<ParticleSystem>();
        /// <summary>
        /// One dust instance per child whose name starts with "tDustWheels", created inactive by
        /// InitEffects.
        /// </summary>
        List<ParticleSystem> dusts = new List<ParticleSystem>();
        /// <summary>
        /// Hands out the live list rather than a copy, so callers see the same instances that
        /// Update rotates and retunes.
        /// </summary>
        public List<ParticleSystem> GetSled()
        {
            return sled;
        }

        public List<ParticleSystem> GetDusts()
        {
            return dusts;
        }

        private Vector3 _velocity;
        /// <summary>
        /// Gates Update from part 5 on and gates Move; Init sets it from isBot and AI.cpuCanMove,
        /// and Update and OnCollisionExit set it back to true.
        /// </summary>
        public bool CanMove = true;
        public AIPath ap;
        public Seeker seeker;
        /// <summary>
        /// Speed cap used by CalcVelocity and for clamping dir; Init overwrites it with the unit's
        /// baseStat.speed.
        /// </summary>
        public float MaxSpeed;
        public float TurnTime;

        /// <summary>
        /// With simpleMove, checkBackwardMove replaces path with the single target point and
        /// ShowPath skips drawing the spline.
        /// </summary>
        public bool simpleMove;
        private Rigidbody rigid;

        /// <summary>
        /// FullTurret units clear their path within 0.3 of the target, never rotate in place toward
        /// forceTargetDirection, and regain accuracy while standing whether or not a target is in
        /// sight.
        /// </summary>
        public bool FullTurret;
        public bool CanPlayAnimation;
        /// <summary>
        /// Update keeps EventMove and EventStand opposite, based on whether dir is non-zero;
        /// lastEvent holds the previous state so the start-moving and start-standing blocks each
        /// run once per change.
        /// </summary>
        public bool EventMove;

        [HideInInspector]
        public bool EventStand;
        private bool lastEvent = false;


        /// <summary>
        /// For attack units Init swaps each entry for a fresh Effects smoke instance; Update
        /// restarts element 0 when the unit starts driving forward.
        /// </summary>
        public ParticleSystem[] smokeGas;//Need rotation
        public float smokeGasVelocity = 2f;

        //Seperation radius used to check units within a seperation radius from the current unit
        public float _separation_radius = 2;

        //Cohesion radius used to check units within a cohesion radius from the current unit
        public float _cohesion_radius = 20;

        /// <summary>
        /// Densified waypoints that CalcVelocity follows. CalcRoute(Path) appends to it,
        /// CheckTankIntersection nudges its points in place, and it is cleared on arrival, on stop
        /// or after repeated bumps.
        /// </summary>
        public List<Vector3> path = new List<Vector3>();
        /// <summary>
        /// CalcVelocity is called with (int)predictionTime + 1 as its time multiplier, so the
        /// default 1.0 projects predDir two seconds of travel ahead.
        /// </summary>
        public float predictionTime = 1.0f;
        /// <summary>
        /// Predicted world position of this unit; CheckTankIntersection on other own tanks compares
        /// its probe points against it.
        /// </summary>
        public Vector3 predDir = Vector3.zero;
        /// <summary>
        /// Final multiplier on the velocity returned by CalcVelocity; OnCollisionExit resets it to
        /// 1.
        /// </summary>
        public float slowDown = 1.0f;
        public float forceAmount = 18.0f;
        /// <summary>
        /// Degrees by which Lidar's two angled rays are turned left and right of forward.
        /// </summary>
        public float angleTheta = 50.0f;
        /// <summary>
        /// tooCloseDistance and isVisible are public settings that nothing here reads.
        /// </summary>
        public float tooCloseDistance = 20.0f;
        public bool isVisible = true;


        /// <summary>
        /// In multiplayer the owning side copies its computed dir here whenever it changes, and for
        /// units of another side Update takes dir from this field instead of computing it.
        /// </summary>
        public Vector3 direction;
        /// <summary>
        /// Bot destination; Update snaps it to the nearest walkable node and re-plans when the
        /// result differs from the current AIPath target.
        /// </summary>
        public Vector3 movePosition;
        public bool multiplayerBot;
        /// <summary>
        /// Forces dir to zero, so a disconnected player's unit neither rotates nor moves, and
        /// FixedUpdate returns early.
        /// </summary>
        public bool disconnectedUserUnit;
        private Vector3 oldDir;
        [HideInInspector]
        public float SPLINE_WIDTH_KOEF = 1.5f;



        /// <summary>
        /// Index of the path point being driven toward. CalcVelocity clamps it to the range 1 to
        /// Count - 1, and ShowPath draws from it onward.
        /// </summary>
        protected int currentWaypointIndex = 0;
        private _PlayerSide side;
        /// <summary>
        /// Time of the next pass through Update's 0.1 second block.
        /// </summary>
        private float nextF;

        /// <summary>
        /// Set by checkBackwardMove when the target lies behind; CalcVelocity then flips forward
        /// and the target direction so the tank reverses.
        /// </summary>
        public bool moveBackward;
        /// <summary>
        /// After a hit on a NoDestroy object the tank reverses until it is reverseDistance from
        /// bumpPoint and then re-plans; bumpcount counts these retries, and OnCollisionEnter gives
        /// up on the path once it exceeds 2.
        /// </summary>
        private Vector3 bumpPoint;
        private bool bumped;
        private int bumpcount;
        private UnitTower currentTank;

        /// <summary>
        /// Divisor in CalcRoute(Path)'s long-path check; while it is zero the check is skipped.
        /// </summary>
        [HideInInspector] public int routeCount = 0;
        [HideInInspector] public Transform thisT;
        [HideInInspector] public UnitTower ut;
        public bool isBot;
        public AImemory mem;

        public bool ShowTargetMarker = true;
        [HideInInspector] public GameObject animTargetPoint;
        /// <summary>
        /// Half the collider width, set in Init; Lidar offsets its side rays by it.
        /// </summary>
        private float frontSensorSideDist;
        private float sensorLength = 1.5f;
        private float frontSensorStartPoint = 0.5f;

        /// <summary>
        /// Optional LineRenderer that HidePath disables.
        /// </summary>
        private LineRenderer pathLine;
        /// <summary>
        /// spline draws the planned path in green. followSpline exists only for the current user's
        /// units and is shown while followTarget is set.
        /// </summary>
        private VectorLine spline;
        private VectorLine followSpline;
        private Vector3[] followSplineSegments;


        private Vector3 followSplineHeight = new Vector3(0, 0.2f, 0);

        /// <summary>
        /// Queue of destinations. CalcRoute() searches toward route[0], and each finished leg
        /// removes the head and appends its points to path.
        /// </summary>
        public List<Vector3> route = new List<Vector3>();
        /// <summary>
        /// Current speed. CalcVelocity lowers it at once to the current cap, raises it by 0.02 per
        /// call below the cap, and OnCollisionExit resets it to MaxSpeed.
        /// </summary>
        public float speed = 1;
        /// <summary>
        /// Distance under which the speed cap falls off linearly; with 1, a look-ahead point 0.5
        /// away halves the cap.
        /// </summary>
        public float slowdownDistance = 1;
        /// <summary>
        /// Velocity computed in Update and applied by FixedUpdate through Move; Alignment on other
        /// tanks reads it.
        /// </summary>
        private Vector3 dir;
        private float reverseDistance = 1f;

        /// <summary>
        /// Push away from a tank closer than 1 unit, set by CheckTankIntersection; half of it is
        /// added to dir and to the AIPath target direction.
        /// </summary>
        Vector3 steeringVector = Vector3.zero;
        Vector3 oldVelocity = Vector3.zero;

        /// <summary>
        /// Waypoint rig chosen by initWP.
        /// </summary>
        public WaypointRig wRoute;
        public int currWp;

        private Collider col;
        /// <summary>
        /// Collider bounds at the last A* graph update; UpdateGraphs and DoUpdateGraphs compare the
        /// current bounds against it.
        /// </summary>
        private Bounds prevBounds;
        private bool isWaitingForUpdate;

        private bool isAvoiding;

        [HideInInspector]
        public float m_Speed;
        /// <summary>
        /// While set, Update skips rotating toward the target direction and Move does nothing.
        /// </summary>
        [HideInInspector]
        public bool tankTrackIsCorrupt; //mine explosion

        [HideInInspector]
        public UnitTower _followTarget;      //the unit before which we run in order
        private Material pathMaterial;

        /// <summary>
        /// Public vector that nothing here writes or reads.
        /// </summary>
        public Vector3 Velocity;
        /// <summary>
        /// Set when touching another Unit; Update clears the flag a second later, and while it is
        /// set a clear Lidar scan restores CanMove.
        /// </summary>
        private float CollisionEnterTime;
        private bool evEnterCollision;

        /// <summary>
        /// Assign through this property rather than _followTarget so the yellow follow line is
        /// shown or hidden to match.
        /// </summary>
        public UnitTower followTarget
        {
            get
            {
                return _followTarget;
            }
            set
            {
                _followTarget = value;
                if (followSpline != null)
                    followSpline.active = (_followTarget != null);
            }
        }

        private const float MAX_SEE_AHEAD = 2.0f;
        /// <summary>
        /// Length of SteerTank's push; CheckTankIntersection uses half of it for each path-point
        /// nudge.
        /// </summary>
        private const float MAX_AVOID_FORCE = 1f;

        /// <summary>
        /// Caches components used every frame. Attack units start disabled, so their Update and
        /// FixedUpdate wait until Init sets enabled back to true.
        /// </summary>
        void Awake()
        {
            thisT = transform;
            ut = GetComponent<UnitTower>();
            ap = GetComponent<AIPath>();
            seeker = GetComponent<Seeker>();
            pathLine = GetComponent<LineRenderer>();
            rigid = GetComponent<Rigidbody>();
            if (ut.type == _TowerType.AttackUnit)
                enabled = false;
        }

        /// <summary>
        /// Sets up a unit that has been placed: smoke swap, speed and movement permission,
        /// gestures, splines and effects, then the follow coroutine. It reads collider bounds,
        /// Effects, GameControl, Heap and Query, which must all be ready when it is called.
        /// </summary>
        public void Init()
        {
            movePosition = thisT.position;
            frontSensorSideDist = collider.bounds.extents.x;
            if (ut.type == _TowerType.AttackUnit)
            {
                // Each smoke emitter is replaced by a new Effects.smokeGas instance under the same
                // parent, using the old emitter's world rotation as its local rotation, and the
                // array slot points at the clone so later Stop and Play reach it.
                for (int i = 0; i < smokeGas.Length; i++)
                {
                    ParticleSystem effect = smokeGas[i];
                    GameObject fx = Instantiate(Effects.instance.smokeGas) as GameObject;
                    fx.transform.parent = effect.transform.parent;
                    fx.transform.localPosition = Vector3.zero;
                    fx.transform.localRotation = effect.transform.rotation;
                    // Destroy original object
                    Destroy(effect.gameObject);
                    smokeGas[i] = fx.GetComponent<ParticleSystem>();
                }

            }
            col = collider;
            // Player units may always move; bots only while AI.cpuCanMove allows it.
            CanMove = !isBot || AI.cpuCanMove;
            MaxSpeed = gameObject.GetComponent<UnitTower>().baseStat.speed;
            TapGesture tr = gameObject.AddComponent<TapGesture>();
            LongPressGesture tl = gameObject.AddComponent<LongPressGesture>();

            // The long press needs 2 seconds, a tap must finish within 0.5 seconds, and both allow
            // 0.5 units of finger drift.
            tl.TimeToPress = 2;

            tr.TimeLimit = 0.5f;
            tr.DistanceLimit = 0.5f;
            tl.DistanceLimit = 0.5f;


            // The player's own attack units answer to double taps and long presses; every other
            // unit gets a single-tap handler.
            if (ut.type == _TowerType.AttackUnit && ut.side == Heap.side && !isBot)
            {
                tr.NumberOfTapsRequired = 2; // попробуй 1,2,3 используй для double/single/triple tap
                tr.StateChanged += GameControl.gameControl.doubleTapHandler;
                tl.StateChanged += GameControl.gameControl.longTapHandler;
            }
            else
            {
                tr.NumberOfTapsRequired = 1; // попробуй 1,2,3 используй для double/single/triple tap
                tr.StateChanged += GameControl.gameControl.tapHandler;

            }

            currentTank = gameObject.GetComponent<UnitTower>();
            side = currentTank.side;
            // Instanced once per component and destroyed in OnDestroy.
            if (pathMaterial == null)
                pathMaterial = Instantiate(Resources.Load("DotLine2")) as Material;
            //main spline
            Vector3[] arr = new Vector3[50];
            // Both splines are built over the same 50-point array arr. The path line is 12 pixels
            // wide, or 18 with the HD factor.
            spline = new VectorLine("Spline", arr, Color.green, pathMaterial, 12 * (!Heap.IsHD ? 1f : SPLINE_WIDTH_KOEF), LineType.Continuous);
            spline.textureScale = 1;
            //effects
            InitEffects();
            isInited = true;
            enabled = true;

            //follow spline
            if (ut.userID == Query.instance.CurrentUser.id)
            {
                // Uses the unit's own lineMaterial if it has one, otherwise a freshly loaded
                // "Laser" material.
                Material lMtrl = ut.lineMaterial == null ? Instantiate(Resources.Load("Laser")) as Material : ut.lineMaterial;

                followSplineSegments = new Vector3[2];

                followSpline = new VectorLine("Spline_" + ut.name + "_" + ut.GetInstanceID(), arr, Color.yellow, lMtrl, 6 * (!Heap.IsHD ? 1f : SPLINE_WIDTH_KOEF), LineType.Continuous);
                followSpline.textureScale = 1;
                // Stays hidden until followTarget is assigned.
                followSpline.active = false;
            }

            // Runs for the rest of the game, re-planning toward followTarget.
            StartCoroutine(CarefullyMove());
        }

        /// <summary>
        /// Does nothing unless Heap.highDetails, which leaves dusts and sled empty, so the later
        /// effect loops have nothing to do. Otherwise it walks every transform under the root and
        /// gives matching children a dust or trail copy at their origin, created inactive.
        /// </summary>
        private void InitEffects()
        {
            if (!Heap.highDetails) return;
            Transform root = transform.root;
            ParticleSystem dust = Effects.instance.dust.GetComponent<ParticleSystem>();
            SledObject = (ut.tankType == TankType.Car ? Effects.instance.trailSmall : Effects.instance.trailNormal).GetComponent<ParticleSystem>();
            Transform[] child = root.GetComponentsInChildren<Transform>();
            // Counts trails added so far, so sled[i - 1] is the instance that was just appended.
            int i = 1;
            foreach (Transform c in child)
            {
                string cName = c.gameObject.name;

                // The name must be longer than the 11-character prefix: a child named exactly
                // "tDustWheels" gets no dust, while "tDustWheels1" does.
                if (dust != null && cName.Length > 11 && cName.Substring(0, 11) == "tDustWheels")
                {
                    ParticleSystem wheelDust = Instantiate(dust) as ParticleSystem;
                    var wheelDustTransform = wheelDust.transform;
                    wheelDustTransform.parent = c.transform;
                    wheelDustTransform.localPosition = Vector3.zero;
                    Quaternion rot = wheelDustTransform.localRotation;
                    rot.Set(0f, 0f, 0f, 0f);
                    wheelDustTransform.gameObject.SetActive(false);
                    dusts.Add(wheelDust);
                }
                // The name must have at least 7 characters, so "tSled1" is skipped while "tSled_L"
                // matches.
                if (SledObject != null && cName.Length > 6 && cName.Substring(0, 5) == "tSled")
                {
                    sled.Add(Instantiate(SledObject) as ParticleSystem);
                    var sl1Transform = sled[i - 1].transform;
                    sl1Transform.parent = c.transform;
                    sl1Transform.localPosition = Vector3.zero;
                    sl1Transform.localRotation.Set(0f, 0f, 0f, 0f);
                    sl1Transform.gameObject.SetActive(false);
                    i++;
                }
            }
        }

        public void EnableEffects()
        {
            if (!Heap.highDetails) return;
            StartCoroutine(enableEffects());
        }

        /// <summary>
        /// Waits one frame (yield null) before activating the dust and trail instances.
        /// </summary>
        IEnumerator enableEffects()
        {
            yield return null;

            foreach (ParticleSystem dust in dusts)
            {
                dust.gameObject.SetActive(true);
            }

            foreach (ParticleSystem sl in sled)
            {
                sl.gameObject.SetActive(true);
            }
        }

        public void initWP()
        {
            // Chooses the WaypointRig named "wp" plus mem.wp; if several share that name the last
            // one found wins, and an empty mem.wp leaves wRoute unchanged.
            if (!String.IsNullOrEmpty(mem.wp))
            {
                WaypointRig[] wpList = FindObjectsOfType(typeof(WaypointRig)) as WaypointRig[];
                foreach (WaypointRig item in wpList)
                {
                    if (item.name == "wp" + mem.wp)
                    {
                        wRoute = item;
                    }
                }
            }
        }


        void Start()
        {
            // The rigidbody is fully frozen, so physics never moves or turns the tank; only
            // Translate in Move and the rotation set by RotateTowards do.
            rigid.constraints = RigidbodyConstraints.FreezeAll;
            if (!Heap.reconnectedPlay)
                EnableEffects();
        }

        /// <summary>
        /// Get vector for tank
        /// </summary>
        Vector3 SteerTank(Vector3 A)
        {
            // Unit vector from A toward this tank, scaled by MAX_AVOID_FORCE; if A is at the
            // tank's own position it normalizes to zero.
            Vector3 steer = new Vector3();
            steer = thisT.position - A;
            steer.Normalize();
            steer *= MAX_AVOID_FORCE;
            return steer;
        }


        /// <summary>
        /// Look-ahead point on segment a to b. It projects p onto the segment and slides forward by
        /// forwardLook minus p's distance from it. Example: a=(0,0,0), b=(10,0,0), p=(2,0,1),
        /// forwardLook 3 gives closest 0.2, distance 1, lookAhead 2, offset 0.4, so it returns
        /// (4,0,0). When p is farther than forwardLook it returns the projected point, and a
        /// zero-length segment returns a.
        /// </summary>
        protected Vector3 CalculateTargetPoint(Vector3 p, Vector3 a, Vector3 b)
        {
            a.y = p.y;
            b.y = p.y;
            var fwLook = ap.forwardLook;

            float magn = (a - b).magnitude;
            if (magn == 0) return a;

            var closest = AstarMath.Clamp01(AstarMath.NearestPointFactor(a, b, p));
            Vector3 point = (b - a) * closest + a;
            var distance = (point - p).magnitude;

            var lookAhead = Mathf.Clamp(fwLook - distance, 0, fwLook);
            var offset = lookAhead / magn;
            offset = Mathf.Clamp(offset + closest, 0.0f, 1.0f);
            return (b - a) * offset + a;
        }

        /// <summary>
        /// Squared distance on the ground plane only; CalcVelocity compares it with
        /// pickNextWaypointDist squared, which avoids a square root.
        /// </summary>
        protected float XZSqrMagnitude(Vector3 a, Vector3 b)
        {
            float dx = b.x - a.x;
            float dz = b.z - a.z;
            return dx * dx + dz * dz;
        }

        /// <summary>
        /// An enemy hidden from view is only chased. A visible enemy within range becomes the
        /// target and is marked as the player's choice, and following stops; a visible one out of
        /// range is followed until CarefullyMove gets close enough.
        /// </summary>
        public void Attack(UnitTower enemy)
        {
            if (!ut.CheckVisibilityTarget(enemy.thisT.position))
            {
                followTarget = enemy;
                return;
            }
            if (Vector3.Distance(thisT.position, enemy.thisT.position) < ut.GetRange())
            {
                ut.AssignTarget(enemy);
                ut.playerChoise = true;
                followTarget = null;
            }
            else
                followTarget = enemy;
        }



        IEnumerator CarefullyMove()
        {
            // Re-plans at most once per second until the game ends; a dead follower keeps looping
            // but does nothing.
            float nextRePathTime = Time.time;
            while (GameControl.gameState != _GameState.Ended)
            {
                if (Time.time > nextRePathTime)
                {
                    nextRePathTime = Time.time + 1;
                    if (followTarget != null && !ut.IsDead())
                    {
                        if (!followTarget.IsDead())
                        {
                            // The stop distance depends on side: a friendly unit is approached to
                            // within 4 units, an enemy to one unit inside weapon range (range 6
                            // stops at 5). It must also be in line of sight and flagged visible.
                            bool visible =
                                ut.CheckVisibilityTarget(followTarget.thisT.position) &&
                                followTarget.GetVisible() &&
                                Vector3.Distance(thisT.position, followTarget.thisT.position) <
                                ((ut.side == followTarget.side) ? 4 : (ut.GetRange() - 1));
                            if (visible)
                            {
                                if (ut.target != followTarget && followTarget.side != ut.side)
                                {
                                    Debug.Log("reassign current target " + ut.target + " to follow target : " + followTarget);
                                    ut.AssignTarget(followTarget);
                                    ut.playerChoise = true;
                                }
                                // Once close enough the unit stops by dropping its route and path;
                                // an enemy not already targeted becomes the target first.
                                route.Clear();
                                path.Clear();
                                HidePath();
                            }

                            else
                            {
                                // A new move is issued only when there is no path or its last
                                // point is more than 0.2 from the followed unit's current
                                // position, so a still target is not re-planned every second.
                                if (path.Count == 0 || (path.Count > 0 && Vector3.Distance(path[path.Count - 1], followTarget.thisT.position) > 0.2f))
                                {
                                    HidePath();
                                    GameControl.gameControl.MoveTankToPoint(this, followTarget.thisT.position);
                                }
                            }

                        }
                        else
                        {
                            // A dead target is dropped through the property, which also hides the
                            // follow line.
                            followTarget = null;
                        }
                        // напасть
                    }
                }
                yield return null;
            }
        }

        /// <summary>
        /// Runs every 0.1 s while moving. It collects positions of live tanks near two probe points
        /// 2 and 1 units ahead along dir (or, for own tanks, near this tank's predDir), nudges path
        /// points that lie within 1 unit of them, and sets steeringVector when one of them is
        /// within 1 unit of this tank.
        /// </summary>
        void CheckTankIntersection()
        {
            // Tanks count as colliding within 1.2 units of a probe point.
            float AVOID_DIST = 1.2f;

            steeringVector = Vector3.zero;

            List<Vector3> collTanks = new List<Vector3>();

            // dir here still holds the previous frame's velocity, since Update recomputes it after
            // this method.
            Vector3 stepVector = thisT.position + dir.normalized * 2;

            Vector3 halfStepVector = thisT.position + dir.normalized * 2 * 0.5f;

            // Halves MAX_AVOID_FORCE, so each nudge moves a path point by 0.5 units.
            float forceMulti = 0.5f;

            // Own tanks are tested by their predicted positions predDir, against both probes and
            // this tank's own prediction.
            foreach (var tank in RTMModel.myTanks)
            {
                if (tank.vehicle.Equals(this))
                    continue;
                if (tank.tower.IsDead())
                    continue;

                if (Vector3.Distance(tank.vehicle.predDir, stepVector) < AVOID_DIST || Vector3.Distance(tank.vehicle.predDir, halfStepVector) < AVOID_DIST || Vector3.Distance(tank.vehicle.predDir, predDir) < AVOID_DIST)
                {
                    collTanks.Add(tank.vehicle.thisT.position);
                }
            }
            // Enemy and ally tanks are tested by their current positions against the two probes
            // only; entries without a vehicle are skipped.
            foreach (var tank in RTMModel.enemyTanks)
            {
                if (tank.vehicle == null)
                    continue;
                if (tank.vehicle.Equals(this))
                    continue;
                if (tank.tower.IsDead())
                    continue;

                if (Vector3.Distance(tank.vehicle.thisT.position, stepVector) < AVOID_DIST || Vector3.Distance(tank.vehicle.thisT.position, halfStepVector) < AVOID_DIST)
                {
                    collTanks.Add(tank.vehicle.thisT.position);
                }
            }
            foreach (var tank in RTMModel.allyTanks)
            {
                if (tank.vehicle == null)
                    continue;
                if (tank.vehicle.Equals(this))
                    continue;
                if (tank.tower.IsDead())
                    continue;

                if (Vector3.Distance(tank.vehicle.thisT.position, stepVector) < AVOID_DIST || Vector3.Distance(tank.vehicle.thisT.position, halfStepVector) < AVOID_DIST)
                {
                    collTanks.Add(tank.vehicle.thisT.position);
                }
            }

            //логика объезда помех
            // the points are moved in place: the loop goes over a copy (changing the list it walks throws)
            foreach (Vector3 wp in path.ToArray())
            {
                Vector3 resultForce = Vector3.zero;
                // FindIndex returns the first match, so duplicate points all resolve to the first
                // occurrence.
                int index = path.FindIndex(p => p == wp);
                foreach (var coltank in collTanks)
                {
                    // Index 0 is excluded, so the first path point is never moved.
                    if (Vector3.Distance(coltank, wp) < 1f && index > 0)
                    {
                        resultForce += wp - coltank;
                    }
                }
                // With no nearby tank resultForce is zero, and its normalized form is zero too, so
                // the point stays where it is.
                path[index] += resultForce.normalized * MAX_AVOID_FORCE * forceMulti;
            }

            // When more than one collected tank is within 1 unit, the last one in the list decides
            // steeringVector.
            foreach (Vector3 vTank in collTanks)
            {
                if (Vector3.Distance(vTank, thisT.position) < 1f)
                {
                    steeringVector = SteerTank(vTank);
                    steeringVector.y = 0;
                    Debug.DrawLine(vTank, vTank + steeringVector, Color.yellow);
                }
            }

        }

        /// <summary>
        /// Pure-pursuit step. It sets ap.targetDirection and targetPoint toward a look-ahead point
        /// and returns a velocity along the tank's current facing, of length speed × sec ×
        /// slowDown; rotation then follows from targetDirection in Update. sec only scales the
        /// result, which is how Update projects predDir. It returns zero and clears path on
        /// arrival.
        /// </summary>
        private Vector3 CalcVelocity(Vector3 currentPosition, int sec = 1)
        {
            if (path == null || path.Count == 0)
            {
                return Vector3.zero;
            }
            // waypoints is the same list object as path, so the insert below changes path itself.
            List<Vector3> waypoints = path;

            // A single-point path gets the current position put in front so a segment exists.
            if (waypoints.Count == 1)
            {
                waypoints.Insert(0, currentPosition);
            }

            // These two checks clamp the index into the range 1 to Count - 1, so the segment from
            // index - 1 to index is always valid.
            if (currentWaypointIndex >= waypoints.Count)
            {
                currentWaypointIndex = waypoints.Count - 1;
            }

            if (currentWaypointIndex <= 1)
            {
                currentWaypointIndex = 1;
            }


            // Skips ahead past points within pickNextWaypointDist on the ground plane, but never
            // past the last point.
            while (true)
            {
                if (currentWaypointIndex < waypoints.Count - 1)
                {
                    float dist = XZSqrMagnitude(waypoints[currentWaypointIndex], currentPosition);
                    if (dist < ap.pickNextWaypointDist * ap.pickNextWaypointDist)
                    {
                        currentWaypointIndex++;
                    }
                    else break;
                }
                else break;
            }
            Vector3 targetPoint = CalculateTargetPoint(currentPosition, waypoints[currentWaypointIndex - 1], waypoints[currentWaypointIndex]);
            const float minMoveScale = 0.05f;
            Vector3 vdir = targetPoint - currentPosition;

            float distanceToEnd = (targetPoint - currentPosition).magnitude;

            // Example: slowdownDistance 1 and a look-ahead point 0.5 away give speedFactor 0.5.
            var speedFactor = Mathf.Clamp01(distanceToEnd / slowdownDistance);


            ap.targetDirection = vdir + steeringVector * 0.5f;

            ap.targetPoint = targetPoint;


            // Arrival means the last segment is active and the look-ahead point is within 0.4.
            if (currentWaypointIndex == waypoints.Count - 1 && distanceToEnd <= 0.4f)
            {
                path.Clear();
                return Vector3.zero;
            }

            var forward = thisT.forward;

            if (moveBackward)
            {
                forward = -forward;
                ap.targetDirection = -ap.targetDirection;
            }

            // dot measures how well the facing matches the desired direction; it is floored at
            // minMoveScale 0.05, so a tank facing away crawls while it turns. Example: MaxSpeed 4,
            // dot 0 and speedFactor 1 give a cap of 0.2.
            float dot = Vector3.Dot(vdir.normalized, forward);

            if (moveBackward)
            {
                // Reversing starts each call from a fixed 1.2 before the cap is applied.
                speed = 1.2f;
            }
            var maxSpeed = MaxSpeed * Mathf.Max(dot, minMoveScale) * speedFactor;

            if (speed > maxSpeed)
            {
                speed = maxSpeed;
            }
            else
            {
                speed += 0.02f;
            }

            if (Time.deltaTime > 0)
            {
                // Keeps a frame's travel to at most half the remaining distance: with deltaTime
                // 0.02 and 0.1 left, speed is capped at 2.5.
                speed = Mathf.Clamp(speed, 0, distanceToEnd / (Time.deltaTime * 2));
            }

            // During a bump reverse, -forward (unit length, ignoring speed) is returned until the
            // tank is more than reverseDistance from bumpPoint. It then re-plans to the walkable
            // point nearest the target and counts the bump.
            if (bumped)
            {
                if (Vector3.Distance(thisT.position, bumpPoint) > reverseDistance)
                {
                    bumped = false;
                    moveBackward = false;
                    route.Add(GetNearestWalkablePoint(ap.target.position));
                    CalcRoute();
                    bumpcount++;
                }
                else
                    return -forward;
            }
            return forward * speed * sec * slowDown;
        }


        public float RotateTank(Vector3 dir)
        {
            return RotateTowards(dir);
        }

        /// <summary>
        /// Turns toward dir by at most GetTurnSpeed degrees per second and keeps only the yaw, so
        /// the tank never tilts. It returns the degrees turned in this call; Update treats under
        /// 0.3 as settled and over 0.5 as turning hard.
        /// </summary>
        protected virtual float RotateTowards(Vector3 dir)
        {
            Quaternion rot = thisT.rotation;
            Quaternion toTarget = Quaternion.LookRotation(dir);

            rot = Quaternion.RotateTowards(transform.rotation, toTarget, Time.deltaTime * ut.GetTurnSpeed());

            // z & x == 0
            Vector3 euler = rot.eulerAngles;
            euler.z = 0;
            euler.x = 0;
            rot = Quaternion.Euler(euler);

            Quaternion prevRot = thisT.rotation;
            thisT.rotation = rot;
            return Quaternion.Angle(prevRot, rot);
        }

        public void CalcRoute()
        {
            // Starts a new multi-leg plan from route: marks the search incomplete, which keeps
            // ShowPath from drawing, clears path and the index, and aims AIPath at route[0]. With
            // an empty route it only clears path.
            isPathSearchComplete = false;
            ut.SelectLayer();
            AipTargetAnimPlay();
            path.Clear();
            currentWaypointIndex = 0;
            if (route.Count > 0)
            {
                ap.target.position = route[0];
                ap.canMove = true;
                ap.canSearch = true;
                ap.SearchPath();
            }
        }

        /// <summary>
        /// Takes in one finished leg: drops its route point, appends the leg densified by
        /// SplitRoute, then either searches the next leg from the dropped point or, after the last
        /// leg, raises onPathSearchComplete and marks the search complete.
        /// </summary>
        public void CalcRoute(Path apath)
        {
            if (route.Count > 0)
            {
                isPathSearchComplete = false;
                Vector3 prevRoutePoint = route[0]; //chained pathes
                route.RemoveAt(0);
                path.InsertRange(path.Count, SplitRoute(apath)); //chained pathes                                           
                if (route.Count > 0)
                {
                    if (ap.target != null)
                        ap.target.position = route[0];
                    ap.canMove = true;
                    ap.canSearch = true;
                    ap.SearchNewPath(prevRoutePoint);
                }
                else
                {
                    if (onPathSearchComplete != null)
                    {
                        onPathSearchComplete();
                    }
                    // For player units an over-long chain is replanned as a single leg to the
                    // final target. The division is on integers: 30 points over 5 legs gives 6 > 4
                    // and replans, while 24 over 5 gives 4 and does not.
                    if (!isBot && routeCount != 0 && path.Count / routeCount > 4f)
                    {
                        Debug.Log("Long way=" + path.Count + " rc=" + routeCount);
                        routeCount = 0;
                        route.Clear();
                        if (ap.target != null)
                            route.Add(ap.target.position);
                        CalcRoute();
                    }
                    isPathSearchComplete = true;
                }
            }
        }

        /// <summary>
        /// Only flips the motion flags; the path is kept. In multiplayer it sends the position so
        /// other clients see where the unit stopped.
        /// </summary>
        public void Stop()
        {
            EventMove = false;
            EventStand = true;
            if (Heap.GameMode ==_GameMode.Multi)
                ut.vn.SendPosition(thisT.position);
        }

        /// <summary>
        /// Cancels everything: route, path and follow target (through the property, which hides the
        /// follow line), then hides the spline and the target marker.
        /// </summary>
        public void StopVehicle()
        {
            route.Clear();
            path.Clear();
            followTarget = null;
            Stop();

            HidePath();
            spline.Draw();
            if (animTargetPoint != null)
            {
                animTargetPoint.SetActive(false);
            }
        }

        /// <returns> 0 nothing; > 0 left; < 0 right</returns>
        private float Lidar()
        {
            // Five rays start 0.3 up and 0.5 ahead of the tank. Centre (0.1), left (-1) and right
            // (1) point straight ahead, then two angled rays (-0.7 and 0.7). Later hits override
            // earlier ones, and only colliders tagged "Unit" on the two creep layers count. Update
            // only checks whether the result is zero.
            float k = 0f;
            float angle = 0.7f;
            LayerMask mask = (1 << LayerManager.LayerCreepB());
            mask |= (1 << LayerManager.LayerCreepA());
            RaycastHit hit;
            Vector3 raylocalPosition = new Vector3(0f, 0.3f, 0f);
            Vector3 forwardSensorPosition = transform.position + raylocalPosition + transform.forward * frontSensorStartPoint;
            Vector3 forwardSensorPositionLeft = transform.position + raylocalPosition + transform.forward * frontSensorStartPoint - transform.right * frontSensorSideDist;
            Vector3 forwardSensorPositionRight = transform.position + raylocalPosition + transform.forward * frontSensorStartPoint + transform.right * frontSensorSideDist;
            Vector3 forwardAngleSensorPositionLeft = forwardSensorPosition + transform.right * frontSensorSideDist;
            Vector3 forwardAngleSensorPositionRight = forwardSensorPosition - transform.right * frontSensorSideDist;
            Vector3 rayDirection = Quaternion.AngleAxis(-angleTheta, thisT.up) * thisT.forward;
            Vector3 rayDirection2 = Quaternion.AngleAxis(angleTheta, thisT.up) * thisT.forward;
            if (Physics.Raycast(forwardSensorPosition, transform.forward, out hit, 1f, mask) && hit.transform.tag == "Unit") k = 0.1f;
            if (Physics.Raycast(forwardSensorPositionLeft, transform.forward, out hit, 1.2f, mask) && hit.transform.tag == "Unit") k = -1f;
            if (Physics.Raycast(forwardSensorPositionRight, transform.forward, out hit, 1.2f, mask) && hit.transform.tag == "Unit") k = 1f;

            if (Physics.Raycast(forwardAngleSensorPositionLeft, rayDirection2, out hit, sensorLength, mask) && hit.transform.tag == "Unit") k = -angle;
            if (Physics.Raycast(forwardAngleSensorPositionRight, rayDirection, out hit, sensorLength, mask) && hit.transform.tag == "Unit") k = angle;
            return k;
        }


        /// <summary>
        /// Snaps a point to the nearest walkable A* node. Without an active AstarPath the point
        /// comes back unchanged, and if no node is found the tank's own position is returned.
        /// </summary>
        public Vector3 GetNearestWalkablePoint(Vector3 cp)
        {
            NNConstraint constraint = new NNConstraint();
            constraint.walkable = true;

            NNInfo info = new NNInfo();
            if (AstarPath.active == null)
            {
                return cp;
            }
            info = AstarPath.active.GetNearest(cp, constraint);
            if (info.node == null)
            {
                return thisT.position;
            }
            return (Vector3)info.node.position;
        }

        /// <summary>
        /// Per-frame control in parts. Air planes only move their shadow and fly straight ahead.
        /// Ground attack units carry on only while alive, the game is running and no network wait
        /// is active. The parts then re-plan for bots, check arrival, run a 0.1 s upkeep, compute
        /// dir, switch animations and update trails.
        /// </summary>
        public void Update()
        {
            //part 1
            if (!AI.cpuCanMove)
                return;
            if (ut.vn == null)
                return;
            if (ut.type == _TowerType.AirPlane)
            {
                if (!ut.IsDead())
                {
                    UpdateAirShadow();
                    // Only the owner drives the plane, at baseStat.speed along its facing.
                    if (ut.isMine && !ut.vn.waitForReceiveStatsOnConnect && !NetworkMenu.pauseOnPlayerConnect)
                    {
                        CanMove = true;
                        EventMove = true;
                        Move(thisT.forward * ut.baseStat.speed);
                    }
                }
                return;
            }
            if (ut.type != _TowerType.AttackUnit || ut.IsDead() || RTMModel.gameEndStatus != GameEndStatus.None || ut.vn.waitForReceiveStatsOnConnect || NetworkMenu.pauseOnPlayerConnect)
                return;

            //part 2
            if (isBot)
            {
                GameObject blocking = null;
                Vector3 dest = Vector3.zero;

                // Bots re-plan whenever the snapped movePosition differs from the current AIPath
                // target; a zero result is ignored.
                dest = GetNearestWalkablePoint(movePosition);

                if (blocking != null)
                {
                    CanMove = false;
                }
                else
                    CanMove = true;

                if (ap.target != null && dest != ap.target.position && dest != Vector3.zero)
                {
                    path.Clear();
                    currentWaypointIndex = 0;
                    ap.target.position = dest;
                    route.Add(dest);
                    ap.canMove = true;
                    ap.canSearch = true;
                    ap.SearchPath();
                }
            }

            //part 3
            if (ap.target != null )
            {
                if (ut.isMine || Heap.GameMode == _GameMode.Single)
                {
                    // Within 0.8 of the target the marker hides; FullTurret units also drop their
                    // path within 0.3.
                    float dis = Vector3.Distance(ap.target.position, thisT.position);
                    if (dis < 0.8f)
                    {
                        if (animTargetPoint != null)
                        {
                            animTargetPoint.SetActive(false);
                        }
                        if (FullTurret && dis < 0.3f)
                            path.Clear();
                    }
                }
            }

            //part 4
            if (Time.time > nextF)
            {
                nextF = Time.time + 0.1f;

                if (EventStand)
                {
                    // Standing units regain accuracy in steps of half the accuracy range per
                    // aiming time. Example: max 1, min 0.5, aiming time 2 gives +0.125 per tick,
                    // reaching the maximum after 4 ticks (0.4 s).
                    if (FullTurret || ut.targetInLOS || ut.target == null)
                        currentTank.accuracy = Mathf.Min(currentTank.accuracy + (currentTank.GetMaxAccuracy() - currentTank.GetMinAccuracy()) / currentTank.GetAimingTime() * .5f, currentTank.GetMaxAccuracy());
                }
                if (EventMove)
                {
                    CheckTankIntersection();
                }
                else
                {
                    if (path.Count == 0)
                        isAvoiding = false;
                }

                // After bumping another Unit the tank may drive again as soon as Lidar sees
                // nothing ahead.
                if (evEnterCollision && Lidar() == 0)
                    CanMove = true;
            }

            //part 5
            if (!CanMove) return;

            // The path spline is redrawn every frame while the unit is selected and moving.
            if (RTMModel.selectedVehicle != null && RTMModel.selectedVehicle.Equals(this) && EventMove)
                ShowPath(false);

            if (RTMModel.SelectedTanks.Contains(RTMModel.GetTankForTower(ut)) && EventMove)
                ShowPath(false);

            //part 6
            if (side == Heap.side || Heap.GameMode == _GameMode.Single || isBot)
            {
                // Units simulated here get dir from CalcVelocity plus half the steering, clamped
                // to MaxSpeed. predDir projects (int)predictionTime + 1 seconds ahead while moving
                // and stays at the current position while standing.
                dir = Vector3.ClampMagnitude(CalcVelocity(transform.position, 1) + steeringVector * 0.5f, MaxSpeed);

                if (EventMove)
                {
                    Vector3 pDir = CalcVelocity(transform.position, (int)predictionTime + 1);
                    predDir = thisT.position + pDir;
                }
                else predDir = thisT.position;

                // Multiplayer publishes dir through direction only when it changes.
                if (dir != oldDir && Heap.GameMode == _GameMode.Multi)
                {
                    direction = dir;
                    oldDir = dir;
                }
            }
            else
            {
                // Units owned by another client move by the direction received from the network;
                // CalcVelocity is still run for prediction.
                dir = direction;
                if (dir != Vector3.zero)
                {

                    ap.targetDirection = dir + steeringVector * 0.5f;
                    Vector3 pDir = CalcVelocity(transform.position, (int)predictionTime + 1);
                    predDir = thisT.position + pDir;
                }
                else predDir = thisT.position;

            }
            if (disconnectedUserUnit)
                dir = Vector3.zero;

            if (dir != Vector3.zero)
            {
                // On the change to moving, forward motion restarts smoke 0 and plays
                // "Unit_Start_Walk", while reversing plays "Unit_Stop_Walk"; stopping does the
                // mirror image.
                if (!EventMove && CanPlayAnimation)
                {
                    if (moveBackward)
                    {
                        animation.Play("Unit_Stop_Walk");
                    }
                    else
                    {
                        smokeGas[0].Stop();
                        smokeGas[0].Play();
                        animation.Play("Unit_Start_Walk");
                    }
                }
                EventMove = true;
                EventStand = false;
            }
            else
            {
                if (!EventStand && CanPlayAnimation)
                {
                    if (moveBackward)
                    {
                        animation.Play("Unit_Start_Walk");
                    }
                    else
                    {
                        animation.Play("Unit_Stop_Walk");
                    }
                }
                EventStand = true;
                EventMove = false;
            }

            // Rotate mode ends once a standing, non-FullTurret tank turns less than 0.3 degrees in
            // a frame toward forceTargetDirection.
            if (currentTank.rotateMode && EventStand && !FullTurret && RotateTowards(currentTank.forceTargetDirection) < 0.3)
            {
                currentTank.rotateMode = false;
            }

            //Part 7
            foreach (ParticleSystem ps in sled)
            {
                if (ps != null)
                {
                    // startRotation is in radians: yaw plus 90 degrees, so a yaw of 0 gives π/2.
                    ps.startRotation = (thisT.rotation.eulerAngles.y + 90) * Mathf.PI / 180;
                }
            }
            if (ap.targetDirection != Vector3.zero && EventMove && !tankTrackIsCorrupt)
            {
                float angl = RotateTowards(ap.targetDirection);
                if (!FullTurret) Debug.DrawLine(thisT.position, thisT.position + ap.targetDirection, Color.magenta);
                // Turning more than 0.5 degrees in a frame sets trail emission to 20 for cars and
                // 10 for other tanks.
                if (angl > 0.5)
                {
                    foreach (ParticleSystem ps in sled)
                    {
                        if (ps != null)
                        {
                            if (ut.tankType == TankType.Car)
                                ps.emissionRate = 20;
                            else ps.emissionRate = 10;
                        }
                    }
                }
            }
            // Looping walk or stand clips start only once the transition clip has finished.
            if (CanPlayAnimation && !animation.isPlaying)
            {
                if (EventMove)
                    animation.Play("Unit_Walk");
                else if (EventStand)
                    animation.Play("Unit_Stand");
            }

            //part 8
            #region EventMove
            if (EventMove && !lastEvent)
            {
                // Starting to move resets accuracy to its minimum.
                lastEvent = true;
                currentTank.accuracy = currentTank.GetMinAccuracy();
            }
            #endregion

            #region EventStand
            if (EventStand && lastEvent)
            {
                // Stopping turns off path searching and, in multiplayer, sends the final position.
                lastEvent = false;
                ap.canSearch = false;
                if (Heap.GameMode == _GameMode.Multi)
                    ut.vn.SendPosition(thisT.position);

            }
            #endregion

            // A unit collision stops counting one second after it began.
            if (evEnterCollision && Time.time > CollisionEnterTime + 1)
            {
                evEnterCollision = false;
            }
        }

        /// <summary>
        /// Moves the transform by dir × deltaTime in world space and adds that distance to
        /// totalDistance. It does nothing while movement is blocked, AIPath may not move, tracks
        /// are damaged or the unit is standing.
        /// </summary>
        public void Move(Vector3 dir)
        {
            if (!CanMove || !ap.canMove || tankTrackIsCorrupt)
            {
                return;
            }

            if (EventMove)
            {
                Vector3 futurePosition = dir * Time.deltaTime;

                ut.totalDistance += futurePosition.magnitude;
                thisT.Translate(futurePosition, Space.World);
            }
        }

        public virtual void FixedUpdate()
        {
            // In multiplayer only the owner applies dir here; in single player every unit does.
            if (ut.vn == null)
                return;
            if (!ut.isMine && Heap.GameMode == _GameMode.Multi)
                return;
            
            if (ut.type != _TowerType.AttackUnit || RTMModel.gameEndStatus != GameEndStatus.None || ut.vn.waitForReceiveStatsOnConnect || NetworkMenu.pauseOnPlayerConnect)
                return;
            if (disconnectedUserUnit)
                return;
            m_Speed = dir.magnitude;
            Move(dir);
        }

        #region other
        /// <summary>
        /// Densifies a found path to points about 0.5 apart. Each segment is cut into
        /// RoundToInt(length / 0.5) equal steps taken from the last added point: a 2.2 segment
        /// gives 4 steps of 0.55. A segment shorter than 0.25 rounds to zero steps and adds
        /// nothing.
        /// </summary>
        private List<Vector3> SplitRoute(Path apath)
        {
            List<Vector3> resultPath = new List<Vector3>();
            resultPath.Add(apath.vectorPath[0]);
            for (int i = 0; i < apath.vectorPath.Count - 1; i++)
            {
                float waypointDistance = Vector3.Distance(apath.vectorPath[i], apath.vectorPath[i + 1]);
                int numWaypoints = Mathf.RoundToInt(waypointDistance / 0.5f);
                Vector3 direction = (apath.vectorPath[i + 1] - apath.vectorPath[i]) / numWaypoints;
                Vector3 prevWp = resultPath[resultPath.Count - 1];
                for (int j = 0; j < numWaypoints; j++)
                {
                    prevWp += direction;
                    resultPath.Add(prevWp);
                }
            }
            return resultPath;

        }


        public void SetPathVisible(bool value)
        {
            // true clears the spline so ShowPath can fill it again; false hides it. The target
            // marker follows value only while showRTM is set and a path exists.
            if (value)
            {
                spline.ZeroPoints();
            }
            else
            {
                HidePath();
            }

            if (SuperAdmin.showRTM && animTargetPoint != null && path.Count > 0)
            {
                animTargetPoint.SetActive(value);
            }
        }

        /// <summary>
        /// The full mode draws, once the search is complete, a line from the tank through the
        /// remaining points from currentWaypointIndex on, reversed before MakeSpline. Example: 10
        /// points at index 3 give 8 vertices, the position followed by points 3 to 9. The simple
        /// mode draws a straight line to ut.target, which must be set.
        /// </summary>
        public void ShowPath(bool simple = false)
        {
            if (!simple)
            {
                if (path != null && isPathSearchComplete)
                {
                    spline.active = true;
                    spline.ZeroPoints();
                    if (path.Count > 0 && !simpleMove)
                    {
                        Vector3[] normalSpline = new Vector3[path.Count - currentWaypointIndex + 1];
                        normalSpline[0] = base.transform.position;
                        for (int i = 0; i < path.Count - currentWaypointIndex; i++)
                        {
                            normalSpline[i + 1] = path[i + currentWaypointIndex];
                        }
                        Array.Reverse(normalSpline);
                        spline.MakeSpline(normalSpline);
                        spline.Draw3D();
                    }
                }
                else
                {
                    spline.ZeroPoints();
                }
            }
            else
            {
                Vector3[] normalSpline = new Vector3[2];
                normalSpline[0] = thisT.position;
                normalSpline[1] = ut.target.gameObject.transform.position;

                spline.MakeSpline(normalSpline);
                spline.Draw3D();

            }
        }

        /// <summary>
        /// Empties and deactivates the path spline and disables the optional LineRenderer.
        /// </summary>
        public void HidePath()
        {
            if (pathLine != null)
            {
                pathLine.enabled = false;
            }
            spline.ZeroPoints();
            spline.active = false;
        }


        /// <summary>
        /// Handles only the first matching tag. Fences ("zabor" and "metal") are replaced by pooled
        /// debris and a sound; trees are given a delayed falling ObjectDestruction; trigger zones
        /// are run, except by buildings; while alive, obstacles are destroyed; attack units pick up
        /// bonuses.
        /// </summary>
        void OnTriggerEnter(Collider col)
        {
            if (col.CompareTag("zabor"))
            {
                GameObject d_Destr = ObjectPoolManager.Spawn(Effects.instance.zaborDestruction);
                d_Destr.transform.position = col.gameObject.transform.position;
                Destroy(col.gameObject);
                AudioManager.PlaySound(SoundManager.instance.GetFenceWoodEffect(), d_Destr.transform.position);
                //destruction here.
            }
            else if (col.CompareTag("metal"))
            {
                GameObject d_Destr = ObjectPoolManager.Spawn(Effects.instance.metalDestruction);
                d_Destr.transform.position = col.gameObject.transform.position;
                Destroy(col.gameObject);
                AudioManager.PlaySound(SoundManager.instance.GetFenceMetalEffect(), d_Destr.transform.position);
            }
            else if (col.CompareTag("Tree"))
            {
                Vector3 pos = col.transform.position;
                bool treeFlag = false;
                // Only objects named with a "Tree" prefix and a longer name get leaves 2 units up
                // and the tree-fall sound; other objects with this tag use the metal sound.
                if (col.name.Length > 4 && col.name.Substring(0, 4) == "Tree")
                {
                    GameObject d_Destr = ObjectPoolManager.Spawn(Effects.instance.Leaves);
                    d_Destr.transform.position = pos + Vector3.up * 2;
                    d_Destr.transform.rotation = Quaternion.Euler(new Vector3(90, 0, 0));
                    treeFlag = true;
                }
                ObjectDestruction objDestr = col.gameObject.AddComponent("ObjectDestruction") as ObjectDestruction;
                objDestr.DestroyDelay = 1f;

                if (treeFlag)
                    AudioManager.PlaySound(SoundManager.instance.GetTreeFallEffect(), pos);
                else
                    AudioManager.PlaySound(SoundManager.instance.GetFenceMetalEffect(), pos);

                // The fall direction works out to 0.1 × (tree − tank) − up, so the object tips
                // away from the tank and downward: a tree 10 units along x gives (1, −1, 0), a 45
                // degree tilt.
                Vector3 rotation = pos - thisT.position;
                rotation *= 0.1f;
                Vector3 rot = pos + rotation - Vector3.up - pos;
                objDestr.rot = Quaternion.LookRotation(rot);
                objDestr.fall = true;

            }
            else if (ut.type != _TowerType.Building && col.CompareTag("trigger"))
            {
                ITriggerZone sc = col.gameObject.GetComponent(typeof(ITriggerZone)) as ITriggerZone;
                if (sc == null)
                {
                    Debug.LogError("Can not cast TriggerZone to ITriggerZone");
                }
                else
                    sc.Execute(ut);
            }

            else if (!ut.IsDead() && col.CompareTag("obstucle"))
            {
                Destroy(col.gameObject);
                AudioManager.PlaySound(SoundManager.instance.GetHitEffect(), col.transform.position);
            }
            else if (ut.type == _TowerType.AttackUnit && col.CompareTag("bonus"))
            {
                BonusItem bi = col.GetComponent<BonusItem>();
                if (bi != null)
                {
                    bi.PickUp(ut);
                }
            }

        }

        /// <summary>
        /// A NoDestroy hit starts a 0.5 unit reverse. Each reverse that finishes raises bumpcount
        /// in CalcVelocity, and once it is above 2 the next hit abandons the path and resets the
        /// count. Hitting a Unit only records the time.
        /// </summary>
        void OnCollisionEnter(Collision collision)
        {
            bool hitsNoDestroy = collision.gameObject.CompareTag("NoDestroy");
            if (hitsNoDestroy)
            {
                if (bumpcount > 2)
                {
                    bumpcount = 0;
                    path.Clear();
                    HidePath();
                }
                else
                {
                    bumped = true;
                    reverseDistance = 0.5f;
                    // The first contact point is flattened to the tank's height so the reverse
                    // distance is measured on the ground plane.
                    bumpPoint = collision.contacts[0].point;
                    bumpPoint.y = transform.position.y;
                }
            }
            if (collision.gameObject.CompareTag("Unit"))
            {
                evEnterCollision = true;
                CollisionEnterTime = Time.time;


            }
        }

        /// <summary>
        /// Ending any contact restores full speed, slowDown 1 and movement permission.
        /// </summary>
        void OnCollisionExit(Collision collision)
        {
            evEnterCollision = false;
            slowDown = 1;
            speed = MaxSpeed;
            CanMove = true;
        }

        /// <summary>
        /// Aims AIPath at targetPos and clears any reverse state. A target within 5 units and more
        /// than 120 degrees off the current facing is reached by reversing instead of turning
        /// around.
        /// </summary>
        public void checkBackwardMove(Vector3 targetPos)
        {
            moveBackward = false;
            bumped = false;
            ap.target.position = targetPos;
            AipTargetAnimPlay();
            if (Vector3.Distance(targetPos, transform.position) < 5)
            {
                targetPos.y = transform.position.y;
                Quaternion rot = Quaternion.LookRotation(targetPos - transform.position);
                if (Quaternion.Angle(transform.rotation, rot) > 120f)
                {
                    moveBackward = true;
                }
            }
            if (simpleMove)
            {
                currentWaypointIndex = 0;
                path.Clear();
                path.Add(targetPos);
            }
        }

        /// <summary>
        /// Plays the tap animation on the target marker only when markers are enabled and showRTM
        /// is on.
        /// </summary>
        private void AipTargetAnimPlay()
        {
            if (!ShowTargetMarker)
                return;
            if (animTargetPoint != null && SuperAdmin.showRTM)
            {
                animTargetPoint.GetComponent<CursorAnimate>().PlayTap();
            }

        }

        /// <summary>
        /// Updates the A* graph only once the collider has moved more than 0.2 on any face since
        /// the last update. Example: after a shift of +0.3 in x, the union with prevBounds keeps
        /// the old min.x, so workOutSize.x is -0.3 and the update runs.
        /// </summary>
        public void UpdateGraphs()
        {
            float threshold = 0.2f;

            if (col == null || AstarPath.active == null)
            {
                Debug.LogWarning("No collider is attached to the GameObject. Canceling check");
                return;
            }

            Bounds b = col.bounds;
            Bounds newB = b;

            newB.Encapsulate(prevBounds);

            Vector3 workOutSize = newB.min - b.min;
            Vector3 upperSize = newB.max - b.max;

            if (
                (Mathf.Abs(workOutSize.x) > threshold || Mathf.Abs(workOutSize.y) > threshold || Mathf.Abs(workOutSize.z) > threshold) ||
                (Mathf.Abs(upperSize.x) > threshold || Mathf.Abs(upperSize.y) > threshold || Mathf.Abs(upperSize.z) > threshold)
                )
            {
                isWaitingForUpdate = true;



                DoUpdateGraphs();
            }
        }

        /// <summary>
        /// Refreshes the area of the previous bounds, then runs DoUpdateGraphs for the current
        /// ones.
        /// </summary>
        void ClearBounds()
        {
            if (AstarPath.active != null)
            {
                GraphUpdateObject guo = new GraphUpdateObject(prevBounds);
                AstarPath.active.UpdateGraphs(guo);

                DoUpdateGraphs();
                Debug.Log("Clear bounds " + ut.name);
            }
        }

        /// <summary>
        /// Returns the vector from this tank to the average position of tanks within the cohesion
        /// radius; tanks at distance 0, including this one, are excluded, and with none in range it
        /// returns zero. Example: neighbours at (2,0,0) and (4,0,0) seen from the origin give
        /// (3,0,0).
        /// </summary>
        public Vector3 Cohesion(List<Tank> tanks)
        {
            Vector3 cohesionVector = new Vector3();
            int countTanks = 0;
            for (int i = 0; i < tanks.Count; i++)
            {
                if (tanks[i].vehicle.thisT == null)
                    continue;
                float distance = Vector3.Distance(thisT.position, tanks[i].vehicle.thisT.position);
                if (distance < _cohesion_radius && distance > 0)
                {
                    cohesionVector += tanks[i].vehicle.thisT.position;
                    countTanks++;
                }
            }
            if (countTanks > 0)
            {
                cohesionVector /= countTanks;
                return (cohesionVector - thisT.position);
            }
            else
            {
                return cohesionVector;
            }
        }

        /// <summary>
        /// Average dir of tanks within the cohesion radius, clamped to length 1; zero when none are
        /// in range.
        /// </summary>
        public Vector3 Alignment(List<Tank> tanks)
        {
            Vector3 velocity = new Vector3();
            int countTanks = 0;
            for (int i = 0; i < tanks.Count; i++)
            {
                if (tanks[i].vehicle.thisT == null)
                    continue;
                float distance = Vector3.Distance(thisT.position, tanks[i].vehicle.thisT.position);
                if (distance < _cohesion_radius && distance > 0)
                {
                    velocity += tanks[i].vehicle.dir;
                    countTanks++;
                }
            }
            if (countTanks > 0)
            {
                velocity /= countTanks;
                velocity = Vector3.ClampMagnitude(velocity, 1.0f);

                return velocity;
            }
            else
            {
                return velocity;
            }
        }

        /// <summary>
        /// Averages unit vectors pointing away from each tank within the separation radius, each
        /// weighted by 1/distance, so one neighbour 0.5 away gives a push of length 2.
        /// </summary>
        public Vector3 Separation(List<Tank> tanks)
        {
            Vector3 seperationVector = new Vector3();
            int countTanks = 0;
            for (int i = 0; i < tanks.Count; i++)
            {
                float distance = Vector3.Distance(thisT.position, tanks[i].vehicle.thisT.position);
                if (distance < _separation_radius && distance > 0)
                {
                    seperationVector += (thisT.position - tanks[i].vehicle.thisT.position).normalized / distance;
                    countTanks++;
                }
            }
            if (countTanks > 0)
            {
                seperationVector /= countTanks;
            }
            return seperationVector;
        }

        public float BoundsVolume(Bounds b)
        {
            Vector3 max = b.max;
            Vector3 min = b.min;
            return Math.Abs(max.x - min.x) * Math.Abs(max.y - min.y) * Math.Abs(max.z - min.z);
        }

        /// <summary>
        /// Sends one combined update when the union box is smaller than the two boxes' volumes
        /// added together, otherwise two separate ones; then records the current bounds. Example:
        /// two identical unit cubes give a union of 1 &lt; 2, so one update.
        /// </summary>
        public void DoUpdateGraphs()
        {
            if (col == null)
            {
                return;
            }

            isWaitingForUpdate = false;

            Bounds b = col.bounds;
            var combined = b;
            combined.Encapsulate(prevBounds);

            if (BoundsVolume(combined) < BoundsVolume(b) + BoundsVolume(prevBounds))
            {
                AstarPath.active.UpdateGraphs(combined);
            }
            else
            {
                AstarPath.active.UpdateGraphs(prevBounds);
                AstarPath.active.UpdateGraphs(b);
            }

            prevBounds = b;
        }

        /// <summary>
        /// Places the shadow at a fixed height of 4, offset 2 units back in both x and z, and
        /// copies the plane's rotation.
        /// </summary>
        void UpdateAirShadow()
        {
            Vector3 tankPos = thisT.position;
            Vector3 shadPos = tankPos;
            float shadDist = 2;
            shadPos.y = 4;
            shadPos.x = shadPos.x - shadDist;
            shadPos.z = shadPos.z - shadDist;
            ut.shadow.transform.position = shadPos;
            ut.shadow.transform.rotation = thisT.rotation;
        }
        #endregion

        /// <summary>
        /// Raised by CalcRoute(Path) after the last leg of a route has been appended.
        /// </summary>
        public event Action onPathSearchComplete; // to make smoke start on this. 
        /// <summary>
        /// Cleared when a route search starts and set once every leg is in path; ShowPath draws
        /// nothing while it is false.
        /// </summary>
        public bool isPathSearchComplete; // to make smoke start on this. 


        /// <summary>
        /// Destroys what this component created: the instanced path material, both splines' line
        /// objects and the target marker. It then drops references to the effect instances.
        /// </summary>
        private void OnDestroy()
        {
            if (pathMaterial != null) Destroy(pathMaterial);
            pathMaterial = null;
            if (spline != null) spline.material = null;
            if (followSpline != null) followSpline.material = null;

            if (spline != null && spline.vectorObject != null)
                Destroy(spline.vectorObject);
            if (followSpline != null && followSpline.vectorObject != null)
                Destroy(followSpline.vectorObject);


            if (spline != null)
                spline = null;
            followSpline = null;

            if (animTargetPoint != null)
            {
                Destroy(animTargetPoint);
            }

            for (int i = 0; i < smokeGas.Length; i++) smokeGas[i] = null;
            for (int i = 0; i < sled.Count; i++) sled[i] = null;
            for (int i = 0; i < dusts.Count; i++) dusts[i] = null;
            SledObject = null;
        }
    }
}
