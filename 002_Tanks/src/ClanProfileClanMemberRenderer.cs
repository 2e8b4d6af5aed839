/*
 * Draws one clan member row with name, localized rank, level, victories, online state and rank
 * icon. Its colors mark the current user, a position 1 member and the selected row. SetData stores
 * the member and click callback and calls UpdateData. SetSelected only recolors the frame and
 * keeps the current user's own frame color.
 */
using UnityEngine;

public class ClanProfileClanMemberRenderer : MonoBehaviour
{
	public UILabel labelName;

	public UILabel labelRank;

	public UILabel labelLevel;

	public UILabel labelState;

	public UILabel labelPower;

	public UISprite background;

	public UISprite frame;

	public UISprite iconState;

	public Color normalBgColor;

	public Color leaderBgColor;

	public Color normalNameColor;

	public Color ownNameColor;

	public Color normalFrameColor;

	public Color leaderFrameColor;

	public Color ownFrameColor;

	public Color selectedFrameColor;

	private ClanMember clanMember;

	private System.Action onClick;

	private ClanMemberContextMenu currentMenu;

	public void SetData(ClanMember clanMember, System.Action onClick, bool showState = false)
	{
		this.clanMember = clanMember;
		this.onClick = onClick;
		UpdateData(showState);
	}

	public void UpdateData(bool showState = false)
	{
		labelName.text = clanMember.name;
		labelRank.text = Localization.Get("clanPosition" + clanMember.position);
		labelLevel.text = clanMember.level.ToString();
		labelPower.text = string.Empty + clanMember.victories;
		// Offline members show the time since their last login; the difference is multiplied by
		// 10000 ticks, so it is treated as milliseconds, e.g. 60000 becomes one minute.
		labelState.text = ((!clanMember.isOnline) ? Utility.TimeUtility.TimeAgo(new System.TimeSpan((long)(Query.GetTimeNow() - Query.ServerTimeToLocal(clanMember.lastLogin)) * 10000L)) : Localization.Get("clanProfileMenu.online"));
		labelState.color = (clanMember.isOnline ? ownFrameColor : selectedFrameColor);
		// The state label stays hidden on the current user's own row even when showState is true.
		labelState.gameObject.SetActive(showState && Query.instance.CurrentUser.id != clanMember.id);
		iconState.spriteName = Clan.GetRankIcon((Clan.RankType)clanMember.position);
		if (clanMember.id == Query.instance.CurrentUser.id)
		{
			labelName.color = ownNameColor;
			frame.color = ownFrameColor;
			background.color = normalBgColor;
		}
		else if (clanMember.position == 1)
		{
			labelName.color = normalNameColor;
			background.color = leaderBgColor;
			frame.color = leaderFrameColor;
		}
		else
		{
			labelName.color = normalNameColor;
			background.color = normalBgColor;
			frame.color = normalFrameColor;
		}
	}

	public void SetSelected(bool value)
	{
		// Deselecting restores the leader or normal frame, matching what UpdateData chose.
		if (clanMember.id != Query.instance.CurrentUser.id)
		{
			if (value)
			{
				frame.color = selectedFrameColor;
			}
			else
			{
				frame.color = ((clanMember.position == 1) ? leaderFrameColor : normalFrameColor);
			}
		}
		else
		{
			frame.color = ownFrameColor;
		}
	}

	public void OnClick()
	{
		if (onClick != null)
		{
			onClick();
		}
	}

	public ClanMember GetMember()
	{
		return clanMember;
	}
}
