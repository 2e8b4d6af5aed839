/*
 * Edits an existing clan. Show stores the clan and callback, and SetData copies its name, flag,
 * logo, tax and join settings into working fields and fills the form. Each control updates a
 * working value, its label and arrows, and records the change in sendParameters. Logo, flag and
 * tax changes each carry a fee from Settings; the fees are summed into labelEditPrice, and each
 * drops to zero when its value returns to the clan's saved one. OnBtnClickEditClan checks money
 * against the summed fee, sends the collected entries to ClanService and charges the fee only
 * after success.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class ClanEditMenu : UIMenu
{
    /// <summary>
    /// Tax moves in steps of 1 percent between 0 and 50.
    /// </summary>
    private const int TaxPercentages = 1;
    private const int TaxPercentagesMax = 50;

    /// <summary>
    /// The join price moves in steps of 100 between 0 and 50000; UpdateJoinType uses -1 for Open
    /// clans.
    /// </summary>
    private const int JoinPriceIncrement = 100;
    private const int JoinPriceMax = 50000;

    public GameObject countryRendererPrefab;
    public GameObject signRendererPrefab;

    public GameObject settingsContainer;
    public UIInput inputClanName;
    public UISprite iconLogo;
    public UILabel labelSelectedCountry;
    public UILabel labelEditPrice;
    public UILabel labelJoinType;
    public UILabel labelTax;
    public UILabel labelJoinPrice;

    public GameObject signContainer;
    public UIScrollView signScrollView;
    public UIGrid signGrid;

    public GameObject countryContainer;
    public UIScrollView countryScrollView;
    public UIGrid countryGrid;

    public UIWidget joinTypeArrowLeft;
    public UIWidget joinTypeArrowRight;
    public UIWidget taxArrowLeft;
    public UIWidget taxArrowRight;
    public UIWidget joinPriceArrowLeft;
    public UIWidget joinPriceArrowRight;

    /// <summary>
    /// Keyed by field name ("name", "logo", "flag", "tax", "join"), so repeated edits overwrite one
    /// entry instead of adding more.
    /// </summary>
    private Dictionary<string, RequestParameters> sendParameters = new Dictionary<string, RequestParameters>();
    private Clan currentClan;
    private string currentCountryKey = string.Empty;
    private string currentLogoKey = string.Empty;
    private Clan.JoinType currentJoinType = Clan.JoinType.Open;
    private int currentTax;
    private int currentJoinPrice;
    /// <summary>
    /// Each fee is either zero or the full price from Settings. The three are always summed
    /// together, both for the label and for the money check.
    /// </summary>
    private int editClanLogoPrice;
    private int editClanTaxPrice;
    private int editClanFlagPrice;

    private Action onEditClan;

    public static void Show(Clan clan, Action onEditClan = null)
    {
        GameObject menu = Create<UIRoot, ClanEditMenu>("GUI/popups/clan/ClanEditMenu");
        ClanEditMenu instance = menu.GetComponent<ClanEditMenu>();
        instance.onEditClan = onEditClan;
        instance.currentClan = clan;
        instance.Init(instance.SetData);
    }

    private void SetData()
    {
        ShowSettings();

        currentCountryKey = currentClan.flag;
        currentLogoKey = currentClan.logo;
        currentTax = (int) currentClan.tax;
        currentJoinPrice = currentClan.join_price;
        // The join type is not stored on the clan. A join price of -1 means Open; any other value
        // means Invite.
        currentJoinType = currentClan.join_price == -1 ? Clan.JoinType.Open : Clan.JoinType.Invite;

        inputClanName.value = currentClan.name;
        labelJoinType.text = Localization.Get("clan.joinType" + currentJoinType);
        labelTax.text = string.Format("{0}%", currentTax);
        // UpdateJoinType also sets the join-price label and puts a "join" entry into
        // sendParameters. As a result, the join setting goes out with every update even when
        // untouched.
        UpdateJoinType(currentJoinType);
        // Nothing has changed yet, so the fee starts at zero.
        labelEditPrice.text = "0";
        iconLogo.spriteName = Clan.GetClanIconByLogoKey(currentLogoKey);
        labelSelectedCountry.text = !string.IsNullOrEmpty(currentCountryKey) ? Localization.Get("country." + currentCountryKey) : Localization.Get("clanEditMenu.labelCountryNotSelected");

        CheckJoinPriceArrows();
        CheckTaxArrows();
        CheckJoinTypeArrows();
    }

    public void OnBtnClickSelectSign()
    {
        Debug.Log("OnBtnClickSelectSign");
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
        currentJoinType -= 1;
        currentJoinType = Enum.IsDefined(typeof(Clan.JoinType), currentJoinType) ? currentJoinType : Clan.JoinType.Open;
        CheckJoinTypeArrows();
        // UpdateJoinType runs before CheckJoinPriceArrows because it resets the join price: to -1
        // for Open, or to at least 0 for Invite.
        UpdateJoinType(currentJoinType);
        CheckJoinPriceArrows();
    }

    public void OnBtnClickJoinTypeNext()
    {
        Debug.Log("OnBtnClickJoinTypeNext!");
        currentJoinType += 1;
        var count = Enum.GetValues(typeof(Clan.JoinType)).Length;
        currentJoinType = Enum.IsDefined(typeof(Clan.JoinType), currentJoinType) ? currentJoinType : (Clan.JoinType) Enum.GetValues(typeof (Clan.JoinType)).GetValue(count - 1);
        CheckJoinTypeArrows();
        UpdateJoinType(currentJoinType);
        CheckJoinPriceArrows();
    }

    public void OnBtnClickTaxPrevious()
    {
        Debug.Log("OnBtnClickTaxPrevious!");
        currentTax = Mathf.Max(0, currentTax - TaxPercentages);
        labelTax.text = string.Format("{0}%", Math.Max(0, currentTax));
        // The fee compares against the clan's saved tax, not the previous step. With a saved tax
        // of 10, stepping to 11 charges the tax fee and stepping back to 10 clears it, while the
        // "tax" entry stays in sendParameters.
        editClanTaxPrice = (int) currentClan.tax == currentTax ? 0 : (int) Settings.Get<JSONObject>(Def.ClanChangeTaxPrice).n;
        labelEditPrice.text = string.Format("{0}", (editClanTaxPrice + editClanFlagPrice + editClanLogoPrice));
        CheckTaxArrows();
        UpdateSendParameters("tax", currentTax);
    }

    public void OnBtnClickTaxNext()
    {
        Debug.Log("OnBtnClickTaxNext!");
        // Mathf.Min caps the tax at 50, so pressing next at 50 leaves it unchanged.
        currentTax = Mathf.Min(currentTax + TaxPercentages, TaxPercentagesMax);
        labelTax.text = string.Format("{0}%", currentTax);
        editClanTaxPrice = (int) currentClan.tax == currentTax ? 0 : (int) Settings.Get<JSONObject>(Def.ClanChangeTaxPrice).n;
        labelEditPrice.text = string.Format("{0}", (editClanTaxPrice + editClanFlagPrice + editClanLogoPrice));
        CheckTaxArrows();
        UpdateSendParameters("tax", currentTax);
    }

    public void OnBtnClickJoinPricePrevious()
    {
        Debug.Log("OnBtnClickJoinPricePrevious!");
        // Example: 150 becomes 50, then 0, which shows as free. The price never goes below 0 here,
        // so only UpdateJoinType produces -1.
        currentJoinPrice = Math.Max(0, currentJoinPrice - JoinPriceIncrement);
        labelJoinPrice.text = currentJoinPrice > 0 ? currentJoinPrice.ToString() : Localization.Get("clanProfileMenu.free");
        CheckJoinPriceArrows();
        UpdateSendParameters("join", currentJoinPrice);
    }

    public void OnBtnClickJoinPriceNext()
    {
        Debug.Log("OnBtnClickJoinPriceNext!");
        // Capped at 50000. Changing the join price carries no fee.
        currentJoinPrice = Math.Min(JoinPriceMax, currentJoinPrice + JoinPriceIncrement);
        labelJoinPrice.text = currentJoinPrice > 0 ? currentJoinPrice.ToString() : Localization.Get("clanProfileMenu.free");
        CheckJoinPriceArrows();
        UpdateSendParameters("join", currentJoinPrice);
    }

    /// <summary>
    /// The "name" entry exists only while the text differs from the saved name. The raw input value
    /// is sent, and a name change carries no fee.
    /// </summary>
    public void OnInputChange()
    {
        if (inputClanName.value != currentClan.name)
        {
            UpdateSendParameters("name", 0, inputClanName.value);
        }
        else
        {
            RemoveSendParameters("name");
        }
    }

    public void OnBtnClickEditClan()
    {
        Debug.Log("OnBtnClickEditClan!");
        // fullPrice is captured before the request, and the success callback subtracts this same
        // amount even if the fee fields change in the meantime.
        var fullPrice = editClanTaxPrice + editClanFlagPrice + editClanLogoPrice;

        if (Query.instance.CurrentUser.GetMoney() < fullPrice)
        {
            DialogScreen.ShowInfo(Localization.Get("ERRMONEY"));
            return;
        }

        List<RequestParameters> parameters = new List<RequestParameters>();
        // The entries are copied into a list; the dictionary itself is not cleared after sending.
        parameters.AddRange(sendParameters.Values);
        ActionScreen.Show(Localization.Get("WAIT"), string.Empty, string.Empty);

        ClanService.Instance.UpdateClan(parameters, null,
            result =>
            {
                // Money is deducted only on success. On error, the wait screen is hidden and the
                // localized error is shown.
                Query.instance.CurrentUser.AddMoney(-fullPrice);
                Query.instance.MoneyChanged();
                ActionScreen.Hide();
                FastPopup.Show(Localization.Get("clanEditMenu.okClanUpdateSuccessfully"));
                if (onEditClan != null)
                {
                    onEditClan();
                }
                Close();
            },
            error =>
            {
                ActionScreen.Hide();
                DialogScreen.ShowInfo(Localization.Get(error.ErrorKey));
            });
    }

    public void OnBtnClickClose()
    {
        Debug.Log("OnBtnClickClose!");
        Close();
    }

    private void ShowSettings()
    {
        settingsContainer.SetActive(true);
        signContainer.SetActive(false);
        countryContainer.SetActive(false);
    }

    private void ShowSelectSign()
    {
        settingsContainer.SetActive(false);
        signContainer.SetActive(true);
        countryContainer.SetActive(false);

        // Logo keys are "1" to "19"; clearing first keeps rows from piling up when the panel
        // reopens.
        signGrid.transform.ClearUIGridOrTable();

        for (var i = 1; i <= 19; i++)
        {
            var row = NGUITools.AddChild(signGrid.gameObject, signRendererPrefab);
            row.GetComponent<ClanEditLogoRenderer>().SetData(string.Format("{0}", i), OnLogoSelected);
        }

        signGrid.onReposition = signScrollView.ResetPosition;
        signGrid.Reposition();
    }

    private void ShowSelectCountry()
    {
        settingsContainer.SetActive(false);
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
        currentLogoKey = logoKey;
        iconLogo.spriteName = Clan.GetClanIconByLogoKey(logoKey);
        // The fee applies whenever the chosen logo differs from the clan's saved one, so picking
        // the saved logo again removes both the fee and the "logo" entry.
        editClanLogoPrice = currentClan.logo != currentLogoKey ? (int) Settings.Get<JSONObject>(Def.ClanChangeLogoPrice).n : 0;        
        labelEditPrice.text = string.Format("{0}", (editClanTaxPrice + editClanFlagPrice + editClanLogoPrice));

        if (currentClan.logo == logoKey)
        {
            RemoveSendParameters("logo");
        }
        else
        {
            UpdateSendParameters("logo", 0, logoKey);
        }
        ShowSettings();
    }

    private void OnCountrySelected(string countryKey)
    {
        Debug.Log("OnCountrySelected:" + countryKey);
        currentCountryKey = countryKey;
        labelSelectedCountry.text = Localization.Get("country." + currentCountryKey);

        // The flag fee follows the same rule: it applies only while the chosen country differs
        // from the clan's saved flag.
        editClanFlagPrice = currentClan.flag != currentCountryKey ? (int) Settings.Get<JSONObject>(Def.ClanChangeFlagPrice).n : 0;
        labelEditPrice.text = string.Format("{0}", (editClanTaxPrice + editClanFlagPrice + editClanLogoPrice));

        if (currentClan.flag == countryKey)
        {
            RemoveSendParameters("flag");
        }
        else
        {
            UpdateSendParameters("flag", 0, countryKey);
        }

        ShowSettings();
    }

    /// <summary>
    /// Creates the entry on first use, then overwrites its data. String fields pass 0 as intValue,
    /// and numeric fields leave stringValue null.
    /// </summary>
    private void UpdateSendParameters(string parameterKey, int intValue, string stringValue = null)
    {
        if (!sendParameters.ContainsKey(parameterKey))
        {
            sendParameters.Add(parameterKey, new RequestParameters());
        }
        sendParameters[parameterKey].UpdateData(parameterKey, intValue, stringValue);
    }

    /// <summary>
    /// Removing a key that is not present does nothing.
    /// </summary>
    private void RemoveSendParameters(string parameterKey)
    {
        if (sendParameters.ContainsKey(parameterKey))
        {
            sendParameters.Remove(parameterKey);
        }
    }

    /// <summary>
    /// Open forces the join price to -1 and shows free. Invite turns -1 into 0 but keeps a positive
    /// price, so switching from Open gives 0 and the next step gives 100.
    /// </summary>
    private void UpdateJoinType(Clan.JoinType joinType)
    {
        if (joinType == Clan.JoinType.Open)
        {
            currentJoinPrice = -1;
            labelJoinPrice.text = Localization.Get("clanProfileMenu.free");
        }
        else
        {
            currentJoinPrice = Math.Max(0, currentJoinPrice);
            labelJoinPrice.text = currentJoinPrice > 0 ? currentJoinPrice.ToString(): Localization.Get("clanProfileMenu.free");
        }
        labelJoinType.text = Localization.Get("clan.joinType" + currentJoinType);
        UpdateSendParameters("join", currentJoinPrice);
    }

    private void CheckJoinTypeArrows()
    {
        // The right arrow shows while the join type's number is below the enum's value count minus
        // one. The left arrow shows only above Invite.
        joinTypeArrowRight.gameObject.SetActive(currentJoinType < (Clan.JoinType) Enum.GetValues(typeof (Clan.JoinType)).Length - 1);
        joinTypeArrowLeft.gameObject.SetActive(currentJoinType > Clan.JoinType.Invite);
    }

    private void CheckTaxArrows()
    {
        taxArrowRight.gameObject.SetActive(currentTax < TaxPercentagesMax);
        taxArrowLeft.gameObject.SetActive(currentTax > 0);
    }

    private void CheckJoinPriceArrows()
    {
        // The join-price arrows appear only for Invite, each hidden at its end of the 0 to 50000
        // range. For Open the price is -1, so both are hidden.
        joinPriceArrowRight.gameObject.SetActive(currentJoinPrice < JoinPriceMax && currentJoinType == Clan.JoinType.Invite);
        joinPriceArrowLeft.gameObject.SetActive(currentJoinPrice > 0 && currentJoinType == Clan.JoinType.Invite);
    }
}
