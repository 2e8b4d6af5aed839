/*
 * Turns server JSON into the game's typed static data, applies bought gold, and wraps several
 * requests and coroutine helpers on the Query MonoBehaviour. Each reader takes one field of a
 * parsed JSONObject and builds an array or list of Tanks types. These readers use Convert.ToInt32
 * on numeric fields and zero for optional ones. Lookups by name, league or VIP level scan fields
 * of this class and return null when nothing matches. Request helpers invoke each callback only
 * when it was supplied. The Tanks namespace below parses colon-separated battle result lines into
 * plain records.
 */
using Assets.Scripts.ServerTypes;

using UnityEngine;

using System;
using System.Collections;
using System.Collections.Generic;

using System.Security.Cryptography;
using com.playGenesis.VkUnityPlugin;

using Bravadex;
using System.Reflection;
using System.Linq;


public partial class Query : MonoBehaviour {

    public enum DevicePlatform {
        IOS,
        ANDROID,
        WINMOBILE
    }

    /// <summary>
    /// Each element of field "a" is re-serialized to text and deserialized by JsonHelper. The array
    /// is sized before the type check, so when the field is not a JSON array the result keeps that
    /// length with null entries.
    /// </summary>
    private Tanks.Actions[] GetStaticAC(JSONObject json) {
        JSONObject ac = json.GetField("a");
        Tanks.Actions[] ac_list = new Tanks.Actions[ac.list.Count];
        if (ac.type == JSONObject.Type.ARRAY) {
            for (int i = 0; i < ac.list.Count; i++) {
                string js = ac.list[i].ToString();
                ac_list[i] = JsonHelper.JsonTo<Tanks.Actions>(js);
            }
        }
        return ac_list;
    }

    /// <summary>
    /// Unlike the array readers, this returns a growable list that is simply empty when "ua" is not
    /// an array.
    /// </summary>
    private List<Tanks.UserAction> GetUA(JSONObject json) {
        JSONObject ua = json.GetField("ua");
        List<Tanks.UserAction> ua_list = new List<Tanks.UserAction>();
        if (ua.type == JSONObject.Type.ARRAY) {
            for (int i = 0; i < ua.list.Count; i++) {
                string js = ua.list[i].ToString();
                ua_list.Add(JsonHelper.JsonTo<Tanks.UserAction>(js));
            }
        }
        return ua_list;
    }

    /// <summary>
    /// Each element of "uc" supplies keys i, c, h, m and e in the constructor's order.
    /// Convert.ToInt32 on a float rounds to nearest with ties to even rather than truncating, so
    /// 2.5 becomes 2 and 3.5 becomes 4.
    /// </summary>
    private Tanks.UserCampaign[] GetUserCM(JSONObject json) {
        JSONObject uc = json.GetField("uc");
        Tanks.UserCampaign[] uc_list = new Tanks.UserCampaign[uc.list.Count];
        if (uc.type == JSONObject.Type.ARRAY) {
            for (int i = 0; i < uc.list.Count; i++) {
                JSONObject item = uc.list[i];
                Tanks.UserCampaign cm = new Tanks.UserCampaign(
                    Convert.ToInt32(item.GetField("i").n),
                    Convert.ToInt32(item.GetField("c").n),
                    Convert.ToInt32(item.GetField("h").n),
                    Convert.ToInt32(item.GetField("m").n),
                    Convert.ToInt32(item.GetField("e").n)
                );
                uc_list[i] = cm;
            }
        }
        return uc_list;
    }

