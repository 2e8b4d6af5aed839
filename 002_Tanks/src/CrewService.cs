/*
 * Answers skill-upgrade questions against the per-skill requirement table held by Query.instance,
 * and sends crew actions (skill upgrade, skill swap, training, selling, renaming) to the server.
 * After the server accepts an action, it mirrors the change in local user state. The requirement
 * table is keyed first by skill index, then by level, and every check reads it fresh through
 * GetSkillRequirementSettings. Each request method builds a parameter map, serializes it with
 * JsonHelper and hands NetworkHelper.SendReceiveData a callback. That callback always runs
 * onComplete first, then, only when a result arrived, applies the local change and calls onGet;
 * onError is passed to NetworkHelper unchanged.
 */
using System;
using System.Collections.Generic;
using Tanks;
using UnityEngine;
using System.Linq;

// PLEASE DO NOT MAKE NEW REQUESTS CLASSES.
// USE THIS OBJECT TO WORK WITH CREW.

public class CrewService : AbstractService
{
    public const float CrewTransferExperienceDiff = 60.0f;

    /// <summary>
    /// Single shared instance, created on the first read of Instance and reused afterwards; the
    /// protected constructor keeps code outside the class hierarchy from calling new directly.
    /// </summary>
    private static CrewService instance;

    protected CrewService()
    {
    }

    public static CrewService Instance
    {
        get
        {
            if (instance == null)
            {
                instance = new CrewService();
            }
            return instance;
        }
    }

    /// <summary>
    /// A level counts as maxed once it reaches the highest level; for an unknown skill index the
    /// max is 0, so any level of 0 or more reports maxed.
    /// </summary>
    public bool IsSkillMaxUpgraded(int skillIndex, int skillLevel)
    {
        return skillLevel >= GetSkillMaxLevel(skillIndex);
    }

    /// <summary>
    /// Treats the level keys as running from 0 without gaps, so the top level is the entry count
    /// minus one: a skill with six requirement entries has max level 5.
    /// </summary>
    public int GetSkillMaxLevel(int skillIndex)
    {
        Dictionary<int, Dictionary<int, SkillRequirement>> requirements = GetSkillRequirementSettings();
        if (requirements.ContainsKey(skillIndex) == false)
        {
            return 0;
        }

        Dictionary<int, SkillRequirement> req = requirements[skillIndex];
        return req.Count - 1;
    }

    /// <summary>
    /// A skill opens when the crew reaches the crew level required for skill level 1; an unknown
    /// index or a null table gives false, while a table with no level-1 entry makes the indexer
    /// throw KeyNotFoundException.
    /// </summary>
    public bool IsSkillOpened(int skillIndex, int crewLevel)
    {
        Dictionary<int, Dictionary<int, SkillRequirement>> requirements = GetSkillRequirementSettings();
        if (requirements.ContainsKey(skillIndex) == false)
        {
            return false;
        }

        Dictionary<int, SkillRequirement> skillReqs = requirements[skillIndex];

        if (skillReqs == null)
        {
            return false;
        }


        return crewLevel >= skillReqs[1].crewLevel;
    }

    /// <summary>
    /// skillLevel is the target level, not the current one, so callers pass current + 1. Example:
    /// crew level 12 and target level 3 needing crewLevel 10 gives true. A target with no entry,
    /// such as one past the top level, gives false, which also blocks upgrades beyond the max.
    /// </summary>
    public bool CanUpgradeSkill(int skillIndex, int skillLevel, int crewLevel)
    {
        Dictionary<int, Dictionary<int, SkillRequirement>> requirements = GetSkillRequirementSettings();
        if (requirements.ContainsKey(skillIndex) == false)
        {
            return false;
        }

        Dictionary<int, SkillRequirement> skillReqs = requirements[skillIndex];

        if (skillReqs.ContainsKey(skillLevel) == false)
        {
            return false;
        }


        return crewLevel >= skillReqs[skillLevel].crewLevel;
    }

    /// <summary>
    /// Tests each of the five slots at its next level and stops at the first that can be upgraded;
    /// elite crew also have eliteSkilllvl + 1 tested against the requirement table of skill index
    /// 4.
    /// </summary>
    public bool CanUpgradeAnySkill(UserCrew crew)
    {
        return CanUpgradeSkill(0, crew.skilllvl1 + 1, crew.level)
            || CanUpgradeSkill(1, crew.skilllvl2 + 1, crew.level)
            || CanUpgradeSkill(2, crew.skilllvl3 + 1, crew.level)
            || CanUpgradeSkill(3, crew.skilllvl4 + 1, crew.level)
            || CanUpgradeSkill(4, crew.skilllvl5 + 1, crew.level)
            || (crew.IsElite() && CanUpgradeSkill(4, crew.eliteSkilllvl + 1, crew.level));
    }

