/*
 * A context popup for one clan member row, kept as a single static instance: Show closes any
 * previous one, parents a fresh copy under the given object, then fills it. SetData picks the
 * visible buttons from whether the member is the current user and how the two clan position
 * numbers compare. It sizes the background to the visible button count, then Layout keeps the
 * popup on screen. Each action hands the stored callback to a separate follow-up menu and closes
 * this one.
 */
using System;
using UnityEngine;

public class ClanMemberContextMenu : UIMenu
{
	public UISprite	arrow;
	
	public UIButton	profileButton;
	public UIButton	rankButton;
	public UIButton	giftButton;
	public UILabel	giftAmountLabel;
	public UIButton	kickButton;
	public UIButton	leaveButton;

	public UIButton[]	rankButtons;
	
	public UIGrid	grid;
	public UIGrid	rankGrid;
	
	private Action	onChangeLeader;
	private Action	onChangeRank;
	private Action	onLeave;
	private Action	onKick;
	
	private ClanMember		member;
	
	/// <summary>
	/// Only one context menu exists at a time; Show and CloseInstance both go through this
	/// reference.
	/// </summary>
	private static ClanMemberContextMenu	instance;

	
	public static void Show(ClanMember member, Action onChangeLeader, Action onChangeRank, Action onLeave, Action onKick, GameObject go)
	{
		if (instance != null)
		{
			instance.Close();
		}
		
		GameObject prefab = Resources.Load("GUI/popups/clan/ClanMemberContextMenu") as GameObject;
		instance = NGUITools.AddChild(go, prefab).GetComponent<ClanMemberContextMenu>();
		NGUIToolsExt.BringForwardInParent(go, instance.gameObject);
		
		instance.SetData(member, onChangeLeader, onChangeRank, onLeave, onKick);
	}
	
	
	public static void CloseInstance()
	{
		if (instance != null)
		{
			instance.Close();
		}
	}
	
	
	public void SetData(ClanMember member, Action onChangeLeader, Action onChangeRank, Action onLeave, Action onKick)
	{
		this.member = member;
		this.onChangeLeader = onChangeLeader;
		this.onChangeRank = onChangeRank;
		this.onLeave = onLeave;
		this.onKick = onKick;
		
		// buttonCount sets the background height below at 100 units per button plus 6. For
		// example, profile, gift and rank give 3*100+6 = 306.
		int buttonCount = 4;
		
		// On the user's own entry only the leave button is shown.
		if (member.id == Query.instance.CurrentUser.id)
		{
			buttonCount = 1;
			
			profileButton.gameObject.SetActive(false);
			kickButton.gameObject.SetActive(false);
			rankButton.gameObject.SetActive(false);
			giftButton.gameObject.SetActive(false);
			leaveButton.gameObject.SetActive(true);
		}
		else
		{
			// When the current user holds position 1, no button is toggled here, so each keeps its
			// prefab state while buttonCount stays 4.
			if (Query.instance.CurrentUser.clan_position != 1)
			{
				buttonCount = 2;
				
				profileButton.gameObject.SetActive(true);
				giftButton.gameObject.SetActive(true);
				kickButton.gameObject.SetActive(false);
				rankButton.gameObject.SetActive(false);
				leaveButton.gameObject.SetActive(false);
				
				// Rank changes need the member's position number to be larger than the user's, and
				// the user's to be below 5. For example, a user at 3 sees it for a member at 6,
				// but a user at 5 never does.
				if (member.position > Query.instance.CurrentUser.clan_position && Query.instance.CurrentUser.clan_position < 5)
				{
					this.rankButton.gameObject.SetActive(true);
					++buttonCount;
				}
				
				// Kick uses the same comparison with a limit below 3; since position 1 never
				// reaches this branch, only a user at position 2 gets it here.
				if (member.position > Query.instance.CurrentUser.clan_position && Query.instance.CurrentUser.clan_position < 3)
				{
					this.kickButton.gameObject.SetActive(true);
					++buttonCount;
				}
			}
		}

		// Remaining gifts are 3 minus the attempts EventService reports as used; for example, 1
		// used shows 2 of 3.
		giftAmountLabel.text = String.Format(Localization.Get("clanMemberContextMenu.gift"),
		                                     3 - EventService.Instance.GetBonusAdsAttempt(Cell.BonusType.Gift),
		                                     3);
		
		GetComponent<UISprite>().height = buttonCount * 100 + 6;
		
		this.grid.Reposition();
		Layout();
	}
	