    /// <summary>
    /// All eleven keys are read without a HasField check, unlike the level and power-up readers.
    /// The value of "a" is read as a float and passed as the fourth argument.
    /// </summary>
    private Tanks.Offer[] GetStaticOF(JSONObject json) {
        JSONObject of = json.GetField("of");
        Tanks.Offer[] of_list = new Tanks.Offer[of.list.Count];
        if (of.type == JSONObject.Type.ARRAY) {
            for (int i = 0; i < of.list.Count; i++) {
                JSONObject item = of.list[i];
                float a = item.GetField("a").f;
                Tanks.Offer so = new Tanks.Offer(
                    Convert.ToInt32(item.GetField("i").n),
                    item.GetField("n").str,
                    item.GetField("m").str,
                    a,
                    item.GetField("t").b,
                    item.GetField("q").f,
                    item.GetField("b").f,
                    item.GetField("p").b,
                    item.GetField("s").b,
                    item.GetField("f").b,
                    Convert.ToInt32(item.GetField("h").n)
                );
                of_list[i] = so;
            }
        }
        return of_list;
    }

    /// <summary>
    /// Maps keys into Shop as follows: i id, t type, p mostPopular, s specialOffer, l name, c icon,
    /// n percentage, m price, g specialPrice, k useSpecial. The numeric m and g values widen to
    /// double.
    /// </summary>
    private Tanks.Shop[] GetStaticSH(JSONObject json) {
        JSONObject so = json.GetField("so");
        Tanks.Shop[] so_list = new Tanks.Shop[so.list.Count];
        if (so.type == JSONObject.Type.ARRAY) {
            for (int i = 0; i < so.list.Count; i++) {
                JSONObject item = so.list[i];
                Tanks.Shop si = new Tanks.Shop(
                    Convert.ToInt32(item.GetField("i").n),
                    Convert.ToInt32(item.GetField("t").n),
                    item.GetField("p").b,
                    item.GetField("s").b,
                    item.GetField("l").str,
                    item.GetField("c").str,
                    Convert.ToInt32(item.GetField("n").n),
                    item.GetField("m").n,
                    item.GetField("g").n,
                    item.GetField("k").b
                );
                so_list[i] = si;
            }

        }
        return so_list;
    }

    /// <summary>
    /// The caller names the field that holds the level table, so one reader serves several tables.
    /// Keys l and e are required. Keys g and m are optional and default to 0; g goes to the third
    /// constructor argument and m to the fourth.
    /// </summary>
    private Tanks.LevelExp[] GetStaticLE(string levelObj, JSONObject json) {
        JSONObject levels = json.GetField(levelObj);
        Tanks.LevelExp[] levels_list = new Tanks.LevelExp[levels.list.Count];
        if (levels.type == JSONObject.Type.ARRAY) {
            for (int i = 0; i < levels.list.Count; i++) {
                JSONObject item = levels.list[i];
                float giveMoney = !item.HasField("g") ? 0f : item.GetField("g").f;
                float giveGold = !item.HasField("m") ? 0f : item.GetField("m").f;
                Tanks.LevelExp le = new Tanks.LevelExp(
                   Convert.ToInt32(item.GetField("l").n),
                   Convert.ToInt32(item.GetField("e").n),
                   giveMoney,
                   giveGold
               );
                levels_list[i] = le;
            }

        }
        return levels_list;
    }

