/*
 * Holds one unit's tuning values together with two small effect types, Slow and Dot, each of which
 * can copy itself. The unit's ammunition count and reload flag are reached through properties that
 * raise onChanged on every assignment. Clone builds a new TowerStat and copies a chosen subset of
 * the figures, including its own copies of the cost and income arrays and of the Slow and Dot
 * objects.
 */
using System;
using UnityEngine;
using Object = UnityEngine.Object;

#region SLOW
[Serializable]
public class Slow
{
    /// <summary>
    /// Private and without SerializeField, so Unity does not save it. It is only reached through
    /// GetTimeEnd and SetTimeEnd.
    /// </summary>
    private float timeEnd;
    public float duration = 3f;
    public float slowFactor = 0.5f; //0-1

    public float GetTimeEnd()
    {
        return timeEnd;
    }

    public void SetTimeEnd(float val)
    {
        timeEnd = val;
    }

    /// <summary>
    /// Copies timeEnd as well as the saved settings, so a clone made during an active slow ends at
    /// the same time as the original.
    /// </summary>
    public Slow Clone()
    {
        Slow s = new Slow();
        s.slowFactor = slowFactor;
        s.duration = duration;
        s.timeEnd = timeEnd;
        return s;
    }
}
#endregion SLOW

#region DOT
[Serializable]
public class Dot
{
    public float damage; //per tick
    public float duration;
    public float interval;

    /// <summary>
    /// Makes a field-by-field copy, so changing the clone's values leaves the original unchanged.
    /// </summary>
    public Dot Clone()
    {
        Dot dot = new Dot();
        dot.damage = damage;
        dot.duration = duration;
        dot.interval = interval;
        return dot;
    }
}
#endregion DOT

[Serializable]
public class TowerStat
{

    #region TURRET_GROUND
    public Transform shootObject;
    [HideInInspector]
    public Transform barrelObject;
    public Transform turretObject;
    private Quaternion qv;
    private Quaternion qv1;
    public Transform baseObject;
    [HideInInspector]
    public Animation turretFireAnimationBody;

    [HideInInspector]
    public AnimationClip turretFireAnimation;

    [HideInInspector]
    public Animation baseFireAnimationBody;

    [HideInInspector]
    public AnimationClip baseFireAnimation;
    #endregion TURRET_GROUND
    public _ShellType shellType;
    public string icon;
    public int cost=10;
    public int[] costs = new int[1];
    public float damage=30f; //сила выстрела. Если пробивает броню - наносит урон
    public float minDamage = 20f; //Минимальная сила выстрела, когда снаряд приближается к своему максимальному расстоянию.
    public float cooldown=1f; //перезарядка
    public int clipSize = 5; //размер обоймы
    public float reloadDuration = 1f; //длительность перезарядки обоймы

    public float range=10f;
    //speed - how slowly is tower moving
    public float speed = 2f;
    //aiming time - время прицеливания
    public float aimingTime = 2f;
    public float frontArmor = 100f; //ammount of load shell can hold. If overcome- shell is exploding
    public float sideArmor = 100f;
    public float backArmor = 100f;
    public float armorPiercing = 120f; //способность пробить вражескую броню, если мень нее armor - не наносит урон
    public float accuracyMin = 10f; //in meters from target
    public float accuracyMax = 15f; //in meters from target, accuracy in shooting (dispersion)
    public float koefPiercing = 0.9f; //с какой долей вероятности может пробить, если armor_piercing > armor
    public float visibilityR = 25f;   //радиус видимости юнита (в метрах)
    public float armorKoef= 1f;
  
  
    //visibility - is tower visible for enemies
    public float camouflage=1f;
    public int[] incomes=new int[1];
    public float buildDuration=1f;
    public float scouting;
    public float turretTurnSpeed = 2f;
    public float turnSpeed=90f;//degrees/sec - скорость поворота всего юнита
    public float evasion;
    public Slow slow;
    public Dot dot;
    public float stunDuration;
    public float minRange; //if target is closer - don't kill him
    //AOE damage
    public float aoeRadius;
    public BuffStat buff;
    [HideInInspector]
    public float baseShellArmorPiercing;
    [HideInInspector]
    public float baseShellKoefPiercing;
    [HideInInspector]
    public float baseShellMaxDamage;
    [HideInInspector]
    public float baseShellMinDamage;
    [HideInInspector]
    public float baseShellAoeRadius;
    [HideInInspector]
    public float baseShellRange;

    /// <summary>
    /// Starts at 100 on every new instance, including clones, because Clone does not copy it.
    /// </summary>
    private int shellsCount = 100;
    private bool _canReload = true;

    /// <summary>
    /// Raised by both the ShellsCount and canReload setters on every assignment, even when the new
    /// value equals the old one.
    /// </summary>
    public event Action onChanged;
    public int ShellsCount
    {
        get
        {
            return shellsCount;
        }
        set
        {
            // The field is set before the event fires, so handlers that read ShellsCount see the
            // new value.
            shellsCount = value;
            // The null check skips the call when nothing is subscribed.
            if (onChanged != null)
                onChanged();
        }
    }

    public bool canReload
    {
        get { return _canReload; }
        set
        {
            _canReload = value;
            if (onChanged != null)
                onChanged();
        }
    }
    /// <summary>
    /// Copies only the figures listed below. Every other field keeps the default set by new
    /// TowerStat(), for example minDamage 20 and each armour value 100. Transforms and animations
    /// stay null, and onChanged subscribers are not carried over.
    /// </summary>
    public TowerStat Clone()
    {
        TowerStat towerStat = new TowerStat();

        towerStat.cost = cost;
        // Builds a new array of the same length, so later edits to one unit's costs do not affect
        // the other; for example, {10, 20} becomes a separate {10, 20}.
        towerStat.costs = new int[costs.Length];
        for (int i = 0; i < costs.Length; i++)
        {
            towerStat.costs[i] = costs[i];
        }
        towerStat.damage = damage;
        towerStat.cooldown = cooldown;
        towerStat.clipSize = clipSize;
        towerStat.reloadDuration = reloadDuration;
        towerStat.range = range;
        towerStat.minRange = minRange;
        towerStat.aoeRadius = aoeRadius;
        towerStat.stunDuration = stunDuration;
        // slow and dot must be non-null here, because their own Clone methods are called on them.
        towerStat.slow = slow.Clone();
        towerStat.dot = dot.Clone();
        // Copied element by element in the same way as costs, so each unit has its own income
        // array.
        towerStat.incomes = new int[incomes.Length];
        for (int i = 0; i < incomes.Length; i++)
        {
            towerStat.incomes[i] = incomes[i];
        }
        towerStat.buildDuration = buildDuration;

        return towerStat;
    }
}
