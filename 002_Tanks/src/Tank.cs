/*
 * A unit in the battle's lists (RTMModel): its unit component, its vehicle, how it stands to the
 * local player, and the state its panel shows (selected, destroyed). onChanged and onShowHit let
 * the unit's panel follow changes and hits.
 */
using System;
using Tanks;
using UnityEngine;

public class Tank
{
    // A target a computer-driven unit weighs: how likely it is to destroy it, how far it is,
    // whether it aims back, and its priority.
    public struct _Target
    {
        public Transform tgt;
        public float distance;
        public float chanceToDestroy;
        public float priority;
        public bool aimToMe;
    }

    public UnitTower tower;
    public TankVehicle vehicle;
    public Side side;
    public bool selected;
    public bool dead;

    public Action onChanged;
    public Action<bool> onShowHit;

    public Tank(UnitTower tower, TankVehicle vehicle, Side side)
    {
        this.tower = tower;
        this.vehicle = vehicle;
        this.side = side;
    }

    public void Changed()
    {
        if (onChanged != null)
        {
            onChanged();
        }
    }

    public void ShowHit(bool miss)
    {
        if (onShowHit != null)
        {
            onShowHit(miss);
        }
    }
}