    /// <summary>
    /// Every stat except i, n, t, a, cl, fs and l is optional and becomes 0 when absent, so a
    /// power-up carries only the bonuses its JSON lists. The argument order differs from the read
    /// order: integer counts come before the float stats, and the value read from m is passed
    /// before the one read from g.
    /// </summary>
    private Tanks.PowerUp[] GetStaticPU(JSONObject json) {
        JSONObject powerups = json.GetField("p");
        Tanks.PowerUp[] powerups_list = new Tanks.PowerUp[powerups.list.Count];
        if (powerups.type == JSONObject.Type.ARRAY) {
            for (int i = 0; i < powerups.list.Count; i++) {
                JSONObject item = powerups.list[i];
                int kills = !item.HasField("c") ? 0 : Convert.ToInt32(item.GetField("c").n);
                int weapon = !item.HasField("w") ? 0 : Convert.ToInt32(item.GetField("w").n);
                float fire_rate = !item.HasField("fa") ? 0 : item.GetField("fa").f;
                float ballistics = !item.HasField("ba") ? 0 : item.GetField("ba").f;
                float radiation = !item.HasField("ra") ? 0 : item.GetField("ra").f;
                float healthBonus = !item.HasField("hx") ? 0 : item.GetField("hx").f;
                float speed = !item.HasField("sp") ? 0 : item.GetField("sp").f;

                int plasma_hits = !item.HasField("bn") ? 0 : Convert.ToInt32(item.GetField("bn").n);
                int plasma_immunity = !item.HasField("bi") ? 0 : Convert.ToInt32(item.GetField("bi").n);
                float reload_time = !item.HasField("rd") ? 0 : item.GetField("rd").f;
                float plasma_speed = !item.HasField("pr") ? 0 : item.GetField("pr").f;

                float armor = !item.HasField("am") ? 0 : item.GetField("am").f;
                float armor_chance = !item.HasField("ax") ? 0 : item.GetField("ax").f;
                float vision_range = !item.HasField("vr") ? 0 : item.GetField("vr").f;
                float rotation_speed = !item.HasField("rg") ? 0 : item.GetField("rg").f;
                float damageMin = !item.HasField("dm") ? 0 : item.GetField("dm").f;
                float damageMax = !item.HasField("dx") ? 0 : item.GetField("dx").f;
                float giveGold = !item.HasField("g") ? 0 : item.GetField("g").f;
                float giveMoney = !item.HasField("m") ? 0 : item.GetField("m").f;
                Tanks.PowerUp pw = new Tanks.PowerUp(
                    Convert.ToInt32(item.GetField("i").n),
                    item.GetField("n").str,
                    Convert.ToInt32(item.GetField("t").n),
                    Convert.ToInt32(item.GetField("a").n),
                    kills,
                    weapon,
                    plasma_hits,
                    plasma_immunity,

                    fire_rate,
                    ballistics,
                    radiation,
                    healthBonus,
                    speed,

                    reload_time,
                    plasma_speed,

                    armor,
                    armor_chance,
                    vision_range,
                    rotation_speed,
                    damageMin,
                    damageMax,
                    giveMoney,
                    giveGold,
                    Convert.ToInt32(item.GetField("cl").n),
                    item.GetField("fs").b,
                    Convert.ToInt32(item.GetField("l").n)
                );
                powerups_list[i] = pw;
            }
        }
        return powerups_list;
    }

    /// <summary>
    /// Round-trips the field through its JSON text so JsonHelper can deserialize it as float[].
    /// </summary>
    private float[] GetFloatArray(JSONObject json, string name) {
        JSONObject jsonField = json.GetField(name);
        return JsonHelper.JsonTo<float[]>(jsonField.ToString());
    }

    /// <summary>
    /// Unity calls this before objects are destroyed on exit. Setting the flag here lets OnDestroy
    /// tell an application quit apart from an ordinary destroy such as a scene change.
    /// </summary>
    void OnApplicationQuit() {
        FB.Logout();
        this.isQuitting = true;
    }

    void OnDestroy() {
        if (!this.isQuitting) {
            Debug.Log("!Quit");
            return;
        }

        Debug.Log("Quit");
    }

    /// <summary>
    /// Linear scan of shopOffers. The first offer whose name matches exactly wins, and null comes
    /// back when none does.
    /// </summary>
    public Tanks.Offer GetOfferByName(string name) {
        foreach (Tanks.Offer i in shopOffers) {
            if (i.name == name) {
                return i;
            }
        }
        return null;
    }

