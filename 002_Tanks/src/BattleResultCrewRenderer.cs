/*
 * Shows one crew's level, icon and experience bars after a battle, and opens the crew info screen
 * on a long tap.
 */
using Tanks;
using UnityEngine;

public class BattleResultCrewRenderer : MonoBehaviour
{
	public UILabel levelLabel;

	public UITexture icon;

	public UISprite flag;

	public UIWidget levelUpContainer;

	public ProgressBar expBar;

	public ProgressBar additionalExpBar;

	private UserCrew crew;

	public void SetData(UserCrew crew)
	{
		this.crew = crew;
		levelUpContainer.gameObject.SetActive(crew.battleLevelUps > 0);
		levelLabel.text = crew.level.ToString();
		// After a level-up the base bar is emptied; otherwise it shows progress from before the
		// battle. For example, levelProgress 0.6 with battleLevelProgress 20 gives 0.4 base and
		// 0.2 extra.
		expBar.UpdateProgress((crew.battleLevelUps > 0) ? 0f : (crew.levelProgress - crew.battleLevelProgress / 100f));
		additionalExpBar.UpdateProgress(crew.battleLevelProgress / 100f);
		icon.mainTexture = DLCManager.GetData<Texture>(crew.GetIcon());
	}

	public void OnLongTap()
	{
		CrewInfoScreen.Show(crew);
	}
}
