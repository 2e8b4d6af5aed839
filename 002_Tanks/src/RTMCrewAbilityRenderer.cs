/*
 * Drives one crew-ability button from the tower of a tank. SetData must run first: it caches the
 * tank and tower, picks the icon, and decides whether to show a duration bar and whether the skill
 * counts as a repair. Update then reads the tower's timing fields each frame to fill the duration
 * bar and cooldown sprite, show the blocked overlay and tint the button active or inactive.
 * OnClick fires the ability unless the slot is empty, a repair is pointless, or the tower is
 * blocked. A long tap shows the skill tooltip.
 */
using System;
using System.Linq;
using Tanks;
using UnityEngine;

public class RTMCrewAbilityRenderer : MonoBehaviour {

    public const string ARROW_PREFIX = "RTMCrewAbility_tutorial_point_";

    public GameObject activeState;
    public GameObject unvailableState;

    public UISprite icon;
    public UISprite cooldown;

    public UISprite activeSprite;
    public GameObject activeSpriteFrame;
    public GameObject notActiveSpriteFrame;
    public GameObject blockedSprite;
    public GameObject unavailableByLevelState;

    public GameObject abilityHintSpawnPoint;
    
    public UISprite durationBar;
    public GameObject durationGO;

    [HideInInspector]
    public Int32 hangarID;
    UnitTower currTower;
	Tank currTank;
    private TutorialElement arrowElement;
    private bool showDuration;
    private float fullDuration;
    private bool IsRepairSkill;
    /// <summary>
    /// Only the y component is rewritten in Update; x and z stay 1 and are copied into the bar
    /// scale.
    /// </summary>
    private Vector3 durationV = new Vector3(1, 1, 1);

    public void SetData(Tank tank) {

        cooldown.fillAmount = 0;

        cooldown.gameObject.SetActive(true);
        currTank = tank;
        currTower = tank.tower;

		hangarID = tank.tower.hangarID;

		
        bool isEmpty = IsEmpty();
        icon.spriteName = isEmpty ? "no_skill_01" : currTower.activeAbilityNew.name;
		// A slot can hold an ability and still show the level lock: this is true for a null
		// ability or any level of zero or below.
		bool isNotAvailable = currTower.activeAbilityNew == null || currTower.activeAbilityNew.lvl <= 0;
		unavailableByLevelState.SetActive(isNotAvailable);
		
        activeState.SetActive(!isEmpty);
        unvailableState.SetActive(isEmpty);
        SetActive(!isEmpty);

        fullDuration = 0;
        showDuration = false;

        IsRepairSkill = false;
        
        if (!isEmpty) {

            Skills sk = currTower.activeAbilityNew;

            // Shell skills never get a duration bar, even with a positive time parameter.
            fullDuration = (float)sk.GetParamValueByType(Skills.ParamType.time);
            if (fullDuration > 0) {
                showDuration = true;
            }
            if (sk.IsShellSkill()) { 
                showDuration = false;
            }

            // Either an absolute or a percentage HP restore marks a repair skill, which OnClick
            // and Update then treat as useless at full HP.
            if (sk.GetParamValueByType(Skills.ParamType.HPRestore) > 0 ||
                sk.GetParamValueByType(Skills.ParamType.HPRestorePr) > 0) {
                IsRepairSkill = true;
            }
        }

        durationGO.SetActive(showDuration);
        InitTutorialArrowPoint(tank.tower);
    }

    private void SetActive(bool isActive) {

        activeSprite.color = isActive ? Color.green : Color.red;
        activeSpriteFrame.SetActive(isActive);
        notActiveSpriteFrame.SetActive(!isActive);
    }

    private void InitTutorialArrowPoint(UnitTower tower) {
        // Takes the first TutorialElement on this object or its children; setArrowTutorElementId
        // does nothing if none was found.
        arrowElement = gameObject.GetComponentInChildren<TutorialElement>();
    }

    public void setArrowTutorElementId(string newid) {
        if (arrowElement != null) {
            arrowElement.id = newid;
        }
    }

    public void OnClick() {

        if (IsEmpty())
            return;

		if (IsRepairSkill && currTower.HPAttribute.HP >= currTower.HPAttribute.fullHP) {
			return;
		}

        // A tap on a blocked ability only clears the block and returns, so the ability is used on
        // the next tap.
        if (currTower.activeAbilityBlocked) {
            currTower.activeAbilityBlocked = false;
            return;
        }
       
        currTower.UseActiveAbilityNew();
        SetActive(false);
    }

    private Boolean IsEmpty() {
        return currTower == null || currTower.activeAbilityNew == null;
    }

    void Update() {

        if (currTank == null) {
            return;
        }
        // A dead tank dims the whole active state to half alpha and skips all timer updates.
        if (currTank.dead) {
            activeState.GetComponent<UIWidget>().alpha = 0.5f;
            SetActive(false);
            return;
        }
        if (IsEmpty())
            return;

        Skills sk = currTower.activeAbilityNew;

        if (showDuration) {
            double t = currTower.activeAbilityUsedTime;
            if (t != 0) {
                // Elapsed time is clamped to [0, fullDuration], and the bar's y scale is 1 minus
                // that fraction, so it shrinks as time runs. Example: fullDuration 10, used 4 ago
                // gives p 0.4 and scale 0.6. With no use time recorded, p is 1 and the bar has
                // zero height.
                float s = Mathf.Clamp((float)currTower.GetTime() - (float)t, 0, fullDuration);
                float p = Mathf.Min(1, s / fullDuration);
                
                durationV.y = p;
            } else {
                durationV.y = 1;
            }

            durationBar.transform.localScale = new Vector3(durationV.x, 1f - durationV.y, durationV.z);
        }

        // A non-zero end time means the ability is still recharging. The fill is the remaining
        // time over the cooldown: 3 left of 12 gives 0.25.
        bool wait = currTower.activeAbilityEndTime != 0;

        if (wait && (sk.GetParamValueByType(Skills.ParamType.cooldown) > 0)) {
            double t = currTower.activeAbilityEndTime - currTower.GetTime();
            double p = t / (float)sk.GetParamValueByType(Skills.ParamType.cooldown);
            cooldown.fillAmount = (float)p;
        } else {
            cooldown.fillAmount = 0;
        }

        var blocked = (currTower.activeAbilityBlocked || currTower.crewContused);

        if (blockedSprite.activeSelf != blocked) {
            blockedSprite.SetActive(blocked);
        }

        // The button turns inactive while recharging, blocked, dead, at full HP for a repair
        // skill, contused, or at level zero or below.
        bool inactive = wait
            || currTower.activeAbilityBlocked
            || currTower.IsDead()
            || (IsRepairSkill && currTower.HPAttribute.HP >= currTower.HPAttribute.fullHP)
            || currTower.crewContused
            || currTower.activeAbilityNew.lvl <= 0;

        SetActive(!inactive);
    }

    public void OnLongTap() {
        if (IsEmpty())
            return;
        SkillTooltip.Show(currTower.activeAbilityNew.skillId, currTower.activeAbilityNew.lvl, abilityHintSpawnPoint);
    }
}