    /// <summary>
    /// Returns null rather than throwing when either the skill index or the level is missing, so
    /// callers must check before reading requirements.
    /// </summary>
    public SkillRequirement GetSkillRequirement(int skillIndex, int level)
    {
        Dictionary<int, Dictionary<int, SkillRequirement>> requirements = GetSkillRequirementSettings();
        Dictionary<int, SkillRequirement> reqs;

        if (requirements.TryGetValue(skillIndex, out reqs) == false)
        {
            return null;
        }

        if (reqs.ContainsKey(level) == false)
        {
            return null;
        }

        return reqs[level];
    }

    /// <summary>
    /// Returns the stored level map itself rather than a copy, so edits by a caller change the
    /// shared settings.
    /// </summary>
    public Dictionary<int, SkillRequirement> GetSkillRequirements(int skillIndex)
    {
        Dictionary<int, Dictionary<int, SkillRequirement>> requirements = GetSkillRequirementSettings();
        Dictionary<int, SkillRequirement> reqs;

        if (requirements.TryGetValue(skillIndex, out reqs) == false)
        {
            return null;
        }

        return reqs;
    }

    /// <summary>
    /// Every lookup in this service goes through here, so all checks see the current contents of
    /// Query.instance.skillRequirementSettings.
    /// </summary>
    public Dictionary<int, Dictionary<int, SkillRequirement>> GetSkillRequirementSettings()
    {
        return Query.instance.skillRequirementSettings;
    }

    /// <summary>
    /// Local state changes only if the checks pass again once the server answers: the skill must be
    /// below its max and the user must hold the next level's requirements, which are then consumed.
    /// onGet runs whether or not the local change was applied.
    /// </summary>
    public void UpgradeCrewSkill(UserCrew userCrew, int skillIndex, Action onComplete = null, Action<RequestResult> onGet = null, Action<RequestResult> onError = null, Action<string> onFail = null)
    {
        Dictionary<string, string> parameters = new Dictionary<string, string>();

        parameters.Add("id", string.Empty + userCrew.id);
        parameters.Add("n", string.Empty + skillIndex);

        NetworkHelper.SendReceiveData<RequestResult>("UpgradeCrewSkill", JsonHelper.ToJson(parameters),
            delegate (RequestResult receivedData, String serverTime)
            {
                ProcessAction(onComplete);

                if (receivedData != null)
                {
                    // The level is read before upgrading, so the requirement fetched is for the
                    // level being bought. Because of the && order, req.requirements is read only
                    // when the skill is not yet maxed.
                    int skillLevel = userCrew.GetSkillLevelByIndex(skillIndex);

                    SkillRequirement req = GetSkillRequirement(skillIndex, skillLevel + 1);
                    if (IsSkillMaxUpgraded(skillIndex, skillLevel) == false && EvolveService.Instance.HasRequirements(Query.instance.CurrentUser, req.requirements, false))
                    {
                        userCrew.UpgradeSkillByIndex(skillIndex);
                        EvolveService.Instance.ConsumeRequirements(Query.instance.CurrentUser, req.requirements);
                    }
                    ProcessAction<RequestResult>(onGet, receivedData);
                }

            }, onError);
    }

    /// <summary>
    /// The price of a swap is the level-0 requirement entry of the slot. If newSkillId is valid for
    /// this crew's slot and the user can pay, the id is replaced and the slot level drops by one,
    /// floored at 0: level 3 becomes 2, level 0 stays 0.
    /// </summary>
    public void ChangeCrewSkill(UserCrew userCrew, int skillIndex, int newSkillId, Action onComplete = null, Action<RequestResult> onGet = null, Action<RequestResult> onError = null, Action<string> onFail = null)
    {
        Dictionary<string, string> parameters = new Dictionary<string, string>();

        parameters.Add("id", string.Empty + userCrew.id);
        parameters.Add("n", string.Empty + skillIndex);
        parameters.Add("d", string.Empty + newSkillId);

        NetworkHelper.SendReceiveData<RequestResult>("ChangeCrewSkill", JsonHelper.ToJson(parameters),
            delegate (RequestResult receivedData, String serverTime)
            {
                ProcessAction(onComplete);

                if (receivedData != null)
                {
                    Crew crewGeneral = Query.instance.GetCrew(userCrew);
                    int skillLevel = userCrew.GetSkillLevelByIndex(skillIndex);

                    SkillRequirement req = GetSkillRequirement(skillIndex, 0);
                    if (crewGeneral.IsValidSkill(skillIndex, newSkillId) && EvolveService.Instance.HasRequirements(Query.instance.CurrentUser, req.requirements, false))
                    {
                        userCrew.UpdateSkillIdByIndex(skillIndex, newSkillId);
                        userCrew.UpdateSkillLevelByIndex(skillIndex, Mathf.Max(skillLevel - 1, 0));
                        EvolveService.Instance.ConsumeRequirements(Query.instance.CurrentUser, req.requirements);
                    }
                    ProcessAction<RequestResult>(onGet, receivedData);
                }

            }, onError);
    }

