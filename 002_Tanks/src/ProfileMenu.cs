/*
 * Shows the player's profile: name, tag, level, battle record, clan, rating, top tanks and
 * account-link buttons. SetData fills everything from Query.instance.CurrentUser and from the link
 * type saved in PlayerPrefs. Each link button either unlinks, when any account is linked, or
 * starts that provider's login flow. A login flow ends in Query.instance.AccountLinked. Awake and
 * OnDestroy pair a subscription so name changes made elsewhere refresh the label.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using com.playGenesis.VkUnityPlugin;
using Facebook;
using Bravadex;
using Tanks;
using UnityEngine;

public class ProfileMenu : UIMenu
{
    public UILabel labelName;
    public UILabel labelBattleTag;
    public UILabel labelLevel;
    public UILabel arenaRatingLabel;

    public UISprite divisionIcon;
    public UILabel divisionNameLabel;
    public UISprite divisionRankIcon;
    public UISprite noDivisionIcon;

    public UILabel labelVictoryValue;
    public UILabel labelDefeatValue;
    public UILabel labelDrawValue;
    public UILabel labelTotalPowerValue;
    public UIGrid tankGrid;
    public UILabel labelProfileStatus;

    public UIButton btnFbBlock;
    public UIButton btnVkBlock;
    public UIButton btnOkBlock;
    public UIButton btnGPBlock;
    public UIButton btnGCBlock;

    public UISprite FbLockIcon;
    public UISprite VkLockIcon;
    public UISprite OkLockIcon;
    public UISprite GPLockIcon;
    public UISprite GCLockIcon;

    public UIGrid linkGrid;
    public GameObject tankPrefab;

    /// <summary>
    /// True when any social or GP account is linked. It decides whether a link button unlinks or
    /// starts a login.
    /// </summary>
    private bool isLinked;

    /// <summary>
    /// The subscription is removed in OnDestroy, so a destroyed menu does not receive name-change
    /// events.
    /// </summary>
    private void Awake()
    {
        Query.onProfileNameChanged += OnProfileUpdated;
    }

    private void OnDestroy()
    {
        Query.onProfileNameChanged -= OnProfileUpdated;
    }

    /// <summary>
    /// The VK result handlers remove both subscriptions, so only the first login result is handled.
    /// </summary>
    private void VKAccessDenied(object errorcode, ErrorInfo error_description)
    {
        SocialManager.Instance.vkapi.LoggedIn -= VKLoggedIn;
        SocialManager.Instance.vkapi.AccessDenied -= VKAccessDenied;
        ActionScreen.Hide();
    }

    public static ProfileMenu Show()
    {
        GameObject go = Create<UIRoot, ProfileMenu>("GUI/popups/profile/ProfileMenu");
        ProfileMenu script = go.GetComponent<ProfileMenu>();
        script.Init(script.SetData);
        return script;
    }

    private void SetData()
    {
        User user = Query.instance.CurrentUser;
        labelName.text = user.name;
        // The tag is "#" followed by the code TriHex.GetCode gives for the user id.
        labelBattleTag.text = string.Format("#{0}", TriHex.GetCode(user.id));
        labelLevel.text = user.level.ToString();
        labelVictoryValue.text = user.victories.ToString();
        labelDefeatValue.text = user.defeats.ToString();
        labelDrawValue.text = user.draws.ToString();

        // With no clan, the clan and rank icons are hidden and a localized "no division" text with
        // its own icon is shown instead.
        Clan clan = Query.instance.clan;

        if (clan != null)
        {
            divisionNameLabel.text = clan.name;
            noDivisionIcon.gameObject.SetActive(false);
            divisionIcon.gameObject.SetActive(true);
            divisionIcon.spriteName = Clan.GetClanIconByLogoKey(clan.logo);
            divisionRankIcon.gameObject.SetActive(true);
            // The user's clan_position is cast straight to a Clan.RankType value.
            divisionRankIcon.spriteName = Clan.GetRankIcon((Clan.RankType) user.clan_position);
        }
        else
        {
            divisionRankIcon.gameObject.SetActive(false);
            divisionNameLabel.text = Localization.Get("profileMenu.noDivision");
            divisionIcon.gameObject.SetActive(false);
            noDivisionIcon.gameObject.SetActive(true);
        }
        arenaRatingLabel.text = user.rating.ToString();
        // Networking
        SocialManager.SocialType socialType = SocialManager.GetSocialTypeByLoginPrefix(
            PlayerPrefs.GetString("PlayerFBID", string.Empty));
        // Facebook, VK and OK links are told apart by the prefix of the stored login id, so at
        // most one of the three can be true. GP linking is checked on its own.
        bool isFBLinked = socialType == SocialManager.SocialType.FB;
        bool isVkLinked = socialType == SocialManager.SocialType.VK;
        bool isOkLinked = socialType == SocialManager.SocialType.OK;
        bool isGPLinked = SocialManager.isGPCLinked();
        bool isSocialLinked = isFBLinked || isVkLinked || isOkLinked;
        isLinked = isSocialLinked || isGPLinked;
        btnGPBlock.enabled = !isGPLinked;
        // The GC button is always hidden here, and the GP button is always shown.
        btnGCBlock.gameObject.SetActive(false);
        btnGPBlock.gameObject.SetActive(true);

        // The Facebook button is hidden for these system languages unless Facebook is already
        // linked.
        List<SystemLanguage> fbHiddenLanguages = new List<SystemLanguage>()
        {
            SystemLanguage.Russian,
            SystemLanguage.Ukrainian,
            SystemLanguage.Belarusian
        };
        bool isFbHiddenLanguage = fbHiddenLanguages.Contains(Application.systemLanguage);
        btnFbBlock.gameObject.SetActive(isFBLinked || !isFbHiddenLanguage);
        // VK and OK share a slot: the OK button appears only when OK is linked, and VK is shown
        // otherwise.
        btnVkBlock.gameObject.SetActive(!isOkLinked);
        btnOkBlock.gameObject.SetActive(isOkLinked);
        linkGrid.Reposition();

        // A button is enabled only for the linked provider, or for every provider when nothing is
        // linked. For example, when linked through VK, only the VK button is enabled and shows its
        // lock, and pressing it unlinks.
        btnFbBlock.isEnabled = isFBLinked || !isLinked;
        FbLockIcon.gameObject.SetActive(isFBLinked);
        btnVkBlock.isEnabled = isVkLinked || !isLinked;
        VkLockIcon.gameObject.SetActive(isVkLinked);
        btnOkBlock.isEnabled = isOkLinked || !isLinked;
        OkLockIcon.gameObject.SetActive(isOkLinked);
        btnGCBlock.isEnabled = isGPLinked || !isLinked;
        GCLockIcon.gameObject.SetActive(isGPLinked);
        btnGPBlock.isEnabled = isGPLinked || !isLinked;
        GPLockIcon.gameObject.SetActive(isGPLinked);

        // The status text depends only on isLinked.
        labelProfileStatus.text = Localization.Get( isLinked ? 
            "profileMenu.labelLinkAccountSynchronized" : "profileMenu.labelLinkAccountNotSynchronized");

        FillTankInfo();

    }

    /// <summary>
    /// Always shows five slots, filled with the hangar's strongest units by power. Slots without a
    /// unit get null data.
    /// </summary>
    private void FillTankInfo()
    {
        int allPower = 0;

        List<HangarUnit> hangarUnits = Query.instance.GetHangar().ToList();
        // Sorting by descending power keeps the five strongest first.
        List<HangarUnit> orderedHangarUnits = hangarUnits.OrderByDescending(unit => unit.power).ToList();

        UIUtility.ClearUIGridOrTable(tankGrid.transform);

        for (int i = 0; i < 5; i++)
        {
            GameObject tank = NGUITools.AddChild(tankGrid.gameObject, tankPrefab);
            // The total adds only the shown units: powers 50, 40 and 30 fill three slots, leave
            // two empty, and display "120 /".
            if (orderedHangarUnits.Count > i)
            {
                tank.GetComponent<TournamentTankRenderer>().SetData(orderedHangarUnits[i].unit);
                allPower += orderedHangarUnits[i].power;
            }
            else
            {
                tank.GetComponent<TournamentTankRenderer>().SetData(null);
            }
            // Each new slot is brought forward within the grid's parent object.
            NGUIToolsExt.BringForwardInParent(tankGrid.transform.parent.gameObject, tank);
        }
        tankGrid.Reposition();
        labelTotalPowerValue.text = allPower.ToString() + " /";
    }

    public void OnBtnClickChangeName()
    {
        RenamePopup.Show(SetNickName);
    }

    public void OnBtnClickDivision()
    {
        MainScreen.instance.ShowClanMenu();
        Close();
    }

    public void OnBtnClickFbLink()
    {
        if (isLinked)
        {
            Unlink();
        }
        else
        {
            SocialManager.Instance.Init(SocialManager.SocialType.FB);
            // If the server user already has a Facebook id, the player is told so and no login
            // starts.
            if (!string.IsNullOrEmpty(Query.instance.CurrentUser.FB))
            {
                DialogScreen.ShowInfo(Localization.Get("profileMenu.labelInfoFacebookAlreadyLinked"));
            }
            else
            {
                // Any existing Facebook session is logged out before a new login, so the new
                // account's id is used.
                if (FB.IsLoggedIn)
                {
                    FB.Logout();
                }
                ActionScreen.Show(Localization.Get("WAIT"), Localization.Get("LOAD"), string.Empty);
                FB.Login("email,user_friends,public_profile", FacebookLoginReslt0);
            }
        }
    }

    public void OnBtnClickVkLink()
    {
        if (isLinked)
        {
            Unlink();
        }
        else
        {
            PopupManager.CloseAll();
            ActionScreen.Show(Localization.Get("WAIT"), Localization.Get("LOAD"), string.Empty);
            SocialManager.Instance.Init(SocialManager.SocialType.VK);
            // The handlers are removed before being added again, so pressing the button repeatedly
            // does not register them more than once.
            SocialManager.Instance.vkapi.LoggedIn -= VKLoggedIn;
            SocialManager.Instance.vkapi.LoggedIn += VKLoggedIn;
            SocialManager.Instance.vkapi.AccessDenied -= VKAccessDenied;
            SocialManager.Instance.vkapi.AccessDenied += VKAccessDenied;
            SocialManager.Instance.VKLogin();
        }
    }

    public void OnBtnClickOkLink()
    {
        if (isLinked)
        {
            Unlink();
        }
        else
        {
            ActionScreen.Show(Localization.Get("WAIT"), Localization.Get("LOAD"), string.Empty);
            SocialManager.Instance.Init(SocialManager.SocialType.OK);
            // The login chain is nested: OK login, then user info, then AccountLinked. On failure
            // the wait screen is hidden and the chain stops.
            SocialManager.Instance.OKLogin(delegate(bool success)
            {
                if (!success)
                {
                    ActionScreen.Hide();
                    return;
                }
                SocialManager.Instance.GetOKUserInfo(delegate(OKUserInfo okUser)
                {
                    ActionScreen.Hide();
                    // An empty uid produces just "ok", which stops the link.
                    string okId = "ok" + okUser.uid;
                    if (okId == "ok")
                    {
                        return;
                    }
                    ActionScreen.Show(Localization.Get("WAIT"), Localization.Get("LOAD"), string.Empty);
                    // The link request carries the prefixed id and the current name. The wait
                    // screen is shown again and hidden in its callback.
                    Query.instance.AccountLinked(1, okId, Query.instance.CurrentUser.name, false, false, delegate
                    {
                        ActionScreen.Hide();
                    });
                });
            });
        }
    }

    public void OnBtnClickGPLink()
    {
        if (isLinked)
        {
            Unlink();
        }
        else
        {
            // Unlike the GC button, this path sets Heap.GPNeedLink before checking the GP link.
            Heap.GPNeedLink = true;
            SocialManager.Instance.CheckGPLink();
        }
    }

    public void OnBtnClickGCLink()
    {
        if (isLinked)
        {
            Unlink();
        }
        else
        {
            SocialManager.Instance.CheckGPLink();
        }
    }

    private void VKLoggedIn()
    {
        SocialManager.Instance.vkapi.LoggedIn -= VKLoggedIn;
        SocialManager.Instance.vkapi.AccessDenied -= VKAccessDenied;
        ActionScreen.Hide();

        if (SocialManager.Instance.vkapi.isUserLoggedIn)
        {
            string vkId = "vk" + SocialManager.Instance.GetMyVKid();

            // An empty VK id leaves just the "vk" prefix, and nothing is linked.
            if (vkId == "vk")
            {
                return;
            }
            ActionScreen.Show(Localization.Get("WAIT"), Localization.Get("LOAD"), string.Empty);
            Query.instance.AccountLinked(1, vkId, Query.instance.CurrentUser.name, false, false, delegate { ActionScreen.Hide(); });
        }
    }

    /// <summary>
    /// Called by RenamePopup with the chosen name. The same name is refused.
    /// </summary>
    private void SetNickName(string name)
    {
        if (Query.instance.CurrentUser.name.Equals(name))
        {
            DialogScreen.ShowInfo(Localization.Get("profileMenu.labelInfoNameIsEquals"));
            return;
        }
        // The change is free while the user lacks the ChangeName flag; otherwise it costs
        // ChangeNamePrice gold.
        bool isFreeNameChanges = !Query.instance.CurrentUser.HasFlag(Flags.ChangeName);
        int price = !isFreeNameChanges ? (int) Query.instance.ChangeNamePrice : 0;
        // With exactly the price in gold the change goes ahead, since the check uses >=.
        if (Query.instance.CurrentUser.gold >= price)
        {
            UserService.Instance.ChangeName(name);
            iOSGCManager.ChangeName();
        }
        else
        {
            // With too little gold, the yes choice opens the gold screen and the no choice shows
            // the shortage message.
            DialogScreen.Show(string.Format(Localization.Get("ERRINSUFFICIENTRESOURCES_PARAM"),
                    Query.instance.PreparePriceDataStringParameters(price, 0)), Localization.Get("ACTION"),
                delegate { MainScreen.instance.ShowGold(); },
                delegate { DialogScreen.ShowInfo(Localization.Get("ERRINSUFFICIENTRESOURCES")); },
                Localization.Get("YES"), Localization.Get("NO"));
        }
    }

    /// <summary>
    /// The wait screen is hidden first. On success only first_name is requested, and the result
    /// goes to FacebookLoginResult. On failure an empty user id shows the password error, otherwise
    /// the SDK error text is shown.
    /// </summary>
    private void FacebookLoginReslt0(FBResult result)
    {
        ActionScreen.Hide();
        if (string.IsNullOrEmpty(result.Error) && FB.UserId != string.Empty)
        {
            FB.API("me?fields=first_name", HttpMethod.GET, FacebookLoginResult);
        }
        else
        {
            DialogScreen.ShowInfo((FB.UserId == string.Empty) ? Localization.Get("ERRPWD") : result.Error, "FACEBOOK", "Ok");
        }
    }

    /// <summary>
    /// Any failure while reading the name is logged and leaves the name empty. The account is still
    /// linked as long as the login itself reported no error.
    /// </summary>
    private void FacebookLoginResult(FBResult result)
    {
        JSONObject obj;
        string name = string.Empty;
        try
        {
            obj = new JSONObject(result.Text, false);
            string fieldName = obj.GetField("first_name").str;
            // Escape sequences in the name are unescaped and sent through a UTF-8 round trip. A
            // result still containing a backslash is dropped and becomes empty.
            byte[] bytesName = System.Text.Encoding.UTF8.GetBytes(System.Text.RegularExpressions.Regex.Unescape(fieldName));
            string checkName = System.Text.Encoding.UTF8.GetString(bytesName);
            name = (checkName == null || checkName.Contains("\\")) ? string.Empty : checkName;
            // Long names are cut to 15 characters, then back to the last space if it is past index
            // 3. For example, "Alexander Maximilian" becomes "Alexander Maxim", then "Alexander".
            // Only a shortened name is saved under FBName2.
            if (name.Length > 15)
            {
                name = name.Substring(0, 15);
                int whitespaceIndex = name.LastIndexOf(' ');
                if (whitespaceIndex > 3 && whitespaceIndex <= 15)
                {
                    name = name.Substring(0, whitespaceIndex);
                }
                PlayerPrefs.SetString("FBName2", name);
            }
        }
        catch (Exception exc)
        {
            Debug.LogException(exc);
        }

        // The profile is refreshed straight after the link request is sent, not in its callback.
        if (string.IsNullOrEmpty(result.Error) && FB.UserId != string.Empty)
        {
            Query.instance.AccountLinked(1, "fb" + FB.UserId, name, false, false, delegate { ActionScreen.Hide(); });
            SetData();
        }
        else
        {
            DialogScreen.ShowInfo((FB.UserId == string.Empty) ? Localization.Get("ERRPWD") : result.Error, "FACEBOOK", "Ok");
        }
    }

    /// <summary>
    /// Logs out locally: it drops cached unit and power-up selections and deletes the saved login
    /// keys. It then resets social state and component prefs and marks static data unloaded before
    /// returning to the login menu.
    /// </summary>
    private void Unlink()
    {
        Heap.selectedUnits = null;
        Heap.selectedPowerUps.Clear();
        PlayerPrefs.DeleteKey("PlayerLogin");
        PlayerPrefs.DeleteKey("PlayerFBID");
        PlayerPrefs.DeleteKey("PlayerTWID");
        PlayerPrefs.DeleteKey("PlayerName");
        PlayerPrefs.DeleteKey("PlayerTag");
        PlayerPrefs.DeleteKey("PlayerLevel");
        PlayerPrefs.DeleteKey("PlayerTier");
        SocialManager.Instance.Disappear();
        ComponentShop.ClearComponentPrefs();
        Query.instance.StaticLoaded = false;
        ActionScreen.Show(Localization.Get("WAIT"), Localization.Get("LOAD"), string.Empty);
        Heap.LoadLoginMenu();
    }

    /// <summary>
    /// Shows a confirmation toast and refreshes only the name label.
    /// </summary>
    private void OnProfileUpdated()
    {
        FastPopup.Show(Localization.Get("profileMenu.labelDialogMenuSuccessfulUpdateProfile"));
        labelName.text = Query.instance.CurrentUser.name;

    }
}
