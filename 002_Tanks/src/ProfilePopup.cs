/*
 * Profile screen that shows the current user's stats, division, five strongest tanks and social
 * link state, and starts linking, unlinking and renaming. Show builds the popup and passes SetData
 * to Init. SetData reads Query.instance.CurrentUser and the clan, sets the link buttons from the
 * stored login prefix, then calls FillTankInfo. The isLinked flag it computes steers every link
 * button: when set, a click opens ProfileLinkPopup in unlink mode wired to Unlink; otherwise it
 * starts that network's login, whose callbacks end in Query.instance.AccountLinked.
 */
using Facebook;
using Bravadex;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Tanks;
using UnityEngine;
using com.playGenesis.VkUnityPlugin;

public class ProfilePopup : UIMenu
{
    public UILabel labelName;
    public UILabel labelBattleTag;
    public UILabel labelLevel;
    public UILabel arenaRatingLabel;

    //Иконка дивизиона
    public UISprite divisionIcon;

    //Название дивизиона
    public UILabel divisionNameLabel;

    //Ранг в дивизионе
    public UISprite divisionRankIcon;

    //Заглушка для иконки если нет дивизиона
    public UISprite noDivisionIcon;

    public UILabel labelVictoryValue;
    public UILabel labelDefeatValue;
    public UILabel labelDrawValue;
    public UILabel labelTotalPowerValue;

    public UIGrid tankGrid;

    public UILabel labelProfileStatus;


    //Кнопки привязки соц сетей
    public UIButton btnFbBlock;
    public UIButton btnVkBlock;
    public UIButton btnOkBlock;
    public UIButton btnGPBlock;
    public UIButton btnGCBlock;

    //Иконки Замков для кнопок привязки. Показываются в случае, если аккаунт уже привязан и некнопка не активна
    public UISprite FbLockIcon;
    public UISprite VkLockIcon;
    public UISprite OkLockIcon;
    public UISprite GPLockIcon;
    public UISprite GCLockIcon;

    public UIGrid linkGrid;

    public GameObject tankPrefab;

    /// <summary>
    /// Set by SetData when any network is linked, and checked by every OnBtnClick*Link handler to
    /// choose between the unlink confirmation and a fresh login.
    /// </summary>
    private bool isLinked;

    private void Awake()
    {
        // Paired with the unsubscribe in OnDestroy so a destroyed popup is not left attached to
        // the static event.
        Query.onProfileNameChanged += OnProfileUpdated;
    }

    private void OnDestroy()
    {
        Query.onProfileNameChanged -= OnProfileUpdated;
    }

    public static ProfilePopup Show()
    {
        GameObject go = Create<UIRoot, ProfilePopup>("GUI/popups/profile/ProfilePopup");
        ProfilePopup instance = go.GetComponent<ProfilePopup>();
        instance.Init(instance.SetData);

        return instance;
    }