	public void OnProfileClick()
	{
		RemoteUserProfileMenu.Show(member.id);
	}
	
	public void OnRankClick()
	{
		this.rankGrid.gameObject.SetActive(true);
		this.grid.gameObject.SetActive(false);
		
		// Buttons map to positions by array order: the first is position 1, the second is position
		// 2, and so on. Each is shown only if its position is at least the user's. For a user at 2
		// with six buttons, the first is hidden, five show, and the height is 506.
		int i = 1;
		int count = 0;
		foreach (UIButton button in rankButtons)
		{
			if (i >= Query.instance.CurrentUser.clan_position)
			{
				count++;
			}
			
			button.gameObject.SetActive(i >= Query.instance.CurrentUser.clan_position);
			i++;
		}
		
		this.GetComponent<UISprite>().height = count * 100 + 6;
		
		this.rankGrid.Reposition();
		Layout();
	}
	
	public void OnLeaveClick()
	{
		// A leader cannot leave while the clan has other players and is told to hand over
		// leadership first. The menu closes in both cases.
		if (Query.instance.CurrentUser.clan_position == 1 && Query.instance.clan.players != 1)
		{
			DialogScreen.ShowInfo(Localization.Get("clanProfileMenu.changeLeader"));
		}
		else
		{
			ClanLeaveMenu.Show(onLeave);
		}
		
		Close();
	}

	public void OnGiftClick()
	{
		SendGiftPopup.Show(member.id, member.name);
	}

	public void OnKickClick()
	{
		ClanKickMenu.Show(this.member, onKick);
		Close();
	}
	
	
	public void OnLeaderClick()
	{
		SetRank(Clan.RankType.RankOwner);
	}
	
	public void OnOfficerClick()
	{
		SetRank(Clan.RankType.RankMajor);
	}
	
	public void OnColonelClick()
	{
		SetRank(Clan.RankType.RankColonel);
	}
	
	public void OnSergeantClick()
	{
		SetRank(Clan.RankType.RankCommander);
	}
	
	public void OnCorporalClick()
	{
		SetRank(Clan.RankType.RankFighter);
	}
	
	public void OnPrivateClick()
	{
		SetRank(Clan.RankType.RankRookie);
	}

	public void OnClick()
	{
		instance.Close();
	}
	
	
	/// <summary>
	/// The owner rank goes through the leader change menu; every other rank goes through the rank
	/// change menu with the chosen rank.
	/// </summary>
	private void SetRank(Clan.RankType rank)
	{
		if (rank == Clan.RankType.RankOwner)
		{
			ClanChangeLeaderMenu.Show(this.member, this.onChangeLeader);
		}
		else
		{
			ClanChangeRankMenu.Show(this.member, rank, this.onChangeRank);
		}
		
		Close();
	}
	
	/// <summary>
	/// Clamps the popup vertically so its full height fits on screen. The arrow moves by the same
	/// amount the other way, so it still points at the original spot. For example, with height 306
	/// at screen y 100, the bottom edge would be at -53, so clamp.y becomes 153 and the arrow drops
	/// 53.
	/// </summary>
	public void Layout()
	{
		Camera uiCamera = (FindObjectOfType(typeof(UIRoot)) as UIRoot).GetComponentInChildren<Camera>();
		Vector3 rootScreenPos = uiCamera.WorldToScreenPoint(transform.position);
		
		Vector3	clamp = new Vector3(rootScreenPos.x,rootScreenPos.y,rootScreenPos.z);
		UIWidget widget = GetComponent<UIWidget>();
		
		if(rootScreenPos.y - widget.height/2 < 0)
		{
			clamp.y = widget.height/2;
		}
		
		if(rootScreenPos.y + widget.height/2 > NGUITools.screenSize.y)
		{
			clamp.y = NGUITools.screenSize.y - widget.height/2;
		}
	
		arrow.transform.localPosition = new Vector3( 
			arrow.transform.localPosition.x,
			arrow.transform.localPosition.y - ( clamp.y - rootScreenPos.y ),
			arrow.transform.localPosition.z
			);
		transform.position = uiCamera.ScreenToWorldPoint(clamp);
	}
}
