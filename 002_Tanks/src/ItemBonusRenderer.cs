/*
 * Shows one bonus line in one of two ways: an icon, a localized title and a numeric amount taken
 * from a Bonus, or a plain title with the icon hidden and the parameters label shown only when
 * text is given.
 */
using Tanks;
using UnityEngine;

public class ItemBonusRenderer : MonoBehaviour
{
    public UISprite icon1;
    public UILabel labelTitle;
    public UILabel labelParameters;

    public void SetData(ItemParameters itemParameters, Bonus bonus)
    {
        icon1.gameObject.SetActive(true);
        icon1.spriteName = Bonus.GetBonusImage(bonus.type);
        labelTitle.text = Localization.Get("item.onUseBonus.descr." + bonus.type);
        labelParameters.text = string.Empty + bonus.num;
    }

    public void SetData(string title, string image, string parameters = null)
    {
        icon1.gameObject.SetActive(false);
        labelTitle.text = title;
        labelParameters.text = parameters;
        labelParameters.gameObject.SetActive(parameters!=null);
    }
}
