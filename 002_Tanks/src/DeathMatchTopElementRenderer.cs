/*
 * Shows one top-list row: a player's name and battle count from a record.
 */
using UnityEngine;

public class DeathMatchTopElementRenderer : MonoBehaviour {

	public UILabel nameLabel;
	public UILabel battlesLabel;

	public void SetData(DeathMatchTop record) {
		nameLabel.text = record.playerName;
		battlesLabel.text = record.battles.ToString();
	}
}
