/*
 * Drives the CPU-controlled tanks from a single scene object whose Awake stores it in the static
 * instance. Start calls Init, which starts a coroutine that refreshes the static potential field
 * every second and, in DeathMatch, indexes the scene's spawn boxes; Start then starts a flocking
 * loop over RTMModel.enemyTanks. CPUInit spawns bots from Heap.enemyUnits near the "SpawnSpotB"
 * platform and registers each one in RTMModel. Radar fills targetsEnemy or targetsAlly, which
 * ScanEnemy reads. AI_thread, started at most once through RunBot, turns those candidates into
 * scored targets on each bot's tower every second.
 */
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Tanks;
using RAIN.Navigation.Waypoints;
using Assets.Scripts.MapTriggers;

/// <summary>
/// Contain All logical for CPU.
/// </summary>
public class AI : MonoBehaviour
{

    /// <summary>
    /// Single-bit layer masks set by RunAI from the player's side.
    /// </summary>
    private LayerMask maskTargetForEnemy;
    private LayerMask maskTargetForAlly;

    /// <summary>
    /// Modes stored in vehicle.mem.mode; SpawnAIUnits picks Seek or MoveTo, and AttackMode falls
    /// back to Wander.
    /// </summary>
    public enum AIBehavior
    {

        None,
        OneWay,
        MoveTo,
        Patrol,
        Guard,
        Seek,
        Escort,
        Wander,
        Attack,
        Defence
    };

    public LayerMask mask;
    public List<Transform> targets = new List<Transform>();
    /// <summary>
    /// Maps each tank transform spotted for the non-player side to the alliance tags of the CPU
    /// tanks that saw it, with no tag repeated under one key; Radar clears and rebuilds it on each
    /// call.
    /// </summary>
    public Dictionary<Transform, List<string>> targetsEnemy = new Dictionary<Transform, List<string>>();
    /// <summary>
    /// Maps each visible, living CPU tank to the single tag "A_01"; rebuilt by Radar for the
    /// player's side.
    /// </summary>
    public Dictionary<Transform, List<string>> targetsAlly = new Dictionary<Transform, List<string>>();
    public float safeDistance = 13.0f; //Radar safe distance (for power up)
    public Transform[] mainTarget;
    /// <summary>
    /// Set in Awake, so when several AI objects exist the last one to wake is kept.
    /// </summary>
    public static AI instance;
    public WaypointRig wpNetwork;
    /// <summary>
    /// Makes RunBot start AI_thread only once; only Awake sets it back to false.
    /// </summary>
    public static bool aiThreadRunning = false;
    public bool drawGizmos;
    /// <summary>
    /// Static, so every AI instance shares one field; pf_tread refreshes it and OnDrawGizmos draws
    /// it.
    /// </summary>
    public static Tanks.PotencialMap potentialField = new Tanks.PotencialMap();

    /// <summary>
    /// Spawn boxes keyed by uid, rebuilt by PrepareWaveBot.
    /// </summary>
    public static Dictionary<int, Assets.Scripts.MapTriggers.SpawnUnitBox> spawnObjects = new Dictionary<int, Assets.Scripts.MapTriggers.SpawnUnitBox>();
    /// <summary>
    /// Holds the last value passed to CanMoveCPU or CanMoveAllyAndEnemy.
    /// </summary>
    public static bool cpuCanMove = true;

    void Awake()
    {

        instance = this;
        aiThreadRunning = false;

    }

    /// <summary>
    /// Each call starts one more refresh coroutine, and Start already calls it once.
    /// </summary>
    public void Init()
    {

        potentialField.Init();
        StartCoroutine(pf_tread());

        // Spawn boxes are indexed only for DeathMatch battles.
        if (Heap.currentBattleType == BattleType.DeathMatch) {

            PrepareWaveBot();

        }

    }

