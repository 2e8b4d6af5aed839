/*
 * Fills a stat row with a caption and two numbers; a null value shows as an empty label.
 */
using UnityEngine;

public class AcademySkillStatRenderer : MonoBehaviour {
	
	public UILabel bonusTypeLabel;
	public UILabel bonusValueLabel1;
	public UILabel bonusValueLabel2;

	public void SetData(string text, double? value1, double? value2 = null)
	{
		bonusTypeLabel.text = text;
		bonusValueLabel1.text = value1.ToString();
		bonusValueLabel2.text = value2.ToString();
	}
}
