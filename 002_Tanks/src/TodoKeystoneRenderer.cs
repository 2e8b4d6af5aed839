/*
 * Renders one reward milestone on the progress bar and handles a tap on it: a reached, unclaimed
 * milestone is claimed through the service, otherwise a tooltip listing its bonuses opens at the
 * spawn point. SetData must run before any click, because the click reads the stored threshold,
 * points and claim state.
 */
using System.Collections.Generic;
using Tanks;
using UnityEngine;

public class TodoKeystoneRenderer : MonoBehaviour
{
	public UISprite activeSprite;

	public UILabel pointsLabel;

	public UISprite glow;

	public UITexture boxIcon;

	public GameObject hintSpawnPoint;

	private int index;

	private int points;

	private int currentPoints;

	private bool taken;

	private List<Bonus> bonuses;

	/// <summary>
	/// Shared by every keystone, so opening a tooltip from one keystone closes the tooltip another
	/// keystone opened.
	/// </summary>
	private static TodoTooltip currentTooltip;

	public void SetData(List<Bonus> bonuses, int index, int points, int currentPoints, bool taken)
	{
		this.bonuses = bonuses;
		this.index = index;
		this.points = points;
		this.currentPoints = currentPoints;
		this.taken = taken;
		pointsLabel.text = points.ToString();
		glow.gameObject.SetActive(!taken && currentPoints >= points);
		activeSprite.gameObject.SetActive(currentPoints >= points);
		// The open box texture appears only when the milestone is reached and not yet taken, while
		// the shader depends only on reaching it, so a claimed box stays in color.
		boxIcon.mainTexture = DLCManager.GetData<Texture>((!taken) ? ((currentPoints >= points) ? "to_do_reward_01" : "to_do_reward_02") : "to_do_reward_02");
		boxIcon.shader = Shader.Find((currentPoints >= points) ? "Unlit/Transparent Colored" : "Grayscale Colored");
	}

	public void OnClick()
	{
		if (currentPoints >= points && !taken)
		{
			ActionScreen.Show(Localization.Get("WAIT"), string.Empty, string.Empty);
			TodoService.Instance.ClaimTodoReward(index, null, OnSuccess, OnError);
			return;
		}
		if (currentTooltip != null)
		{
			currentTooltip.Close();
		}
		currentTooltip = TodoTooltip.Show();
		Vector3 position = hintSpawnPoint.transform.position;
		currentTooltip.transform.position = position;
		currentTooltip.SetData(taken, bonuses);
	}

	/// <summary>
	/// Updates the stored state in place, so a second tap opens the tooltip instead of claiming
	/// again.
	/// </summary>
	private void OnSuccess(Bonus[] bonuses)
	{
		ActionScreen.Hide();
		taken = true;
		glow.gameObject.SetActive(false);
		boxIcon.mainTexture = DLCManager.GetData<Texture>("to_do_reward_02");
		if (bonuses != null)
		{
			ShopPurchaseComplete.ShowChestRewards(bonuses, Localization.Get("todoPopup.claimedReward"));
		}
	}

	private void OnError(RequestResult result)
	{
		ActionScreen.Hide();
		if (result != null)
		{
			DialogScreen.ShowInfo(Localization.Get(result.ErrorKey));
		}
	}

	public void OnDestroy()
	{
		boxIcon.mainTexture = null;
	}
}
