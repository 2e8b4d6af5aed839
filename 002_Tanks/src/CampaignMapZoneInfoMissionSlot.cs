/*
 * Toggles a mission slot between its completed and not-completed sprites, so exactly one shows.
 */
using Tanks;
using UnityEngine;

public class CampaignMapZoneInfoMissionSlot : MonoBehaviour {

	public	UISprite stateCompleted;
	public	UISprite stateNotCompleted;


	public void SetData(bool isCompleted) {

		stateCompleted.gameObject.SetActive (isCompleted);
		stateNotCompleted.gameObject.SetActive (!isCompleted);

	}
}
