/*
 * Drives a pickup in the scene. It starts hidden behind a trigger collider and appears once
 * Heap.GetTime() reaches the time given to Init. On PickUp it applies its power-up, reports the
 * pickup through its BonusManager.BonusParam and removes itself. In multiplayer only the master
 * client resolves pickups, and NetworkPickUp just applies the effect. The static UsePowerUp
 * dispatches on power-up type and activation to repairs, stat buffs or damage to enemy bases, and
 * the Multi helpers walk the my, enemy and ally tank lists.
 */
using System;
using Tanks;
using UnityEngine;
using System.Collections.Generic;

public class BonusItem : MonoBehaviour
{
    [HideInInspector]
    public Transform thisT;
    [HideInInspector]
    public double activateTime;
    [HideInInspector]
    public BonusState state;
    [HideInInspector]
    public PowerUp pu;
    [HideInInspector]
    private BonusManager.BonusParam bonusParam;
    [HideInInspector]
    public int ID;
    [HideInInspector]
    public string ally;

    public enum BonusState
    {
        WaitActivation,
        Active,
        Disabled,
        PickUpOther
    }

    private void Awake()
    {
        thisT = transform;
        tag = "bonus";
        // Adds the trigger collider that Hide and Show toggle, and Hide runs at once so nothing is
        // visible before activation.
        gameObject.AddComponent<BoxCollider>().isTrigger = true;
        Hide();
    }

    /// <summary>
    /// The bonus item id is converted to a custom id before the power-up lookup, and the state is
    /// reset to WaitActivation so Update starts polling the clock.
    /// </summary>
    public void Init(double t, BonusManager.BonusParam bonusParam, int ID, int bonusPowerUpID)
    {
        activateTime = t;
        int powerUpCustomId = ItemService.Instance.GetItemCustomIdByItemId(bonusPowerUpID);
        this.pu = Query.instance.GetPowerUp(powerUpCustomId);
        this.bonusParam = bonusParam;
        this.ID = ID;
        ally = bonusParam.ally;
        state = BonusState.WaitActivation;
    }

    private void Update()
    {
        // Only a waiting bonus polls the clock, so Update calls Activate at most once per Init.
        if (state != BonusState.WaitActivation) return;
        if (Heap.GetTime() >= activateTime)
        {
            Activate();
        }
    }

    public void Hide()
    {
        collider.enabled = false;
        SetVisible(false);
    }

    public void Show()
    {
        collider.enabled = true;
        SetVisible(true);
    }

    private void SetVisible(bool value)
    {
        // The true argument includes inactive children, so renderers and emitters under disabled
        // objects are switched too.
        var renders = GetComponentsInChildren<Renderer>(true);
        var partEmit = GetComponentsInChildren<ParticleEmitter>(true);
        foreach (Renderer r in renders)
        {
            r.enabled = value;
        }

        foreach (ParticleEmitter e in partEmit)
        {
            e.enabled = value;
        }
    }

    public void Activate()
    {
        // A bonus that was already picked up stays hidden even if its activation time passes
        // later.
        if (state == BonusState.Disabled) return;
        state = BonusState.Active;
        Show();
    }

    public void PickUp(UnitTower ut)
    {
        // Non-master clients ignore the pickup entirely, so state and visibility stay unchanged.
        if (Heap.GameMode == _GameMode.Multi && !PhotonNetwork.isMasterClient) return;
        if (pu != null)
        {
            if (Heap.GameMode == _GameMode.Multi)
            {
                if (ut.userID == Heap.currentResultUser.user.ID)
                {
                    // The local user's own pickup is reported as Disabled and applied here.
                    // Another user's pickup is reported as PickUpOther and is not applied on this
                    // client.
                    bonusParam.SendPickUpBonus(this, ut, BonusState.Disabled);
                    UsePowerUp(ut, pu, (use) =>
                    {
                        if (use)
                            Debug.Log("success use bonus powerUP");
                        else
                            Debug.Log("error use bonus powerUP");
                    });
                }
                else
                {
                    bonusParam.SendPickUpBonus(this, ut, BonusState.PickUpOther);
                    var userResult = Query.instance.GetUserResultByID(ut.userID);
                }
            }
            else
            {
                var userResult = Query.instance.GetUserResultByID(ut.userID);
                UsePowerUp(ut, pu, (use) =>
                {
                    if (use)
                        Debug.Log("success use bonus powerUP");
                    else
                        Debug.Log("error use bonus powerUP");
                });
            }
        }
        // These steps run even when pu is null, so a bonus without a power-up is still consumed.
        state = BonusState.Disabled;
        Hide();
        bonusParam.RemoveBonus(this);
    }

    public void NetworkPickUp(UnitTower ut)
    {
        UsePowerUp(ut, pu, (use) =>
        {
            if (use)
                Debug.Log("success use bonus powerUP");
            else
                Debug.Log("error use bonus powerUP");
        });       
    }