    /// <summary>
    /// Each item grants itemConfig.param experience, so param 50 and amount 3 give 150. The crew
    /// level is then recomputed and the items are spent through UseItemByItemId. If ItemService
    /// does not know the item id, nothing is applied locally and onGet is not called.
    /// </summary>
    public void TrainCrew(UserCrew userCrew, int itemId, int amount, Action onComplete = null, Action<RequestResult> onGet = null, Action<RequestResult> onError = null, Action<string> onFail = null)
    {
        Dictionary<string, object> parameters = new Dictionary<string, object>();

        parameters.Add("id", string.Empty + userCrew.id);
        parameters.Add("n", string.Empty + itemId);
        parameters.Add("d", string.Empty + amount);

        NetworkHelper.SendReceiveData<RequestResult>("TrainCrew", JsonHelper.ToJson(parameters),
            delegate (RequestResult receivedData, String serverTime)
            {
                ProcessAction(onComplete);

                if (receivedData != null)
                {
                    ItemParameters item;
                    if (ItemService.Instance.GetItemParametersByItemId(itemId, out item))
                    {
                        ItemConfig itemConfig = item.itemConfig;
                        int exp = itemConfig.param * amount;

                        userCrew.experience += exp;
                        userCrew.RecalculateLevelBasedOnExp();
                        ItemService.Instance.UseItemByItemId(Query.instance.CurrentUser, itemId, amount);

                        Query.instance.MoneyChanged();

                        AnaliticsManager.RaiseCrew(userCrew.tier, Query.instance.CurrentUser.level, exp);

                        ProcessAction<RequestResult>(onGet, receivedData);
                    }

               }

            }, onError);
    }

    /// <summary>
    /// Once the server confirms, the crew is removed from local state through UserCrewDisappear;
    /// this callback changes no currency.
    /// </summary>
    public void SellCrew(UserCrew userCrew, Action onComplete = null, Action<RequestResult> onGet = null, Action<RequestResult> onError = null, Action<string> onFail = null)
    {
        Dictionary<string, object> parameters = new Dictionary<string, object>();
        parameters.Add("id", string.Empty + userCrew.id);

        NetworkHelper.SendReceiveData<RequestResult>("SellCrew", JsonHelper.ToJson(parameters),
            delegate (RequestResult receivedData, String serverTime)
            {
                ProcessAction(onComplete);

                if (receivedData != null)
                {
                    Query.instance.UserCrewDisappear(userCrew);

                    ProcessAction<RequestResult>(onGet, receivedData);
                }

            }, onError);
    }

    /// <summary>
    /// The name is set locally first, then gold is charged only when IsRenamed() reports true for
    /// the crew. The price is read as a number from the TankRenameCost setting and truncated to int
    /// by the cast.
    /// </summary>
    public void RenameCrew(UserCrew userCrew, string name, Action onComplete = null, Action<RequestResult> onGet = null, Action<RequestResult> onError = null, Action<string> onFail = null)
    {
        Dictionary<string, object> parameters = new Dictionary<string, object>();

        parameters.Add("id", string.Empty + userCrew.id);
        parameters.Add("name", name);

        NetworkHelper.SendReceiveData<RequestResult>("RenameCrew", JsonHelper.ToJson(parameters),
            delegate (RequestResult receivedData, String serverTime)
            {
                ProcessAction(onComplete);

                if (receivedData != null)
                {
                    if (userCrew.IsRenamed())
                    {
                        Query.instance.CurrentUser.gold -= (int)Settings.Get<JSONObject>(Def.TankRenameCost).n;
                        Query.instance.MoneyChanged();
                    }
                    userCrew.name = name;
                    // Runs whether or not gold was charged.
                    userCrew.Changed();
                    ProcessAction<RequestResult>(onGet, receivedData);
                }

            }, onError);
    }

}

/// <summary>
/// One row of the requirement table: the crew level needed to reach skill level `level` in slot
/// `index`, plus the bonus list that ConsumeRequirements takes as the price.
/// </summary>
public class SkillRequirement
{
    public int id;
    public int index;
    public int level;
    public int crewLevel;
    public List<Bonus> requirements;
}
