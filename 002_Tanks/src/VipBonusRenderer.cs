/*
 * Fills a row's name and value labels with the two strings passed to SetData.
 */
using System;

using UnityEngine;

using Random = UnityEngine.Random;

public class VipBonusRenderer : MonoBehaviour
{
    #region serializable fields
    public UILabel nameLabel;
    public UILabel valueLabel;
    #endregion

    #region methods
    public void SetData(string name, string value)
    {
        nameLabel.text = name;
        valueLabel.text = value;
    }
    #endregion

}
