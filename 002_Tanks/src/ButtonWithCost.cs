/*
 * Write-only properties push the currency sprite, action text and cost text into the assigned NGUI
 * widgets, and isEnabled toggles the UIButton that this GameObject must carry.
 */
using System;
using UnityEngine;

[RequireComponent(typeof(UIButton))]
public class ButtonWithCost : MonoBehaviour
{
	public UISprite				    currencyIcon;
	public UILabel				    actionLabel;
	public UILabel				    costLabel;

	public bool Gold { set
	{
	    currencyIcon.spriteName = value ? "gold" : "money";
	} }

	public string Action { set
	{
	    actionLabel.text = value;
	} }

	public string Cost { set
	{
	    costLabel.text = value;
	} }

    public bool isEnabled{ set { GetComponent<UIButton>().isEnabled = value; } }
}