    /// <summary>
    /// Credits goodsNum plus goodsBonus to the user's gold and reports the purchase. For offers
    /// whose name has the VIP gold prefix, it also adds the same amount to VIPgold. Example:
    /// goodsNum 100 and goodsBonus 20 give 120 gold; with the prefix, VIPgold also grows by 120 and
    /// CheckUnlimitFuel gets the parsed server time and 120.
    /// </summary>
    public void ApplyGold(Tanks.Offer item, string localPrice, string currency, string str) {
        float gold = item.goodsNum + item.goodsBonus;
        CurrentUser.gold += gold;

        // Names ending in "discount" are reported as special buys and all others as plain gold
        // buys. Both report the gold truncated to int.
        if (!item.name.EndsWith("discount")) {
          AnaliticsManager.ResGoldBuy((int)gold, item.name);
        } else {
            AnaliticsManager.ResSpecialBuy(item.name, (int)gold);
        }

        // TryParse leaves curs at 0 when localPrice is not a number, so an unparsable price is
        // reported as 0 instead of throwing. The price is sent in hundredths, so a parsed 2.5
        // becomes 250.
        float curs = 0f;
        float.TryParse(localPrice, out curs);
        AnaliticsManager.PurchaseGold((int)(curs * 100f), item.name, currency);
        
        double VIPgold = 0d;
        if (item.name.StartsWith("com.valnebex.zaltenix.gold_offer")) {
            VIPgold = item.goodsNum + item.goodsBonus;
        }

        CurrentUser.VIPgold += VIPgold;

        double serverTime = Convert.ToDouble(str);
        if (VIPgold > 0) {
            CurrentUser.CheckUnlimitFuel(serverTime, (int)VIPgold);
        }
    }

    /// <summary>
    /// Compares the argument with each Shop's name, not its numeric id, and returns the first match
    /// or null.
    /// </summary>
    public Tanks.Shop GetShopByName(string id) {
        foreach (Tanks.Shop i in ShopItems) {
            if (i.name == id) {
                return i;
            }
        }
        return null;
    }

    /// <summary>
    /// Builds the body by concatenation: d is the platform's enum position and s the token.
    /// Example: ANDROID with token abc gives {"d":1,"s":"abc"}. No callbacks are passed, so the
    /// response is ignored.
    /// </summary>
    public void InitializeForPush(DevicePlatform platform, string token) {
        string jsonRequest = "{\"d\":" + (int)platform + ",\"s\":\"" + token + "\"}";
        SendPost("InitializeForPush", jsonRequest, null, null);
    }

    /// <summary>
    /// Both paths end in onResult. Success passes null, and failure passes the string SendPost
    /// hands to its failure callback, so a null argument means the request succeeded.
    /// </summary>
    public void PushTest(Action<string> onResult = null) {
        Action<string> callbackWrap = (messageKey) => {
            if (onResult != null) {
                onResult(messageKey);
            }
        };
        SendPost("PushTest", "{}", (_j, _s) => {
            callbackWrap(null);
        }, callbackWrap);
    }    

    public List<BundlesForMapInfo> GetBundleForMapInfo() {
        return bundlesForMapInfo;
    }

    public List<Tanks.BundleInfo> BundleInfo {
        get {
            return bundleInfo;
        }
        set {
            bundleInfo = value;
        }
    }

    #region battle settings

    /// <summary>
    /// Returns the first battle setting whose league equals the sector, or null.
    /// </summary>
    public Battle GetRankInfoBySector(int sector) {
        foreach (Battle b in battleSettings) {
            if (sector == b.league)
                return b;
        }

        return null;
    }

    /// <summary>
    /// Sums percentage over battleSettings in order, up to and including the first entry whose
    /// league matches, giving a cumulative share. Example: percentages 50, 30 and 20 for leagues 1,
    /// 2 and 3 give 80 for sector 2. With no match, the full total of 100 comes back.
    /// </summary>
    public int GetTotalPercentage(int sector) {
        int percent = 0;
        foreach (Battle b in battleSettings) {
            percent += b.percentage;
            if (sector == b.league)
                return percent;
        }
        return percent;
    }

