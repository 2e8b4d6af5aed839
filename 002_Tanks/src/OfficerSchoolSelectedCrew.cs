/*
 * Shows the currently selected crew member in a slot: portrait, level and experience bar. With
 * null it shows an empty slot instead. SetData stores the crew and click callback. OnClick reports
 * the stored crew, and the collider decides whether taps reach the slot at all.
 */
using Tanks;
using UnityEngine;

public class OfficerSchoolSelectedCrew : MonoBehaviour
{
	public UITexture icon;

	public UILabel levelLabel;

	public UISprite levelUpIndicator;

	public UISprite iconBg;

	public UISprite levelContainer;

	public ProgressBar expBar;

	private UserCrew crew;

	private System.Action<UserCrew> onClick;

	public void SetData(UserCrew crew, System.Action<UserCrew> onClick = null)
	{
		this.crew = crew;
		this.onClick = onClick;
		// An empty slot shows a placeholder icon and a grey background and hides the level and
		// experience bar. Its collider is turned off so it cannot be clicked.
		if (crew == null)
		{
			levelContainer.gameObject.SetActive(false);
			icon.mainTexture = DLCManager.GetData<Texture>("no_crew_icon_02");
			iconBg.color = new Color32(131, 131, 108, byte.MaxValue);
			expBar.gameObject.SetActive(false);
			base.collider.enabled = false;
			return;
		}
		levelLabel.text = crew.level.ToString();
		levelContainer.gameObject.SetActive(true);
		icon.mainTexture = DLCManager.GetData<Texture>(crew.GetIcon());
		iconBg.color = new Color32(112, 115, 68, byte.MaxValue);
		expBar.gameObject.SetActive(true);
		expBar.UpdateProgress(crew.levelProgress);
		base.collider.enabled = true;
	}

	/// <summary>
	/// Calling with no argument disables the collider.
	/// </summary>
	public void SetEnabled(bool isEnabled = false)
	{
		base.collider.enabled = isEnabled;
	}

	/// <summary>
	/// Opens the info screen for the crew passed in, not the stored one.
	/// </summary>
	public void OnLongTap(UserCrew crew)
	{
		CrewInfoScreen.Show(crew);
	}

	public void OnClick()
	{
		if (onClick != null)
		{
			onClick(crew);
		}
	}
}
