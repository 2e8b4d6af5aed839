/*
 * Drives the tutorial dialog. Awake registers the single instance, loads the two narrator
 * portraits, shows the male one and hides the skip button. Clicks set the current tutorial tree's
 * IsClicked variable so the tree can move on.
 */
using UnityEngine;
using BehaviorDesigner.Runtime;

public class TutorialMenu : MonoBehaviour {

	public GameObject nextButton;
	public GameObject skipButton;
	public UITexture[] narratorPortraits;

	private static TutorialMenu mInstance;

	public enum NarratorType {
		/// <summary>
		/// The values are indices into narratorPortraits, so the array order must match.
		/// </summary>
		NARRATOR_MALE = 0,
		NARRATOR_FEMALE = 1
	}

	void Awake() {
		mInstance = this;
		narratorPortraits[0].mainTexture = DLCManager.GetData<Texture>("tutor_character_02");
		narratorPortraits[1].mainTexture = DLCManager.GetData<Texture>("tutor_character_05");

		SetNarratorPortrait(NarratorType.NARRATOR_MALE);

		skipButton.SetActive(false);
	}

	public static TutorialMenu Instance {
		get {
			return mInstance;
		}
	}

	public void SetNarratorPortrait(NarratorType narratorType) {
		int type = (int)narratorType;
		for (int idx = 0; idx < narratorPortraits.Length; idx++) {
			narratorPortraits[idx].gameObject.SetActive(idx == type);
		}
	}

	//setting overall button on Tutorial window - when click set tutorial bd tree variable IS_CLICKED to true
	public void OnBtnClickBackgroundAsContinue() {
		// A background click counts only while the next button is visible.
		if (nextButton != null && nextButton.gameObject.activeSelf) {
			OnBtnClickTutorialNextButton();
		}	
	}

	public void OnBtnClickTutorialNextButton() {
		BehaviorTree tut = TutorialService.Instance.CurrentTutorialTree;
		tut.GetVariable(TutorialService.IS_CLICKED).SetValue(true);
	}

	public void OnDestroy() {
		for (int idx = 0; idx < narratorPortraits.Length; idx++) {
			// Drops the texture references when the dialog is destroyed.
			narratorPortraits[idx].mainTexture = null;
		}
	}
}