    /// <summary>
    /// Tops up Tanks.Heap.selectedPowerUps from owned power-ups until it holds min(3, powerSlots)
    /// entries. Power-ups with a gold price above zero are added before those with a money price
    /// above zero. The Contains check keeps one that qualifies for both lists from being added
    /// twice. The method leaves early when nothing is owned, and adds nothing when the selection is
    /// already at or over the cap.
    /// </summary>
    public void FillFreePowerUpSlots() {
        if (
            ItemService.Instance.ListUserUserItemsByType(
                (userItem, itemParameters) => {
                    return itemParameters.type == UserItem.Type.PowerUp;
                }
            ).Count == 0
        ) {
            return;
        }

        // Caps the selection at three even with more slots: powerSlots 5 gives 3, while powerSlots
        // 2 gives 2.
        int requiredPowerupsCount = Mathf.Min(3, Query.instance.CurrentUser.powerSlots);

        var boughtForMoneyPowerupsDict = ItemService.Instance.ListUserUserItemsByType(
                (userItem, itemParameters) => {
                    return itemParameters.type == UserItem.Type.PowerUp && Query.instance.GetPowerUp(itemParameters.itemConfig.customId).gold > 0;
                }
            );

        var boughtForGoldPowerupsDict = ItemService.Instance.ListUserUserItemsByType(
                (userItem, itemParameters) => {
                    return itemParameters.type == UserItem.Type.PowerUp && Query.instance.GetPowerUp(itemParameters.itemConfig.customId).money > 0;
                }
            );

        foreach (var userItemPair in boughtForMoneyPowerupsDict) {
            if (Tanks.Heap.selectedPowerUps.Count >= requiredPowerupsCount) {
                break;
            }

            if (!Tanks.Heap.selectedPowerUps.Contains(userItemPair.Value)) {
                Tanks.Heap.selectedPowerUps.Add(userItemPair.Value);
            }
        }

        foreach (var userItemPair in boughtForGoldPowerupsDict) {
            if (Tanks.Heap.selectedPowerUps.Count >= requiredPowerupsCount) {
                break;
            }

            if (!Tanks.Heap.selectedPowerUps.Contains(userItemPair.Value)) {
                Tanks.Heap.selectedPowerUps.Add(userItemPair.Value);
            }
        }
    }

    #endregion

    /// <summary>
    /// Sends the user name, title, text and star rating under keys name, nm, p and r. Prepending
    /// string.Empty turns a null value into an empty string and the int rating into text.
    /// onComplete runs on every success callback, while onGet runs only when receivedData is not
    /// null; onError and onFail go straight to NetworkHelper.
    /// </summary>
    public void SendFeedback(string title, string content, int stars, Action onComplete = null, Action<RequestResult> onGet = null, Action<RequestResult> onError = null, Action<string> onFail = null) {
        Dictionary<string, string> dict = new Dictionary<string, string>();
        dict.Add("name", string.Empty + CurrentUser.name);
        dict.Add("nm", string.Empty + title);
        dict.Add("p", string.Empty + content);
        dict.Add("r", string.Empty + stars);

        NetworkHelper.SendReceiveData<RequestResult>("AddFeedback", JsonHelper.ToJson(dict), (RequestResult receivedData, string str) => {
          
            if (onComplete != null) {
                onComplete();
            }
            
            if (receivedData != null && onGet != null) {
                onGet(receivedData);
            }
        }, onError, onFail);
    }

    /// <summary>
    /// Lets code outside a MonoBehaviour run coroutines on this object. Those coroutines stop if
    /// this object is destroyed or its GameObject is deactivated.
    /// </summary>
    public void RunCoroutine(IEnumerator coroutine) {
        base.StartCoroutine(coroutine);
    }

    public void RunCoroutineWithAction(Action action) {
        base.StartCoroutine(this.CoroutineMethod(action));
    }

    /// <summary>
    /// Yielding null first delays the action by one frame, and a null action is skipped.
    /// </summary>
    IEnumerator CoroutineMethod(Action action) {
        yield return null;
        if (action != null) {
            action();
        }
    }

    /// <summary>
    /// Reads the VIP table from the static instance rather than this object and matches column 0
    /// against the level. The scan starts at the last row, so a repeated level returns its last
    /// row; null comes back when no row matches.
    /// </summary>
    public int[] GetVipConfigByLevel(int level) {
        int[][] VIPMatrix = instance.VIPMatrix;
        for (int idx = VIPMatrix.Length - 1; idx >= 0; idx--) {
            if (level == VIPMatrix[idx][0]) {
                return VIPMatrix[idx];
            }
        }
        return null;
    }

