/*
 * Runs the clan-creation popup. Show builds it from a prefab, stores the caller's callback and
 * hands SetData to Init, and SetData loads the creation price and minimum level from Settings. One
 * GameObject swaps between three panels: the settings form, a grid of logo signs and a grid of
 * countries. Picking an entry in either grid stores its key and returns to the form.
 * OnBtnClickCreate validates the form and then either creates the clan directly or goes through a
 * gold top-up popup. CreateClan sends the request, then updates the cached user, money and clan
 * chat, and hands the new clan to the callback.
 */
using System;
using UnityEngine;

public class ClanCreateMenu : UIMenu
{
    public GameObject countryRendererPrefab;
    public GameObject signRendererPrefab;
    public GameObject createContainer;
    public UISprite clanIcon;
    public UIInput inputClanName;
    public UILabel labelSelectedCountry;
    public UILabel labelJoinType;
    public UILabel labelClanCreatePrice;
    public UIWidget arrowLeft;
    public UIWidget arrowRight;
    public GameObject signContainer;
    public UIScrollView signScrollView;
    public UIGrid signGrid;
    public GameObject countryContainer;
    public UIScrollView countryScrollView;
    public UIGrid countryGrid;
    /// <summary>
    /// Starts at Open. The arrow handlers step it through the enum, and CheckArrows hides whichever
    /// arrow has nothing beyond it.
    /// </summary>
    private Clan.JoinType currentJoinType = Clan.JoinType.Open;
    private string selectedLogoKey = string.Empty;
    private string selectedCountryKey = string.Empty;
    /// <summary>
    /// Set in SetData. Mathf.Abs keeps it non-negative even if the setting holds a negative number,
    /// since it is later compared with and subtracted from the player's money.
    /// </summary>
    private int createClanPrice;
    private int createClanPlayerMinLevel;
    private Action<Clan> onCreateClan;

    public static void Show(Action<Clan> onCreateClan)
    {
        GameObject menu = Create<UIRoot, ClanCreateMenu>("GUI/popups/clan/ClanCreateMenu");
        ClanCreateMenu instance = menu.GetComponent<ClanCreateMenu>();
        instance.onCreateClan = onCreateClan;
        instance.Init(instance.SetData);
    }

    private void SetData()
    {
        ShowCreateSettings();

        createClanPrice = Mathf.Abs((int) Settings.Get<JSONObject>(Def.ClanCreatePrice).n);
        createClanPlayerMinLevel = (int) Settings.Get<JSONObject>(Def.ClanCreateMinLevel).n;

        labelClanCreatePrice.text = string.Format("{0}", createClanPrice);
        labelJoinType.text = Localization.Get("clan.joinType" + currentJoinType);

        CheckArrows();
        labelSelectedCountry.text = !string.IsNullOrEmpty(selectedCountryKey) ? Localization.Get("country." + selectedCountryKey) : Localization.Get("clanCreateMenu.labelCountryNotSelected");
    }

    public void OnBtnClickSelectSign()
    {
        Debug.Log("OnBtnClickSelectSign!");
        ShowSelectSign();
    }

    public void OnBtnClickSelectCountry()
    {
        Debug.Log("OnBtnClickSelectCountry!");
        ShowSelectCountry();
    }

    public void OnBtnClickJoinTypePrevious()
    {
        Debug.Log("OnBtnClickJoinTypePrevious!");
        // Stepping below the lowest defined value gives an undefined enum number, which the next
        // line catches and replaces with Open.
        currentJoinType -= 1;
        currentJoinType = Enum.IsDefined(typeof (Clan.JoinType), currentJoinType) ? currentJoinType : Clan.JoinType.Open;
        labelJoinType.text = Localization.Get("clan.joinType" + currentJoinType);
        CheckArrows();
    }

    public void OnBtnClickJoinTypeNext()
    {
        Debug.Log("OnBtnClickJoinTypeNext!");
        currentJoinType += 1;
        var joinTypesCount = Enum.GetValues(typeof (Clan.JoinType)).Length;
        // Enum.GetValues returns the values sorted by their numbers, so a step past the end snaps
        // back to the highest defined join type.
        currentJoinType = Enum.IsDefined(typeof (Clan.JoinType), currentJoinType) ? currentJoinType : (Clan.JoinType) Enum.GetValues(typeof (Clan.JoinType)).GetValue(joinTypesCount - 1);
        CheckArrows();
        labelJoinType.text = Localization.Get("clan.joinType" + currentJoinType);
    }

    private void CheckArrows()
    {
        var joinTypes = Enum.GetValues(typeof (Clan.JoinType));
        // The right arrow shows only while a higher join type exists and the left only while a
        // lower one exists, so the handlers normally stay within the defined values.
        arrowRight.gameObject.SetActive(currentJoinType < (Clan.JoinType) joinTypes.GetValue(joinTypes.Length - 1));
        arrowLeft.gameObject.SetActive(currentJoinType > (Clan.JoinType) joinTypes.GetValue(0));
    }

