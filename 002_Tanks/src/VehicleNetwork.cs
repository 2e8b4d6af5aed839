/*
 * Keeps one networked unit (a tank, a building, an airplane or artillery power-up, or a base
 * destroyer) in step across the clients of a Photon room. The acting client applies an attack,
 * damage or state change locally and broadcasts it as an RPC. Each receiver applies it to the
 * attached UnitTower and sends a confirmation back. The sender keeps every message in a numbered
 * buffer or a per-event PackConfirmBuffer slot and resends it from coroutines every half second or
 * second until all other players confirm. Remote copies are smoothed toward the pose received in
 * OnPhotonSerializeView. A reconnecting client sets waitForReceiveStatsOnConnect and asks the
 * master client through _GiveMyStats, which replies with a stats snapshot packed into delimited
 * strings.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Assets.Scripts.MapTriggers;
using UnityEngine;
using Debug = UnityEngine.Debug;
using Random = UnityEngine.Random;

public class VehicleNetwork : Photon.MonoBehaviour
{
    /// <summary>
    /// One confirmation buffer per PackConfirm value, indexed by the enum's byte value. Awake sizes
    /// it from the enum's member count, so a new enum member gets a slot automatically. Codes that
    /// arrive over the network are range-checked against networkPacksBufCount before indexing.
    /// </summary>
    private PhotonHelper.PackConfirmBuffer[] packsBuf;
    private UnitTower ut;
    /// <summary>
    /// Public list of outgoing damage buffers; Awake adds currentDamageBuffer to it.
    /// </summary>
    public List<DamageBuffer> dmgBuffer = new List<DamageBuffer>();
    /// <summary>
    /// Damage this client has sent about this unit, keyed by the local user id. Its currentRPCNum
    /// numbers each damage message, and an item stays in its list until every other player has
    /// confirmed it.
    /// </summary>
    private DamageBuffer currentDamageBuffer;
    /// <summary>
    /// Per sender, the damage RPC numbers already applied on this client, used to drop resent
    /// duplicates. _SendStats replaces the whole list during a reconnect.
    /// </summary>
    private List<RemoteDamageBuffer> remoteDamageBuffer = new List<RemoteDamageBuffer>();
    /// <summary>
    /// Attack RPC numbers already played here, not split by sender. It is cleared only when the
    /// unit's own user reconnects.
    /// </summary>
    private List<int> remoteAttackBuffer = new List<int>();
    public AttackBuffer attackBuffer = new AttackBuffer();
    /// <summary>
    /// Last pose received from the network. Update lerps toward these values. EndRespawn and the
    /// reconnect snapshots overwrite them so the unit does not slide back toward a stale pose.
    /// </summary>
    private Quaternion correctPlayerRot = Quaternion.identity;
    private Quaternion correctPlayerTurretLocalRot = Quaternion.identity;
    private Vector3 correctPlayerPos = Vector3.zero;
    private double m_LastNetworkDataReceivedTime;
    private float m_Speed;
    /// <summary>
    /// Number of PackConfirm members, held as a byte because pack codes travel as bytes.
    /// </summary>
    private byte networkPacksBufCount;
    /// <summary>
    /// True while a reconnecting client waits for its stats snapshot; Update stops interpolating
    /// while it is set. On the master, SendAirPlaneStats also uses it as its resend flag, and
    /// _ReceiveAirPlaneStats clears it.
    /// </summary>
    [HideInInspector]
	public bool waitForReceiveStatsOnConnect;

    /// <summary>
    /// Values travel on the wire as bytes and double as packsBuf indexes, so the order must be the
    /// same on every client. The RepairDead, BuffDead and ActivateAbilityDead members are replies
    /// meaning the receiver's copy of the unit was already dead.
    /// </summary>
    private enum PackConfirm
    {
        StartRespawn,
        EndRespawn,
        SimpleResultUnit,
        FinalResultUnit,
        Repair,
        RepairDead,
        Dead,
        Buff,
        BuffDead,
        BuildingStats,
        DeactivateAirPlane,
        ActivateAbility,
        ActivateAbilityDead,
    }

    /// <summary>
    /// Allocates the confirm slots and the outgoing damage buffer before Start or any RPC can use
    /// them. It also appends the view id to the object name, so a "Tank" with view 1001 becomes
    /// "Tank1001" and each networked instance is distinguishable in the logs.
    /// </summary>
    void Awake()
    {
        networkPacksBufCount = (byte)System.Enum.GetValues(typeof(PackConfirm)).Length;
        packsBuf = new PhotonHelper.PackConfirmBuffer[networkPacksBufCount];
        for (int i = 0; i < networkPacksBufCount; i++)
        {
            packsBuf[i] = new PhotonHelper.PackConfirmBuffer();
        }
        // The local user id must already be known here, because every outgoing damage message is
        // stamped with it.
        currentDamageBuffer = new DamageBuffer(Query.instance.CurrentUser.id);
        dmgBuffer.Add(currentDamageBuffer);
        ut = GetComponent<UnitTower>();
        gameObject.name = gameObject.name + photonView.viewID;
    }

    /// <summary>
    /// Remote copies of moving units are started with Run; buildings and base destroyers are not
    /// started, and the owner does nothing here. The resend coroutine only runs in Multi mode.
    /// </summary>
    void Start()
    {
        if (photonView.isMine)
        {
            // DO NOTHING
        }
        else
        {
            if (ut.type != _TowerType.Building && ut.type != _TowerType.BaseDestroyer)
            {
                ut.Run();
            }
        }
        if (Tanks.Heap.GameMode == Tanks._GameMode.Multi)
        {
            StartCoroutine(CheckDeliveryDamageAndAttack());
        }
    }
    
    /// <summary>
    /// Posielanie atak√≠
    /// </summary>
    /// <param name="target"></param>
    /// <param name="endPoint"></param>
    /// <param name="shellInd">Index tankov√©hod assortimentu(bez bonusu na driveri)</param>
    public void SendAttack(Transform target, Vector3 endPoint, int shellInd, int special = 0)
    {
        // The guards run in this order: no target, no room, then the send gate. The target must
        // carry a PhotonView. The item is buffered before the RPC so CheckDeliveryDamageAndAttack
        // can resend it under the same rpcNum, which receivers use to skip repeats. shellInd is
        // 1-based, since receivers index upgradeStat[shellInd - 1].
        if (target == null) return;
        if (PhotonNetwork.room == null) return;
        if (!Tanks.Heap.isMultiAndNeedSend()) return;
        int targetViewId = target.gameObject.GetComponent<PhotonView>().viewID;
        int rpcNum = attackBuffer.AddRPCItem(targetViewId, endPoint, (byte)shellInd, special);
        photonView.RPC("_SendAttack", PhotonTargets.Others, targetViewId, endPoint ,(byte)shellInd, rpcNum, special);
    }
    /// <summary>
    /// Posielanie cieƒæa boja
    /// </summary>
    /// <param name="trg"></param>
    public void SendNewTarrget(Transform trg)
    {
        // Bots do not announce targets. The new target must carry a PhotonView, whose view id is
        // what travels.
        if (ut.tv.isBot) return;
        photonView.RPC("_SendNewTarget", PhotonTargets.Others, trg.gameObject.GetComponent<PhotonView>().viewID);
    }
    /// <summary>
    /// Posielanie poskodenia
    /// </summary>
    public void SendDamage(int dmg, Tanks.WoundType woundType, int skillsDisabled, string placeHit, UnitTower src, int additionalBarID = 0)
    {
        // Damage is applied locally first, then broadcast. A positive additionalBarID sends the
        // damage to that extra HP bar, and nothing is applied if no bar has that id. A negative
        // skillsDisabled calls ApplyDamage with false as its third argument; otherwise the default
        // overload is used.
        if (PhotonNetwork.room == null) return;
        if (additionalBarID > 0)
        {
            UnitAttribute additionalHPBar = ut.additionalBars.Find(o => o.id == additionalBarID);
            if (additionalHPBar != null)
            {
                ut.ApplyDamageToAdditionalBar(additionalHPBar, dmg, placeHit);
            }
        }
        else if(skillsDisabled < 0)
        {
            ut.ApplyDamage(dmg, placeHit, false);            
        }
        else
        {
            ut.ApplyDamage(dmg, placeHit); 
        }
        if (woundType != Tanks.WoundType.None)
        {
            ut.ApplyWound(woundType, skillsDisabled);
        }
        int srcID = src == null ? 0 : src.GetComponent<PhotonView>().viewID;
        // The Photon time is stored with the item so the resend coroutine can tell when it has
        // gone more than one second without full confirmation.
        double rpcTime = PhotonNetwork.time;
        // Only the buffering, and thus the resending, depends on isMultiAndNeedSend. The RPC below
        // is sent in either case.
        if (Tanks.Heap.isMultiAndNeedSend())
        {
            currentDamageBuffer.AddRPCItem(currentDamageBuffer.currentRPCNum, dmg, (int)woundType, skillsDisabled, rpcTime, placeHit, srcID, additionalBarID);
        }
        // A CRC of the damage value travels with it, and receivers drop a mismatch silently,
        // without confirming. The sender's user id plus rpcNum identify the message. The counter
        // is incremented after sending, so the first damage is number 0, the next 1, and so on.
        photonView.RPC("_SendDamage", PhotonTargets.Others, dmg, Crc32.CountCrc(dmg), (int)woundType, skillsDisabled, currentDamageBuffer.userID, currentDamageBuffer.currentRPCNum, placeHit, srcID, additionalBarID);
        currentDamageBuffer.currentRPCNum++;
    }
    /// <summary>
    /// Posielanie pozicie tanka
    /// </summary>
    /// <param name="position"></param>
    public void SendPosition(Vector3 position)
    {
        // Position is stamped with Photon time so the receiver can ignore stale messages.
        if (PhotonNetwork.room == null) return;
        double moveTime = PhotonNetwork.time;
        photonView.RPC("_SendPosition", PhotonTargets.Others, position, moveTime);
    }

    /// <summary>
    /// Writes three values in a fixed order: world position, body yaw and turret local yaw. The
    /// reading side pulls them in the same order and with the same types. Only yaw crosses the
    /// wire; pitch and roll come back as zero because the rotations are rebuilt with AngleAxis
    /// around the up axis. Buildings, base destroyers, dead or respawning units, and the pause on
    /// player connect skip the stream entirely.
    /// </summary>
    void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
    {
        if (ut.type == _TowerType.Building || ut.type == _TowerType.BaseDestroyer || ut == null || ut.IsDead() || ut.networkRespawnStarted || NetworkMenu.pauseOnPlayerConnect) return;
        if (stream.isWriting)
        {
            // Transform pos and rot
            stream.SendNext(transform.position);
            stream.SendNext(transform.rotation.eulerAngles.y);
            stream.SendNext(ut.turretObject.localRotation.eulerAngles.y);
        }
        else
        {
            // Transform pos and rot
            correctPlayerPos = (Vector3) stream.ReceiveNext();
            correctPlayerRot = Quaternion.AngleAxis((float) stream.ReceiveNext(), Vector3.up);
            correctPlayerTurretLocalRot = Quaternion.AngleAxis((float)stream.ReceiveNext(), Vector3.up);
        }
    }

    /// <summary>
    /// Moves remote copies toward the last received pose. The factor deltaTime * 5 closes about 8%
    /// of the gap per frame at 60 fps (5 / 60 ≈ 0.083), so motion eases in rather than snapping.
    /// The turret rotation is handed to ut.qv1 without smoothing. tv.direction gets the remaining
    /// offset to the target position.
    /// </summary>
    void Update()
    {
		// Bots and units of disconnected users are not interpolated here.
		if (ut.tv.isBot || ut.tv.disconnectedUserUnit)
			return;
        if (PhotonNetwork.room == null || ut.type == _TowerType.Building || ut.type == _TowerType.BaseDestroyer || ut == null || ut.IsDead() || ut.networkRespawnStarted || NetworkMenu.pauseOnPlayerConnect || waitForReceiveStatsOnConnect) return;
        // Update remote player
        if (Tanks.Heap.GameMode == Tanks._GameMode.Multi && !photonView.isMine && !NetworkMenu.disconnectedFromPhoton && !NetworkMenu.tryReconnectInBattle)
        {
            transform.position = Vector3.Lerp(transform.position, correctPlayerPos, Time.deltaTime*5);
            transform.rotation = Quaternion.Lerp(transform.rotation, correctPlayerRot, Time.deltaTime*5);
            ut.qv1 = correctPlayerTurretLocalRot;
            ut.tv.direction = correctPlayerPos - transform.position;
        }
    }

    /// <summary>
    /// Holding LeftAlt drops the message without confirming it, so the sender keeps resending. The
    /// confirmation goes out before the duplicate check, so a resend whose first confirmation was
    /// lost is still acknowledged, while the effect plays only once per rpcNum. A target of 0 means
    /// no target: airplanes and artillery fire from their first shoot point, and other units clear
    /// their target.
    /// </summary>
    [PunRPC]
    void _SendAttack(int target, Vector3 point, byte shellInd, int rpcNum, int specialShell)
    {
        int special = 0;
        if (Input.GetKey(KeyCode.LeftAlt)) //debug disable receive messages
        {
            return;
        }
        photonView.RPC("_ConfirmReceiveAttack", PhotonTargets.Others, Query.instance.CurrentUser.id, rpcNum);
        // A number seen before means this is a resend; it is confirmed above but not replayed.
        if (remoteAttackBuffer.Contains(rpcNum)) return;
        remoteAttackBuffer.Add(rpcNum);
        if (target != 0)
        {
            PhotonView trgPhView = PhotonView.Find(target);
            if (trgPhView != null)
            {
                ut.target = trgPhView.GetComponent<UnitTower>();
            }
            ut.PlayFireAnim();
            // Ammunition is reduced by AmmunitionFlowRate(0), because special is fixed at 0 here,
            // and only while the count is above zero. shellInd must be at least 1; shellInd 1 maps
            // to upgradeStat[0].
            if (ut.upgradeStat[shellInd - 1].ShellsCount > 0)
            {
                ut.upgradeStat[shellInd - 1].ShellsCount -= ut.AmmunitionFlowRate(special);
            }
            foreach (Transform _shootPoint in ut.shootPoint)
            {
                ut.PlayShootEffect(_shootPoint, point, shellInd, true, special, null, null, specialShell);
            }
        }
        else
        {
            if (ut.type == _TowerType.AirPlane || ut.type == _TowerType.ArtilleryGun)
            {
                if (ut.upgradeStat[shellInd - 1].ShellsCount > 0)
                {
                    ut.upgradeStat[shellInd - 1].ShellsCount -= 1;
                }
                var _shootPoint = ut.shootPoint[0];
                ut.PlayShootEffect(_shootPoint, point, shellInd, true, special, null, null, 0);
            }
            else
            {
                ut.target = null;
            }            
        }        
    }

    /// <summary>
    /// The target view must exist on this client, because its UnitTower is fetched directly.
    /// </summary>
    [PunRPC]
    void _SendNewTarget(int trg)
    {
        ut.AssignTarget(PhotonView.Find(trg).GetComponent<UnitTower>());
        Debug.Log("Target acquired");
    }

    /// <summary>
    /// Snaps the unit only when it is more than 1 unit off and the message is under 2 seconds old.
    /// For example, a message sent at 100.0 that arrives at 100.3 with 1.5 units of offset snaps
    /// the unit; the same message arriving at 102.5 is ignored.
    /// </summary>
    [PunRPC]
    void _SendPosition(Vector3 postion, double time)
    {
        Vector3.Lerp(transform.position, postion, Time.deltaTime*5);
        double lagTime = PhotonNetwork.time - time;
        if (Vector3.Distance(ut.transform.position, postion) > 1f && lagTime < 2f)
        {
            ut.transform.position = postion;
        }
    }

    /// <summary>
    /// The CRC check gates everything, including the confirmation, so a corrupted value is never
    /// confirmed and the sender resends it. The per-sender remote buffer then stops resends from
    /// being applied twice. Damage credit goes to the source unit only when a source view id is
    /// given, the view exists here, and placeHit is not "N".
    /// </summary>
    [PunRPC]
    void _SendDamage(int dmg, int CRC, int woundType, int skillsDisabled, int userIDWhoSendDamage, int rpcNum, string placeHit, int srcViewID, int additionalBarID)
    {
        if (Input.GetKey(KeyCode.LeftAlt)) //debug disable receive messages
        {
            return;
        }
        if (Crc32.CountCrc(dmg) == CRC)
        {
            RemoteDamageBuffer rmBuffer = GetRemoteDamageBuffer(userIDWhoSendDamage);
            photonView.RPC("_ConfirmReceiveDamage", PhotonTargets.Others, Query.instance.CurrentUser.id, userIDWhoSendDamage, rpcNum);
            if (!rmBuffer.AddRPCNum(rpcNum))
            {
                return;
            }
            // A negative skillsDisabled is checked before the extra-bar id here. A bar whose HP
            // reaches exactly zero is removed after the hit.
            if (skillsDisabled < 0)
            {
                ut.ApplyDamage(dmg, placeHit, false);
            }
            else
            {
                if (additionalBarID > 0)
                {
                    UnitAttribute additionalHPBar = ut.additionalBars.Find(o => o.id == additionalBarID);
                    if (additionalHPBar != null)
                    {
                        ut.ApplyDamageToAdditionalBar(additionalHPBar, dmg, placeHit);
                        if (additionalHPBar.HP == 0f)
                        {
                            ut.DestroyAdditionalHealthBar(additionalHPBar);
                        }
                    }
                }
                else
                {
                    // Credit is measured as the actual HP drop, so it reflects whatever
                    // ApplyDamage reduced or capped. For example, 500 HP before and 380 after
                    // credits 120 to the source.
                    float hpBeforeDamage = ut.HPAttribute.HP;
                    ut.ApplyDamage(dmg, placeHit);
                    float inflictedDamage = hpBeforeDamage - ut.HPAttribute.HP;
                    if (srcViewID > 0)
                    {
                        PhotonView srcPV = PhotonView.Find(srcViewID);
                        if (srcPV != null)
                        {
                            var srcUT = srcPV.GetComponent<UnitTower>();
                            if (srcUT != null && placeHit != "N")
                            {
                                srcUT.AddResultDamageMade((int)inflictedDamage, placeHit);
                            }
                        }
                    }
                }
            }         
            // A zero wound code applies no wound. Otherwise the wound is applied after the damage,
            // with the sender's skillsDisabled value.
            if (woundType != 0)
            {
                ut.ApplyWound((Tanks.WoundType)woundType, skillsDisabled);
            }
        }
    }

    /// <summary>
    /// The confirmation reaches every client. Only the client that originally sent that damage
    /// number records it, which it knows because its buffer's user id matches.
    /// </summary>
    [PunRPC]
    void _ConfirmReceiveDamage(int userIDWhoConfirmDamage, int userIDWhoSendDamage, int rpcNum)
    {
        if (currentDamageBuffer.userID == userIDWhoSendDamage)
        {
            currentDamageBuffer.SaveConfirm(userIDWhoConfirmDamage, rpcNum);
        }
    }

    /// <summary>
    /// Confirmations are recorded by the owner, by a client handling a disconnected user's unit, or
    /// for base destroyers.
    /// </summary>
    [PunRPC]
    void _ConfirmReceiveAttack(int userIDWhoConfirmDamage, int rpcNum)
    {
        if (photonView.isMine || ut.tv.disconnectedUserUnit || ut.type == _TowerType.BaseDestroyer)
        {
            attackBuffer.SaveConfirm(userIDWhoConfirmDamage, rpcNum);
        }
    }

    /// <summary>
    /// True once both outgoing lists are empty, that is, once SaveConfirm has removed every item
    /// after full confirmation.
    /// </summary>
    public bool AllDamageAndAttackDelivered()
    {
        bool allAttacks = attackBuffer.rpc.Count == 0;
        bool allDamages = currentDamageBuffer.rpc.Count == 0;

        return allAttacks && allDamages;
    }

    /// <summary>
    /// Runs while in a room and while the unit is alive, or for up to 200 seconds of Photon time
    /// after its death so late resends can still finish. Each pass resends every unconfirmed item
    /// older than one second, then waits a second. Resends reuse the original rpcNum, so receivers
    /// confirm again without reapplying.
    /// </summary>
    IEnumerator CheckDeliveryDamageAndAttack()
    {
	    while (PhotonNetwork.room != null &&
	           (!ut.IsDead() || (ut.IsDead() && PhotonNetwork.time < ut.timeOfDeath + 200)))
	    {
		    if (attackBuffer.rpc.Count > 0)
		    {
			    for (int i = 0; i < attackBuffer.rpc.Count; i++)
			    {
				    AttackBuffer.RPCItem rpc = attackBuffer.rpc[i];
				    // rpcTime is never refreshed, so once an item is older than one second it is
				    // resent on every pass until SaveConfirm removes it.
				    if (PhotonNetwork.time > rpc.rpcTime + 1 && !rpc.allOthersPlayersReceiveRPC)
				    {
					    Debug.Log("not all players receive attack, send again N=" + rpc.rpcNum + "/" + ut.name + "/" +
					              ut.userID);
					    photonView.RPC("_SendAttack", PhotonTargets.Others, rpc.photonViewID, rpc.endPoint,
						    rpc.shellIndex, rpc.rpcNum, rpc.special);
				    }
			    }
		    }
		    if (currentDamageBuffer.rpc.Count > 0)
		    {
			    for (int i = 0; i < currentDamageBuffer.rpc.Count; i++)
			    {
				    DamageBuffer.RPCItem rpc = currentDamageBuffer.rpc[i];
				    if (PhotonNetwork.time > rpc.rpcTime + 1 && !rpc.allOthersPlayersReceiveRPC)
				    {
					    Debug.Log("not all players receive damage, send again N=" + rpc.rpcNum);
					    photonView.RPC("_SendDamage", PhotonTargets.Others, rpc.damage, Crc32.CountCrc(rpc.damage),
						    rpc.woundType, rpc.skillsDisabled, currentDamageBuffer.userID, rpc.rpcNum, rpc.placeHit,
						    rpc.srcViewID, rpc.additionalBarID);
				    }
			    }
		    }
		    yield return new WaitForSeconds(1);
	    }
    }

    /// <summary>
    /// Sends only the code and the local user id. Each calling coroutine clears the matching
    /// confirm slot before its loop.
    /// </summary>
    void SendPack(VehicleNetwork.PackConfirm method)
    {
        photonView.RPC("_SendPack", PhotonTargets.Others, (byte)method, Query.instance.CurrentUser.id);
    }

    /// <summary>
    /// Handles the respawn, death and airplane codes; all other codes are simply confirmed. The
    /// guards make repeated packets harmless: StartRespawn runs only while the flag is false, and
    /// EndRespawn only while it is true. EndRespawn resets correctPlayerPos to the current position
    /// so Update does not pull the unit back to where it was before the respawn. The confirmation
    /// is sent even when a guard skips the handler, so the sender's loop can end.
    /// </summary>
    [PunRPC]
    void _SendPack(byte code, int whoSend)
    {
        switch ((VehicleNetwork.PackConfirm) code)
        {
            case VehicleNetwork.PackConfirm.StartRespawn:
                if (!ut.networkRespawnStarted)
                {
                    ut.networkRespawnStarted = true;
                    ut.RespawnUnit();
                }
                break;
            case PackConfirm.EndRespawn:
                if (ut.networkRespawnStarted)
                {
                    correctPlayerPos = ut.thisT.position;
                    ut.networkRespawnStarted = false;
                }
                break;
            case PackConfirm.Dead:
                if (!ut.IsDead())
                {
                    ut.ApplyDead();
                }
                break;
            case PackConfirm.DeactivateAirPlane:
                if (!ut.IsDead())
                {
                    ut.DeactivateAirPlane();
                }
                break;
        }
        SendConfirmReceivePack((VehicleNetwork.PackConfirm) code, whoSend);
    }

    /// <summary>
    /// Broadcast to all other clients; the receiving handler filters for the original sender.
    /// </summary>
    private void SendConfirmReceivePack(VehicleNetwork.PackConfirm method, int whoSend)
    {
        photonView.RPC("_SendConfirmReceivePack", PhotonTargets.Others, (byte)method, Query.instance.CurrentUser.id, whoSend);
    }

    /// <summary>
    /// Every client receives this, but only the one whose user id equals whoSend records it. Codes
    /// outside the enum range are logged instead of indexing packsBuf.
    /// </summary>
    [PunRPC]
    void _SendConfirmReceivePack(byte code, int userIDWhoConfirm, int whoSend)
    {
        if (Query.instance.CurrentUser.id != whoSend)
        {
            return;
        }
        if (code >= 0 && code < networkPacksBufCount)
        {
            packsBuf[code].SaveConfirm(userIDWhoConfirm);
        }
        else
        {
            Debug.LogError("error pack code limit: " + code + " of [0;" + (networkPacksBufCount - 1) + "]");
        }
    }

    /// <summary>
    /// Setting networkRespawnStarted first stops serialization and interpolation for this unit
    /// until the handshake completes.
    /// </summary>
    public void SendRespawn()
    {
        if (Tanks.Heap.GameMode == Tanks._GameMode.Multi)
        {
            ut.networkRespawnStarted = true;
            StartCoroutine(Respawn());
        }
    }

    /// <summary>
    /// A two-phase handshake. StartRespawn is resent every 0.5 s until everyone confirms or
    /// NeedWaitAnswer returns false, and only then does EndRespawn start, so receivers see start
    /// before end. Clearing the flag at the end re-enables Update and OnPhotonSerializeView for the
    /// unit.
    /// </summary>
    IEnumerator Respawn()
    {
        PhotonHelper.PackConfirmBuffer respawnStart = packsBuf[(byte)VehicleNetwork.PackConfirm.StartRespawn];
        PhotonHelper.PackConfirmBuffer respawnEnd = packsBuf[(byte)VehicleNetwork.PackConfirm.EndRespawn];
        respawnStart.Clear();
        respawnEnd.Clear();
        Debug.Log("wait for confirm StartRespawn");
        while (!respawnStart.receivedByAll && PhotonHelper.NeedWaitAnswer())
        {
            SendPack(VehicleNetwork.PackConfirm.StartRespawn);
            yield return new WaitForSeconds(0.5f);
        }
        Debug.Log("StartRespawn confirmed by all");
        Debug.Log("wait for confirm EndRespawn");
        while (!respawnEnd.receivedByAll && PhotonHelper.NeedWaitAnswer())
        {
            SendPack(VehicleNetwork.PackConfirm.EndRespawn);
            yield return new WaitForSeconds(0.5f);
        }
        ut.networkRespawnStarted = false;
        Debug.Log("EndRespawn confirmed by all");
    }

    /// <summary>
    /// Linear lookup by sender. The first damage from a new sender creates and stores an empty
    /// buffer for that sender.
    /// </summary>
    RemoteDamageBuffer GetRemoteDamageBuffer(int userID)
    {
        RemoteDamageBuffer buffer = null;
        for (int i = 0; i < remoteDamageBuffer.Count; i++)
        {
            if (remoteDamageBuffer[i].userID == userID)
            {
                buffer = remoteDamageBuffer[i];
                break;
            }
        }
        if (buffer == null)
        {
            buffer = new RemoteDamageBuffer(userID);
            remoteDamageBuffer.Add(buffer);
        }
        return buffer;
    }

    /// <summary>
    /// When a user rejoins, their stored numbers are forgotten. Their messages, counted again from
    /// 0 by a fresh DamageBuffer or AttackBuffer, are then applied instead of being taken as
    /// duplicates. Attack numbers are cleared only when this unit belongs to that user.
    /// </summary>
    public void ClearAttackAndDamageBuffersOfAgainConnectedUser(int userID)
    {
        if (ut.userID == userID)
        {
            remoteAttackBuffer.Clear();
        }
        foreach (RemoteDamageBuffer damageBuffer in remoteDamageBuffer)
        {
            if (damageBuffer.userID == userID)
            {
                damageBuffer.rpc.Clear();
            }
        }
    }

    /// <summary>
    /// Unpacks photonView.instantiationData by unit type, with a positional layout that must match
    /// the array the creator sent. For buildings, slot 0 is the military-base flag, slot 1 the
    /// trigger id, slot 2 reloading, slot 3 the HP step and slot 4 the side. For base destroyers,
    /// slot 0 is the side. Tanks are decoded by BuildManager.ObjectToTankParams. The tank and
    /// power-up branch runs for remote copies, and for this player's own units only when replaying
    /// after a reconnect.
    /// </summary>
    public void OnPhotonInstantiate(PhotonMessageInfo info)
    {
        ut.runtimeInstatiated = true;
        if (ut.type == _TowerType.Building)
        {
            if (photonView.instantiationData == null)
            {
                return;
            }
            object[] instanceData = photonView.instantiationData;
            // These are unboxing casts, so the creator must box exactly these types (float, int,
            // bool) or the cast throws InvalidCastException.
            bool militaryBase = (bool) instanceData[0];
            Debug.Log("OnPhotonInstantiate is military base: " + militaryBase);
            if (militaryBase)
            {
                float trriggerId = (float) instanceData[1];
                float reloading = (float) instanceData[2];
                int hpStep = (int) instanceData[3];
                Tanks._PlayerSide side = (Tanks._PlayerSide) (int) instanceData[4];
                TriggerMilitaryBase tManager = new TriggerMilitaryBase(ut, trriggerId, reloading, hpStep, side);
                RTMModel.militaryBases.Add(tManager);
                tManager.ApplyBaseParams();
            }
            else
            {
                float trriggerId = (float)instanceData[1];
            }
            // A reconnecting player who joins before the game has ended asks the master client for
            // the building's current state.
            if (Tanks.Heap.reconnectedPlay && RTMModel.gameEndStatus == Tanks._RTMGameEndStatus.none)
            {
                photonView.RPC("_GiveMyStats", PhotonTargets.MasterClient, Query.instance.CurrentUser.id);
            }
        }
        else if (ut.type == _TowerType.BaseDestroyer)
        {
            if (photonView.instantiationData == null)
            {
                return;
            }
            object[] instanceData = photonView.instantiationData;
            Tanks._PlayerSide side = (Tanks._PlayerSide) (int) instanceData[0];
            ut.side = side;
        }
        else if (!photonView.isMine || (Tanks.Heap.reconnectedPlay && photonView.isMine))
        {
            if (photonView.instantiationData == null)
            {
                return;
            }
            if (ut.type == _TowerType.AirPlane || ut.type == _TowerType.ArtilleryGun)
            {
                // Unparenting the shadow keeps its world placement but stops it from following the
                // unit's transform.
                if(ut.shadow != null) ut.shadow.transform.parent = null;
                object[] instanceData = photonView.instantiationData;
                int shellID = (int) instanceData[0];
                int shellNum = (int) instanceData[1];
                int airPlaneRange = (int) instanceData[2];
                Tanks.PowerUpType powerUPtype = (Tanks.PowerUpType) (int) instanceData[3];
                Tanks._PlayerSide side = (Tanks._PlayerSide) (int) instanceData[4];
                Vector3 spawnPosition = (Vector3) instanceData[5];
                int userID = (int) instanceData[6];
                float powerUpRadius = (float) instanceData[7];
                float powerUpWorkingTime = (float) instanceData[8];
                float powerUpWorkingTimeSync = powerUpWorkingTime;
                // When the instantiation carries this player's user id, the view's owner is set
                // back to the local Photon player.
                if (userID == Query.instance.CurrentUser.id)
                {
                    photonView.ownerId = PhotonNetwork.player.ID;
                }
                ut.side = side;
                ut.userID = userID;
                ut.spawnPosition = spawnPosition;
                ut.powerUPtype = powerUPtype;
                ut.powerUpRadius = powerUpRadius;
                ut.powerUpWorkingTime = powerUpWorkingTime;
                Animation anim = ut.GetComponentInChildren<Animation>();
                if (anim != null)
                {
                    anim.Play("Fly");
                }

                Tanks.ShellShop shell = Query.instance.GetShellShop(shellID);
               Tanks.HangarUnit hangarUnit = new Tanks.HangarUnit();
                hangarUnit.shell_type = shell;
                hangarUnit.shell_num = shellNum;
                ut.upgradeStat[0].ShellsCount = shellNum;
                ut.hangarUnit = hangarUnit;
                ut.baseStat.range = airPlaneRange;
                BuildManager.ApplyShellStats(ut, hangarUnit.shell_type, 0);
                ut.Init();
                ut.tv.Init();
                // After a reconnect the power-up is not started fresh; the client waits for the
                // master's snapshot in _SendAirPlaneStats instead.
                if (Tanks.Heap.reconnectedPlay)
                {
                    waitForReceiveStatsOnConnect = true;
                    photonView.RPC("_GiveMyStats", PhotonTargets.MasterClient, Query.instance.CurrentUser.id);
                }
                else
                {
                    // Each power-up starts its own attack: Airstrike uses zero arguments,
                    // Exploring uses the spawn point, working time and radius, and Artillery
                    // passes 2f as its last argument. MineField starts nothing here.
                    switch (powerUPtype)
                    {
                        case Tanks.PowerUpType.Airstrike:
                            ut.BombAttack(Vector3.zero, 0, 0);
                            break;
                        case Tanks.PowerUpType.Exploring:
                            ut.BombAttack(spawnPosition, powerUpWorkingTimeSync, powerUpRadius);
                            break;
                        case Tanks.PowerUpType.Artillery:
                            ut.ArtilleryStrike(spawnPosition, powerUpRadius, powerUpWorkingTimeSync, 2f);
                            break;
                        case Tanks.PowerUpType.MineField:
                            break;
                    }
                }
            }
            else
            {
                Debug.Log("OnPhotonInstantiate from player:" + info.sender.name);
                // Remote tank branch: the battle result entry is set up first, then the unit's
                // stats are copied from netParams.
                NetworkTankParams netParams = BuildManager.ObjectToTankParams(photonView.instantiationData);
                Tanks.UserBattleResult playerResult = null;
                // Finds this user's battle result, or adds a placeholder named "Enemy" whose name,
                // id and side are overwritten just below. A negative user id marks the player as a
                // bot.
                foreach (Tanks.UserBattleResult result in NetworkMenu.BattleResults)
                {
                    if (result.user.ID == netParams.userID)
                    {
                        playerResult = result;
                        break;
                    }
                }
                if (playerResult == null)
                {
                    playerResult = new Tanks.UserBattleResult("Enemy", true);
                    NetworkMenu.BattleResults.Add(playerResult);
                }
                if (playerResult != null)
                {
                    Debug.Log(netParams.userName + " " + netParams.userID);
                    playerResult.user.Name = netParams.userName;
                    playerResult.user.ID = netParams.userID;
                    playerResult.user.Side = netParams.side;
                    if (playerResult.user.ID < 0)
                    {
                        playerResult.user.IsBot = true;
                    }
                    Tanks.UnitBattleResult unit = new Tanks.UnitBattleResult(netParams.unitname, netParams.hangarID, netParams.HP, netParams.maxHP,
                        netParams.shell_num, netParams.extra_shell_num, 0, 0, 0, 0, 0, 0, 0, 0d, netParams.type,
                        netParams.defaultUnitID, netParams.jsonStats, netParams.power);
                    // A unit with the same hangar id is replaced in place, so instantiating the
                    // same unit again does not add a second result entry.
                    Tanks.UnitBattleResult existingUnit = playerResult.units.Find(u => u.hangarId == unit.hangarId);
                    if (existingUnit == null)
                    {
                        playerResult.units.Add(unit);
                    }
                    else
                    {
                        playerResult.units[playerResult.units.IndexOf(existingUnit)] = unit;
                    }
                    ut.currentResultUnit = unit;
                }
                if (playerResult.user.IsBot)
                {
                    GetComponent<Tanks.TankVehicle>().multiplayerBot = true;
                }
                // Full HP is set from the max first, then current HP from the sender, so a damaged
                // tank arrives damaged. minDamage is given the same base damage as damage.
                ut.SetFullHP(netParams.maxHP);
                ut.HPAttribute.baseMaxHP = netParams.maxHP;
                ut.HPAttribute.HP = netParams.HP;
                ut.baseStat.turretTurnSpeed = netParams.turret_turn_speed;
                ut.baseStat.aimingTime = netParams.aiming_time;
                ut.baseStat.cooldown = netParams.cooldown;
                ut.baseStat.reloadDuration = netParams.reload_duration;
                ut.baseStat.clipSize = netParams.clipsize;
                ut.baseStat.visibilityR = netParams.visibility_radius;
                ut.baseStat.speed = netParams.speed;
                ut.baseStat.frontArmor = netParams.front_armor;
                ut.baseStat.backArmor = netParams.back_armor;
                ut.baseStat.sideArmor = netParams.side_armor;
                ut.rigidbody.mass = (float) netParams.mass;
                ut.upgradeStat[0].ShellsCount = netParams.shell_num;
                ut.upgradeStat[1].ShellsCount = netParams.extra_shell_num;
                ut.hangarID = netParams.hangarID;
                ut.power = netParams.power;
                ut.side = netParams.side;
                ut.tankType = netParams.type;
                ut.size = netParams.size;
                ut.baseStat.armorKoef = netParams.armorKoeff;
                ut.defaultUnit = GetDefaultUnit(netParams.defaultUnitID);
                ut.userID = netParams.userID;
                ut.baseStat.range = netParams.base_range;
                ut.baseStat.accuracyMin = netParams.min_accuracy;
                ut.baseStat.accuracyMax = netParams.max_accuracy;
                ut.baseStat.damage = netParams.base_damage;
                ut.baseStat.minDamage = netParams.base_damage;
                ut.baseStat.armorPiercing = netParams.base_piercing;
                // An empty crew is used when the result carries none, so later crew-stat code
                // always has an object.
                Tanks.UserCrew cr = ut.currentResultUnit.GetCrewFromJSON();
                ut.crew = cr == null ? new Tanks.UserCrew() : cr;

                // For this player's own unit after a reconnect, ownership and abilities are
                // restored from local hangar data, using crew skill slot 2 as the active ability
                // and slot 5 as the auto ability. Copies owned by other players leave these fields
                // unset.
                if (netParams.userID == Query.instance.CurrentUser.id)
                {
                    photonView.ownerId = PhotonNetwork.player.ID;
                    Tanks.HangarUnit hangarUnit = Query.instance.GetHangarUnitByID(netParams.hangarID);
                    ut.activeAbilityNew = hangarUnit == null || hangarUnit.crew == null ? null : Query.instance.GetSkill(hangarUnit.crew.skillId2, hangarUnit.crew.skilllvl2);
                    ut.autoAbilityNew = hangarUnit == null || hangarUnit.crew == null ? null :  Query.instance.GetSkill(hangarUnit.crew.skillId5, hangarUnit.crew.skilllvl5);
                    ut.hangarUnit = hangarUnit;
                }

                Tanks.ShellShop shell = Query.instance.GetShellShop(netParams.shellID);
                Tanks.ShellShop extShell = Query.instance.GetShellShop(netParams.extraShellID);
                // A shell id that does not resolve leaves that ammunition slot's stats untouched.
                if (shell != null)
                {
                    BuildManager.ApplyShellStats(ut, shell, 0);
                }
                if (extShell != null)
                {
                    BuildManager.ApplyShellStats(ut, extShell, 1);
                }
                // Init runs after all stats and shells are in place, and crew stats are applied on
                // top of the initialized values.
                ut.Init();
                ut.tv.Init();
                ut.ApplyCrewStats();
                netParams = null;
                // The unit is started at once, but Update keeps it still until _SendStats clears
                // waitForReceiveStatsOnConnect.
                if (Tanks.Heap.reconnectedPlay)
                {
                    waitForReceiveStatsOnConnect = true;
                    photonView.RPC("_GiveMyStats", PhotonTargets.MasterClient, Query.instance.CurrentUser.id);
                    ut.Run();
                }
            }
        }
    }

    /// <summary>
    /// Debug helper that logs each instantiation slot with its index; null slots are skipped but
    /// still counted.
    /// </summary>
    public void ShowInstantiationData()
    {
        if (Tanks.Heap.GameMode == Tanks._GameMode.Multi)
        {
            var instanceData = photonView.instantiationData;
            int i = 0;
            foreach (var currentData in instanceData)
            {
                if (currentData != null)
                {
                    Debug.Log(i + " = " + currentData);
                }
                i++;
            }
        }
    }

    /// <summary>
    /// Linear search of the shop tanks; returns null when no id matches.
    /// </summary>
    Tanks.DefaultUnit GetDefaultUnit(int id)
    {
        for (int i = 0; i < Query.instance.shopTanks.Length; i++)
        {
            if (Query.instance.shopTanks[i].id == id)
            {
                return Query.instance.shopTanks[i];
            }
        }
        return null;
    }

    /// <summary>
    /// Builds a flat comma list of "type,skillsDisabled" pairs for wounds flagged as new. For
    /// example, new wounds (3, 1) and (5, 0) give "3,1,5,0"; no new wounds give an empty string.
    /// _SendStats reads it back two items at a time.
    /// </summary>
    public string GetNewWounds()
    {
        string newWounds = string.Empty;
        int iter = 0;
        foreach (Tanks.BattleWound wound in ut.crew.wounds)
        {
            if (wound.isNewWound)
            {
                newWounds += (iter++ == 0 ? string.Empty : ",") + (int)wound.type + "," + wound.skillsDisabled;
            }
        }
        return newWounds;
    }

    /// <summary>
    /// Sends only when HP, either shell count, inflicted damage or miss count differs from the
    /// saved result. SaveCurrentStatsToResult updates that saved copy, so the next call compares
    /// against what was just sent. These packs are neither confirmed nor resent.
    /// </summary>
    public void SendResultUnitSimple()
    {
        Tanks.UnitBattleResult resultUnit = ut.currentResultUnit;
        if (resultUnit == null) return;
        bool condition = ut.HPAttribute.HP != resultUnit.HP || ut.upgradeStat[0].ShellsCount != resultUnit.shell_num || ut.upgradeStat[1].ShellsCount != resultUnit.extra_shell_num || ut.inflictedDamage != resultUnit.inflictedDamage || ut.missCount != resultUnit.missCount;
        if (condition)
        {
            //duplicate toString gen
            if (PhotonNetwork.connected && PhotonNetwork.room != null)
            {
                ut.SaveCurrentStatsToResult();
                ut.currentResultUnit.damagedTanksStr = ut.currentResultUnit.DamagedTanksToString();
                SendResultUnit1((byte)PackConfirm.SimpleResultUnit, ut.currentResultUnit);
                NetworkInterface.Instance.lastResultSendedTime = Time.time;
            }
        }
    }

    /// <summary>
    /// Snapshots the final stats, then resends them each second from FinalResult. exchangedResult
    /// is set once the loop ends, whether all players confirmed or NeedWaitAnswer returned false.
    /// </summary>
    public void SendResultUnitFinal()
    {
        ut.SaveCurrentStatsToResult();
        ut.currentResultUnit.damagedTanksStr = ut.currentResultUnit.DamagedTanksToString();
        StartCoroutine(FinalResult(ut.currentResultUnit));
    }

    IEnumerator FinalResult(Tanks.UnitBattleResult unitR)
    {
        PhotonHelper.PackConfirmBuffer unitResult = packsBuf[(byte)VehicleNetwork.PackConfirm.FinalResultUnit];
        unitResult.Clear();
        while (!unitResult.receivedByAll && PhotonHelper.NeedWaitAnswer())
        {
            SendResultUnit1((byte) PackConfirm.FinalResultUnit, unitR);
            yield return new WaitForSeconds(1f);
        }
        unitR.exchangedResult = true;
    }

    /// <summary>
    /// The arguments are positional and must match _SendResultUnit1's parameters. Several counters
    /// are cast to byte and wrap above 255; for example, 300 arrives as 44.
    /// </summary>
    public void SendResultUnit1(byte code, Tanks.UnitBattleResult unitR)
    {
        if (!Tanks.Heap.isMultiAndNeedSend())
        {
            return;
        }
        photonView.RPC("_SendResultUnit1", PhotonTargets.Others, Query.instance.CurrentUser.id, code, unitR.HP, unitR.shell_num, unitR.extra_shell_num,
            unitR.exp, unitR.inflictedDamage, (byte) unitR.destroyedUnits, unitR.hitCount, unitR.missCount, unitR.battleWounds,
            (byte)unitR.noPiercingTaken, unitR.totalDistance, (byte)unitR.rearHitsGiven, (byte)unitR.maxHitDistance,
            (byte)unitR.hitsWhileMoving, unitR.damagedTanksStr);
    }

    /// <summary>
    /// A simple pack overwrites the stored result only while NetworkMenu.startExchangeResults is
    /// false, and it is not confirmed. A final pack is stored whenever a result exists and is
    /// always confirmed to its sender, which ends that sender's FinalResult loop.
    /// </summary>
    [PunRPC]
    void _SendResultUnit1(int whoSend, byte code, int HP, int shell_num, int e_shell_num, int exp, int inflictedDamage, byte destroyedUnits,
        int hitCount, int missCount, string battleWounds, byte noPiercingTaken, float totalDistance, byte rearHitsGiven,
        byte maxHitDistance, byte hitsWhileMoving, string damagedTanksStr)
    {
        Tanks.UnitBattleResult unitResult = ut.currentResultUnit;
        PackConfirm receivedPack = (PackConfirm) code;
        bool needSave = false;
        if (receivedPack == PackConfirm.SimpleResultUnit)
        {
            if (unitResult != null && !NetworkMenu.startExchangeResults)
            {
                needSave = true; 
            }
            NetworkInterface.Instance.lastResultReceivedTime = Time.time;
        }
        else if (receivedPack == PackConfirm.FinalResultUnit)
        {
            if(Tanks.Heap.isDev) Debug.Log("RECEIVE U:" + unitResult.hangarId);
            if (unitResult != null)
            {
                needSave = true;
                unitResult.exchangedResult = true;
            }            
            SendConfirmReceivePack((VehicleNetwork.PackConfirm)code, whoSend);
        }
        if (needSave)
        {
            unitResult.HP = HP;
            unitResult.shell_num = shell_num;
            unitResult.extra_shell_num = e_shell_num;
            unitResult.exp = exp;
            unitResult.inflictedDamage = inflictedDamage;
            unitResult.destroyedUnits = destroyedUnits;
            unitResult.hitCount = hitCount;
            unitResult.missCount = missCount;
            unitResult.battleWounds = battleWounds;
            unitResult.noPiercingTaken = noPiercingTaken;
            unitResult.totalDistance = totalDistance;
            unitResult.rearHitsGiven = rearHitsGiven;
            unitResult.maxHitDistance = maxHitDistance;
            unitResult.hitsWhileMoving = hitsWhileMoving;
            unitResult.damagedTanksStr = damagedTanksStr;
         }
    }

    /// <summary>
    /// Starts the repair handshake; the repair is applied locally only after it succeeds.
    /// </summary>
    public void SendRepair(int HP, Action<bool> callbackActivation, bool showRepairEffect)
    {
        StartCoroutine(Repair(HP, callbackActivation, showRepairEffect));
    }

    /// <summary>
    /// The repair is applied locally only after every other client confirms its copy was alive, and
    /// the callback then gets true. If any client reports RepairDead, the callback gets false and
    /// SendDead makes every client agree the unit is dead. The loop ends only when one of those two
    /// things happens.
    /// </summary>
    IEnumerator Repair(int HP, Action<bool> callbackActivation, bool showRepairEffect)
    {
        PhotonHelper.PackConfirmBuffer repair = packsBuf[(byte)VehicleNetwork.PackConfirm.Repair];
        repair.Clear();
        PhotonHelper.PackConfirmBuffer repairDead = packsBuf[(byte)VehicleNetwork.PackConfirm.RepairDead];
        repairDead.Clear();
        bool sendAgain = true;
        Debug.Log("Start send repair");
        double startSec = PhotonNetwork.time;
        PhotonTargets targets = PhotonTargets.Others;
        while (sendAgain)
        {
            photonView.RPC("_SendRepair", targets, Query.instance.CurrentUser.id, ut.startRepairTime, HP, ut.repairCount);
            targets = PhotonTargets.Others;
            sendAgain = true;
            double nextSendTime = PhotonNetwork.time + 0.5f;
            // Polls every frame for half a second of Photon time. A send at 10.0 is checked until
            // 10.5 and then resent.
            while (PhotonNetwork.time < nextSendTime)
            {
                yield return null;
                if (repair.receivedByAll || repairDead.usersID.Count > 0)
                {
                    sendAgain = false;
                    break;
                }
            }
            if (sendAgain)
            {
                Debug.Log("SEND AGAIN REPAIR N:"+ut.repairCount);
            }
            yield return null;
        }
        if (repair.receivedByAll)
        {
            Debug.Log("all confirmed repair without dead, repair self");
            ut.ApplyRepair(ut.startRepairTime, HP, showRepairEffect);
            if (callbackActivation != null)
            {
                callbackActivation.Invoke(true);
            }
        }
        else
        {
            Debug.Log("your unit dead on one of clients, send all dead");
            if (callbackActivation != null)
            {
                callbackActivation.Invoke(false);
            }
            StartCoroutine(SendDead());
        }
    }

    /// <summary>
    /// A dead copy answers RepairDead and applies nothing. A live copy applies the repair when
    /// repairCount is not below its own, so each resend of the same count applies it again, while
    /// an older count is confirmed without being applied.
    /// </summary>
    [PunRPC]
    void _SendRepair(int whoSend, double startRepairTime, int HP, byte repairCount)
    {

        if (ut.IsDead())
        {
            SendConfirmReceivePack(VehicleNetwork.PackConfirm.RepairDead, whoSend);
        }
        else
        {
            if (repairCount >= ut.repairCount)
            {
                ut.ApplyRepair(startRepairTime, HP, false);
            }
            SendConfirmReceivePack(VehicleNetwork.PackConfirm.Repair, whoSend);
        }
    }
    

    /// <summary>
    /// Resends Dead every 0.5 s until all players confirm; there is no other exit. Receivers call
    /// ApplyDead only if their copy is not already dead.
    /// </summary>
    IEnumerator SendDead()
    {
        PhotonHelper.PackConfirmBuffer dead = packsBuf[(byte)VehicleNetwork.PackConfirm.Dead];
        dead.Clear();
        while(!dead.receivedByAll)
        {
            SendPack(VehicleNetwork.PackConfirm.Dead);
            yield return new WaitForSeconds(0.5f);
        }
    }

    public void SendBuff(BuffStat newBuff, Action<bool> callbackActivation)
    {
        StartCoroutine(Buff(newBuff, callbackActivation));
    }

    /// <summary>
    /// Follows the same confirm-or-dead handshake as Repair. The buff is serialized once before the
    /// loop, and its stats travel as a second string that the receiver rebuilds into recBuff.stats.
    /// The buff is applied to this unit only after everyone confirms.
    /// </summary>
    IEnumerator Buff(BuffStat newBuff, Action<bool> callbackActivation)
    {
        PhotonHelper.PackConfirmBuffer buff = packsBuf[(byte)VehicleNetwork.PackConfirm.Buff];
        buff.Clear();
        PhotonHelper.PackConfirmBuffer buffDead = packsBuf[(byte)VehicleNetwork.PackConfirm.BuffDead];
        buffDead.Clear();
        bool sendAgain = true;
        Debug.Log("Start send buff");
        double startSec = PhotonNetwork.time;
        PhotonTargets targets = PhotonTargets.Others;
        string jsonBuff = JsonHelper.ToJson<BuffStat>(newBuff);
        string jsonBuffStats = newBuff.BuffStatToJson();
        while (sendAgain)
        {
            int buffID = newBuff.buffID + Query.instance.CurrentUser.id * 2;
            photonView.RPC("_SendBuff",  targets, Query.instance.CurrentUser.id, jsonBuff, jsonBuffStats);
            targets = PhotonTargets.Others;
            sendAgain = true;
            double nextSendTime = PhotonNetwork.time + 0.5f;
            while (PhotonNetwork.time < nextSendTime)
            {
                yield return null;
                if (buff.receivedByAll || buffDead.usersID.Count > 0)
                {
                    sendAgain = false;
                    break;
                }
            }
            if (sendAgain)
            {
                Debug.Log("SEND AGAIN BUFF");
            }
            yield return null;
        }
        if (buff.receivedByAll)
        {
            Debug.Log("all confirmed buff without dead, buff self");
            ut.CheckShowDebuff(newBuff, newBuff.buffCategory);
            ut.Buff(newBuff, true);
            if (callbackActivation != null)
            {
                callbackActivation.Invoke(true);
            }
        }
        else
        {
            Debug.Log("your unit dead on one of clients, buff cancel, send all dead");
            if (callbackActivation != null)
            {
                callbackActivation.Invoke(false);
            }
            StartCoroutine(SendDead());           
        }     
    }

    /// <summary>
    /// A buff whose buffID is already present is not applied again, so resends do not stack. Live
    /// receivers confirm with Buff either way; dead ones reply BuffDead.
    /// </summary>
    [PunRPC]
    void _SendBuff(int whoSend, string jsonBuff, string jsonBuffStats)
    {
        if (ut.IsDead())
        {
            SendConfirmReceivePack(VehicleNetwork.PackConfirm.BuffDead, whoSend);
        }
        else
        {
            bool alreadybuffed = false;
            BuffStat recBuff = JsonHelper.JsonTo<BuffStat>(jsonBuff);
            recBuff.stats = recBuff.BuffStatToDictionary(jsonBuffStats);
            List<BuffStat> buffs = ut.GetBuffList();
            for (int i = 0; i < buffs.Count; i++)
            {
                if (buffs[i].buffID == recBuff.buffID)
                {
                    alreadybuffed = true;
                }
            }
            if (!alreadybuffed)
            {
                ut.Buff(recBuff, true);
            }
            SendConfirmReceivePack(VehicleNetwork.PackConfirm.Buff, whoSend);
        }
    }

    /// <summary>
    /// Runs on the master client, which reconnecting players target. The requesting user's Photon
    /// player is found by user id, and ownership goes back to that player if the unit is theirs.
    /// Active airplane or artillery power-ups get a repeated snapshot, attack units get a single
    /// _SendStats RPC, and buildings get their HP resent until confirmed.
    /// </summary>
    [PunRPC]
    void _GiveMyStats(int userID)
    {
        PhotonPlayer player = GetPlayerByID(userID);
        if (player != null)
        {
            if (ut.type == _TowerType.AirPlane || ut.type == _TowerType.ArtilleryGun)
            {
                if (ut.powerUPtype == Tanks.PowerUpType.Airstrike || ut.powerUPtype == Tanks.PowerUpType.Exploring || ut.powerUPtype == Tanks.PowerUpType.Artillery)
                {
                    if (ut.userID == userID)
                    {
                        photonView.TransferOwnership(player.ID);
                    }
                    StartCoroutine(SendAirPlaneStats(userID, player, transform.position, transform.rotation, ut.upgradeStat[0].ShellsCount, ut.startDrop, ut.startDropTime));
                }
            }
            if (ut.type == _TowerType.AttackUnit)
            {
                int shellsCount = ut.upgradeStat[0].ShellsCount;
                int extShellsCount = ut.upgradeStat[1].ShellsCount;
                Transform unitTransform = transform;
                Tanks.UnitBattleResult  unitRes = ut.currentResultUnit;
                if (ut.userID == userID)
                {
                    photonView.TransferOwnership(player.ID);
                }
                // The arguments are positional and must match _SendStats. HP and full HP are
                // truncated to int, and several counters are cast to byte.
                photonView.RPC("_SendStats", player, unitTransform.position, unitTransform.rotation, (int)ut.HPAttribute.HP, (int)ut.HPAttribute.fullHP, 
                    shellsCount, extShellsCount, (int)ut.exp, ut.inflictedDamage, ut.destroyedUnits, ut.hitCount, ut.missCount, GetNewWounds(), 
                    BuffListToString(), RemoteDamageBufferToString(), ut.timeOfDeath, (byte)ut.noPiercingTaken, ut.totalDistance, (byte)ut.rearHitsGiven, 
                    (byte)ut.maxHitDistance,  (byte)ut.hitsWhileMoving, unitRes.damagedTanksStr, unitRes.DamageStatsToString(), ut.activeAbilityEndTime, AdditionalBarsToJson());
            }
            if (ut.type == _TowerType.Building)
            {
                StartCoroutine(SendBuildingStats(player));
            }
        }
    }

    /// <summary>
    /// On the master, the flag means the snapshot is not yet acknowledged; _ReceiveAirPlaneStats
    /// clears it. The loop also stops when the room is gone or only one player is left. Afterwards,
    /// if the unit belongs to the rejoined user, the master stops treating it as its own or as a
    /// disconnected user's unit.
    /// </summary>
    IEnumerator SendAirPlaneStats(int userID, PhotonPlayer player, Vector3 pos, Quaternion rot, int shellNum, bool startDrop, double startDropTime)
    {
        waitForReceiveStatsOnConnect = true;
        while (waitForReceiveStatsOnConnect && PhotonNetwork.room != null && PhotonNetwork.room.playerCount > 1 && player != null)
        {
            Debug.Log("send again airplane stats : wait = " + waitForReceiveStatsOnConnect); 
            photonView.RPC("_SendAirPlaneStats", player, pos, rot, shellNum, startDrop, startDropTime);
            yield return new WaitForSeconds(0.5f);
        }
        waitForReceiveStatsOnConnect = false;
        if (player != null && ut.userID == userID)
        {
            ut.isMine = false;
            ut.tv.disconnectedUserUnit = false;
        }
    }

    /// <summary>
    /// Every copy acknowledges to the master on each receipt, but only the first one applied
    /// counts, because the flag is cleared at once. For Exploring after the drop, the remaining
    /// time is the working time minus the elapsed time: 20 s with 7 s elapsed leaves 13 s, and 4 s
    /// or less becomes 0. Artillery is restarted with 0 as its last argument.
    /// </summary>
    [PunRPC]
    void _SendAirPlaneStats(Vector3 pos, Quaternion rot, int shellNum, bool startDrop, double startDropTime)
    {
        photonView.RPC("_ReceiveAirPlaneStats", PhotonTargets.MasterClient, Query.instance.CurrentUser.id);
        if (waitForReceiveStatsOnConnect)
        {
            waitForReceiveStatsOnConnect = false;
            Debug.Log("BATTLE RECONNECT: receive airplane stats (" + ut.powerUPtype + ") =" + pos + "/bomb remains:" +
                      shellNum + "/" + startDrop);
            Transform unitTransform = transform;
            correctPlayerPos = pos;
            correctPlayerRot = rot;
            unitTransform.position = pos;
            unitTransform.rotation = rot;
            ut.upgradeStat[0].ShellsCount = shellNum;
            ut.startDropTime = startDropTime;
            if (ut.powerUPtype == Tanks.PowerUpType.Airstrike)
            {
                ut.BombAttack(Vector3.zero, 0, 0);
                ut.startDrop = startDrop;
            }
            else if (ut.powerUPtype == Tanks.PowerUpType.Exploring)
            {
                float timerItem = ut.powerUpWorkingTime;
                if (startDrop)
                {
                    float timeStamp = (float) (ut.GetTime() - startDropTime);
                    if (timerItem - timeStamp > 4f)
                    {
                        timerItem = timerItem - timeStamp;
                    }
                    else
                    {
                        timerItem = 0;
                    }

                }
                ut.BombAttack(ut.spawnPosition, timerItem, ut.powerUpRadius);
                ut.startDrop = startDrop;
            }
            else if (ut.powerUPtype == Tanks.PowerUpType.Artillery)
            {
                ut.ArtilleryStrike(ut.spawnPosition, ut.powerUpRadius, ut.powerUpWorkingTime,0);
            }
        }
    }

    /// <summary>
    /// Stops the master's SendAirPlaneStats loop and hands control of the rejoined user's unit
    /// back.
    /// </summary>
    [PunRPC]
    void _ReceiveAirPlaneStats(int userID)
    {
        waitForReceiveStatsOnConnect = false;
        if (ut.userID == userID)
        {
            ut.isMine = false;
            ut.tv.disconnectedUserUnit = false;
        }
    }

    /// <summary>
    /// Applied only while waiting, so repeats are ignored. The order is: raw stats, then wounds,
    /// then SaveCurrentStatsToResult, then the result strings, buffs, crew stats and the replaced
    /// remote damage buffer. Death and the extra HP bars are restored last.
    /// </summary>
    [PunRPC]
    void _SendStats(Vector3 pos, Quaternion rot, int HP, int maxHP, int shellNum, int extraShellNum, int exp, int inflictedDamage,
        int destroyedUnits, int hitCount, int missCount, string newWounds, string buffStr, string remoteDamageBufferStr, double timeOfDeath, byte noPiercingTaken,
        float totalDistance, byte rearHitsGiven, byte maxHitDistance, byte hitsWhileMoving, string damagedTanksStr, string damageStatsStr, double activeAbilityEndTime,
        string additionalBarsStr)
    {
        if (waitForReceiveStatsOnConnect)
        {
            if (Tanks.Heap.isDev) Debug.Log("BATTLE RECONNECT: receive units stats =" + pos);
            Transform unitTransform = transform;
            correctPlayerPos = pos;
            correctPlayerRot = rot;
            unitTransform.position = pos;
            unitTransform.rotation = rot;
            ut.upgradeStat[0].ShellsCount = shellNum;
            ut.upgradeStat[1].ShellsCount = extraShellNum;
            ut.HPAttribute.HP = HP;
            ut.HPAttribute.fullHP = maxHP;
            ut.exp = exp;
            ut.inflictedDamage = inflictedDamage;
            ut.destroyedUnits = destroyedUnits;
            ut.hitCount = hitCount;
            ut.missCount = missCount;
            ut.noPiercingTaken = noPiercingTaken;
            ut.totalDistance = totalDistance;
            ut.rearHitsGiven = rearHitsGiven;
            ut.maxHitDistance = maxHitDistance;
            ut.hitsWhileMoving = hitsWhileMoving;
            ut.activeAbilityEndTime = activeAbilityEndTime;
            if (newWounds != string.Empty)
            {
                // The list holds type and skillsDisabled pairs, so it must have an even number of
                // items.
                string[] wounds = newWounds.Split(',');
                if (wounds != null)
                {
                    for(int i = 0; i < wounds.Length; i += 2)
                    {
                        ut.ApplyWound((Tanks.WoundType) Convert.ToInt32(wounds[i]), Convert.ToInt32(wounds[i+1]));
                    }
                }
            }
            ut.SaveCurrentStatsToResult();
            Tanks.UnitBattleResult unitRes = ut.currentResultUnit;
            unitRes.battleWounds = newWounds;
            unitRes.damagedTanksIDs = unitRes.DamagedTanksFromString(damagedTanksStr);
            unitRes.SaveDamageStatsFromString(damageStatsStr);
            if (buffStr != string.Empty)
            {
                List<BuffStat> buff = BuffListFromString(buffStr);
                foreach (BuffStat buffStat in buff)
                {
                    ut.Buff(buffStat, false);
                }
            }
            ut.ApplyCrewStats();
            // Taking the master's remote damage buffer makes damage the master already applied
            // count as duplicates here when it is resent.
            remoteDamageBuffer = RemoteDamageBufferFromString(remoteDamageBufferStr);
            if (Tanks.Heap.isDev) Debug.Log("remote damage buffer:" + RemoteDamageBufferToString());
            if (Tanks.Heap.isDev) Debug.Log("buff list : " + BuffListToString());
            waitForReceiveStatsOnConnect = false;
            // Zero or lower HP restores the dead state: the model's tank is marked dead, the unit
            // is deactivated, and a small crater is spawned for cars and a big one otherwise. The
            // death time is restored only in DeathMatch and Tournament.
            if (HP <= 0)
            {
                Tank tank = RTMModel.GetTankForTower(ut);
                if (tank != null)
                {
                    tank.dead = true;
                }
                ut.SetDead();
                ut.DeactivateUnit();
                if (Tanks.Heap.currentBattleType == Tanks.BattleType.DeathMatch ||
                    Tanks.Heap.currentBattleType == Tanks.BattleType.Tournament)
                {
                    ut.Changed(); //show us timeof death
                    ut.timeOfDeath = timeOfDeath;
                }
                ObjectPoolManager.Spawn(
                    ut.tankType == Tanks.TankType.Car ? Effects.instance.craterSmall : Effects.instance.craterBig,
                    ut.thisT.position, Quaternion.identity);
            }
            else
            {
                ut.HPAttribute.UpdateOverlay();
            }
            List<UnitAttribute> additionalBars = AdditionalBarsFromJson(additionalBarsStr);
            if (additionalBars.Count > 0)
            {
                foreach (UnitAttribute param in additionalBars)
                {
                    ut.AddAdditionalHealthBar((int)param.fullHP, param.endTime, param.id, (int)param.HP);
                }
            }
            ut.Changed(); //to prevent blinking revive bar
            ut.tv.EnableEffects();
        }
    }

    /// <summary>
    /// Maps an app user id to a Photon player through the "#PID" custom property. Every listed
    /// player must carry that property as an int, or the unboxing cast throws. Returns null when no
    /// player matches.
    /// </summary>
    public PhotonPlayer GetPlayerByID(int userID)
    {
        foreach (PhotonPlayer player in PhotonNetwork.playerList)
        {
            int pid = (int)player.customProperties["#PID"];
            if (userID == pid)
            {
                return player;
            }
        }
        return null;
    }
    
    /// <summary>
    /// Format is "userId,rpc,rpc;userId,...", skipping senders with no numbers. For example, user 7
    /// with numbers 0 and 1 and user 9 with 4 gives "7,0,1;9,4".
    /// </summary>
    string RemoteDamageBufferToString()
    {
        string str = string.Empty;
        int bufferCount = 0;
        foreach (RemoteDamageBuffer buffer in remoteDamageBuffer)
        {
            if (buffer.rpc.Count > 0)
            {
                str += bufferCount == 0 ? string.Empty : ";";
                str += buffer.userID;
                foreach (int rpcNum in buffer.rpc)
                {
                    str += "," + rpcNum;
                }
                bufferCount++;
            }
        }
        return str;
    }

    /// <summary>
    /// Inverse of RemoteDamageBufferToString. An empty string gives an empty list.
    /// </summary>
    List<RemoteDamageBuffer> RemoteDamageBufferFromString(string str)
    {
        List<RemoteDamageBuffer> buffers = new List<RemoteDamageBuffer>();
        if (str != string.Empty)
        {
            string[] bufferData = str.Split(new char[] { ';' });
            foreach (string buffer in bufferData)
            {
                string[] items = buffer.Split(new char[] { ',' });
                int userID = Convert.ToInt32(items[0]);
                RemoteDamageBuffer newBufferItem = new RemoteDamageBuffer(userID);
                for (int i = 1; i < items.Length; i++)
                {
                    newBufferItem.rpc.Add(Convert.ToInt32(items[i]));
                }
                buffers.Add(newBufferItem);
            }
        }
        return buffers;
    }

    /// <summary>
    /// Writes a JSON array of the buffs, then "#", then each buff's stats JSON joined by ";" in the
    /// same order. BuffListFromString pairs them by index, so the stats JSON must contain neither
    /// ";" nor "#".
    /// </summary>
    string BuffListToString()
    {
        string str = string.Empty;
        List<BuffStat> buffs = ut.GetBuffList();
        if (buffs.Count > 0)
        {
            string strStats = string.Empty;
            int i = 0;
            foreach(BuffStat buff in buffs)
            {
                strStats += (i++ == 0 ? string.Empty : ";") + buff.BuffStatToJson();
            }
            str = (JsonHelper.ToJson(buffs.ToArray()) + "#" + (strStats));
        }
        return str;
    }

    /// <summary>
    /// Splits the string at "#", then pairs each decoded buff with the stats string at the same
    /// index.
    /// </summary>
    List<BuffStat> BuffListFromString(string str)
    {
        List<BuffStat> buffs = new List<BuffStat>();
        if (str != string.Empty)
        {
            string[] parsed = str.Split('#');
            BuffStat[] recBuffs = JsonHelper.JsonTo<BuffStat[]>(parsed[0]);
            string[] dictBuffs = parsed[1].Split(';');
            for (int i = 0; i < recBuffs.Length; i++)
            {
                recBuffs[i].stats = recBuffs[i].BuffStatToDictionary(dictBuffs[i]);
                buffs.Add(recBuffs[i]);
            }
        }
        return buffs;
    }

    /// <summary>
    /// On the master, pushes the HP of scene-placed buildings to each newly joined player while
    /// reconnect is enabled and the game has not ended. Buildings created at runtime are answered
    /// through _GiveMyStats instead.
    /// </summary>
    public void OnPhotonPlayerConnected(PhotonPlayer player)
    {
        if (Tanks.Heap.menu == Tanks._Menu.Battle && ut.type == _TowerType.Building && !ut.runtimeInstatiated &&
                   PhotonNetwork.isMasterClient)
        {
            if (Tanks.Heap.ENABLE_RECONNECT && RTMModel.gameEndStatus == Tanks._RTMGameEndStatus.none)
            {
                StartCoroutine(SendBuildingStats(player));
            }
        }
        else if (Tanks.Heap.menu == Tanks._Menu.Battle && ut.type == _TowerType.AirPlane && PhotonNetwork.isMasterClient &&
                 Tanks.Heap.ENABLE_RECONNECT)
        {
        }
    }

    /// <summary>
    /// Waits for this one player's confirmation rather than everyone's, resending every 0.5 s while
    /// the room still has other players.
    /// </summary>
    IEnumerator SendBuildingStats(PhotonPlayer player)
    {
        int userID = (int)player.customProperties["#PID"];
        PhotonHelper.PackConfirmBuffer buildingStats = packsBuf[(byte)PackConfirm.BuildingStats];
        buildingStats.Clear();
        Debug.Log("wait for confirm Building Stats " + ut.name);
        while (!buildingStats.usersID.Contains(userID) && PhotonNetwork.room != null && PhotonNetwork.room.playerCount > 1)
        {
            photonView.RPC("_SendBuildingStats", player, Query.instance.CurrentUser.id, (int)ut.HPAttribute.HP);
            yield return new WaitForSeconds(0.5f);
        }
        Debug.Log("Building Stats delivered " + ut.name);
    }

    /// <summary>
    /// Confirms first, even when the local copy is already dead; a dead building ignores the HP. HP
    /// of zero or lower marks the building dead and spawns its ruins with the building's position
    /// and rotation.
    /// </summary>
    [PunRPC]
    void _SendBuildingStats(int whoSend, int HP)
    {
        SendConfirmReceivePack(VehicleNetwork.PackConfirm.BuildingStats, whoSend);
        if (ut.IsDead())
        {
            return;
        }
        ut.HPAttribute.HP = HP;
        if (HP <= 0)
        {
            ut.SetDead();
            if (ut.ruinObject != null)
            {
                GameObject newRuins = (GameObject) Instantiate(ut.ruinObject);
                newRuins.transform.position = new Vector3(transform.position.x, transform.position.y, transform.position.z);
                newRuins.transform.rotation = transform.rotation;
            }
        }
        else
        {
            ut.HPAttribute.UpdateOverlay();
        }
    }

    /// <summary>
    /// Sent to OthersBuffered so players who join later also get it. No confirm loop waits on it,
    /// though receivers still confirm through _SendPack.
    /// </summary>
    public void SendDeactivateAirPlane()
    {
        Debug.Log("SendDeactivateAirPlane "+ut.name);
        photonView.RPC("_SendPack", PhotonTargets.OthersBuffered, (byte)PackConfirm.DeactivateAirPlane, Query.instance.CurrentUser.id);
    }

    /// <summary>
    /// Sent without confirmation; each receiver simply overwrites its copy of the end time.
    /// </summary>
    public void SendAbilityEndTime()
    {
        if (Tanks.Heap.isMultiAndNeedSend())
        {
            photonView.RPC("_SendAbilityEndTime", PhotonTargets.Others, ut.activeAbilityEndTime);
        }
    }

    public void SendAutoAbilityEndTime()
    {
        if (Tanks.Heap.isMultiAndNeedSend())
        {
            photonView.RPC("_SendAutoAbilityEndTime", PhotonTargets.Others, ut.autoAbilityEndTime);
        }
    }
    
    [PunRPC]
    void _SendAbilityEndTime(double time)
    {
        ut.activeAbilityEndTime = time;
    }

    [PunRPC]
    void _SendAutoAbilityEndTime(double time)
    {
        ut.autoAbilityEndTime = time;
    }

    /// <summary>
    /// Starts the ability handshake. The callback decides what to do with the outcome.
    /// </summary>
    public void SendActivateAbility(int skillID, int skillLvl, string otherParamsJson, Action<bool, int, int, string> callbackActivation)
    {
        StartCoroutine(sendActivateAbility(skillID, skillLvl, otherParamsJson, callbackActivation));
    }

    /// <summary>
    /// Uses the same confirm-or-dead handshake as Repair, but nothing is applied here. The callback
    /// gets the outcome in both cases, along with the original skill arguments.
    /// </summary>
    IEnumerator sendActivateAbility(int skillID, int skillLvl, string otherParamsJson, Action<bool, int, int, string> callbackActivation)
    {
        PhotonHelper.PackConfirmBuffer ability = packsBuf[(byte)VehicleNetwork.PackConfirm.ActivateAbility];
        ability.Clear();
        PhotonHelper.PackConfirmBuffer abilityDead = packsBuf[(byte)VehicleNetwork.PackConfirm.ActivateAbilityDead];
        abilityDead.Clear();
        bool sendAgain = true;
        Debug.Log("Start send activateAbility");
        double startSec = PhotonNetwork.time;
        while (sendAgain)
        {
            photonView.RPC("_SendActivateAbility", PhotonTargets.Others, Query.instance.CurrentUser.id, skillID, skillLvl, otherParamsJson);
            sendAgain = true;
            double nextSendTime = PhotonNetwork.time + 0.5f;
            while (PhotonNetwork.time < nextSendTime)
            {
                yield return null;
                if (ability.receivedByAll || abilityDead.usersID.Count > 0)
                {
                    sendAgain = false;
                    break;
                }
            }
            if (sendAgain)
            {
                Debug.Log("SEND AGAIN ACTIVATE ABILITY");
            }
            yield return null;
        }
        if (ability.receivedByAll)
        {
            Debug.Log("all confirmed ABILITY without dead, use ABILITY");
      }
        else
        {
            Debug.Log("your unit dead on one of clients, ABILITY cancel, send all dead");
            StartCoroutine(SendDead());
        }
        if (callbackActivation != null)
        {
            callbackActivation.Invoke(ability.receivedByAll, skillID, skillLvl, otherParamsJson);
        }
    }

    /// <summary>
    /// A live copy confirms before using the ability. A dead copy replies ActivateAbilityDead,
    /// which makes the sender broadcast Dead.
    /// </summary>
    [PunRPC]
    void _SendActivateAbility(int whoSend, int skillID, int skillLvl, string otherParamsJson)
    {
        if (ut.IsDead())
        {
            SendConfirmReceivePack(VehicleNetwork.PackConfirm.ActivateAbilityDead, whoSend);
        }
        else
        {
            SendConfirmReceivePack(VehicleNetwork.PackConfirm.ActivateAbility, whoSend);
            ut.UseRemoteAbilityOrSelfAfterSend(true, skillID, skillLvl, otherParamsJson);
        }
    }

    /// <summary>
    /// Each bar becomes one quoted "id,endTime,fullHP,HP" string. For example, bar 2 ending at
    /// 105.5 with 300 full and 120 HP gives {"addBars":["2,105.5,300,120"]}. endTime uses the
    /// invariant culture so its decimal separator is a dot; fullHP and HP are read back as
    /// integers, so they must format as whole numbers. No bars give an empty string.
    /// </summary>
    public string AdditionalBarsToJson()
    {
        string result = string.Empty;
        if (ut.additionalBars.Count == 0) return result;
        result += "{\"addBars\":[";
        int i = 0;
        foreach (UnitAttribute param in ut.additionalBars)
        {
            result += (i++ <= 0 ? string.Empty : ",") + "\"" + param.id + "," + param.endTime.ToString(System.Globalization.CultureInfo.InvariantCulture) + "," + param.fullHP + "," + param.HP + "\"";
        }
        result += "]}";
        return result;
    }

    /// <summary>
    /// An empty string or a missing "addBars" field gives an empty list.
    /// </summary>
    public List<UnitAttribute> AdditionalBarsFromJson(string str)
    {
        List<UnitAttribute> additionalBars = new List<UnitAttribute>();
        if (str == string.Empty) return additionalBars;
        JSONObject json = new JSONObject(str, false);
        JSONObject objectBarsList = json.GetField("addBars");
        if (objectBarsList != null)
        {
            for (int i = 0; i < objectBarsList.list.Count; i++)
            {
                string[] items = objectBarsList.list[i].str.Split(',');
                UnitAttribute param = new UnitAttribute();
                param.id = Convert.ToInt32(items[0]);
                param.endTime = Convert.ToDouble(items[1], System.Globalization.CultureInfo.InvariantCulture);
                param.fullHP = Convert.ToInt32(items[2]);
                param.HP = Convert.ToInt32(items[3]);
                additionalBars.Add(param);
            }
        }
        return additionalBars;
    }

    /// <summary>
    /// Per-sender list of damage numbers already applied, kept for the whole battle.
    /// </summary>
    public class RemoteDamageBuffer
    {
        public int userID;
        public List<int> rpc = new List<int>();

        public RemoteDamageBuffer(int userID)
        {
            this.userID = userID;
        }

        /// <summary>
        /// Vrati true ak RPC bol pridany
        /// </summary>
        /// <param name="rpcNum"></param>
        /// <returns></returns>
        public bool AddRPCNum(int rpcNum)
        {
            // Returns false for a number already seen, true when it is added.
            if (rpc.Contains(rpcNum))
            {
                return false;
            }
            rpc.Add(rpcNum);
            return true;
        }
    }

    /// <summary>
    /// Sender-side record of outgoing damage messages awaiting confirmation.
    /// </summary>
    public class DamageBuffer
    {
        public int userID;
        public int currentRPCNum;
        public List<RPCItem> rpc = new List<RPCItem>();
        
        public DamageBuffer(int userID)
        {
            this.userID = userID;
            currentRPCNum = 0;
        }
    
        public void AddRPCItem(int rpcNum, int dmg, int woundType, int skillsDisabled, double rpcTime, string placeHit, int srcViewID, int additionalBarID)
        {
            rpc.Add(new RPCItem(rpcNum, dmg, woundType, skillsDisabled, rpcTime, placeHit, srcViewID, additionalBarID));
        }

        /// <summary>
        /// Ignores confirmations for unknown or already-finished items and repeats from the same
        /// user. Once the count of confirmers reaches playerCount - 1 (3 in a four-player room), it
        /// counts how many of them are still listed in the room by "#PID". The item is removed only
        /// if that count also reaches playerCount - 1, so confirmations from players who have left
        /// do not complete it.
        /// </summary>
        public void SaveConfirm(int userIDWhoConfirmDamage, int rpcNum)
        {
            RPCItem item = GetRPCItem(rpcNum);
            if (item == null || item.allOthersPlayersReceiveRPC || item.otherPlayersConfirmID.Contains(userIDWhoConfirmDamage))
            {
                return;
            }
            item.otherPlayersConfirmID.Add(userIDWhoConfirmDamage);
            if (item.otherPlayersConfirmID.Count >= PhotonNetwork.room.playerCount - 1)
            {
                PhotonPlayer[] otherPlayers = PhotonNetwork.playerList as PhotonPlayer[];
                int foundID = 0;
                for (int i = 0; i < otherPlayers.Length; i++)
                {
                     int pid = (int)otherPlayers[i].customProperties["#PID"];
                    if (item.otherPlayersConfirmID.Contains(pid))
                    {
                        foundID++;
                    }
                }
                if (foundID >= PhotonNetwork.room.playerCount - 1)
                {                
                    rpc.Remove(item);
                }
            }
        }

        /// <summary>
        /// Searches from the newest item, where recent numbers are most likely to be.
        /// </summary>
        public RPCItem GetRPCItem(int rpcNum)
        {
            for (int i = rpc.Count - 1; i >= 0; i--)
            {
                if (rpc[i].rpcNum == rpcNum)
                {
                    return rpc[i];
                }
            }
            return null;
        }

        public bool RPCItemExist(int rpcNum)
        {
            for (int i = rpc.Count - 1; i >= 0; i--)
            {
                if (rpc[i].rpcNum == rpcNum)
                {
                    return true;
                }
            }
            return false;
        }

        public class RPCItem
        {
            public int rpcNum;
            public int damage;
            public int woundType;
            public int skillsDisabled;
            public bool allOthersPlayersReceiveRPC;
            public double rpcTime;
            public string placeHit;
            public List<int> otherPlayersConfirmID = new List<int>();
            public int srcViewID;
            public int additionalBarID;

            public RPCItem(int rpcNum, int damage, int woundType, int skillsDisabled, double rpcTime, string placeHit, int srcViewID, int additionalBarID)
            {
                this.rpcNum = rpcNum;
                this.damage = damage;
                this.woundType =  woundType;
                this.skillsDisabled = skillsDisabled;
                this.rpcTime = rpcTime;
                this.placeHit = placeHit;
                this.srcViewID = srcViewID;
                this.additionalBarID = additionalBarID;
            }
        }
    }

    /// <summary>
    /// Numbers its own attacks. AddRPCItem post-increments the counter, so the first attack is 0.
    /// </summary>
    public class AttackBuffer
    {
        private int currentRPCNum;

        public List<RPCItem> rpc = new List<RPCItem>();

        public AttackBuffer()
        {
            currentRPCNum = 0;
        }

        public int AddRPCItem(int photonViewID, Vector3 endPoint, byte shellIndex, int special)
        {
            rpc.Add(new RPCItem(currentRPCNum, photonViewID, endPoint, shellIndex, special));
            return currentRPCNum++;
        }

        /// <summary>
        /// Same completion rule as DamageBuffer.SaveConfirm, but it checks the confirmers against
        /// PhotonNetwork.otherPlayers.
        /// </summary>
        public void SaveConfirm(int userIDWhoConfirmDamage, int rpcNum)
        {
            RPCItem item = GetRPCItem(rpcNum);
            if (item == null || item.allOthersPlayersReceiveRPC || item.otherPlayersConfirmID.Contains(userIDWhoConfirmDamage))
            {
                return;
            }
            item.otherPlayersConfirmID.Add(userIDWhoConfirmDamage);
            if (item.otherPlayersConfirmID.Count >= PhotonNetwork.room.playerCount - 1)
            {
                PhotonPlayer[] otherPlayers = PhotonNetwork.otherPlayers as PhotonPlayer[];
                int foundID = 0;
                for (int i = 0; i < otherPlayers.Length; i++)
                {
                    int pid = (int) otherPlayers[i].customProperties["#PID"];
                    if (item.otherPlayersConfirmID.Contains(pid))
                    {
                        foundID++;
                    }
                }
                if (foundID >= PhotonNetwork.room.playerCount - 1)
                {
                    rpc.Remove(item);
                }
            }
        }

        public RPCItem GetRPCItem(int rpcNum)
        {
            for (int i = rpc.Count - 1; i >= 0; i--)
            {
                if (rpc[i].rpcNum == rpcNum)
                {
                    return rpc[i];
                }
            }
            return null;
        }

        public class RPCItem
        {
            public int rpcNum;
            public int photonViewID;
            public Vector3 endPoint;
            public byte shellIndex;
            public int special;
            public bool allOthersPlayersReceiveRPC;
            public double rpcTime;
            public List<int> otherPlayersConfirmID = new List<int>();

            public RPCItem(int rpcNum, int photonViewID, Vector3 endPoint, byte shellIndex, int special)
            {
                this.rpcNum = rpcNum;
                this.photonViewID = photonViewID;
                this.endPoint = endPoint;
                this.shellIndex = shellIndex;
                this.special = special;
                // Stamped with Photon time at creation; CheckDeliveryDamageAndAttack resends an
                // attack once this is more than one second old.
                rpcTime = PhotonNetwork.time;
            }
        }
    }
}
