/*
 * Describes a tank model's base stats and shop price. It also works out the figures the UI shows
 * from them. The constructor copies the server's values, casting side and size to enums. The
 * getters then scale raw values by the constants, and the damage and armor-piercing getters
 * combine the tank's values with its default shell from Query.instance. The price in money uses
 * Query.instance.GMCourse.
 */
using UnityEngine;
using System;

namespace Tanks
{
    public class DefaultUnit : IStats
    {
        /// <summary>
        /// GetRange and GetVisibilityRadius multiply the raw values by this constant, and GetSpeed
        /// uses SPEED_MULT. Example: a range of 2 shows as 60.
        /// </summary>
        public const float RANGE_MULT = 30;
        public const float SPEED_MULT = 30;
        public const float ATTACK_KOEF = 50;
        public const float DEFENSE_KOEF = 3;
        public const float HP_KOEF = 28;
        public const float MANEV_KOEF = 2.5f;
        public const float AIMING_KOEF = 1f;
        public const float TURRET_TURN_KOEF = 10;
        public const float RADIUS_KOEF = 0.56f;
        public int id;
        public string name;
        public UnitSide unit_side;
        public int repair;
        public int ammoSize;
        public float turn_speed;
        public float turret_turn_speed;
        public float aiming_time;
        public float cooldown;
        public float reloadDuration;
        public int clipsize;
        public float visiblityRadius;
        public int power;
        public int maxHP;
        public float speed;
        public float mass;
        public int front_armor;
        public int back_armor;
        public int side_armor;
        public int min_accuracy;
        public int max_accuracy;
        public TankType type;
        public TankSize size;
        public int caliber;
        public float koef_reflect_armor;
        public int min_level;
        public float money;
        public float gold;
        public float range;
        public int premium;
        public int tier;
        public float piercing;
        public float damage;
        public int upgradesDefault;
        public int parts;

        public DefaultUnit()
        { }

        public DefaultUnit(int id, string name, int unit_side, int repair, int ammoSize, float turn_speed, float turret_turn_speed,
            float aiming_time, float cooldown, float reloadDuration, int clipsize, float visiblityRadius, int cost, int maxHP, float speed, 
            float mass, int front_armor, int back_armor, int side_armor , int min_accuracy, int max_accuracy, TankType type, int caliber, 
            float koef_reflect_armor, int min_level, float money, float gold, int range, int premium, int size, float piercing, 
            float damage, int upgradesDefault, int parts)
        {
            this.id = id;
            this.name = name;
            this.unit_side = (UnitSide)unit_side;
            this.repair = repair;
            this.ammoSize = ammoSize;
            this.turn_speed = turn_speed;
            this.turret_turn_speed = turret_turn_speed;
            this.aiming_time = aiming_time;
            this.cooldown = cooldown;
            this.reloadDuration = reloadDuration;
            this.clipsize = clipsize;
            this.visiblityRadius = visiblityRadius;
            // The cost argument is stored in power.
            this.power = cost;
            this.maxHP = maxHP;
            this.speed = speed;
            this.mass = mass;
            this.front_armor = front_armor;
            this.back_armor = back_armor;
            this.side_armor = side_armor;
            this.min_accuracy = min_accuracy;
            this.max_accuracy = max_accuracy;
            this.type = type;
            // size and tier both come from the same size argument. As a result, Tier returns the
            // same number that the TankSize cast holds.
            this.size = (TankSize)size;
            this.caliber = caliber;
            this.koef_reflect_armor = koef_reflect_armor;
            this.min_level = min_level;
            this.money = money;
            this.gold = gold;
            this.range = range;
            this.premium = premium;
            this.tier = size;
            this.piercing = piercing;
            this.damage = damage;
            this.upgradesDefault = upgradesDefault;
            this.parts = parts;
        }

        /// <summary>
        /// Only a premium value of 2 counts as elite. Modification exposes the same premium number.
        /// </summary>
        public bool IsElite()
        {
            return premium == 2;
        }

        public int Modification
        {
            get { return premium; }
        }

        public int Tier
        {
            get { return tier; }
        }

        public TankType Class
        {
            get { return type; }
        }