    /// <summary>
    /// If Heap.side is neither SideA nor SideB, both masks keep their previous values.
    /// </summary>
    public void RunAI()
    {

        if (Heap.side == _PlayerSide.SideA)
        {
            // Shifting by the layer index gives a one-bit mask, e.g. layer 9 gives 512; SideB
            // below swaps the two layers.
            maskTargetForEnemy = 1 << LayerManager.LayerCreepA();
            maskTargetForAlly = 1 << LayerManager.LayerCreepB();
        }

        if (Heap.side == _PlayerSide.SideB) {
            maskTargetForEnemy = 1 << LayerManager.LayerCreepB();
            maskTargetForAlly = 1 << LayerManager.LayerCreepA();
        }

    }

    public void Start()
    {
        Init();


        // The coroutine keeps this list object, so tanks later added to it are steered on the next
        // pass, but a new list assigned to RTMModel.enemyTanks would not be seen.
        StartCoroutine(MoveAllAITanks(RTMModel.enemyTanks));
    }


    #region multiplayer with spawn box
    /// <summary>
    /// Where is evaluated lazily, so each box is tested against entries added earlier in this same
    /// loop, and a repeated uid keeps the first box found instead of making Add throw.
    /// </summary>
    static void PrepareWaveBot()
    {

        spawnObjects.Clear();

        Assets.Scripts.MapTriggers.SpawnUnitBox[] triggersIdOnTheScene = FindObjectsOfType<Assets.Scripts.MapTriggers.SpawnUnitBox>();

        foreach (Assets.Scripts.MapTriggers.SpawnUnitBox ob in triggersIdOnTheScene.Where(ob => !spawnObjects.ContainsKey(ob.uid))) {

            spawnObjects.Add(ob.uid, ob);
        
        }
        
    }
    #endregion


    #region Spawn AI Units
    /// <summary>
    /// Returns without effect when the unit is null or BuildManager fails to spawn it; otherwise it
    /// sets up the bot's memory, route and tower, then registers it as an enemy Tank.
    /// </summary>
    void SpawnAIUnits(HangarUnit hu, Vector3 pos, Quaternion rot, _PlayerSide side, Vector3 target)
    {

        if (hu == null) return;

        Transform tr = BuildManager.SpawnCPU(hu.unit.name, pos, rot, side, hu, hu.unit, true, true);
        if (tr == null) return;

        TankVehicle vehicle = tr.gameObject.GetComponentInChildren<TankVehicle>();
        vehicle.mem.target = target;
        // A nonzero target always ends in MoveTo; with a zero target, None becomes Seek and any
        // other mode stays.
        if (vehicle.mem.mode == AIBehavior.None) vehicle.mem.mode = AIBehavior.Seek;
        if (!vehicle.mem.target.Equals(Vector3.zero)) vehicle.mem.mode = AIBehavior.MoveTo;
        // Fixed alliance and waypoint tags, so the route is the WaypointRig named "wp1"; with
        // several such rigs the last one found wins, and with none wRoute is left as it was.
        vehicle.mem.alliance = "A_01";
        vehicle.mem.wp = "1";
        vehicle.mem.AIEnabled = true;

        WaypointRig[] wPoints = FindObjectsOfType<WaypointRig>();
        foreach (WaypointRig p in wPoints) {

            if (p.name == "wp" + vehicle.mem.wp) vehicle.wRoute = p;
        
        }


        if (vehicle.ut.tankType == TankType.Artillery)
            tr.gameObject.GetComponent<UnitTower>().towerBehavior = _TowerBehavior.Guarding;

        // The Tank wrapper takes its tower and vehicle from the spawned root object and is marked
        // as an enemy-side bot.
        Tank at = new Tank(tr.gameObject.GetComponent<UnitTower>(), tr.gameObject.GetComponent<TankVehicle>(), Side.Enemy);

        at.vehicle.multiplayerBot = true;

        RTMModel.AddTank(at);

        // Anti-tank, artillery and medium towers switch to the Intelli target priority.
        if (at.tower.tankType == TankType.AntiTank ||
            at.tower.tankType == TankType.Artillery ||
            at.tower.tankType == TankType.Medium) at.tower.targetPriority = _TargetPriority.Intelli;


   /*--------------------- HangarUnit values Upgraded for bot ------------------------  */

        if (Heap.currentBattleType != BattleType.AsynchronousPvP && Heap.currentBattleType != BattleType.DeathMatch) return;

        // Reached only in AsynchronousPvP and DeathMatch; the shield is given a quarter of max HP,
        // e.g. 1000 HP gives 250.
        if (hu.hasDamageBoost)        at.tower.AttackBonus(360);
        if (hu.hasShield)             at.tower.ShieldAblity(360, (int)(hu.GetMaxHP()/4) );

        
    }
    #endregion