    public void OnBtnClickCreate()
    {
        Debug.Log("OnBtnClickCreate!");
        // NGUI markup symbols are stripped and whitespace trimmed first, so a name made only of
        // symbols or spaces counts as empty.
        var clanName = NGUIText.StripSymbols(inputClanName.value).Trim();

        // Checks run in the order name, country, player level, money, and the first failure shows
        // its message and stops. The logo is not checked here.
        if (string.IsNullOrEmpty(clanName))
        {
            DialogScreen.ShowInfo(Localization.Get("clanCreateMenu.errorClanNameIsEmpty"));
            return;
        }

        if (string.IsNullOrEmpty(selectedCountryKey))
        {
            DialogScreen.ShowInfo(Localization.Get("clanCreateMenu.errorClanCountryIsEmpty"));
            return;
        }

        if (Query.instance.CurrentUser.level < createClanPlayerMinLevel)
        {
            DialogScreen.ShowInfo(string.Format(Localization.Get("clanCreateMenu.errorClanPlayerMinLevel"), createClanPlayerMinLevel));
            return;
        }

        // Example: a price of 1000 with money of 300 gives a shortfall of 700, which is passed to
        // the gold popup. Its confirm action creates the clan with forGold set.
        if (createClanPrice > Query.instance.CurrentUser.GetMoney())
        {
            BuildingActionForGoldPopup.Show(createClanPrice - Query.instance.CurrentUser.GetMoney(), "clanCreateMenu.buttonCreate", Localization.Get("clanCreateMenu.descAddMoney"),
                () => CreateClan(clanName, true), "money_offer_01");
           return;
        }

        CreateClan(clanName, false);

    }

    public void OnBtnClickClose()
    {
        Close();
    }

    private void CreateClan(string clanName, bool forGold)
    {
        ActionScreen.Show(Localization.Get("WAIT"), string.Empty, string.Empty);
        // The player's fields and money change only in the success callback. A failed request
        // leaves them untouched and just shows the localized error.
        ClanService.Instance.CreateClan(clanName, selectedCountryKey, selectedLogoKey, currentJoinType, forGold, null, clan =>
        {
            Query.instance.CurrentUser.clan_id = clan.id;
            // The creator is given position 1 locally as soon as the server confirms.
            Query.instance.CurrentUser.clan_position = 1;
            if (forGold)
            {
                // Uses the same offer key as the popup: the shortfall, recomputed from current
                // money, times that offer's ratio is taken from gold, then all remaining money is
                // spent. With price 1000 and money 300, gold drops by ratio × 700 and money by
                // 300.
                Query.instance.CurrentUser.gold -= BuildingActionForGoldPopup.calculateRatio("money_offer_01") * (createClanPrice - Query.instance.CurrentUser.GetMoney());
                Query.instance.CurrentUser.SpendMoney(Query.instance.CurrentUser.GetMoney());
            }
            else
            {
                Query.instance.CurrentUser.SpendMoney(createClanPrice);
            }
            Query.instance.MoneyChanged();
            ActionScreen.Hide();
            FastPopup.Show(Localization.Get("clanCreateMenu.okClanCreateSuccessfully"));
            ProcessAction(onCreateClan, clan);
            ChatManager.Instance.JoinClanChat(clan.id);
            Close();
        }, error =>
        {
            ActionScreen.Hide();
            DialogScreen.ShowInfo(Localization.Get(error.ErrorKey));
        });
    }

    private void ShowCreateSettings()
    {
        createContainer.SetActive(true);
        signContainer.SetActive(false);
        countryContainer.SetActive(false);
    }

    private void ShowSelectSign()
    {
        createContainer.SetActive(false);
        signContainer.SetActive(true);
        countryContainer.SetActive(false);

        signGrid.transform.ClearUIGridOrTable();

        // Logo keys are the strings "1" to "19". The grid is cleared first so reopening the panel
        // does not duplicate rows.
        for (var i = 1; i <= 19; i++)
        {
            var row = NGUITools.AddChild(signGrid.gameObject, signRendererPrefab);
            row.GetComponent<ClanEditLogoRenderer>().SetData(string.Format("{0}", i), OnLogoSelected);
        }

        // The scroll-view reset is hooked before Reposition so it runs after the rows are laid
        // out.
        signGrid.onReposition = signScrollView.ResetPosition;
        signGrid.Reposition();
    }

    private void ShowSelectCountry()
    {
        createContainer.SetActive(false);
        signContainer.SetActive(false);
        countryContainer.SetActive(true);

        countryGrid.transform.ClearUIGridOrTable();

        foreach (var country in ClanService.countries)
        {
            var row = NGUITools.AddChild(countryGrid.gameObject, countryRendererPrefab);
            row.GetComponent<ClanCreateEditCountryRenderer>().SetData(country.Key, OnCountrySelected);
        }

        countryGrid.onReposition = countryScrollView.ResetPosition;
        countryGrid.Reposition();
    }

    private void OnLogoSelected(string logoKey)
    {
        Debug.Log("OnLogoSelected:" + logoKey);
        selectedLogoKey = logoKey;
        // Picking a logo only updates the preview and the stored key; nothing is sent until the
        // clan is created.
        clanIcon.spriteName = Clan.GetClanIconByLogoKey(logoKey);
        ShowCreateSettings();
    }

    private void OnCountrySelected(string countryKey)
    {
        Debug.Log("OnCountrySelected:" + countryKey);
        selectedCountryKey = countryKey;
        labelSelectedCountry.text = Localization.Get("country." + selectedCountryKey);
        ShowCreateSettings();
    }
}