        public string GetTankType(){	
    		return size.GetLabel() + type.GetLabel();
        }
    	
    	public string GetLocaleName() 
    	{ 
    	    return name; 
    	}
    	
        public string GetIcon() 
        { 
            return name + "_icon"; 
        }

        public int GetPriceInMoney()
        {
            // Multiplies gold by GMCourse, adds money and rounds up. Example: a GMCourse of 100,
            // gold 1.5 and money 20 give 170. With a non-integer total such as 170.2, the result
            // rounds up to 171. Convert.ToInt32 throws OverflowException if the total goes beyond
            // the int range.
            return Convert.ToInt32(Math.Ceiling(Query.instance.GMCourse * this.gold + this.money));
        }

        public int GetUnitId() 
        { 
            return this.id; 
        }

    	/// <summary>
    	/// Uses only its arguments, not the tank's accuracy fields. The spread grows with distance,
    	/// and the hit chance is the inverse of the spread's circle area, capped at 100 and floored
    	/// to one decimal. Example: min 10, max 30 and dist 30 give h 20 and ratio 1/11.2. That
    	/// makes a spread of about 1.339 and an area of about 5.635, so p is about 17.746 and the
    	/// result is 17.7. If min and max sum to zero, the float math yields 0.
    	/// </summary>
    	public double GetAccuracy(float dist, float min, float max){
    		var h = (min + max)/2f;
            var ratio = 1f / (h * RADIUS_KOEF);
            var rasspred = ratio * (5 + dist / 3);
            var s = Mathf.PI * (rasspred * rasspred);
            var p = Mathf.Clamp01(1f / s) * 100f;
            // TURRET_TURN_KOEF is 10 here, so multiplying, flooring and dividing by 10 truncates p
            // to one decimal place.
            return Math.Floor(p * TURRET_TURN_KOEF)/10d;
    	}

        /// <summary>
        /// Shots per minute: a full clip's shots over the time to fire it plus reload, with bonus
        /// taken off the reload. Example: clip 3, cooldown 2 and reload 6 give 180 / 12 = 15. A
        /// bonus of 2 raises this to 18.
        /// </summary>
        public float GetRate(float bonus = 0f){
            return (60f*this.clipsize)/(this.clipsize*this.cooldown + (this.reloadDuration-bonus));
        }
        public float GetMinDamage(){
            // Each damage and piercing getter looks up the default shell again on every call. Each
            // one adds a different shell field: mindamage, maxdamage, koef_piercing or
            // armor_piercing.
            ShellShop shell = Query.instance.GetDefaultShell(this);
            return damage + shell.mindamage;
        }
        public float GetMaxDamage(){
            ShellShop shell = Query.instance.GetDefaultShell(this);
            return damage + shell.maxdamage;
        }
        public float GetMinArmorPen(){
            ShellShop shell =  Query.instance.GetDefaultShell(this);
            return this.piercing + shell.koef_piercing;
        }
        public float GetMaxArmorPen (){
            ShellShop shell =  Query.instance.GetDefaultShell(this);
            return this.piercing + shell.armor_piercing;
        }
        public float GetRange(){
            return this.range*RANGE_MULT;
        }
        public float GetVisibilityRadius()
        {
            return this.visiblityRadius*RANGE_MULT;
        }
        public float GetFrontArmor(){
            return this.front_armor;
        }
        public float GetSideArmor(){
            return this.side_armor;
        }
        public float GetBackArmor(){
            return this.back_armor;
        }
        public float GetMaxHP(){
            return (float)this.maxHP;
        }
        public float GetSpeed(){
            return this.speed * SPEED_MULT;
        }
        public float GetMinAccuracy(){
            return (float)this.min_accuracy;
        }
        public float GetMaxAccuracy(){
            return (float)this.max_accuracy;
        }
        public float GetTurnSpeed(){
            return this.turn_speed;
        }
        public float GetCaliber(){
            return (float)this.caliber;
        }
        public float GetAmmoCount(){
            return (float)this.ammoSize;
        }
        public float GetAimingTime(){
            return this.aiming_time;
        }
    }
}