    #region    requests

    /// <summary>
    /// Bundles one request's WWW, coroutine and method name with its three callbacks. Each invoker
    /// checks for a null callback, so callers may leave any of them unset.
    /// </summary>
    public class RequestSession<T> {
        public WWW www;
        public IEnumerator coroutineRequest;
        public string method;

        public Action<T, string> onSuccess;
        public Action<RequestResult> onError;
        public Action<string> onFail;

        public void Success(T data, string timestring = null) {
            if (onSuccess != null) {
                onSuccess(data, timestring);
            }
        }

        public void Error(RequestResult requestResult) {
            if (onError != null) {
                onError(requestResult);
            }
        }

        public void Fail(string text = null) {
            if (onFail != null) {
                onFail(text);
            }
        }
    }

    #endregion
}

namespace Tanks {
    /// <summary>
    /// Casts the int straight to BonusType. An int with no named member is kept as is, since enum
    /// casts do not check range.
    /// </summary>
    public class ResBonus {
        public BonusType type;
        public int num;
        public ResBonus(int type, int num) {
            this.type = (BonusType)type;
            this.num = num;
        }
    };

    public class ResEnemyTank {
        public int type;
        public int tier;
        public int side;
        public int frag;
        public int damage;
        /// <summary>
        /// Parses type:tier:side:frag:damage, for example "3:2:1:4:150". Fewer than five parts
        /// throws IndexOutOfRangeException, and a non-integer part throws FormatException.
        /// </summary>
        public ResEnemyTank(string line) {
            string[] mas = line.Split(':');
            this.type = Convert.ToInt32(mas[0]);
            this.tier = Convert.ToInt32(mas[1]);
            this.side = Convert.ToInt32(mas[2]);
            this.frag = Convert.ToInt32(mas[3]);
            this.damage = Convert.ToInt32(mas[4]);
        }
        public ResEnemyTank() {
        }
    };

    public class ResTank {
        public int i;
        public int h;
        public int s;
        public int e;
        public int a;
        public int c;
        public int u;
        public int d;
        public int p;
        public int[] w;


        /// <summary>
        /// Parts 0 to 3 go to i, h, s and e, part 4 to p, part 5 to d, part 6 to u, and part 7 is a
        /// JSON int array for w; a and c are always zeroed. Example: "1:2:3:4:5:6:7:[8,9]" gives p
        /// 5, d 6, u 7 and w {8, 9}. Splitting on ':' leaves the last part intact because an int
        /// array holds no colon.
        /// </summary>
        public ResTank(string line) {
            string[] mas = line.Split(':');
            this.i = Convert.ToInt32(mas[0]);
            this.h = Convert.ToInt32(mas[1]);
            this.s = Convert.ToInt32(mas[2]);
            this.e = Convert.ToInt32(mas[3]);
            this.a = 0;
            this.c = 0;
            this.u = Convert.ToInt32(mas[6]);
            this.d = Convert.ToInt32(mas[5]);
            this.p = Convert.ToInt32(mas[4]);
            this.w = JsonHelper.JsonTo<int[]>(mas[7]);

        }

        /// <summary>
        /// Leaves every number at 0 and w null.
        /// </summary>
        public ResTank() {
        }
    };

    /// <summary>
    /// The lists start empty so callers can add to them at once, while the arrays stay null until
    /// assigned.
    /// </summary>
    public class ResUser {
        public List<ResTank> tt = new List<ResTank>();
        public List<ResEnemyTank> dd = new List<ResEnemyTank>();
        public List<ResBonus> bb = new List<ResBonus>();
        public int u;
        public int e;
        public int m;
        public int r;
        public int v;
        public string[] t;
        public string[] d;
        public int[] b;
    }
}