    #region Multiplayer method for extra AI Mind
    /// <summary>
    /// Spawns at most maxUnits bots; stops early when there are no enemy units or no spawn spot.
    /// </summary>
    public void CPUInit(int maxUnits = 99)
    {
        if (Heap.enemyUnits == null || Heap.enemyUnits.Count == 0) return;


        RunAI();


        GameObject parentSpot = GameObject.FindGameObjectWithTag("SpawnSpotB");
        if (parentSpot == null) return;
        Platform pl = parentSpot.GetComponent<Platform>();

        Vector3 basePos = parentSpot.transform.position;

        // Slot counter; it also advances when a unit gets no target point, so skipped units leave
        // gaps in the row.
        int pos = 0;


        #region BATTLE FOR BIG PLATFOMRM (A && B SIDE)

        foreach (HangarUnit hu in Heap.enemyUnits) {

            // Null units use no slot; after maxUnits slots every remaining unit is skipped.
            if (hu == null || pos >= maxUnits) continue;

            // Bots form a row along x: slot 0 at base x + 4, slot 1 at + 2, slot 2 at + 0, slot 3
            // at - 2, all at height 0.15 and the base z.
            Vector3 spawnPoint = new Vector3(basePos.x + 4f - pos * 2, 0.15f, basePos.z);

            Vector3 targetPoint = Vector3.zero;
            targetPoint = BuildManager.GetTargetPointForBot(_PlayerSide.SideB, BuildManager.buildManager.GetTeamNumberByPlatform(pl), hu.unit.type, false);
            // A zero target point means none was found, and that unit is not spawned.
            if (targetPoint != Vector3.zero) SpawnAIUnits(hu, spawnPoint, pl.transform.rotation, _PlayerSide.SideB, targetPoint);

            pos++;
 
        }

        #endregion

    }
    #endregion

    public void RunBot()
    {

        if (aiThreadRunning) return;

        StartCoroutine(AI_thread());
    }


    /// <summary>
    /// Runs forever, every 0.3 s: each vehicle's velocity is its weighted cohesion, alignment and
    /// separation, clamped to MaxSpeed and then flattened, so the horizontal speed can end below
    /// MaxSpeed.
    /// </summary>
    IEnumerator MoveAllAITanks(List<Tank> tanks)
    {
        bool loop = true;
        while (loop)
        {
            foreach (Tank tank in tanks)
            {
                if (tank.vehicle == null) continue;
                Vector3 acceleration = tank.vehicle.Cohesion(tanks) * GameControl._cohesion_weight;
                acceleration += tank.vehicle.Alignment(tanks) * GameControl._alignment_weight;
                acceleration += tank.vehicle.Separation(tanks) * GameControl._separation_weight;
                // E.g. (3, 4, 0) with MaxSpeed 2.5 becomes (1.5, 2, 0).
                acceleration = Vector3.ClampMagnitude(acceleration, tank.vehicle.MaxSpeed);
                acceleration.y = 0.0f;
                tank.vehicle.Velocity = acceleration;
                Debug.DrawLine(tank.vehicle.thisT.position, (tank.vehicle.thisT.position + acceleration),Color.red);

                // A vehicle within 2 units of its ap target is stopped for this pass.
                if (Vector3.Distance(tank.vehicle.thisT.position, tank.vehicle.ap.target.position) < 2.0f)
                {
                    tank.vehicle.Velocity = Vector3.zero;
                }
                
            }

            yield return new WaitForSeconds(0.3f);
        }
    }



