/*
 * A user's vehicle as the server stores it: ids instead of objects (default unit, shells, crew),
 * the points set in each upgrade, and the sharing state of a vehicle lent to or hired from a clan.
 * Query.UnitConvert turns it into the HangarUnit the game plays with.
 */
using System;

namespace Tanks
{
    public class UserUnit
    {
        public int id;
        // Id of the default unit.
        public int unit;
        public int HP;
        // Id of the user crew driving it.
        public int crew;
        public int shell_num;
        public int shell_type;
        public int extra_shell_num;
        public int extra_shell_type;
        public bool autoReload;
        public bool autoRepair;
        // Upgrade points not spent yet.
        public int upgradesAll;
        // Points spent per upgrade, indexed by UpgradeType.
        public int[] upgradesSet;
        public int mask;
        public string name;
        public int zone;
        public int power;
        public int sharingClanUnit;
        public double sharingTime;
        public int sharingUser;
        public int sharingData;
        public int user;
        public int setUpgrades;

        public UserUnit()
        {
            upgradesSet = new int[Enum.GetNames(typeof(UpgradeType)).Length];
        }

        public UserUnit(int id, int unit, int HP, int crew, int shell_num, int shell_type, int extra_shell_num, int extra_shell_type,
            bool autoReload, bool autoRepair, int upgradesAll, int frontArmor, int backArmor, int sideArmor, int maxHP, int speed,
            int turnSpeed, int minAccuracy, int maxAccuracy, int visibilityRadius, int range, int aimingTime, int reloadDuration,
            int piercing, int damage, int mask, string name, int zone, int power, int sharingClanUnit, double sharingTime,
            int sharingUser, int sharingData, int user, int setUpgrades)
            : this()
        {
            this.id = id;
            this.unit = unit;
            this.HP = HP;
            this.crew = crew;
            this.shell_num = shell_num;
            this.shell_type = shell_type;
            this.extra_shell_num = extra_shell_num;
            this.extra_shell_type = extra_shell_type;
            this.autoReload = autoReload;
            this.autoRepair = autoRepair;
            this.upgradesAll = upgradesAll;
            this.upgradesSet[(int)UpgradeType.frontArmor] = frontArmor;
            this.upgradesSet[(int)UpgradeType.backArmor] = backArmor;
            this.upgradesSet[(int)UpgradeType.sideArmor] = sideArmor;
            this.upgradesSet[(int)UpgradeType.maxHP] = maxHP;
            this.upgradesSet[(int)UpgradeType.speed] = speed;
            this.upgradesSet[(int)UpgradeType.turnSpeed] = turnSpeed;
            this.upgradesSet[(int)UpgradeType.minAccuracy] = minAccuracy;
            this.upgradesSet[(int)UpgradeType.maxAccuracy] = maxAccuracy;
            this.upgradesSet[(int)UpgradeType.visibilityRadius] = visibilityRadius;
            this.upgradesSet[(int)UpgradeType.range] = range;
            this.upgradesSet[(int)UpgradeType.aimingTime] = aimingTime;
            this.upgradesSet[(int)UpgradeType.reloadDuration] = reloadDuration;
            this.upgradesSet[(int)UpgradeType.piercing] = piercing;
            this.upgradesSet[(int)UpgradeType.damage] = damage;
            this.mask = mask;
            this.name = name;
            this.zone = zone;
            this.power = power;
            this.sharingClanUnit = sharingClanUnit;
            this.sharingTime = sharingTime;
            this.sharingUser = sharingUser;
            this.sharingData = sharingData;
            this.user = user;
            this.setUpgrades = setUpgrades;
        }
    }
}
