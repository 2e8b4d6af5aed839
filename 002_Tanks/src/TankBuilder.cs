/*
 * Builds a playable tank from a shared skeleton prefab, a named visual model and a text settings
 * asset. GetTank instantiates the skeleton and moves the model's children under it. It then parses
 * the tank's "_info" text into a TankInfo and copies those values onto the UnitTower, BoxCollider,
 * Rigidbody and TankVehicle components, wiring the shoot point, smoke effects, turret and
 * projectile. Prefabs are looked up in downloadable content first, with Resources as a fallback.
 * The skeleton and smoke prefabs are cached in static fields across calls.
 */
using UnityEngine;
using System;
using System.Globalization;
using Tanks;

public class TankBuilder : ScriptableObject {

    #region constants

    /// <summary>
    /// Suffix added to a tank name to find its settings text asset; for example, "Heavy" is read
    /// from "Heavy_info".
    /// </summary>
    public const string POSTFIX_FOR_TANK_INFO = "_info";

    private const string TANK_SKELETON_PREFAB = "Prefabs/TankSkeleton",
        SHOOT_SMOKE_PREFAB = "Prefabs/ShootSmoke",
        SMOKE_GAS_PREFAB = "Prefabs/SmokeGas",
        RUIN_PATH = "Prefabs/Ruin/",
        SHOOT_OBJECTS_PATH = "ShootObjects/";

    #endregion

    /// <summary>
    /// Lazily loaded prefabs shared by every built tank; null means not loaded yet.
    /// </summary>
    private static GameObject tankSkeletonPrefab, shootSmokePrefab, smokeGasPrefab;

    #region Core logic

    /// <summary>
    /// The view step runs before the data step because the data step finds Origin/Base/Tower,
    /// tShoot and tSmokeGas01 by name under the tank. If neither source yields a skeleton, the
    /// cache stays null and the next call retries the load.
    /// </summary>
    public static GameObject GetTank(string name, Vector3 position) {
        if (tankSkeletonPrefab == null) {
            InitTankSkeleton();
        }

        GameObject tank = (GameObject)Instantiate(tankSkeletonPrefab);
        InitTankView(tank, name);
        InitTankData(tank, name);

        tank.transform.position = position;

        return tank;
    }

    /// <summary>
    /// Reparenting removes a child from the model, so the loop keeps taking index 0 until the model
    /// is empty. Each part is snapped to the tank's origin, and the empty model copy is then
    /// destroyed; a missing model leaves the skeleton's own children as they are.
    /// </summary>
    private static void InitTankView(GameObject tank, string name) {
        GameObject tankView = GetTankView(name);
        if (tankView == null) {
            return;
        }

        while (tankView.transform.childCount > 0) {
            Transform child = tankView.transform.GetChild(0);
            child.parent = tank.transform;
            child.localPosition = Vector3.zero;
        }

        Destroy(tankView);
    }

    /// <summary>
    /// TankInfo parses every setting first, and then each component gets its values; a missing
    /// settings asset leaves all TankInfo fields at their default values.
    /// </summary>
    private static void InitTankData(GameObject tank, string name) {
        tank.name = name;

        UnitTower unitTower = tank.GetComponent<UnitTower>();
        TankInfo info = new TankInfo(name);

        SaveTowerPoints(unitTower, info);

        unitTower.unitName = info.unitName;
        unitTower.prefabName = info.prefabName;
        unitTower.isSAU = info.isSAU;
        GameObject ruin = GetRuinObject(info.ruinObjectName);
        unitTower.ruinObject = ruin;

        BoxCollider boxCollider = tank.GetComponent<BoxCollider>();
        boxCollider.center = info.boxColliderCenter;
        boxCollider.size = info.boxColliderSize;


        tank.rigidbody.mass = info.mass;

        Tanks.TankVehicle tankVehicle = tank.GetComponent<Tanks.TankVehicle>();
        tankVehicle.FullTurret = info.fullTurret;
        SaveShootPositionAndSmoke(unitTower, tankVehicle, tank.transform);

        SaveTowerInBaseStat(unitTower, tank.transform);

        SaveShootObject(unitTower, info);


    }

    /// <summary>
    /// Writes a tower point only when some gun setting differs from its default: ammo above zero,
    /// an angle above zero, or a gun type other than Single. It replaces the first existing point
    /// or adds one to an empty list, so any later points are left untouched.
    /// </summary>
    private static void SaveTowerPoints(UnitTower unitTower, TankInfo tankInfo) {
        if (tankInfo.ammoPerShoot > 0
            || tankInfo.maxRotationAngle > 0f
            || tankInfo.gunType != _GunType.Single) {
            UnitTower.TowerPoint towerPoint = new UnitTower.TowerPoint();
            towerPoint.gunType = tankInfo.gunType;
            towerPoint.ammunitionFlowRate = tankInfo.ammoPerShoot;
            towerPoint.maxRotationAngle = tankInfo.maxRotationAngle;

            if (unitTower.towerPoints.Count == 0) {
                unitTower.towerPoints.Add(towerPoint);
            } else {
                unitTower.towerPoints[0] = towerPoint;
            }
        }
    }