    /// <summary>
    /// Returns candidate targets for one tank and an empty list for null. For the non-player side
    /// it takes spotted tanks within tower range and line of sight, or, if none qualify, all tanks
    /// its alliance spotted. For the player's side it takes tanks within the actual-stat range, or,
    /// if none qualify, every active one.
    /// </summary>
    public List<Transform> ScanEnemy(Tank self) {

        List<Transform> items = new List<Transform>();
        if (self == null) return items;

        if (self.tower.side != Heap.side) // if Not Ally
        {
            foreach (KeyValuePair<Transform, List<string>> item in targetsEnemy) {

                if (items.Contains(item.Key)) continue;
                    if (Vector3.Distance(self.vehicle.thisT.position, item.Key.position) < self.tower.GetRange() && 
                        self.tower.CheckVisibilityTarget(item.Key.position)) {

                        items.Add(item.Key);
                    
                    }
            }
            if (items.Count == 0)
            foreach (KeyValuePair<Transform, List<string>> item in targetsEnemy) {

                if (items.Contains(item.Key)) continue;
                if (item.Value.Contains(self.vehicle.mem.alliance)) {

                    items.Add(item.Key);
                }
            }
        }
        else //if Ally
        {
            foreach (KeyValuePair<Transform, List<string>> item in targetsAlly) {

                if (items.Contains(item.Key)) continue;
                if (Vector3.Distance(self.vehicle.thisT.position, item.Key.position) < self.tower.GetActualStat().range) {


                    items.Add(item.Key);

                }
            }
            if (items.Count == 0)
            foreach (KeyValuePair<Transform, List<string>> item in targetsAlly)
            {
                if (!items.Contains(item.Key) && item.Key.gameObject.activeSelf)
                {

                    items.Add(item.Key);
                }
            }
        }

        return items;
    }


    /// <summary>
    /// Rebuilds targetsEnemy when side is not the player's side and targetsAlly otherwise;
    /// ScanEnemy only sees what the latest call stored.
    /// </summary>
    public void Radar(_PlayerSide side) // Side its for who is here for
    {
        if (side != Heap.side) // If NOT Ally 
        {
            targetsEnemy.Clear();
            foreach (Tank myTank in RTMModel.enemyTanks) {


                // Dead CPU tanks spot nothing.
                if (myTank.tower.IsDead()) continue;
                foreach (Tank enemyTank in RTMModel.myTanks) {

                    if (enemyTank.tower == null || enemyTank.vehicle.thisT == null) continue;
                    // While a power-up is active every CPU tank uses safeDistance, 13 by default,
                    // in place of its own visibility radius.
                    float rr = !RTMModel.GetPowerUpActivated() ? myTank.tower.GetVisibilityR() : safeDistance;
                    if (!enemyTank.tower.IsDead() && Vector3.Distance(myTank.vehicle.thisT.position, enemyTank.vehicle.thisT.position) < rr 
                        && myTank.tower.CheckVisibilityTarget(enemyTank.vehicle.thisT.position))
                        {

                        List<string> alliances = new List<string>();
                        // The camouflage test runs after the distance and sight tests, and a
                        // hidden tank is not recorded.
                        if (!myTank.tower.TargetVisibleInCamouflage(enemyTank.tower))
                        {
                            continue;
                        }


                            // The first spotter creates the tag list and later spotters add only
                            // new tags, e.g. two "A_01" tanks seeing one target leave ["A_01"].
                            if (!targetsEnemy.TryGetValue(enemyTank.vehicle.thisT, out alliances))
                            {
                            alliances = new List<string>() { myTank.vehicle.mem.alliance };

                            targetsEnemy.Add(enemyTank.vehicle.thisT, alliances);

                            }

                            else if (!alliances.Contains(myTank.vehicle.mem.alliance)) {

                            alliances.Add(myTank.vehicle.mem.alliance);

                            }
                        




                    }
                
                }

                // Ally bots are recorded in targetsEnemy by the same rule, but with no camouflage
                // test and always with visibilityR, even while a power-up is active.
                foreach (Tank allyTank in RTMModel.allyTanks)
                {

                    if (allyTank.tower == null || allyTank.vehicle.transform == null) continue;
                    if (!allyTank.tower.IsDead() 
                        &&  (Vector3.Distance(myTank.vehicle.thisT.position, allyTank.vehicle.thisT.position) < 
                                                                myTank.tower.GetActualStat().visibilityR 
                                                                && myTank.tower.CheckVisibilityTarget(allyTank.vehicle.thisT.position)
                            )
                        )
                    {
                        List<string> alliances = new List<string>();
                        if (!targetsEnemy.TryGetValue(allyTank.vehicle.thisT , out alliances))
                        {
                            alliances = new List<string>() { myTank.vehicle.mem.alliance };

                            targetsEnemy.Add(allyTank.vehicle.thisT, alliances);


                        }
                        else if (!alliances.Contains(myTank.vehicle.mem.alliance))
                        {

                            alliances.Add(myTank.vehicle.mem.alliance);


                        }
                    }

                }

            }


        }
        else
        {
            // Every living CPU tank for which GetVisible returns true is listed, with no distance
            // test.
            targetsAlly.Clear();
            foreach (Tank enemy in RTMModel.enemyTanks) {

                if (enemy.tower == null) continue;
                if (!enemy.tower.IsDead() && !targetsAlly.ContainsKey(enemy.vehicle.thisT) && enemy.tower.GetVisible()) {

                    List<string> alliances = new List<string>() { "A_01" };

                    targetsAlly.Add(enemy.vehicle.thisT, alliances);

                }

            
            }
        
        }
    }


