/*
 * Fills one bonus row. When no next value is given, the first column is left blank and the current
 * value goes in the second column.
 */
using UnityEngine;

public class BuildingPopupBonusRenderer : MonoBehaviour
{
	public UILabel bonusTypeLabel;

	public UILabel bonusValueLabel1;

	public UILabel bonusValueLabel2;

	public void SetData(string text, int? value1, int? value2)
	{
		bonusTypeLabel.text = text;
		if (!value2.HasValue)
		{
			bonusValueLabel1.text = string.Empty;
			bonusValueLabel2.text = value1.ToString();
		}
		else
		{
			bonusValueLabel1.text = value1.ToString();
			bonusValueLabel2.text = value2.ToString();
		}
	}
}