    /// <summary>
    /// The same turret transform goes to both the tower and its base stats.
    /// </summary>
    private static void SaveTowerInBaseStat(UnitTower unitTower, Transform tank) {
        Transform tower = tank.Find("Origin").Find("Base").Find("Tower");

        unitTower.turretObject = tower;
        unitTower.baseStat.turretObject = tower;
    }

    /// <summary>
    /// Fills slot 0 of shootPoint, shootSmoke and smokeGas, which must already hold at least one
    /// element. A fresh copy of each smoke prefab is parented to its mount point and zeroed, so it
    /// sits exactly on tShoot or tSmokeGas01.
    /// </summary>
    private static void SaveShootPositionAndSmoke(UnitTower unitTower, Tanks.TankVehicle tankVehicle, Transform tank) {
        Transform tankOriginTransform = tank.Find("Origin").Find("Base");
        Transform
            tower = tankOriginTransform.Find("Tower").Find("tShoot"),
            smokeTransform = tankOriginTransform.Find("tSmokeGas01");

        unitTower.shootPoint[0] = tower;

        if (shootSmokePrefab == null)
            shootSmokePrefab = Resources.Load<GameObject>(SHOOT_SMOKE_PREFAB);

        if (smokeGasPrefab == null)
            smokeGasPrefab = Resources.Load<GameObject>(SMOKE_GAS_PREFAB);


        GameObject shootSmoke = (GameObject)Instantiate(shootSmokePrefab),
        smokeGas = (GameObject)Instantiate(smokeGasPrefab);

        shootSmoke.transform.parent = tower;
        shootSmoke.transform.localPosition = Vector3.zero;
        unitTower.shootSmoke[0] = shootSmoke.GetComponent<ParticleSystem>();

        smokeGas.transform.parent = smokeTransform;
        smokeGas.transform.localPosition = Vector3.zero;
        tankVehicle.smokeGas[0] = smokeGas.GetComponent<ParticleSystem>();
    }

    /// <summary>
    /// An empty or missing name keeps whatever shoot object the base stats already hold; otherwise
    /// the loaded prefab under ShootObjects/ is assigned directly, not a copy of it.
    /// </summary>
    private static void SaveShootObject(UnitTower unitTower, TankInfo tankInfo) {
        if (String.IsNullOrEmpty(tankInfo.shootObjectName)) {
            return;
        }
        GameObject prefab = Resources.Load<GameObject>(SHOOT_OBJECTS_PATH + tankInfo.shootObjectName);
        unitTower.baseStat.shootObject = prefab.transform;


    }

    /// <summary>
    /// Returns a scene copy of the model so InitTankView can take it apart without touching the
    /// stored asset; logs an error and returns null when the name is not found.
    /// </summary>
    public static GameObject GetTankView(string name) {
        GameObject tankView = DLCManager.GetData<GameObject>(name);

        if (tankView == null) {
            Debug.LogError("Can not find tank view:" + name);
            return null;
        }


        return (GameObject)Instantiate(tankView);
    }

    #endregion

    #region Skeleton

    /// <summary>
    /// Downloadable content takes priority over the built-in Resources prefab.
    /// </summary>
    private static void InitTankSkeleton() {

        GameObject skeleton = DLCManager.GetData<GameObject>("TankSkeleton");

        if (skeleton == null) {
            skeleton = Resources.Load<GameObject>(TANK_SKELETON_PREFAB);
        }

        if (skeleton == null) {
            Debug.LogError("Can not create tank skeleton");
        }

        tankSkeletonPrefab = skeleton;
    }

    #endregion

    #region Ruin

    /// <summary>
    /// A ruin from downloadable content is instantiated into the scene, while the Resources
    /// fallback under Prefabs/Ruin/ returns the loaded asset itself; the result is null when
    /// neither source has the name.
    /// </summary>
    private static GameObject GetRuinObject(string ruinName) {
        GameObject prefab = DLCManager.GetData<GameObject>(ruinName);

        if (prefab != null) {
            return (GameObject)Instantiate(prefab);
        }

        string path = RUIN_PATH + ruinName;
        return Resources.Load<GameObject>(path);
    }

    #endregion

    #region unload

    /// <summary>
    /// Only the smoke prefabs are dropped, and the next build reloads them on demand; the skeleton
    /// prefab stays cached.
    /// </summary>
    public static void UnloadResources() {
        shootSmokePrefab = null;
        smokeGasPrefab = null;

    }

    #endregion

    /// <summary>
    /// Settings parsed from a tank's text asset, with one "key: value" pair per line.
    /// </summary>
    public class TankInfo {
        #region constants

        public const string
            IS_SAU = "isSau",
            PREFAB_NAME = "prefabName",
            UNIT_NAME = "unitName";


        public const string
            BOX_COLLIDER_CENTER = "boxColliderCenter",
            BOX_COLLIDER_SIZE = "boxColliderSize";

        public const string
            MASS = "mass",
            RUIN_OBJECT = "ruinObject";


