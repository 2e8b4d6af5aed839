/*
 * Holds the stat label, its info label and the buy button for an upgrade row.
 */
using UnityEngine;

public class HangarRightPartUpgrades : MonoBehaviour
{

	public UILabel statLabel;
	public UILabel statInfoLabel;
	public UIButton buyButton;

}
