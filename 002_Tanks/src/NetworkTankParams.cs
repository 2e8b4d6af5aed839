/*
 * Holds one networked tank's identity, hit points, armour, movement, gun and shell figures, crew
 * skills and prices as plain public fields with no behaviour.
 */
using UnityEngine;

public class NetworkTankParams {
	public int userID;
	public string userName;
	public int hangarID;
	public string unitname;
	public int maxHP;
	/// <summary>
	/// HP is stored beside maxHP, but nothing here keeps it inside that range.
	/// </summary>
	public int HP;
    public float front_armor;
    public float side_armor;
    public float back_armor;
	/// <summary>
	/// The type, side and size fields use enums nested in Tanks.
	/// </summary>
	public Tanks.TankType	type;
	public int				mass;
	public float			speed;
	public float			visibility_radius;
    public int				power;
	public float			cooldown;
	public float			reload_duration;
	public float			aiming_time;
	public int				clipsize;
	public float			turn_speed;
	public float			turret_turn_speed;
	public int				price_cr;
	public int				price_gold;
	public int				shell_num;
	public int				extra_shell_num;
	public Tanks._PlayerSide	side;
	public string			wounds;
	/// <summary>
	/// The four crew skills are doubles, while the other fractional stats are floats.
	/// </summary>
	public double crewManeuver;
	public double crewDetection;
	public double crewAiming;
	public double crewReloading;
	public float armorKoeff;
	public float				min_accuracy;
	public float				max_accuracy;
	public float				base_range;
	public Tanks.TankSize		size;
	public int defaultUnitID;
	public int shellID;
	public int extraShellID;
	public float base_piercing;
    public float base_damage;
	public string jsonStats;
}
