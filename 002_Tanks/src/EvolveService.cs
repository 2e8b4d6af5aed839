/*
 * Vehicle evolution rules from the server's settings: what a default unit's modification requires
 * (Query.evolveSettings, keyed by default unit id), whether a user has those requirements and
 * paying them. A default unit's Modification is its premium number: 0 the basic modification, 1 and
 * above the fully evolved one, 2 the elite one.
 */
using System;
using System.Collections.Generic;
using Tanks;

public class EvolveService : AbstractService
{
    private const int MaxModification = 1;
    private const int EliteModification = 2;

    private static EvolveService instance;

    public static EvolveService Instance
    {
        get { return instance ?? (instance = new EvolveService()); }
    }

    protected EvolveService()
    {
    }

    /// <summary>
    /// The settings of a default unit as they stand now.
    /// </summary>
    public DefaultUnit GetCurrentConfig(int defaultUnitId)
    {
        return Query.instance.GetDefaultUnit(defaultUnitId);
    }

    public bool IsMaxModification(DefaultUnit unit)
    {
        return unit.Modification >= MaxModification;
    }

    public bool IsEliteModification(DefaultUnit unit)
    {
        return unit.Modification == EliteModification;
    }

    /// <summary>
    /// A copy of what the unit's evolution requires; empty when the settings name nothing for it.
    /// </summary>
    public List<Bonus> GetRequirements(DefaultUnit unit)
    {
        Evolve evolve;
        if (unit == null || Query.instance.evolveSettings == null
            || !Query.instance.evolveSettings.TryGetValue(unit.id, out evolve) || evolve.requirements == null)
        {
            return new List<Bonus>();
        }
        return new List<Bonus>(evolve.requirements);
    }

    /// <summary>
    /// What the upgraded requirements ask beyond the current ones: each upgraded requirement less the
    /// amount of the same type (and item) already required now; requirements that are covered drop out.
    /// </summary>
    public List<Bonus> SubtractRequirements(List<Bonus> current, List<Bonus> upgraded)
    {
        var result = new List<Bonus>();
        foreach (Bonus bonus in upgraded)
        {
            int extraAmount = bonus.num;
            foreach (Bonus have in current)
            {
                if (have.type == bonus.type && have.item == bonus.item)
                {
                    extraAmount -= have.num;
                }
            }
            if (extraAmount > 0)
            {
                result.Add(new Bonus(bonus.id, (int)bonus.type, extraAmount, bonus.shown, bonus.item));
            }
        }
        return result;
    }

    /// <summary>
    /// Whether the user owns every requirement (money, gold, parts, experience, items). With
    /// withMessage, a shortfall opens the popup that lists what is missing.
    /// </summary>
    public bool HasRequirements(User user, List<Bonus> requirements, bool withMessage = false)
    {
        bool has = true;
        if (requirements != null)
        {
            foreach (Bonus requirement in requirements)
            {
                if (GetOwned(user, requirement) < requirement.num)
                {
                    has = false;
                    break;
                }
            }
        }
        if (!has && withMessage)
        {
            LackComponentsPopup.Show(user, requirements);
        }
        return has;
    }

    /// <summary>
    /// Takes the requirements from the user.
    /// </summary>
    public void ConsumeRequirements(User user, List<Bonus> requirements)
    {
        if (requirements == null)
        {
            return;
        }
        foreach (Bonus requirement in requirements)
        {
            switch (requirement.type)
            {
                case BonusType.Money:
                    user.SpendMoney(requirement.num);
                    break;
                case BonusType.Gold:
                    user.gold -= requirement.num;
                    break;
                case BonusType.Parts:
                    user.SpendDetails(requirement.num);
                    break;
                case BonusType.Experience:
                    user.experience -= requirement.num;
                    break;
                case BonusType.Item:
                    UserItem userItem = ItemService.Instance.GetUserItemByItemId(requirement.item);
                    if (userItem != null)
                    {
                        ItemService.Instance.RemoveItem(user.id, userItem.id, requirement.item, requirement.num);
                    }
                    break;
            }
        }
        Query.instance.MoneyChanged();
    }

    private static int GetOwned(User user, Bonus requirement)
    {
        switch (requirement.type)
        {
            case BonusType.Money:
                return user.GetMoney();
            case BonusType.Gold:
                return (int)user.gold;
            case BonusType.Parts:
                return user.GetDetails();
            case BonusType.Experience:
                return user.experience;
            case BonusType.Item:
                UserItem userItem = ItemService.Instance.GetUserItemByItemId(requirement.item);
                return userItem != null ? userItem.amount : 0;
            default:
                // Time and the other kinds are not owned resources and never fall short.
                return int.MaxValue;
        }
    }
}