    private void SetData()
    {
        Tanks.User user = Query.instance.CurrentUser;

        labelName.text = user.name;
        labelBattleTag.text = string.Format("#{0}", TriHex.GetCode(user.id));

        labelLevel.text = user.level.ToString();

        labelVictoryValue.text = user.victories.ToString();
        labelDefeatValue.text = user.defeats.ToString();
        labelDrawValue.text = user.draws.ToString();

        Clan clan = Query.instance.clan;

        // формирование иконки дивизиона и установка рандга
        if (clan != null)
        {
            divisionNameLabel.text = clan.name;
            noDivisionIcon.gameObject.SetActive(false);
            divisionIcon.gameObject.SetActive(true);
            divisionIcon.spriteName = Clan.GetClanIconByLogoKey(clan.logo);

            //Отображаем иконку ранга дивизиона
            divisionRankIcon.gameObject.SetActive(true);
            // clan_position is cast straight to Clan.RankType to pick the rank sprite; the no-clan
            // branch hides the rank icon instead.
            divisionRankIcon.spriteName = Clan.GetRankIcon((Clan.RankType)user.clan_position);
        }
        else
        {
            //Не Показываем иконку ранга дивизиона
            divisionRankIcon.gameObject.SetActive(false);

            divisionNameLabel.text = Localization.Get("profileMenu.noDivision");
            divisionIcon.gameObject.SetActive(false);
            noDivisionIcon.gameObject.SetActive(true);
        }

        arenaRatingLabel.text = user.rating.ToString();

        // The saved login string is mapped to a social type, so at most one of FB, VK and OK
        // matches. The GP/GC state comes from a separate check, so isLinked can be set by either
        // source.
        string currentLoginPrefix = PlayerPrefs.GetString("PlayerFBID", string.Empty);
        SocialManager.SocialType currentSocialType = SocialManager.GetSocialTypeByLoginPrefix(currentLoginPrefix);
        bool isFBLinked = currentSocialType == SocialManager.SocialType.FB;
        bool isVKLinked = currentSocialType == SocialManager.SocialType.VK;
        bool isOKLinked = currentSocialType == SocialManager.SocialType.OK;
        bool isGCGPLinked = SocialManager.isGPCLinked();

        isLinked = isFBLinked || isVKLinked || isOKLinked || isGCGPLinked;

        btnGPBlock.enabled = !isGCGPLinked;

		// GC is always hidden and GP always shown here; the GC enable and lock-icon lines below
		// still run on the hidden button.
		btnGCBlock.gameObject.SetActive(false);
		btnGPBlock.gameObject.SetActive(true);
        // Facebook is hidden for Russian, Ukrainian or Belarusian system languages unless already
        // FB-linked; e.g. Russian and not linked gives false || false, so the button is hidden.
        bool isFbHiddenLanguage = new List<SystemLanguage> { SystemLanguage.Russian, SystemLanguage.Ukrainian, SystemLanguage.Belarusian }
                                .Contains(Application.systemLanguage);
        btnFbBlock.gameObject.SetActive(isFBLinked || !isFbHiddenLanguage);
        // VK and OK share a place: OK appears only when an OK account is linked, otherwise VK is
        // shown.
        btnVkBlock.gameObject.SetActive(!isOKLinked);
        btnOkBlock.gameObject.SetActive(isOKLinked);
        linkGrid.Reposition();

        // Once anything is linked, only the linked network's button stays enabled, with its lock
        // icon. For example, with VK linked, FB and OK are disabled, while VK stays enabled and a
        // click on it opens the unlink popup.
        btnFbBlock.isEnabled = isFBLinked || !isLinked;
        FbLockIcon.gameObject.SetActive(isFBLinked);

        btnVkBlock.isEnabled = isVKLinked || !isLinked;
        VkLockIcon.gameObject.SetActive(isVKLinked);

        btnOkBlock.isEnabled = isOKLinked || !isLinked;
        OkLockIcon.gameObject.SetActive(isOKLinked);

        btnGCBlock.isEnabled = isGCGPLinked || !isLinked;
        GCLockIcon.gameObject.SetActive(isGCGPLinked);

        btnGPBlock.isEnabled = isGCGPLinked || !isLinked;
        GPLockIcon.gameObject.SetActive(isGCGPLinked);

        labelProfileStatus.text = Localization.Get(!isLinked
            ? "profileMenu.labelLinkAccountNotSynchronized"
            : "profileMenu.labelLinkAccountSynchronized");

        FillTankInfo();
    }

    /// <summary>
    /// Always builds five slots from the hangar sorted by power, descending: the strongest units
    /// fill the first slots and the rest get null. totalPower sums only the units shown; e.g.
    /// powers 50, 40 and 30 give three filled slots, two empty ones and the label "120 /".
    /// </summary>
    private void FillTankInfo()
    {
        int totalPower = 0;

        var hangar = Query.instance.GetHangar().ToList();
        var availableTanks = hangar.OrderByDescending(unit => unit.power).ToList();

        // Cleared first because SetData, and with it this method, runs again after a Facebook link
        // on the same popup.
        UIUtility.ClearUIGridOrTable(tankGrid.transform);

        for (int i = 0; i < 5; i++)
        {
            GameObject tankObject = NGUITools.AddChild(tankGrid.gameObject, tankPrefab);

            if (availableTanks.Count > i)
            {
                tankObject.GetComponent<TournamentTankRenderer>().SetData(availableTanks[i].unit);
                totalPower += availableTanks[i].power;
            }
            else
            {
                tankObject.GetComponent<TournamentTankRenderer>().SetData(null);
            }
            tankGrid.transform.parent.gameObject.BringForwardInParent(tankObject);
        }
        tankGrid.Reposition();

        labelTotalPowerValue.text = totalPower + " /";
    }

    /// <summary>
    /// Открытие меню смены ника
    /// </summary>
    public void OnBtnClickChangeName()
    {
        RenamePopup.Show(SetNickName);
    }

    /// <summary>
    /// Открытие меню дивизиона
    /// </summary>
    public void OnBtnClickDivision()
    {
        MainScreen.instance.ShowClanMenu();
        Close();
    }