    /// <summary>
    /// True when at least one living CPU tank is flagged as scout.
    /// </summary>
    public bool ScoutExist()
    {
        bool exist = false;
        foreach (Tank scout in RTMModel.enemyTanks)
        {
            if (scout.vehicle.mem.isScout && !scout.tower.IsDead()) exist = scout.vehicle.mem.isScout;
        }

        return exist;
    }

    /// <summary>
    /// Clears every scout flag, then flags the living tank with the largest visibilityR times
    /// speed, e.g. 8 × 3 = 24 beats 10 × 2 = 20; on a tie the earlier tank keeps the flag.
    /// </summary>
    public void WhoIsScout()
    {
        float thisChance = 0f;
        float lastChance = 0f;
        // With no CPU tanks, flags are left as they are.
        if (RTMModel.enemyTanks.Count == 0) return;
        // Starting with the first living tank means one is still chosen when no product is above
        // zero; with all dead it stays null and no tank is flagged.
        Tank scoutBot = RTMModel.enemyTanks.FirstOrDefault(t => !t.tower.IsDead());

        foreach (Tank scout in RTMModel.enemyTanks)
        {
            scout.vehicle.mem.isScout = false;
            thisChance = (scout.tower.GetActualStat().visibilityR * scout.tower.GetActualStat().speed);

            if (thisChance > lastChance && !scout.tower.IsDead())
            {
                lastChance = thisChance;
                scoutBot = scout;
            }
        }

        if (scoutBot != null) scoutBot.vehicle.mem.isScout = true;
    }


    /// <summary>
    /// Samples the field on a 55 × 55 grid at whole x and z. 200 draws black and 0 gray; negatives
    /// blend from red at -150 to green at 0, and positives from green at 0 to blue at 100. Lerp
    /// clamps, so -75 is halfway and values past either end keep the end color.
    /// </summary>
    void OnDrawGizmos()
    {
        if (drawGizmos == true)
        {
            for (int z = 0; z < 55; z++)
            {
                for (int x = 0; x < 55; x++)
                {
                    Vector3 pos = new Vector3(x, 0.2f, z);

                    float potential = potentialField.GetPotential(pos);

                    if (potential == 200) { Gizmos.color = Color.black; }
                    else
                    {
                        if (potential == 0) { Gizmos.color = Color.gray; }

                        else if (potential < 0) { Gizmos.color = Color.Lerp(Color.red, Color.green, (potential + 150) / 150.0f); }
                        else { Gizmos.color = Color.Lerp(Color.green, Color.blue, potential / 100.0f); }
                    }

                    Gizmos.DrawCube(pos, new Vector3(0.1f, 0.1f, 0.1f));

                }
            }
        }
    }