    /// <summary>
    /// ut must be non-null for DamageToBase. callbackActivation is handed only to RepairUnit and
    /// AddPowerUpBuff and is never called in the DamageToBase branch. Types not listed here do
    /// nothing.
    /// </summary>
    public static void UsePowerUp(UnitTower ut, PowerUp powerUp, Action<bool> callbackActivation)
    {
        switch (powerUp.type)
        {
            case PowerUpType.Repair:
                switch (powerUp.activation)
                {
                    case PowerUpActivation.Single:
                        if (ut != null)
                        {
                            bool healBuff = ut.RepairUnit((int)powerUp.maxHP, callbackActivation, true);
                            // A false result from RepairUnit plays the repair sound at the unit.
                            if(healBuff == false)
                                AudioManager.PlaySound(SoundManager.instance.GetPowerUpEffect(PowerUpBuffCategory.Repair), ut.thisT.position);
                        }
                        break;
                    case PowerUpActivation.All:
                        MultiRepair((int)powerUp.maxHP, callbackActivation, ut);
                        break;
                }
                break;
            case PowerUpType.Stats:
                switch (powerUp.activation)
                {
                    case PowerUpActivation.Single:
                        if (ut != null && !ut.IsDead())
                        {
                            ut.AddPowerUpBuff(powerUp, callbackActivation);
                        }
                        break;
                    case PowerUpActivation.All:
                        MultiBuff(powerUp, callbackActivation, ut);
                        break;
                }
                break;
	        case PowerUpType.DamageToBase:
		        var isAll = false;
		        switch (powerUp.activation)
		        {
			        case PowerUpActivation.Single:
				        break;
			        case PowerUpActivation.All:
				        isAll = true;
				        break;
		        }
		        // Every base on a side other than ut's gets the explosion effect, the sound and
		        // minDamageShell damage. The damage is sent over the network in multiplayer and
		        // applied directly otherwise. Single returns after the first such base, while All
		        // continues through the list.
		        foreach (var militaryBase in RTMModel.militaryBases)
		        {
			        if (ut.side != militaryBase.side)
			        {
                        var baseTower = militaryBase.baseObject;
				        var totEffect = ObjectPoolManager.Spawn(Effects.instance.TotalExplosion, baseTower.thisT.position, baseTower.thisT.rotation);
				        var ps = totEffect.GetComponent<ParticleSystem>();

				        // Simulate with restart set resets the pooled particle system before Play,
				        // so a reused effect starts from the beginning.
				        ps.Simulate(0f, true, true);
				        ps.Play(true);

				        AudioManager.PlaySound(SoundManager.instance.GetExplosionEffect(), baseTower.thisT.position);

				        if (Heap.GameMode == _GameMode.Multi)
				        {
					        baseTower.vn.SendDamage((int)powerUp.minDamageShell, WoundType.None, 0, "F", null, 0);
				        }
				        else
				        {
					        baseTower.ApplyDamage((int) powerUp.minDamageShell, "F", true);
				        }

				        ut.ShowBuffEffect(PowerUpBuffCategory.Airstrike);
				        if (!isAll)
					        return;
			        }
		        }
		        break;
        }
    }

    public static void MultiBuff(PowerUp powerUp, Action<bool> callbackActivation, UnitTower src)
    {
        MultiBuffByGroup(powerUp, callbackActivation, src, RTMModel.myTanks);
        MultiBuffByGroup(powerUp, callbackActivation, src, RTMModel.enemyTanks);
        MultiBuffByGroup(powerUp, callbackActivation, src, RTMModel.allyTanks);
    }

    /// <summary>
    /// Buffs only living towers owned by the same userID as src, whichever list they are in.
    /// </summary>
    public static void MultiBuffByGroup(PowerUp powerUp, Action<bool> callbackActivation, UnitTower src, List<Tank> tanks)
    {
        foreach (Tank tank in tanks)
        {
            if (tank.tower == null)
                continue;
            if (tank.tower.IsDead())
                continue;
            if (tank.tower.userID != src.userID)
                continue;
            tank.tower.AddPowerUpBuff(powerUp, callbackActivation);
        }
    }

    public static void MultiRepair(int HP, Action<bool> callbackActivation, UnitTower src)
    {
        MultiRepairByGroup(HP, callbackActivation, src, RTMModel.myTanks);
        MultiRepairByGroup(HP, callbackActivation, src, RTMModel.enemyTanks);
        MultiRepairByGroup(HP, callbackActivation, src, RTMModel.allyTanks);
    }

    /// <summary>
    /// Repairs every present tower owned by src's user, with no dead check, and plays the repair
    /// sound when RepairUnit returns false.
    /// </summary>
    public static void MultiRepairByGroup(int HP, Action<bool> callbackActivation, UnitTower src, List<Tank> tanks)
    {
        foreach (Tank tank in tanks)
        {
            if (tank.tower == null)
                continue;
            if (tank.tower.userID != src.userID)
                continue;
            bool healBuff = tank.tower.RepairUnit(HP, callbackActivation, true);
            if (healBuff == false)
                AudioManager.PlaySound(SoundManager.instance.GetPowerUpEffect(PowerUpBuffCategory.Repair), tank.tower.thisT.position);
        }
    }
}