    public void OnBtnClickFbLink()
    {

        if (isLinked)
        {
            // Unlink mode supplies its own localized description, so info is null, and No gets no
            // callback.
            ProfileLinkPopup.Show(Unlink, null, null, true);
        }
        else
        {
            SocialManager.Instance.Init(SocialManager.SocialType.FB, null);
            // An existing FB id on the server user stops linking with a notice. Otherwise any
            // current Facebook session is logged out, so the login starts fresh, and its result
            // goes to FacebookLoginReslt0.
            if (!String.IsNullOrEmpty(Query.instance.CurrentUser.FB))
            {
                DialogScreen.ShowInfo(Localization.Get("profileMenu.labelInfoFacebookAlreadyLinked"));
                return;
            }
            if (FB.IsLoggedIn)
                FB.Logout();

            ActionScreen.Show(Localization.Get("WAIT"), Localization.Get("LOAD"), string.Empty);
            FB.Login("email,user_friends,public_profile", FacebookLoginReslt0);
        }
    }

    public void OnBtnClickVkLink()
    {
        if (isLinked)
        {
            ProfileLinkPopup.Show(Unlink, null, null, true);
            return;
        }

        PopupManager.CloseAll();
        ActionScreen.Show(Localization.Get("WAIT"), Localization.Get("LOAD"), string.Empty);

        SocialManager.Instance.Init(SocialManager.SocialType.VK, null);
        // Each handler is removed before it is added, so repeated clicks do not register it twice.
        // Both callbacks detach both handlers, so only the first outcome is handled.
        SocialManager.Instance.vkapi.LoggedIn -= VKLoggedIn;
        SocialManager.Instance.vkapi.LoggedIn += VKLoggedIn;
        SocialManager.Instance.vkapi.AccessDenied -= VKAccessDenied;
        SocialManager.Instance.vkapi.AccessDenied += VKAccessDenied;
        SocialManager.Instance.VKLogin();
    }

    /// <summary>
    /// A refused login detaches both VK handlers and hides the wait screen without linking.
    /// </summary>
    private void VKAccessDenied(object errorcode, ErrorInfo error_description)
    {
        SocialManager.Instance.vkapi.LoggedIn -= VKLoggedIn;
        SocialManager.Instance.vkapi.AccessDenied -= VKAccessDenied;
        ActionScreen.Hide();
    }

    public void OnBtnClickOkLink()
    {
        if (isLinked)
        {
            ProfileLinkPopup.Show(Unlink, null, null, true);
        }
        else
        {
            ActionScreen.Show(Localization.Get("WAIT"), Localization.Get("LOAD"), string.Empty);
            SocialManager.Instance.Init(SocialManager.SocialType.OK, null);
            // Two stages: a failed OKLogin only hides the wait screen, while success fetches the
            // OK user whose uid becomes the "ok"-prefixed login id.
            SocialManager.Instance.OKLogin(delegate(bool success)
            {
                if (!success)
                {
                    ActionScreen.Hide();
                    return;
                }

                SocialManager.Instance.GetOKUserInfo((OKUserInfo okUser) =>
                {
                    ActionScreen.Hide();

                    string currentOkLoginID = "ok" + okUser.uid;
                    // A uid that adds no characters leaves only the prefix, so linking is skipped.
                    if (currentOkLoginID == "ok")
                        return;

                    ActionScreen.Show(Localization.Get("WAIT"), Localization.Get("LOAD"), string.Empty);
                    Query.instance.AccountLinked(
						1,
                        currentOkLoginID,
                        Query.instance.CurrentUser.name,
						false,
						false,
                        () => ActionScreen.Hide());

                });
            });
        }
    }

    public void OnBtnClickGPLink()
    {
        if (isLinked)
        {
            ProfileLinkPopup.Show(Unlink, null, null, true);
        }
        else
        {
            // Only the GP path raises Heap.GPNeedLink before CheckGPLink(false); the GC handler
            // calls the same check without it.
            Heap.GPNeedLink = true;
            SocialManager.Instance.CheckGPLink(false);
        }
    }


    public void OnBtnClickGCLink()
    {
        if (isLinked)
        {
            ProfileLinkPopup.Show(Unlink, null, null, true);
        }
        else
        {
            SocialManager.Instance.CheckGPLink(false);
        }
    }

    /// <summary>
    /// Detaches both VK handlers, then links only if the VK API reports a logged-in user, using
    /// "vk" plus GetMyVKid as the id; an id of just the prefix is skipped.
    /// </summary>
    private void VKLoggedIn()
    {
        SocialManager.Instance.vkapi.LoggedIn -= VKLoggedIn;
        SocialManager.Instance.vkapi.AccessDenied -= VKAccessDenied;
        ActionScreen.Hide();

        if (SocialManager.Instance.vkapi.isUserLoggedIn)
        {
            string currentVkLoginID = "vk" + SocialManager.Instance.GetMyVKid();
            if (currentVkLoginID == "vk")
                return;

            ActionScreen.Show(Localization.Get("WAIT"), Localization.Get("LOAD"), string.Empty);
            Query.instance.AccountLinked(
                1,
                currentVkLoginID,
                Query.instance.CurrentUser.name,
				false,
				false,
                () => ActionScreen.Hide());
        }
    }

