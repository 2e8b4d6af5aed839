using Tanks;
using UnityEngine;
using NguiTools;

public class CampaignMapZoneInfoMissionSlot : MonoBehaviour {

	public	UISprite stateCompleted;
	public	UISprite stateNotCompleted;


	public void SetData(bool isCompleted) {

		stateCompleted.gameObject.SetActive (isCompleted);
		stateNotCompleted.gameObject.SetActive (!isCompleted);

	}
}