        public const string
            TOWER_POINTS_GUN_TYPE = "gunType",
            TOWER_POINTS_AMMO_PER_SHOOT = "ammoPerShoot",
            TOWER_POINTS_ROTATION_ANGLE = "maxRotationAngle";

        public const string FULL_TURRET = "fullTurret";

        public const string SHOOT_OBJECT = "shootObject";

        public const string
            RN = "\r\n",
            N = "\n",
            COLON = ":",
            CENTER = "center",
            SIZE = "size";

        #endregion

        public string
            unitName,
            prefabName,
            ruinObjectName;
        public float mass;
        public bool isSAU;
        public Vector3 boxColliderCenter, boxColliderSize;
        public int ammoPerShoot;
        public _GunType gunType;
        public float maxRotationAngle;
        public bool fullTurret;
        public string shootObjectName;



        public TankInfo(string name) {
            ReadAndSaveProperties(GetTankData(name));
        }



        private string GetTankData(string tankName) {
            TextAsset tankData = DLCManager.GetData<TextAsset>(tankName + POSTFIX_FOR_TANK_INFO);

            if (tankData == null) {
                Debug.LogError("Cannot find data for " + tankName);
                return null;
            }

            return tankData.text;
        }

        /// <summary>
        /// Splits on CRLF when the text contains one, otherwise on LF, and drops empty lines. Each
        /// trimmed line is matched by key prefix in the order below, and the first match wins, so a
        /// new key that begins with an existing key must be tested before it. Lines with no known
        /// key are ignored, and a malformed number, boolean or gun type makes its Parse call throw.
        /// </summary>
        private void ReadAndSaveProperties(string data) {
            string[] properties = new string[0];
            if (data == null) {
                return;
            }
            if (data.Contains(RN)) {
                properties = data.Split(new string[] { RN }, StringSplitOptions.RemoveEmptyEntries);
            } else {
                properties = data.Split(new string[] { N }, StringSplitOptions.RemoveEmptyEntries);
            }

            foreach (string prop in properties) {
                string strProp = prop.Trim();
                if (strProp.StartsWith(UNIT_NAME)) {
                    unitName = GetValueFrom(strProp);
                } else if (strProp.StartsWith(PREFAB_NAME)) {
                    prefabName = GetValueFrom(strProp);
                } else if (strProp.StartsWith(IS_SAU)) {
                    isSAU = Boolean.Parse(GetValueFrom(strProp));
                }



                else if (strProp.StartsWith(BOX_COLLIDER_CENTER)) {
                    boxColliderCenter = GetV3From(strProp);
                } else if (strProp.StartsWith(BOX_COLLIDER_SIZE)) {
                    boxColliderSize = GetV3From(strProp);
                } else if (strProp.StartsWith(MASS)) {
                    mass = Single.Parse(GetValueFrom(strProp), CultureInfo.InvariantCulture);
                } else if (strProp.StartsWith(RUIN_OBJECT)) {
                    ruinObjectName = GetValueFrom(strProp);
                }
                else if (strProp.StartsWith(TOWER_POINTS_AMMO_PER_SHOOT)) {
                    ammoPerShoot = Int32.Parse(GetValueFrom(strProp));
                } else if (strProp.StartsWith(TOWER_POINTS_GUN_TYPE)) {
                    gunType = (_GunType)Enum.Parse(typeof(_GunType),GetValueFrom(strProp));
                } else if (strProp.StartsWith(TOWER_POINTS_ROTATION_ANGLE)) {
                    maxRotationAngle = Single.Parse(GetValueFrom(strProp), CultureInfo.InvariantCulture);
                } else if (strProp.StartsWith(FULL_TURRET)) {
                    fullTurret = Boolean.Parse(GetValueFrom(strProp));
                } else if (strProp.StartsWith(SHOOT_OBJECT)) {
                    shootObjectName = GetValueFrom(strProp);
                }
            }

        }

        /// <summary>
        /// Takes everything after the first colon and trims it; with no colon, IndexOf returns -1,
        /// so the whole line comes back. Example: "mass: 12.5" gives "12.5".
        /// </summary>
        private string GetValueFrom(string prop) {
            return prop.Substring(prop.IndexOf(COLON, StringComparison.Ordinal) + 1).Trim();
        }

        /// <summary>
        /// Expects the value wrapped in one character on each side, such as parentheses:
        /// "boxColliderSize: (1, 2.5, 3)" becomes "1, 2.5, 3" and then the vector (1, 2.5, 3).
        /// Numbers use invariant culture, so the decimal separator is always a dot; any count other
        /// than three logs an error and yields Vector3.zero.
        /// </summary>
        private Vector3 GetV3From(string stringV3) {
            string clearString = GetValueFrom(stringV3);
            clearString = clearString.Substring(1, clearString.Length - 2);
            string[] coords = clearString.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            if (coords.Length != 3) {
                Debug.LogError("Can not parse vector3 string, wrong parametrs count");
                return Vector3.zero;
            }

            return new Vector3(Single.Parse(coords[0], CultureInfo.InvariantCulture), Single.Parse(coords[1], CultureInfo.InvariantCulture), Single.Parse(coords[2], CultureInfo.InvariantCulture));
        }
    }


}