    /// <summary>
    /// Refreshes the shared field once per second for as long as this behaviour's coroutines run.
    /// </summary>
    IEnumerator pf_tread()
    {
        while (true) {


            potentialField.Refresh();

            yield return new WaitForSeconds(1);
        }
    }

    /// <summary>
    /// Each second, scores every candidate target of each bot tower; a bot whose weakest chance is
    /// below 0.1 is sent toward the nearest other CPU tank.
    /// </summary>
    IEnumerator AI_thread()
    {
        Debug.Log("test");
        aiThreadRunning = true;

        while (true)
        {

            // Rebuilt on every pass, so tanks added to or removed from RTMModel are picked up.
            List<Tank> enemyAndAllyBotTanks = new List<Tank>();
            enemyAndAllyBotTanks.AddRange(RTMModel.enemyTanks);
            enemyAndAllyBotTanks.AddRange(RTMModel.allyTanks);
            List<Tank> temp_tanks = new List<Tank>();

            float chanceToBeat = 0;


            foreach (Tank tank in enemyAndAllyBotTanks)
			{
                bool isAllyBot = tank.side == Side.Ally;
                // Reset per tank; it ends as the lowest chance over that tank's targets and stays
                // infinite when it has none.
                chanceToBeat = float.PositiveInfinity;
                if (tank.tower != null && tank.tower.tv.isBot) {

                    // Overwrites the shared targets field, which the private Radar overload also
                    // appends to.
                    targets = ScanEnemy(tank);

					tank.tower.targets.Clear();
					Debug.Log("test");

                    foreach (Transform tr in targets) {

                        
                        UnitTower trTower = tr != null ? tr.gameObject.GetComponent<UnitTower>() : null;

                        if (tr != null) {


                            // The behaviour is given the target's side armor and HP, a clip's
                            // minimum and maximum damage, armor piercing and accuracy; it then
                            // steps its state and estimates the chance to destroy.
                            tank.tower.behavior.InitTargetState(
                                trTower.GetSideArmor(), 
                                trTower.HPAttribute.HP,
                                tank.tower.GetActualStat().minDamage * tank.tower.GetActualStat().clipSize, 
                                tank.tower.GetActualStat().damage * tank.tower.GetActualStat().clipSize,
                                tank.tower.GetArmorPiercing(),
                                tank.tower.getMaxAccuracy(tr));


                            tank.tower.behavior.NextTargetState();

                            float chd = tank.tower.behavior.ChanceToDestroy();


                                Tank._Target trgt;

                                // When the destroy chance is not above zero, the damage chance is
                                // stored in the same field.
                                trgt.chanceToDestroy = chd > 0? chd : tank.tower.behavior.ChanceToDamage();

                            trgt.distance = Vector3.Distance(tank.vehicle.thisT.position, tr.position);
                            trgt.tgt = tr;
                            trgt.priority = 1;
                            // True when the target's tower is currently aiming at this tank.
                            trgt.aimToMe = tank.tower.Equals(trTower.target) ? true : false;
                            tank.tower.targets.Add(trgt);

                            chanceToBeat = chanceToBeat < trgt.chanceToDestroy ? chanceToBeat : trgt.chanceToDestroy;

						}

                    }



                    if (tank.tower.targets.Count > 0)
                    {
                        // Some target gives less than a 10% chance, so the bot falls back toward
                        // its nearest CPU teammate.
                        if (chanceToBeat < 0.1f)
                        {

                            Vector3 nearestPos = tank.vehicle.thisT.position;
                            float nearestDist = float.PositiveInfinity;

                            // Searches only RTMModel.enemyTanks, also for ally bots.
                            foreach (Tank other in RTMModel.enemyTanks)
                            {
                                if (other == null || other.Equals(tank)) continue;

                                float dist = Vector3.Distance(other.vehicle.thisT.position, tank.vehicle.thisT.position);
                                if (dist < nearestDist)
                                {
                                    nearestDist = dist;
                                    nearestPos = other.vehicle.thisT.position;
                                }
                            }

                            Vector3 offset = nearestPos - tank.vehicle.thisT.position;
                            // Stops 3 units short, e.g. a bot at (0,0,0) with its nearest teammate
                            // at (10,0,0) gets target (7,0,0); with no teammate the offset is zero
                            // and the target is its own position.
                            tank.vehicle.mem.target = nearestPos - offset.normalized * 3f;

                        }

                    }


                }
            }

				yield return new WaitForSeconds(1.0f);

        }
        
    }

