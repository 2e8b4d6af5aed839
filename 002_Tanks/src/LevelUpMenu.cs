/*
 * Level-up popup that shows the new level, the current tier and the gold and money rewards. It
 * also shows either an unlocked-features block or a congratulation block, depending on
 * tierChanged. Show creates it under the UI root and passes SetData to Init. The level-up button
 * runs onClose through ProcessAction and closes. Textures loaded from DLC data in Awake are
 * released in OnDestroy.
 */
using System;
using Tanks;
using UnityEngine;

public class LevelUpMenu : UIMenu
{
    public GameObject levelUpRewardPrefab;

    public UITexture backgroundOverlay;

    public UILabel labelLevel;
    public UILabel labelCurrentTier;
    public UILabel labelNewTierAvailable;

    public UITexture leftWing;
    public UITexture rightWing;

    public UIGrid rewardGrid;
    public GameObject unlockedFeaturesContainer;
    public GameObject congratulationContainer;

    private Action onClose;

    public void Awake() {
        // Both wings use the same texture.
        leftWing.mainTexture = DLCManager.GetData<Texture>("level_wings_01");
        rightWing.mainTexture = DLCManager.GetData<Texture>("level_wings_01");
        backgroundOverlay.mainTexture = DLCManager.GetData<Texture>("level_background_01");
    }

    public static void Show(LevelExp levelExp, bool tierChanged, Action onClose = null)
    {
        GameObject activeScreen = UIMenu.Create<UIRoot, LevelUpMenu>("GUI/popups/levelup/LevelUpMenu");
        LevelUpMenu instance = activeScreen.GetComponent<LevelUpMenu>();
        instance.onClose = onClose;

        instance.Init(delegate
        {
            instance.SetData(levelExp, tierChanged);
        });
    }

    //@Explanation - Привязка срабатывания анонимных событий из NGUI
    public void OnBtnClickLevelUp()
    {
        ProcessAction(onClose);
        Close();
    }

    //@Explanation - Привязка срабатывания анонимных событий из NGUI
    public void OnBtnClickShare()
    {
    }

    private void SetData(LevelExp levelExp, bool tierChanged)
    {
        // Music handling runs even when levelExp is null, which then leaves the labels and rewards
        // unset.
        SoundManager.instance.ProcessMusic();

        if (levelExp == null)
        {
            return;
        }

        labelLevel.text = "" + levelExp.level;
        // Tier is read from the current user, not from levelExp, and indexes the roman symbol
        // table.
        labelCurrentTier.text = Heap.romanTierSymbols[Query.instance.CurrentUser.Tier];
        labelNewTierAvailable.text = string.Format(Localization.Get("levelUpMenu.labelUnlocked1"), Heap.romanTierSymbols[Query.instance.CurrentUser.Tier]);
        // Amounts are truncated to int, and gold is added before money. A zero or negative amount
        // adds no entry.
        AddReward((int)levelExp.gold, "gold");
        AddReward((int)levelExp.money, "money");

        // Exactly one of the two blocks is visible.
        unlockedFeaturesContainer.SetActive(tierChanged);
        congratulationContainer.SetActive(!tierChanged);
    }

    private void AddReward(int amount, string icon)
    {
        if (amount <= 0) return;
        
        GameObject go = NGUITools.AddChild(rewardGrid.gameObject, levelUpRewardPrefab);
        LevelUpRewardRenderer renderer = go.GetComponent<LevelUpRewardRenderer>();
        renderer.SetData(amount, icon);
    }

    public void OnDestroy()
    {
        // Drops this menu's references to the textures loaded in Awake.
        leftWing.mainTexture = null;
        rightWing.mainTexture = null;
        backgroundOverlay.mainTexture = null;
    }
}
