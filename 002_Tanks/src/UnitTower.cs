/*
 * A unit on the battlefield: a tank, a building, a turret tower, a bomber or an artillery gun. It
 * holds the unit's figures (baseStat, one TowerStat a shell kind in upgradeStat), its health
 * (HPAttribute and extra health bars), its buffs, wounds and crew abilities, what it aims at, and
 * its part of the battle's result. While it runs it looks for targets in range and sight, turns its
 * turret and fires clips of shells; a shell's hit is worked out from the side it hits, the armour
 * there and the shell's piercing. In a network battle the owner's copy decides and VehicleNetwork
 * passes damage, repairs and buffs to the other copies.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Pathfinding;
using Tanks;
using UnityEngine;
using Vectrosity;
using Random = UnityEngine.Random;

/// <summary>
/// Most figures are worked out again on every read through GetActualStat, which builds a new
/// TowerStat from baseStat, the loaded shell's stat and the summed buff percentages, so a buff
/// added or expired takes effect at once with no cached value to refresh.
/// </summary>
public class UnitTower : MonoBehaviour
{
    /// <summary>
    /// A gun mount; this class reads only the first entry's ammunitionFlowRate, as the number of
    /// shells one shot spends (at least 1).
    /// </summary>
    [Serializable]
    public class TowerPoint
    {
        public _GunType gunType = _GunType.Single;
        public int ammunitionFlowRate = 1;
        public float maxRotationAngle;
    }

    /// <summary>
    /// Raised by ApplyDead with the dead unit, after its result is saved and before it is
    /// deactivated and the end of the game is checked; being static, one subscription hears every
    /// unit.
    /// </summary>
    public static event Action<UnitTower> onDestroyE;

    /// <summary>
    /// Seconds from death to respawn; respawnTime starts with this value.
    /// </summary>
    public const float RespawnDelay = 20f;
    /// <summary>
    /// buffID of the single buff that holds the crew's passive skills; ApplyCrewStats removes the
    /// buff with this id before adding the new one.
    /// </summary>
    private const int CrewBuffID = -1;

    // What the unit is and whose it is.
    public _TowerType type = _TowerType.AttackUnit;
    public TankType tankType = TankType.Medium;
    public _PlayerSide side;
    public _TowerBehavior towerBehavior = _TowerBehavior.Attack;
    public _BuildingType buildingType;
    public _TargetPriority targetPriority;
    public string prefabName;
    public string unitName;
    public int userID;
    public int hangarID;
    public int power;
    public TankSize size;
    public bool isMine;
    public bool isSAU;
    public bool runtimeInstatiated;
    public HangarUnit hangarUnit;
    public DefaultUnit defaultUnit;
    public UserCrew crew;
    public UnitBattleResult currentResultUnit;

    // Figures and health.
    public TowerStat baseStat = new TowerStat();
    /// <summary>
    /// One TowerStat per shell kind, indexed by currentShell: index 0 holds the main shells and
    /// index 1 the extra shells (SaveCurrentStatsToResult stores them as shell_num and
    /// extra_shell_num). PlayShootEffect and the network calls count shells from 1 instead.
    /// </summary>
    public TowerStat[] upgradeStat = { new TowerStat(), new TowerStat() };
    /// <summary>
    /// The unit's own health; shields in additionalBars are separate and take damage through
    /// ApplyDamageToAdditionalBar.
    /// </summary>
    public UnitAttribute HPAttribute = new UnitAttribute();
    public List<UnitAttribute> additionalBars = new List<UnitAttribute>();
    public List<TowerPoint> towerPoints = new List<TowerPoint>();
    /// <summary>
    /// The unit's current aim: Fire scatters the shot by up to (accuracyMax minus accuracy) times
    /// 0.1, so with accuracyMax 80 and accuracy 30 the shot lands up to 5 units off. Fire sets it
    /// back to the minimum accuracy after each shot.
    /// </summary>
    public float accuracy;

    // Parts of the model.
    [HideInInspector] public Transform thisT;
    [HideInInspector] public GameObject thisObj;
    [HideInInspector] public TankVehicle tv;
    [HideInInspector] public VehicleNetwork vn;
    [HideInInspector] public AIPath aip;
    public Transform turretObject;
    public Transform[] shootPoint = new Transform[1];
    public ParticleSystem[] shootSmoke = new ParticleSystem[1];
    public GameObject shadow;
    public GameObject ruinObject;
    public Transform selectedMark;
    public Transform targetMark;
    public Material lineMaterial;
    public VectorLine spline;
    public BehaviorAI behavior = new BehaviorAI();
    public BuffGrid buffGrid;

    // Aiming.
    public UnitTower target;
    public List<Tank._Target> targets = new List<Tank._Target>();
    public bool targetInLOS;
    public bool targetVisible;
    public float currentTargetDist;
    public bool closeEnemy;
    /// <summary>
    /// True while the target was chosen through AssignTarget; the scan routine keeps such a target
    /// until it is gone or dead instead of looking for the nearest.
    /// </summary>
    public bool playerChoise;
    public bool selectedByEnemy;
    public bool rotateMode;
    public Vector3 forceTargetDirection;
    public Quaternion qv1;
    public Vector3 whoHit = Vector3.zero;
    public Transform antitankMineTransform;
    public ControlPoint currentControlPoint;
    public bool scanForTargetRunning;
    public bool scanForTargetAllRunning;
    public bool turretRoutineRunning;

    // Boosters dropped from the air and artillery.
    public PowerUpType powerUPtype;
    public Vector3 spawnPosition;
    public float powerUpRadius;
    public float powerUpWorkingTime;
    public bool startDrop;
    public double startDropTime;

    // Crew abilities.
    public Skills activeAbilityNew;
    public Skills autoAbilityNew;
    public bool activeAbilityBlocked;
    public bool crewContused;
    public double activeAbilityUsedTime;
    public double activeAbilityEndTime;
    public double autoAbilityEndTime;

    // Repairs, death and respawn.
    public double startRepairTime;
    public byte repairCount;
    public double timeOfDeath;
    public float respawnTime = RespawnDelay;
    public bool readyToRespawn;
    public bool networkRespawnStarted;

    // The unit's part of the battle result.
    public float exp;
    public int inflictedDamage;
    public int destroyedUnits;
    public int hitCount;
    public int missCount;
    public int noPiercingTaken;
    public float totalDistance;
    public int rearHitsGiven;
    public float maxHitDistance;
    public int hitsWhileMoving;

    /// <summary>
    /// At most one buff per buffID, since Buff removes an older one with the same id; expired buffs
    /// are dropped whenever GetBuffList reads the list.
    /// </summary>
    private readonly List<BuffStat> buffs = new List<BuffStat>();
    private readonly List<BattleWound> wounds = new List<BattleWound>();
    private int towerID;
    /// <summary>
    /// Index into upgradeStat of the shell kind being fired.
    /// </summary>
    private int currentShell;
    private bool dead;
    /// <summary>
    /// Set by SetVisible; units of the local player's side always stay visible.
    /// </summary>
    private bool visible = true;
    private bool targeted;
    private bool holdFire;
    /// <summary>
    /// Time.time until which HitTarget raises the top of the damage range by half.
    /// </summary>
    private float attackBonusEndTime;
    /// <summary>
    /// Both timers start far in the past, so the first GetShootProgress and GetReloadProgress read
    /// 1 and the unit can fire at once.
    /// </summary>
    private float lastShotTime = -1000f;
    private float reloadStartTime = -1000f;
    /// <summary>
    /// Shots left before the next reload; Fire counts it down and refills it.
    /// </summary>
    private int shotsInClip;

    /// <summary>
    /// Also called by InitTower and Init when they run before Awake has (thisT still null), so the
    /// cached parts are there either way.
    /// </summary>
    void Awake()
    {
        thisT = transform;
        thisObj = gameObject;
        tv = GetComponent<TankVehicle>();
        vn = GetComponent<VehicleNetwork>();
        aip = GetComponent<AIPath>();
        if (buffGrid == null)
        {
            buffGrid = GetComponentInChildren<BuffGrid>();
        }
    }

    // In a multiplayer battle a unit this client holds (its view is mine: the user's own units, the master's bots)
    // runs from its start and fires; another player's runs from VehicleNetwork.Start, without firing.
    void Start()
    {
        // Buildings and base destroyers never start themselves here, even in a network battle.
        if (Heap.GameMode == _GameMode.Multi && vn != null && vn.photonView.isMine && type != _TowerType.Building && type != _TowerType.BaseDestroyer)
        {
            isMine = true;
            Run();
        }
    }

    public void InitTower(int id)
    {
        towerID = id;
        if (thisT == null)
        {
            Awake();
        }
    }

    /// <summary>
    /// Sets the unit up for its start and for every respawn: alive again, health reset through
    /// HPAttribute, a full clip, and the object switched back on after DeactivateUnit may have
    /// switched it off.
    /// </summary>
    public void Init()
    {
        if (thisT == null)
        {
            Awake();
        }
        dead = false;
        readyToRespawn = false;
        networkRespawnStarted = false;
        HPAttribute.Init(thisT);
        HPAttribute.Reset();
        shotsInClip = GetActualStat().clipSize;
        thisObj.SetActive(true);
        if (spline == null)
        {
            // The target line is there from the start, hidden (GameControl.ShowIndicator hides it every frame).
            DrawLine(thisT.position, thisT.position);
            spline.active = false;
        }
    }

    // Starts the unit's own work: looking for targets and firing.
    public void Run()
    {
        RestartCoroutinesAfterInactive();
    }

    /// <summary>
    /// Each routine sets its running flag when it starts and clears it when it ends, and
    /// DeactivateUnit clears both after stopping them, so calling this again never starts a second
    /// copy. Buildings get no turret routine, so they never turn or fire.
    /// </summary>
    public void RestartCoroutinesAfterInactive()
    {
        if (!scanForTargetRunning)
        {
            StartCoroutine(ScanForTargetRoutine());
        }
        if (!turretRoutineRunning && type != _TowerType.Building)
        {
            StartCoroutine(TurretRoutine());
        }
    }

    /// <summary>
    /// Every quarter second, until the unit dies: keeps a target the player chose while it lives,
    /// otherwise takes the nearest one FindTarget gives (possibly null), then updates distance,
    /// sight and line of sight.
    /// </summary>
    private IEnumerator ScanForTargetRoutine()
    {
        scanForTargetRunning = true;
        while (!dead)
        {
            if (!playerChoise || target == null || target.IsDead())
            {
                playerChoise = false;
                target = FindTarget();
            }
            UpdateTargetState();
            yield return new WaitForSeconds(0.25f);
        }
        scanForTargetRunning = false;
    }

    /// <summary>
    /// Every frame, until the unit dies: turns the turret level towards the target and fires
    /// whenever CanFire allows. Firing does not wait for the turret to face the target.
    /// </summary>
    private IEnumerator TurretRoutine()
    {
        turretRoutineRunning = true;
        while (!dead)
        {
            if (target != null && turretObject != null)
            {
                Vector3 dir = target.thisT.position - turretObject.position;
                dir.y = 0f;
                if (dir != Vector3.zero)
                {
                    // turretTurnSpeed counts degrees per sixtieth of a second: 2 gives 120 degrees
                    // a second.
                    turretObject.rotation = Quaternion.RotateTowards(turretObject.rotation, Quaternion.LookRotation(dir), GetActualStat().turretTurnSpeed * Time.deltaTime * 60f);
                }
            }
            if (CanFire())
            {
                Fire();
            }
            yield return null;
        }
        turretRoutineRunning = false;
    }

    /// <summary>
    /// The nearest enemy that is alive, visible, not an aeroplane or artillery gun, and no farther
    /// than the larger of range and visibility radius; null when none. It looks through every
    /// UnitTower in the scene on each call.
    /// </summary>
    private UnitTower FindTarget()
    {
        UnitTower best = null;
        float bestDist = float.MaxValue;
        float range = GetRange();
        foreach (UnitTower other in FindObjectsOfType<UnitTower>())
        {
            if (other == this || other.side == side || other.IsDead() || other.type == _TowerType.AirPlane || other.type == _TowerType.ArtilleryGun)
            {
                continue;
            }
            float dist = Vector3.Distance(thisT.position, other.thisT.position);
            // With range 30 and visibility radius 40, an enemy 35 away can be picked although it
            // cannot be fired at yet; CanFire then waits until it comes within 30.
            if (dist < bestDist && dist <= Mathf.Max(range, GetVisibilityR()) && other.GetVisible())
            {
                bestDist = dist;
                best = other;
            }
        }
        return best;
    }

    /// <summary>
    /// With no target every flag is cleared; otherwise closeEnemy marks a target nearer than half
    /// the range, e.g. under 10 for a range of 20.
    /// </summary>
    private void UpdateTargetState()
    {
        if (target == null)
        {
            targetInLOS = false;
            targetVisible = false;
            currentTargetDist = 0f;
            closeEnemy = false;
            return;
        }
        currentTargetDist = Vector3.Distance(thisT.position, target.thisT.position);
        targetVisible = target.GetVisible() && currentTargetDist <= GetVisibilityR();
        targetInLOS = CheckVisibilityTarget(target.thisT.position);
        closeEnemy = currentTargetDist < GetRange() * 0.5f;
    }

    /// <summary>
    /// Fire needs a living target in line of sight, ammunition, no hold order, a distance between
    /// minRange and range, the owning copy in a network battle, and both the shot cooldown and the
    /// clip reload complete.
    /// </summary>
    private bool CanFire()
    {
        if (holdFire || dead || target == null || target.IsDead() || !targetInLOS || !HasAmmo())
        {
            return false;
        }
        if (currentTargetDist > GetRange() || currentTargetDist < GetActualStat().minRange)
        {
            return false;
        }
        if (Heap.GameMode == _GameMode.Multi && !isMine)
        {
            return false;
        }
        return GetShootProgress() >= 1f && GetReloadProgress() >= 1f;
    }

    /// <summary>
    /// With clipSize 3 the clip goes 3, 2, 1, 0; on reaching 0 the reload starts and the clip is
    /// refilled at once, but GetReloadProgress keeps CanFire false until the reload time has
    /// passed.
    /// </summary>
    private void Fire()
    {
        TowerStat stat = GetActualStat();
        lastShotTime = Time.time;
        shotsInClip--;
        if (shotsInClip <= 0)
        {
            reloadStartTime = Time.time;
            shotsInClip = stat.clipSize;
        }
        // Shells are counted apart from the clip: with a flow rate of 2 each shot spends two
        // shells, so one shell left goes to -1 and HasAmmo turns false.
        upgradeStat[currentShell].ShellsCount -= AmmunitionFlowRate(0);
        // The shot lands off target by up to the unit's current spread.
        Vector2 spread = Random.insideUnitCircle * Mathf.Max(0f, stat.accuracyMax - accuracy) * 0.1f;
        Vector3 point = target.thisT.position + new Vector3(spread.x, 0f, spread.y);
        if (vn != null && Heap.GameMode == _GameMode.Multi)
        {
            // The network message carries the shell kind counted from 1, as PlayShootEffect
            // expects.
            vn.SendAttack(target.thisT, point, currentShell + 1);
        }
        PlayFireAnim();
        foreach (Transform sp in shootPoint)
        {
            PlayShootEffect(sp, point, currentShell + 1, false, 0, target, null, 0);
        }
        accuracy = GetMinAccuracy();
    }

    // Tells whether a point can be seen from the unit: nothing solid stands between.
    public bool CheckVisibilityTarget(Vector3 point)
    {
        // The ray runs between points half a unit above both ends, over the straight distance
        // between them.
        Vector3 from = thisT.position + Vector3.up * 0.5f;
        Vector3 dir = point + Vector3.up * 0.5f - from;
        RaycastHit hit;
        if (Physics.Raycast(from, dir.normalized, out hit, dir.magnitude))
        {
            // Only the current target or this unit may be the first thing hit; anything else in
            // between blocks the sight.
            return hit.transform == (target != null ? target.thisT : null) || hit.transform == thisT;
        }
        return true;
    }

    /// <summary>
    /// Finds the first living enemy, in the order FindObjectsOfType gives, within 1.5 of the
    /// position (not the nearest one); with assign set it becomes the player's chosen target.
    /// </summary>
    public bool CheckForTarget(Vector3 position, bool assign)
    {
        foreach (UnitTower other in FindObjectsOfType<UnitTower>())
        {
            if (other.side == side || other.IsDead())
            {
                continue;
            }
            if (Vector3.Distance(other.thisT.position, position) < 1.5f)
            {
                if (assign)
                {
                    AssignTarget(other);
                }
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Passing null clears the player's choice; any target lifts a hold order, and in a network
    /// battle the other copies are told of it.
    /// </summary>
    public void AssignTarget(UnitTower newTarget)
    {
        target = newTarget;
        playerChoise = newTarget != null;
        holdFire = false;
        UpdateTargetState();
        if (vn != null && Heap.GameMode == _GameMode.Multi && newTarget != null)
        {
            vn.SendNewTarrget(newTarget.thisT);
        }
    }

    /// <summary>
    /// The scan routine still picks targets and the turret still turns, but CanFire refuses until
    /// AssignTarget clears the hold.
    /// </summary>
    public void HoldFire()
    {
        holdFire = true;
        target = null;
        playerChoise = false;
    }

    /// <summary>
    /// The other unit is seen within visibility radius times its camouflage times (1 minus its
    /// hiding percentage over 100), the factor kept between 0.1 and 1: radius 50, camouflage 0.8
    /// and hiding 25 give 50 × 0.6 = 30.
    /// </summary>
    public bool TargetVisibleInCamouflage(UnitTower other)
    {
        float hiding = 1f - (float)GetBuffValue(other, Skills.ParamType.HidingRangePr) / 100f;
        float dist = Vector3.Distance(thisT.position, other.thisT.position);
        return dist <= GetVisibilityR() * Mathf.Clamp(other.GetActualStat().camouflage * hiding, 0.1f, 1f);
    }

    // Shooting.

    public void PlayFireAnim()
    {
        // Plays the fire animation by its clip's name when both the animation and the body are
        // set, and every shot smoke effect.
        TowerStat stat = GetActualStat();
        if (stat.turretFireAnimationBody != null && stat.turretFireAnimation != null)
        {
            stat.turretFireAnimationBody.Play(stat.turretFireAnimation.name);
        }
        foreach (ParticleSystem smoke in shootSmoke)
        {
            if (smoke != null)
            {
                smoke.Play();
            }
        }
    }

    /// <summary>
    /// shellInd counts from 1 and is clamped into upgradeStat, so 0 gives the first kind and too
    /// large a number the last. With no shot prefab the hit is worked out at once, and a remote
    /// copy shows nothing at all.
    /// </summary>
    public void PlayShootEffect(Transform sp, Vector3 point, int shellInd, bool remote, int special, UnitTower shotTarget, Dictionary<Skills.ParamType, double> shellParams, int specialShell)
    {
        TowerStat stat = upgradeStat[Mathf.Clamp(shellInd - 1, 0, upgradeStat.Length - 1)];
        Transform prefab = stat.shootObject != null ? stat.shootObject : baseStat.shootObject;
        if (sp == null)
        {
            sp = thisT;
        }
        if (prefab == null)
        {
            if (!remote)
            {
                HitTarget(point, shotTarget ?? target, sp.position, null, shellParams);
            }
            return;
        }
        GameObject shot = ObjectPoolManager.Spawn(prefab.gameObject, sp.position, sp.rotation);
        ShootObject so = shot.GetComponent<ShootObject>();
        if (so == null)
        {
            so = shot.AddComponent<ShootObject>();
        }
        // A remote copy shows the shot; the owner's copy works out the hit.
        so.Shoot(this, remote ? null : shotTarget ?? target, point, shellParams);
    }

    /// <summary>
    /// A special shot spends twice the first mount's rate.
    /// </summary>
    public int AmmunitionFlowRate(int special)
    {
        int rate = towerPoints.Count > 0 ? Mathf.Max(1, towerPoints[0].ammunitionFlowRate) : 1;
        return special > 0 ? rate * 2 : rate;
    }

    public bool HasAmmo()
    {
        return upgradeStat[currentShell].ShellsCount > 0;
    }

    /// <summary>
    /// An index outside upgradeStat is ignored; a valid one starts a full reload with a fresh clip,
    /// even when the old clip was not empty.
    /// </summary>
    public void SetCurrentShell(int index)
    {
        if (index >= 0 && index < upgradeStat.Length)
        {
            currentShell = index;
            shotsInClip = GetActualStat().clipSize;
            reloadStartTime = Time.time;
            Changed();
        }
    }

    // Works out a shell's hit on a unit: the armour of the side hit against the shell's piercing.
    public void HitTarget(Vector3 point, UnitTower hitTarget, Vector3 from, ShellShop shell, Dictionary<Skills.ParamType, double> shellParams)
    {
        // A hit on a missing or dead unit is only counted as a miss.
        if (hitTarget == null || hitTarget.IsDead())
        {
            missCount++;
            return;
        }
        TowerStat stat = GetActualStat();
        float dist = Vector3.Distance(hitTarget.thisT.position, point);
        // An impact farther than 1.5 from the target counts as a miss and shows a miss on its
        // panel, unless antitankMineTransform is set.
        if (dist > 1.5f && antitankMineTransform == null)
        {
            missCount++;
            NotifyHit(hitTarget, true);
            return;
        }
        // A shell given in the call replaces the unit's own figures; a damagePr in shellParams
        // then scales both ends of the damage range, so 20 turns 100 to 200 into 120 to 240.
        float piercing = shell != null ? shell.armor_piercing : GetArmorPiercing();
        float koefPiercing = shell != null ? shell.koef_piercing : stat.koefPiercing;
        float minDamage = shell != null ? shell.mindamage : stat.minDamage;
        float maxDamage = shell != null ? shell.maxdamage : stat.damage;
        if (shellParams != null)
        {
            double value;
            if (shellParams.TryGetValue(Skills.ParamType.damagePr, out value))
            {
                minDamage *= 1f + (float)value / 100f;
                maxDamage *= 1f + (float)value / 100f;
            }
        }
        string placeHit;
        float armor = hitTarget.GetArmorFacing(from == Vector3.zero ? thisT.position : from, out placeHit);
        // A shell pierces only when its piercing reaches the armour of the side hit and a random
        // roll falls within koefPiercing (0.8 means 80 per cent); a shell that does not pierce
        // does no damage but still counts as a hit.
        bool pierced = piercing >= armor && Random.Range(0f, 1f) <= koefPiercing;
        // Only the top of the range rises: 100 to 200 becomes 100 to 300.
        if (attackBonusEndTime > Time.time)
        {
            maxDamage *= 1.5f;
        }
        int damage = pierced ? Mathf.RoundToInt(Random.Range(minDamage, maxDamage)) : 0;
        hitCount++;
        if (placeHit == "B")
        {
            rearHitsGiven++;
        }
        // Measured between the two units, not to the impact point.
        maxHitDistance = Mathf.Max(maxHitDistance, Vector3.Distance(thisT.position, hitTarget.thisT.position));
        if (tv != null && tv.EventMove)
        {
            hitsWhileMoving++;
        }
        if (!pierced)
        {
            hitTarget.noPiercingTaken++;
        }
        hitTarget.whoHit = thisT.position;
        inflictedDamage += damage;
        // Experience is a tenth of the damage: 250 damage gives 25.
        exp += damage * 0.1f;
        bool killed = false;
        // In a network battle the damage goes to the target's copies and killed stays false; a
        // kill is then counted below, only if the target is already dead.
        if (hitTarget.vn != null && Heap.GameMode == _GameMode.Multi)
        {
            hitTarget.vn.SendDamage(damage, WoundType.None, 0, placeHit, this);
        }
        else
        {
            // The kill counts before the damage lands: the target's fall may end the battle, whose result is
            // taken at once.
            killed = !hitTarget.IsDead() && hitTarget.HPAttribute.HP <= damage;
            if (killed)
            {
                destroyedUnits++;
            }
            hitTarget.ApplyDamage(damage, placeHit, true);
        }
        AddResultDamageMade(damage, placeHit);
        if (currentResultUnit != null && damage > 0)
        {
            currentResultUnit.AddDamagedTankID(hitTarget.hangarID);
        }
        // Counts a kill not counted above, as when the target had already fallen; killed keeps a
        // kill from being counted twice.
        if (!killed && hitTarget.IsDead())
        {
            destroyedUnits++;
        }
        NotifyHit(hitTarget, !pierced);
    }

    private static void NotifyHit(UnitTower hitTarget, bool miss)
    {
        Tank tank = RTMModel.GetTankForTower(hitTarget);
        if (tank != null)
        {
            tank.ShowHit(miss);
        }
    }

    // The damage this unit's shot did, by the side it hit (F, S or B; N for none).
    public void AddResultDamageMade(int dmg, string placeHit)
    {
        int place = PlaceIndex(placeHit);
        if (currentResultUnit == null || place < 0)
        {
            return;
        }
        currentResultUnit.damageMade[place] += dmg;
        if (dmg > 0)
        {
            currentResultUnit.piercingMade[place]++;
        }
        else
        {
            currentResultUnit.noPiercingMadeS[place]++;
        }
    }

    /// <summary>
    /// Takes the first letter of the place: F gives 0, S 1, B 2; any other letter, such as N, gives
    /// -1 and nothing is recorded.
    /// </summary>
    private static int PlaceIndex(string placeHit)
    {
        return string.IsNullOrEmpty(placeHit) ? -1 : "FSB".IndexOf(placeHit[0]);
    }

    /// <summary>
    /// The angle between the unit's forward and the direction to the shooter, on the level: up to
    /// 45 degrees is the front, 135 or more the back, the rest the side. A shooter straight to the
    /// right (90) hits the side; one standing on the same spot counts as front.
    /// </summary>
    private float GetArmorFacing(Vector3 from, out string placeHit)
    {
        TowerStat stat = GetActualStat();
        Vector3 dir = from - thisT.position;
        dir.y = 0f;
        float angle = dir == Vector3.zero ? 0f : Vector3.Angle(thisT.forward, dir);
        if (angle <= 45f)
        {
            placeHit = "F";
            return stat.frontArmor;
        }
        if (angle >= 135f)
        {
            placeHit = "B";
            return stat.backArmor;
        }
        placeHit = "S";
        return stat.sideArmor;
    }

    // Damage, repair and death.

    public void ApplyDamage(int dmg, string placeHit, bool showDamage = true)
    {
        if (dead)
        {
            return;
        }
        HPAttribute.ApplyDamage(dmg, showDamage);
        if (currentResultUnit != null)
        {
            currentResultUnit.HP = (int)HPAttribute.HP;
            int place = PlaceIndex(placeHit);
            if (place >= 0)
            {
                currentResultUnit.damageTaken[place] += dmg;
                if (dmg > 0)
                {
                    currentResultUnit.piercingTaken[place]++;
                }
                else
                {
                    currentResultUnit.noPiercingTakenS[place]++;
                }
            }
        }
        Changed();
        if (HPAttribute.HP <= 0f)
        {
            SetDead();
            ApplyDead();
        }
    }

    /// <summary>
    /// Without a bar the damage goes to health. Damage beyond the bar's health passes on only when
    /// the bar breaks: a bar of 30 hit for 50 is removed and 20 goes to health. The rest is taken
    /// before the bar's health changes.
    /// </summary>
    public void ApplyDamageToAdditionalBar(UnitAttribute bar, int dmg, string placeHit)
    {
        if (bar == null)
        {
            ApplyDamage(dmg, placeHit, true);
            return;
        }
        float rest = dmg - bar.HP;
        bar.ApplyDamage(dmg);
        if (bar.HP <= 0f)
        {
            DestroyAdditionalHealthBar(bar);
            if (rest > 0f)
            {
                ApplyDamage((int)rest, placeHit, true);
            }
        }
        Changed();
    }

    /// <summary>
    /// The bar's full, base and current health are set apart, so a shield can start below full.
    /// </summary>
    public void AddAdditionalHealthBar(int fullHP, double endTime, int id, int hp)
    {
        UnitAttribute bar = new UnitAttribute();
        bar.fullHP = fullHP;
        bar.baseMaxHP = fullHP;
        bar.Init(thisT, true, id, endTime);
        bar.HP = hp;
        additionalBars.Add(bar);
        Changed();
    }

    public void DestroyAdditionalHealthBar(UnitAttribute bar)
    {
        additionalBars.Remove(bar);
        Changed();
    }

    /// <summary>
    /// Sets base, full and current health to the same value, replacing any raise by buffs.
    /// </summary>
    public void SetFullHP(int hp)
    {
        HPAttribute.baseMaxHP = hp;
        HPAttribute.fullHP = hp;
        HPAttribute.HP = hp;
        Changed();
    }

    /// <summary>
    /// Refused on a dead or unhurt unit, with the callback given false. In a network battle
    /// VehicleNetwork carries the repair and the callback; alone it is applied here and the
    /// callback given true.
    /// </summary>
    public bool RepairUnit(int hp, Action<bool> callbackActivation, bool showRepairEffect)
    {
        if (dead || HPAttribute.HP >= HPAttribute.fullHP)
        {
            if (callbackActivation != null)
            {
                callbackActivation(false);
            }
            return false;
        }
        startRepairTime = GetTime();
        repairCount++;
        if (vn != null && Heap.GameMode == _GameMode.Multi)
        {
            vn.SendRepair(hp, callbackActivation, showRepairEffect);
        }
        else
        {
            ApplyRepair(startRepairTime, hp, showRepairEffect);
            if (callbackActivation != null)
            {
                callbackActivation(true);
            }
        }
        return true;
    }

    public void ApplyRepair(double repairTime, int hp, bool showRepairEffect)
    {
        startRepairTime = repairTime;
        HPAttribute.GainHP(hp);
        if (showRepairEffect)
        {
            ShowBuffEffect(PowerUpBuffCategory.Repair);
        }
        Changed();
    }

    /// <summary>
    /// Marks the unit dead, keeps the time of death for the respawn timer and drops every target.
    /// </summary>
    public void SetDead()
    {
        dead = true;
        timeOfDeath = GetTime();
        target = null;
        targets.Clear();
        Tank tank = RTMModel.GetTankForTower(this);
        if (tank != null)
        {
            tank.dead = true;
        }
    }

    /// <summary>
    /// Only tournament battles let a unit respawn; in others it stays dead. The result is saved
    /// before the unit is deactivated, and the end of the game is checked last.
    /// </summary>
    public void ApplyDead()
    {
        SaveCurrentStatsToResult();
        if (ruinObject != null)
        {
            Instantiate(ruinObject, thisT.position, thisT.rotation);
        }
        readyToRespawn = Heap.currentBattleType == BattleType.Tournament;
        if (onDestroyE != null)
        {
            onDestroyE(this);
        }
        Changed();
        DeactivateUnit();
        RTMModel.CheckEndGame(false);
    }

    public bool IsDead()
    {
        return dead;
    }

    /// <summary>
    /// Stops every coroutine of the unit, bombing runs and strikes included, and clears the running
    /// flags so Run can start the routines again after a respawn.
    /// </summary>
    public void DeactivateUnit()
    {
        StopAllCoroutines();
        scanForTargetRunning = false;
        turretRoutineRunning = false;
        if (spline != null)
        {
            spline.active = false;
        }
        // In a multiplayer battle the object stays, a wreck shots pass: its network part still sends the unit's death
        // and its final result (VehicleNetwork.SendDead, SendResultUnitFinal in NetworkMenu's exchange of the results).
        if (Heap.GameMode == _GameMode.Multi)
        {
            Collider body = GetComponent<Collider>();
            if (body != null)
            {
                body.enabled = false;
            }
        }
        else
        {
            thisObj.SetActive(false);
        }
    }

    public void DeactivateAirPlane()
    {
        startDrop = false;
        DeactivateUnit();
    }

    /// <summary>
    /// Whole seconds left, rounded up: a unit dead at 100.0 with respawnTime 20 shows 8 at 112.3,
    /// and 0 from 120 on.
    /// </summary>
    public int GetRespawnRemainingTime()
    {
        return Mathf.Max(0, (int)Math.Ceiling(timeOfDeath + respawnTime - GetTime()));
    }

    /// <summary>
    /// Does nothing until the unit may respawn and its time is up; then it moves to spawnPosition,
    /// is set up again at full base health, is marked alive, counts the respawn and starts its
    /// routines.
    /// </summary>
    public void RespawnUnit()
    {
        if (!readyToRespawn || GetRespawnRemainingTime() > 0)
        {
            return;
        }
        networkRespawnStarted = false;
        thisT.position = spawnPosition;
        Init();
        SetFullHP((int)HPAttribute.baseMaxHP);
        Tank tank = RTMModel.GetTankForTower(this);
        if (tank != null)
        {
            tank.dead = false;
        }
        if (currentResultUnit != null)
        {
            currentResultUnit.respawnCount++;
        }
        Run();
    }

    // Buffs, wounds and crew.

    public List<BuffStat> GetBuffList()
    {
        // A buff whose expireTime is 0 or less is never dropped here.
        buffs.RemoveAll(b => b.expireTime > 0 && b.expireTime < GetTime());
        return buffs;
    }

    /// <summary>
    /// A buff replaces any older one with the same id. A maxHPPr raises full and current health by
    /// that percentage of baseMaxHP: 20 on a base of 1000 adds 200 to both.
    /// </summary>
    public void Buff(BuffStat buff, bool showEffect)
    {
        buffs.RemoveAll(b => b.buffID == buff.buffID);
        buffs.Add(buff);
        if (showEffect)
        {
            ShowBuffEffect(buff.buffCategory);
        }
        // The buff's icon over the unit, blinking before it runs out; a debuff lowers a figure.
        float duration = (float)(buff.expireTime - GetTime());
        if (buffGrid != null && duration > 0f)
        {
            bool isDebuff = false;
            foreach (double value in buff.stats.Values)
            {
                isDebuff |= value < 0;
            }
            // The icon's blinking lasts BLINK_TIME, or the whole duration when that is shorter.
            buffGrid.Add(this, buff.name, duration, Mathf.Min(ActiveAbilityEffect.BLINK_TIME, duration), isDebuff, buff.buffID);
        }
        if (buff.stats != null && buff.stats.ContainsKey(Skills.ParamType.maxHPPr))
        {
            float add = HPAttribute.baseMaxHP * (float)buff.stats[Skills.ParamType.maxHPPr] / 100f;
            HPAttribute.fullHP += add;
            HPAttribute.HP += add;
        }
        Changed();
    }

    /// <summary>
    /// The power-up's figures are fractions and are kept as percentages (0.15 becomes 15); figures
    /// of 0 are left out, and rightArmor goes to the side armour. In a network battle
    /// VehicleNetwork carries the buff and the callback.
    /// </summary>
    public void AddPowerUpBuff(PowerUp powerUp, Action<bool> callbackActivation)
    {
        BuffStat buff = new BuffStat();
        buff.buffID = powerUp.id;
        buff.name = powerUp.name;
        buff.expireTime = GetTime() + powerUp.workingTime;
        buff.buffCategory = powerUp.buffCategory;
        AddStat(buff, Skills.ParamType.frontArmorPr, powerUp.frontArmor);
        AddStat(buff, Skills.ParamType.backArmorPr, powerUp.backArmor);
        AddStat(buff, Skills.ParamType.sideArmorPr, powerUp.rightArmor);
        AddStat(buff, Skills.ParamType.maxHPPr, powerUp.maxHP);
        AddStat(buff, Skills.ParamType.speedPr, powerUp.speed);
        AddStat(buff, Skills.ParamType.reloadDurationPr, powerUp.reloadDuration);
        AddStat(buff, Skills.ParamType.piercingPr, powerUp.piercing);
        AddStat(buff, Skills.ParamType.minAccuracyPr, powerUp.minAccuracy);
        AddStat(buff, Skills.ParamType.maxAccuracyPr, powerUp.maxAccuracy);
        AddStat(buff, Skills.ParamType.visibilityRadiusPr, powerUp.visibilityRadius);
        AddStat(buff, Skills.ParamType.rangePr, powerUp.range);
        AddStat(buff, Skills.ParamType.damagePr, powerUp.maxDamageShell);
        if (vn != null && Heap.GameMode == _GameMode.Multi)
        {
            vn.SendBuff(buff, callbackActivation);
            return;
        }
        Buff(buff, true);
        if (callbackActivation != null)
        {
            callbackActivation(true);
        }
    }

    private static void AddStat(BuffStat buff, Skills.ParamType param, float koef)
    {
        if (koef != 0f)
        {
            buff.stats[param] = koef * 100f;
        }
    }

    /// <summary>
    /// Shows the category's effect once when any of the buff's figures is negative.
    /// </summary>
    public void CheckShowDebuff(BuffStat buff, PowerUpBuffCategory category)
    {
        if (buff.stats == null)
        {
            return;
        }
        foreach (double value in buff.stats.Values)
        {
            if (value < 0)
            {
                ShowBuffEffect(category);
                return;
            }
        }
    }

    /// <summary>
    /// The effect comes from the object pool and is parented to the unit so it follows it; a
    /// category without a prefab shows nothing.
    /// </summary>
    public void ShowBuffEffect(PowerUpBuffCategory category)
    {
        GameObject prefab;
        if (Effects.instance != null && Effects.instance.buffs.TryGetValue(category, out prefab) && prefab != null)
        {
            GameObject effect = ObjectPoolManager.Spawn(prefab, thisT.position, thisT.rotation);
            effect.transform.parent = thisT;
        }
    }

    public bool IsBinocularActive()
    {
        foreach (BuffStat buff in GetBuffList())
        {
            if (buff.buffCategory == PowerUpBuffCategory.Binocul)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Timed by Time.time, like shots and reloads, not by the battle clock GetTime.
    /// </summary>
    public void AttackBonus(float duration)
    {
        attackBonusEndTime = Time.time + duration;
    }

    /// <summary>
    /// The shield gets the next bar id, one more than the number of bars.
    /// </summary>
    public void ShieldAblity(float duration, int hp)
    {
        AddAdditionalHealthBar(hp, GetTime() + duration, additionalBars.Count + 1, hp);
    }

    /// <summary>
    /// Every wound is kept, but both flags follow only the latest one: a later light wound with no
    /// disabled skills clears an earlier contusion and block.
    /// </summary>
    public void ApplyWound(WoundType woundType, int skillsDisabled)
    {
        BattleWound wound = new BattleWound();
        wound.type = woundType;
        wound.skillsDisabled = skillsDisabled;
        wound.timeStart = GetTime();
        wound.isNewWound = true;
        wounds.Add(wound);
        crewContused = woundType == WoundType.Heavy;
        activeAbilityBlocked = skillsDisabled > 0;
        Changed();
    }

    // The crew's passive skills raise the unit's figures by their percentages: they stand as one
    // buff that never runs out.
    public void ApplyCrewStats()
    {
        // The old crew buff goes first, so calling this again does not stack it. Only figures
        // whose names end in Pr are taken from the four skill slots, summed where skills share
        // one; empty slots (id or level 0) are skipped.
        buffs.RemoveAll(b => b.buffID == CrewBuffID);
        if (crew == null)
        {
            return;
        }
        BuffStat crewBuff = new BuffStat();
        crewBuff.buffID = CrewBuffID;
        crewBuff.name = "crew";
        int[] ids = { crew.skillId1, crew.skillId2, crew.skillId3, crew.skillId4 };
        int[] levels = { crew.skilllvl1, crew.skilllvl2, crew.skilllvl3, crew.skilllvl4 };
        for (int i = 0; i < ids.Length; i++)
        {
            if (ids[i] <= 0 || levels[i] <= 0)
            {
                continue;
            }
            Skills skill = Query.instance.GetSkill(ids[i], levels[i]);
            if (skill == null)
            {
                continue;
            }
            foreach (KeyValuePair<Skills.ParamType, double> param in skill.GetParams())
            {
                if (!param.Key.ToString().EndsWith("Pr"))
                {
                    continue;
                }
                double value;
                crewBuff.stats.TryGetValue(param.Key, out value);
                crewBuff.stats[param.Key] = value + param.Value;
            }
        }
        if (crewBuff.stats.Count > 0)
        {
            buffs.Add(crewBuff);
        }
        // The share of health left is kept while full health is worked out again from the base
        // with every maxHPPr: 600 of 800 (0.75) with a new full 1000 gives 750.
        float hpShare = HPAttribute.fullHP > 0f ? HPAttribute.HP / HPAttribute.fullHP : 1f;
        HPAttribute.fullHP = Buffed(HPAttribute.baseMaxHP > 0f ? HPAttribute.baseMaxHP : HPAttribute.fullHP, Skills.ParamType.maxHPPr);
        HPAttribute.HP = HPAttribute.fullHP * hpShare;
        Changed();
    }

    /// <summary>
    /// Refused while no ability is set, skills are blocked, the crew is contused or an ability's
    /// end time is still set. In a network battle the use waits for VehicleNetwork's confirmation.
    /// </summary>
    public void UseActiveAbilityNew()
    {
        if (activeAbilityNew == null || activeAbilityBlocked || crewContused || activeAbilityEndTime != 0)
        {
            return;
        }
        if (vn != null && Heap.GameMode == _GameMode.Multi)
        {
            vn.SendActivateAbility(activeAbilityNew.skillId, activeAbilityNew.lvl, string.Empty, UseRemoteAbilityOrSelfAfterSend);
            return;
        }
        UseRemoteAbilityOrSelfAfterSend(true, activeAbilityNew.skillId, activeAbilityNew.lvl, string.Empty);
    }

    /// <summary>
    /// The ability's end time covers its duration plus its cooldown: used at 100 with time 10 and
    /// cooldown 30 it ends at 140, while its buff lasts only to 110. Flat and percentage health
    /// restores are applied first, and the buff takes the negated skill id.
    /// </summary>
    public void UseRemoteAbilityOrSelfAfterSend(bool confirmed, int skillID, int skillLvl, string otherParamsJson)
    {
        if (!confirmed)
        {
            return;
        }
        Skills skill = Query.instance.GetSkill(skillID, skillLvl);
        if (skill == null)
        {
            return;
        }
        activeAbilityUsedTime = GetTime();
        double duration = skill.GetParamValueByType(Skills.ParamType.time);
        double cooldown = skill.GetParamValueByType(Skills.ParamType.cooldown);
        activeAbilityEndTime = activeAbilityUsedTime + Math.Max(0, duration) + Math.Max(0, cooldown);
        double restore = skill.GetParamValueByType(Skills.ParamType.HPRestore);
        double restorePr = skill.GetParamValueByType(Skills.ParamType.HPRestorePr);
        if (restore > 0)
        {
            HPAttribute.GainHP((float)restore);
        }
        if (restorePr > 0)
        {
            HPAttribute.GainHP(HPAttribute.fullHP * (float)restorePr / 100f);
        }
        Dictionary<Skills.ParamType, double> stats = skill.GetParams();
        BuffStat buff = new BuffStat();
        buff.buffID = -skillID;
        buff.name = skill.name;
        buff.expireTime = activeAbilityUsedTime + Math.Max(0, duration);
        // A copy of the skill's figures, so the buff's dictionary is its own.
        buff.stats = new Dictionary<Skills.ParamType, double>(stats);
        Buff(buff, false);
    }

    public void RemoveActiveAbilityEffect(ActiveAbilityEffect effect)
    {
        if (buffGrid != null)
        {
            buffGrid.Remove(effect);
        }
    }

    // Boosters from the air: bombs, artillery and mines.

    // A bomber (pos zero) bombs along its flight from the run's start (spawnPosition) on; a scout
    // plane (pos given) uncovers the circle around pos for the working time.
    public void BombAttack(Vector3 pos, float workingTime, float radius)
    {
        if (pos == Vector3.zero)
        {
            StartCoroutine(BombingRun());
        }
        else
        {
            StartCoroutine(Explore(pos, workingTime, radius));
        }
    }

    /// <summary>
    /// Waits until the plane has passed spawnPosition along its heading, then drops a bomb under
    /// itself, at spawnPosition's height, every cooldown seconds (at least 0.1) until its shells
    /// run out or it dies.
    /// </summary>
    private IEnumerator BombingRun()
    {
        Vector3 forward = thisT.forward;
        forward.y = 0f;
        while (!startDrop)
        {
            Vector3 passed = thisT.position - spawnPosition;
            passed.y = 0f;
            if (Vector3.Dot(passed, forward) >= 0f)
            {
                startDrop = true;
                startDropTime = GetTime();
                break;
            }
            yield return null;
        }
        float interval = Mathf.Max(0.1f, GetActualStat().cooldown);
        while (upgradeStat[0].ShellsCount > 0 && !dead)
        {
            Vector3 point = new Vector3(thisT.position.x, spawnPosition.y, thisT.position.z);
            upgradeStat[0].ShellsCount--;
            PlayShootEffect(shootPoint[0], point, 1, false, 0, null, null, 0);
            DamageAround(point);
            yield return new WaitForSeconds(interval);
        }
    }

    /// <summary>
    /// A temporary object at pos uncovers the fog within radius for workingTime seconds and is then
    /// removed.
    /// </summary>
    private IEnumerator Explore(Vector3 pos, float workingTime, float radius)
    {
        startDrop = true;
        startDropTime = GetTime();
        GameObject revealer = new GameObject("ExploreRegion");
        revealer.transform.position = pos;
        FogOfWar.AddRevealer(revealer.transform, radius);
        yield return new WaitForSeconds(workingTime);
        FogOfWar.RemoveRevealer(revealer.transform);
        Destroy(revealer);
        startDrop = false;
    }

    /// <summary>
    /// A shell id of 0 makes the strike fire shells rather than lay mines.
    /// </summary>
    public void ArtilleryStrike(Vector3 pos, float radius, float workingTime, float delay)
    {
        StartCoroutine(Strike(pos, radius, workingTime, delay, 0));
    }

    public void PlaceMineField(Vector3 pos, float radius, float workingTime, float delay, int shellShopID)
    {
        StartCoroutine(Strike(pos, radius, workingTime, delay, shellShopID));
    }

    // Drops the unit's shells one by one over the working time, each at a random place in the
    // circle; a mine field lays mines there instead.
    private IEnumerator Strike(Vector3 pos, float radius, float workingTime, float delay, int mineShellID)
    {
        if (delay > 0f)
        {
            yield return new WaitForSeconds(delay);
        }
        // Shots are spread evenly: 10 shells over 5 seconds drop one every 0.5 seconds. With no
        // shells the count is 1 but the loop does not run, and startDrop is simply cleared.
        int count = Mathf.Max(1, upgradeStat[0].ShellsCount);
        float interval = workingTime / count;
        for (int i = 0; i < count && upgradeStat[0].ShellsCount > 0; i++)
        {
            Vector2 offset = Random.insideUnitCircle * radius;
            Vector3 point = new Vector3(pos.x + offset.x, pos.y, pos.z + offset.y);
            upgradeStat[0].ShellsCount--;
            if (mineShellID > 0)
            {
                BuildManager.InstantiateAntiTankMine(point, mineShellID, side);
            }
            else
            {
                PlayShootEffect(shootPoint[0], point, 1, false, 0, null, null, 0);
                DamageAround(point);
            }
            yield return new WaitForSeconds(interval);
        }
        startDrop = false;
    }

    // A bomb or shell bursting at a point hits every enemy unit within its blast.
    private void DamageAround(Vector3 point)
    {
        // Every living enemy within the shell's aoeRadius is hit with the burst point as the
        // shot's origin, so the armour side faces the burst; as the impact is the unit's own
        // position, none of these hits counts as a miss.
        float blast = GetActualStat().aoeRadius;
        foreach (UnitTower other in FindObjectsOfType<UnitTower>())
        {
            if (other.side != side && !other.IsDead() && Vector3.Distance(other.thisT.position, point) <= blast)
            {
                HitTarget(other.thisT.position, other, point, null, null);
            }
        }
    }

    // Figures with buffs and bonuses applied.

    // The unit's figures as they stand now: the chassis (baseStat) with the loaded shell's figures
    // (upgradeStat, filled from the shell shop) and every buff's percentages applied.
    public TowerStat GetActualStat()
    {
        TowerStat stat = new TowerStat();
        stat.shootObject = baseStat.shootObject;
        stat.turretObject = baseStat.turretObject;
        stat.turretFireAnimationBody = baseStat.turretFireAnimationBody;
        stat.turretFireAnimation = baseStat.turretFireAnimation;
        stat.cooldown = baseStat.cooldown;
        stat.clipSize = baseStat.clipSize;
        stat.reloadDuration = Buffed(baseStat.reloadDuration, Skills.ParamType.reloadDurationPr);
        stat.speed = Buffed(baseStat.speed, Skills.ParamType.speedPr);
        stat.turnSpeed = Buffed(baseStat.turnSpeed, Skills.ParamType.speedPr);
        stat.turretTurnSpeed = baseStat.turretTurnSpeed;
        stat.aimingTime = baseStat.aimingTime;
        stat.frontArmor = Buffed(baseStat.frontArmor, Skills.ParamType.frontArmorPr);
        stat.sideArmor = Buffed(baseStat.sideArmor, Skills.ParamType.sideArmorPr);
        stat.backArmor = Buffed(baseStat.backArmor, Skills.ParamType.backArmorPr);
        stat.accuracyMin = Buffed(baseStat.accuracyMin, Skills.ParamType.minAccuracyPr);
        stat.accuracyMax = Buffed(baseStat.accuracyMax, Skills.ParamType.maxAccuracyPr);
        stat.visibilityR = Buffed(baseStat.visibilityR, Skills.ParamType.visibilityRadiusPr);
        stat.camouflage = baseStat.camouflage;
        stat.minRange = baseStat.minRange;
        TowerStat shell = upgradeStat != null && currentShell < upgradeStat.Length ? upgradeStat[currentShell] : null;
        bool shellLoaded = shell != null && shell.baseShellRange > 0f;
        TowerStat source = shellLoaded ? shell : baseStat;
        stat.range = Buffed(source.range, Skills.ParamType.rangePr);
        stat.armorPiercing = Buffed(source.armorPiercing, Skills.ParamType.piercingPr);
        stat.koefPiercing = source.koefPiercing;
        stat.damage = Buffed(source.damage, Skills.ParamType.damagePr);
        stat.minDamage = Buffed(source.minDamage, Skills.ParamType.damagePr);
        stat.aoeRadius = source.aoeRadius;
        stat.shellType = source.shellType;
        if (shellLoaded && shell.shootObject != null)
        {
            stat.shootObject = shell.shootObject;
        }
        return stat;
    }

    /// <summary>
    /// Sums one figure over every buff still running, dropping expired buffs on the way.
    /// </summary>
    private static double GetBuffValue(UnitTower unit, Skills.ParamType param)
    {
        double sum = 0;
        foreach (BuffStat buff in unit.GetBuffList())
        {
            double value;
            if (buff.stats != null && buff.stats.TryGetValue(param, out value))
            {
                sum += value;
            }
        }
        return sum;
    }

    /// <summary>
    /// The value times 1 plus the summed percentage over 100: armour 100 with buffs of +20 and -5
    /// gives 115.
    /// </summary>
    private float Buffed(float value, Skills.ParamType param)
    {
        return value * (1f + (float)GetBuffValue(this, param) / 100f);
    }

    public float GetRange()
    {
        return GetActualStat().range;
    }

    public float GetAoeRadius()
    {
        return GetActualStat().aoeRadius;
    }

    public float GetVisibilityR()
    {
        return GetActualStat().visibilityR;
    }

    public float GetSpeed()
    {
        return GetActualStat().speed;
    }

    public float GetTurnSpeed()
    {
        return GetActualStat().turnSpeed;
    }

    /// <summary>
    /// Unbuffed, and never below 0.1.
    /// </summary>
    public float GetAimingTime()
    {
        return Mathf.Max(0.1f, baseStat.aimingTime);
    }

    public float GetMinAccuracy()
    {
        return GetActualStat().accuracyMin;
    }

    public float GetMaxAccuracy()
    {
        return GetActualStat().accuracyMax;
    }

    // The chance of hitting a target at its distance: full accuracy up close, falling off towards
    // the edge of the range.
    public float getMaxAccuracy(Transform other)
    {
        float range = Mathf.Max(0.1f, GetRange());
        float dist = Vector3.Distance(thisT.position, other.position);
        // The distance factor falls from 1 at the unit to 0.5 at the edge of range (range 20, 10
        // away gives 0.75); it is then multiplied by the buffed maximum accuracy over the base
        // one, at most 1.
        return Mathf.Clamp01(1f - dist / range * 0.5f) * Mathf.Clamp01(GetMaxAccuracy() / Mathf.Max(1f, baseStat.accuracyMax));
    }

    public float GetArmorPiercing()
    {
        return GetActualStat().armorPiercing;
    }

    public float GetSideArmor()
    {
        return GetActualStat().sideArmor;
    }

    /// <summary>
    /// 0 right after a shot, 1 once the cooldown has passed: cooldown 2 and one second gone give
    /// 0.5. The cooldown is kept at least 0.01 so a zero never divides.
    /// </summary>
    public float GetShootProgress()
    {
        float cooldown = Mathf.Max(0.01f, GetActualStat().cooldown);
        return Mathf.Clamp01((Time.time - lastShotTime) / cooldown);
    }

    /// <summary>
    /// The same for the clip's reload, counted from reloadStartTime.
    /// </summary>
    public float GetReloadProgress()
    {
        float reload = Mathf.Max(0.01f, GetActualStat().reloadDuration);
        return Mathf.Clamp01((Time.time - reloadStartTime) / reload);
    }

    /// <summary>
    /// The battle clock behind buffs, wounds, repairs, deaths and abilities, unlike the Time.time
    /// used for shots.
    /// </summary>
    public double GetTime()
    {
        return Heap.GetTime();
    }

    // Visibility (fog of war), selection and the aiming line.

    public void SetVisible(bool value)
    {
        // Units of the local player's side are always shown, whatever the fog says; every renderer
        // under the unit follows the value.
        if (side == Heap.side)
        {
            value = true;
        }
        visible = value;
        foreach (Renderer r in GetComponentsInChildren<Renderer>())
        {
            r.enabled = value;
        }
    }

    public bool GetVisible()
    {
        return visible;
    }

    public void SetTargeted(bool value)
    {
        targeted = value;
        if (targetMark != null)
        {
            targetMark.gameObject.SetActive(value);
        }
    }

    /// <summary>
    /// Any side other than SideA, Neutral and None included, gets the B layer.
    /// </summary>
    public void SelectLayer()
    {
        thisObj.layer = side == _PlayerSide.SideA ? LayerManager.LayerCreepA() : LayerManager.LayerCreepB();
    }

    public void ShowTargetLine()
    {
        if (target == null)
        {
            return;
        }
        DrawLine(thisT.position + Vector3.up * 0.2f, target.thisT.position + Vector3.up * 0.2f);
    }

    /// <summary>
    /// The line is created once, named after the object, and afterwards only its two points move.
    /// </summary>
    private void DrawLine(Vector3 from, Vector3 to)
    {
        Vector3[] points = { from, to };
        if (spline == null)
        {
            spline = new VectorLine("Target_" + name, points, Color.red, lineMaterial, 2f, LineType.Continuous);
        }
        else
        {
            spline.points[0] = points[0];
            spline.points[1] = points[1];
        }
        spline.active = true;
        spline.Draw3D();
    }

    // Shows where the unit would fire: a line from the unit towards the point, as long as its range.
    public void ShowAimCone(Vector3 point)
    {
        // Draws nothing when the point lies straight above or below the unit.
        Vector3 dir = point - thisT.position;
        dir.y = 0f;
        if (dir == Vector3.zero)
        {
            return;
        }
        Vector3 end = thisT.position + dir.normalized * GetRange();
        DrawLine(thisT.position + Vector3.up * 0.2f, end + Vector3.up * 0.2f);
    }

    // Tells the unit's panel, the health bar and the network copies that the unit changed.
    public void Changed()
    {
        Tank tank = RTMModel.GetTankForTower(this);
        if (tank != null)
        {
            tank.Changed();
        }
    }

    /// <summary>
    /// Copies totals rather than adding them, so saving again only rewrites the same figures;
    /// without a second shell kind the extra shells are 0.
    /// </summary>
    public void SaveCurrentStatsToResult()
    {
        if (currentResultUnit == null)
        {
            return;
        }
        currentResultUnit.HP = (int)HPAttribute.HP;
        currentResultUnit.maxHP = (int)HPAttribute.fullHP;
        currentResultUnit.shell_num = upgradeStat[0].ShellsCount;
        currentResultUnit.extra_shell_num = upgradeStat.Length > 1 ? upgradeStat[1].ShellsCount : 0;
        currentResultUnit.exp = (int)exp;
        currentResultUnit.inflictedDamage = inflictedDamage;
        currentResultUnit.destroyedUnits = destroyedUnits;
        currentResultUnit.hitCount = hitCount;
        currentResultUnit.missCount = missCount;
        currentResultUnit.noPiercingTaken = noPiercingTaken;
        currentResultUnit.totalDistance = totalDistance;
        currentResultUnit.rearHitsGiven = rearHitsGiven;
        currentResultUnit.maxHitDistance = maxHitDistance;
        currentResultUnit.hitsWhileMoving = hitsWhileMoving;
    }
}