    /// <summary>
    /// Each CPU tank whose target lies within 0.7 of the current point moves the point to a random
    /// spot up to 1.5 from wp; later tanks are tested against the moved point, and earlier ones are
    /// not tested again.
    /// </summary>
    private Vector3 CheckIfWPBusy(Vector3 wp)
    {

        Vector3 pos = wp;

        foreach (Tank tank in RTMModel.enemyTanks)
        {
            if (Vector3.Distance(pos, tank.vehicle.mem.target) < 0.7f)
            {

                Vector2 randomPlace = UnityEngine.Random.insideUnitCircle * 1.5f;
                Vector3 shift = new Vector3(randomPlace.x, 0, randomPlace.y);
                pos = wp + shift;


            }
        }

        return pos;
    }

    /// <summary>
    /// Reports whether the tank has any enemy to approach: the current target counts only when it
    /// is beyond base range, and any listed target nearer than that also counts.
    /// </summary>
    private bool FindEnemy(Tank tank)
    {
        bool findEnemy = false;
        float cDist = float.PositiveInfinity;
        Vector3 pos = Vector3.zero;

        if (tank.tower.target != null)
        {

            if (tank.tower.currentTargetDist > tank.tower.baseStat.range)
            {

                cDist = tank.tower.currentTargetDist;
                pos = tank.tower.target.thisT.position;

            }
        }

        foreach (Tank._Target t in tank.tower.targets)
        {
            if (t.distance < cDist)
            {
                cDist = t.distance;
                pos = t.tgt.position;

            }

        }

        if (cDist < float.PositiveInfinity)
        {
            Vector3 dir = tank.tower.transform.position - pos;
            pos = pos - dir.normalized * (tank.tower.baseStat.range - 2);

            findEnemy = true;
        }

        return findEnemy;
    }


    /// <summary>
    /// Finds the nearest collider on the given layers within visibilityR that is not already in
    /// targets, adds it to that shared list and returns its position, or Vector3.zero when none is
    /// left.
    /// </summary>
    private Vector3 Radar(Tank tn, int lMask)
    {
        Collider[] targs = Physics.OverlapSphere(tn.tower.transform.position, tn.tower.GetActualStat().visibilityR, lMask);

        float cDist = float.PositiveInfinity;
        Transform pos = null;

        foreach (Collider targ in targs)
        {

            float dist = Vector3.Distance(targ.transform.position, tn.tower.thisT.position);

            if (!targets.Contains(targ.transform) && dist < cDist)
            {

                pos = targ.transform;
                cDist = dist;
            }
        }

        if (pos != null)
        {
            targets.Add(pos);

            return pos.position;
        }

        return Vector3.zero;
    }



    /// <summary>
    /// Applies the flag to every CPU tank's vehicle.
    /// </summary>
    public static void CanMoveCPU(bool value)
    {

        cpuCanMove = value;

        foreach (Tank tank in RTMModel.enemyTanks)        tank.vehicle.CanMove = value;

        
    }

    /// <summary>
    /// Sets ally vehicles first; CanMoveCPU then sets the static flag again and covers the CPU
    /// tanks.
    /// </summary>
    public static void CanMoveAllyAndEnemy(bool value)
    {

        cpuCanMove = value;

        foreach (Tank tank in RTMModel.allyTanks) tank.vehicle.CanMove = value;

        CanMoveCPU(value);
    }
}