    /// <summary>
    /// Rejects an unchanged name. The first rename, without the ChangeName flag, costs nothing;
    /// later ones cost ChangeNamePrice, so 0 gold still passes the first time because 0 &gt;= 0. If
    /// gold is short, a dialog offers the gold shop, and declining shows the insufficient-resources
    /// notice.
    /// </summary>
    private void SetNickName(string name)
    {
        if (Query.instance.CurrentUser.name.Equals(name))
        {
            DialogScreen.ShowInfo(Localization.Get("profileMenu.labelInfoNameIsEquals"));
            return;
        }

        var isFirstChange = !Query.instance.CurrentUser.HasFlag(Tanks.Flags.ChangeName);
        int price = !isFirstChange ? (int)Query.instance.ChangeNamePrice : 0;
        if (Query.instance.CurrentUser.gold >= price)
        {
            // labelName is refreshed by OnProfileUpdated, through Query.onProfileNameChanged,
            // rather than here.
            UserService.Instance.ChangeName(name, null, null, null, null);
			iOSGCManager.ChangeName();
        }
        else
        {
            DialogScreen.Show(
                string.Format(Localization.Get("ERRINSUFFICIENTRESOURCES_PARAM"),
                Query.instance.PreparePriceDataStringParameters(price, 0)),
                Localization.Get("ACTION"),
                () => { MainScreen.instance.ShowGold(); },
                () => { DialogScreen.ShowInfo(Localization.Get("ERRINSUFFICIENTRESOURCES")); }, Localization.Get("YES"), Localization.Get("NO"));
        }
    }

    /// <summary>
    /// On success with a user id, first_name is requested and handled in FacebookLoginResult.
    /// Otherwise the error is shown, or the ERRPWD text when there is no user id.
    /// </summary>
    private void FacebookLoginReslt0(FBResult result)
    {
        ActionScreen.Hide();
        if (string.IsNullOrEmpty(result.Error) && FB.UserId != string.Empty)
        {
            FB.API("me?fields=first_name", Facebook.HttpMethod.GET, FacebookLoginResult);
        }
        else
        {
            DialogScreen.ShowInfo((FB.UserId != string.Empty) ? result.Error : Localization.Get("ERRPWD"), "FACEBOOK", "Ok");
        }
    }
    private void FacebookLoginResult(FBResult result)
    {
        JSONObject userJO;
        string name = string.Empty;
        try
        {
            // first_name is unescaped and round-tripped through UTF-8, and a result still holding
            // a backslash becomes empty. A parse failure is logged and leaves name empty, but
            // linking below still goes ahead.
            userJO = new JSONObject(result.Text);
            string firstName = userJO.GetField("first_name").str;
            byte[] nameBytes = System.Text.Encoding.UTF8.GetBytes(System.Text.RegularExpressions.Regex.Unescape(firstName));
            string decodedName = System.Text.Encoding.UTF8.GetString(nameBytes);
            name = decodedName == null || decodedName.Contains("\\") ? string.Empty : decodedName;

            // Names over 15 characters are cut to 15, then back to the last space if it is past
            // index 3, so a 21-character name with a space at index 12 keeps its first 12
            // characters. Only trimmed names are saved to FBName2.
            if (name.Length > 15)
            {
                name = name.Substring(0, 15);
                int index = name.LastIndexOf(' ');
                if (index > 3 && index <= 15)
                    name = name.Substring(0, index);

                PlayerPrefs.SetString("FBName2", name);
            }
        }
        catch (Exception ex)
        {
            Debug.LogException(ex);
        }
        if (string.IsNullOrEmpty(result.Error) && FB.UserId != string.Empty)
        {
            // Links as "fb" plus FB.UserId and re-runs SetData at once to refresh the buttons.
            Query.instance.AccountLinked(
                1, "fb" + FB.UserId, name,
				false,
				false,
                () => ActionScreen.Hide());
            SetData();
        }
        else
        {
            DialogScreen.ShowInfo((FB.UserId != string.Empty) ? result.Error : Localization.Get("ERRPWD"), "FACEBOOK", "Ok");
        }
    }

    /// <summary>
    /// Clears local identity before going back to login: cached unit and power-up choices, stored
    /// login keys, the social session, component prefs and StaticLoaded. Only then does it load the
    /// login menu behind a wait screen.
    /// </summary>
    private void Unlink()
    {
        //Сбрасываем сеть
        //после анлинка юзера сбрасываем закэшированный юнит и кастомку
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

    private void OnProfileUpdated()
    {
        FastPopup.Show(Localization.Get("profileMenu.labelDialogMenuSuccessfulUpdateProfile"));
        labelName.text = Query.instance.CurrentUser.name;
    }
}
