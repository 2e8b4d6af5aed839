/*
 * Shows a popup listing every supported language as a row and switches the game's language when a
 * row is picked. Show creates the popup and hands SetData to Init. SetData builds the rows and
 * remembers the row for the current language in activeLanguage. OnSelect applies the new locale,
 * moves the highlight to the picked row, and then rebuilds the chat state for the new language.
 */
using Tanks;
using UnityEngine;

public class LanguageSettingsPopup : UIMenu
{
    public GameObject languagePrefab;
    public UIGrid grid;

    /// <summary>
    /// The row currently shown as selected. It is null when Localization.language matches no
    /// supported language.
    /// </summary>
    private LanguageSettingsRenderer activeLanguage;

    public static LanguageSettingsPopup Show()
    {
        GameObject go = Create<UIRoot, LanguageSettingsPopup>("GUI/popups/Settings/LanguageSettingsPopup", Vector4.zero, true);
        LanguageSettingsPopup script = go.GetComponent<LanguageSettingsPopup>();
        script.Init(script.SetData);
        return script;
    }

    private void SetData()
    {
        for (int i = 0; i < SupportedLanguages.supportedLanguages.Count; i++)
        {
            string languageKey = SupportedLanguages.supportedLanguages[i];
            GameObject newBar = NGUITools.AddChild(grid.gameObject, languagePrefab);
            NGUIToolsExt.BringForwardInParent(grid.gameObject, newBar);
            LanguageSettingsRenderer languageSettingsRenderer = newBar.GetComponent<LanguageSettingsRenderer>();
            // Each row's callback captures its own renderer and key, so one OnSelect handles every
            // row.
            languageSettingsRenderer.SetData(languageKey, Localization.language == languageKey,
                () => OnSelect(languageSettingsRenderer, languageKey));
            if (Localization.language == languageKey)
            {
                activeLanguage = languageSettingsRenderer;
            }
        }
        // The grid is laid out once, after all rows are added.
        grid.Reposition();
    }

    private void OnSelect(LanguageSettingsRenderer renderer, string language)
    {
        Debug.Log("Language selected:" + language);
        SetLanguage(language);
        // The old row is unmarked before the new one is marked, so only one row stays highlighted,
        // even when the same row is picked again.
        if (activeLanguage != null)
        {
            activeLanguage.UpdateData(false);
        }
        renderer.UpdateData(true);
        activeLanguage = renderer;
        // Chat is cleared and the global and support channels are joined again after the language
        // change.
        ChatManager.Instance.ClearChatHistory();
        ChatManager.Instance.JoinChannel(ChatManager.GetGlobalChannel());
        ChatManager.Instance.JoinChannel(ChatManager.GetSupportChannel());
        // History is requested for the global channel, the user's clan id as a string, and the
        // support channel. The first character is removed from each channel name.
        ChatManager.Instance.GetChatHistory(new[]
        {
            ChatManager.GetGlobalChannel().Remove(0, 1), string.Empty + Query.instance.CurrentUser.clan_id,
            ChatManager.GetSupportChannel().Remove(0, 1)
        });
        MainScreen.instance.chatPanel.SwitchChannel(ChatManager.GetGlobalChannel());
    }

    /// <summary>
    /// Order matters here: Localization.language is set first, because ChangeLocale reads it back
    /// and HintService is re-initialised after the switch.
    /// </summary>
    private void SetLanguage(string language)
    {
        Localization.language = language;
        HintService.Instance.Init();
        UserService.Instance.ChangeLocale(Localization.language);
    }

    public void OnBtnClickClose()
    {
        Debug.Log("OnBtnClickClose!");
        Close();
    }
}
