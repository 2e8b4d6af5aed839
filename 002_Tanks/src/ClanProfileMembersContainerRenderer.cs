/*
 * Requests a clan's members, lists them in a scrollable grid sorted by position, and opens a
 * context menu for the clicked member. SetData stores the clan and callbacks and starts the
 * request. The reply stores the array, and UpdateData destroys and rebuilds every row from it, so
 * any later change to clanMembers must be followed by UpdateData.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class ClanProfileMembersContainerRenderer : MonoBehaviour
{
	public GameObject clanMemberPrefab;

	public UIGrid gridClanPlayers;

	public UIScrollView scrollViewClanPlayers;

	public UILabel labelClanPlaces;

	public UIWidget hintSpawnPoint;

	private Clan clan;

	private bool showState;

	private ClanMember[] clanMembers;

	private System.Action onChangeLeader;

	private System.Action onLeave;

	private ClanProfileClanMemberRenderer selectedMember;

	public void Awake()
	{
		// Dragging the list closes any open member context menu.
		scrollViewClanPlayers.onDragStarted += ClanMemberContextMenu.CloseInstance;
	}

	public void SetData(Clan clan, bool actionsEnabled = true, System.Action onChangeLeader = null, System.Action onLeave = null)
	{
		this.clan = clan;
		showState = actionsEnabled;
		this.onChangeLeader = onChangeLeader;
		this.onLeave = onLeave;
		RequestMembers();
	}

	private void RequestMembers()
	{
		ActionScreen.Show(Localization.Get("WAIT"));
		ClanService.Instance.GetClanPlayersByClanId(clan.id, null, delegate(ClanMember[] clanMembers)
		{
			ActionScreen.Hide();
			this.clanMembers = clanMembers;
			UpdateData();
		}, OnRequestError, null);
	}

	private void UpdateData()
	{
		UIUtility.ClearUIGridOrTable(gridClanPlayers.transform);
		// Shows members out of places, e.g. "12/20"; a null clan shows 0 places.
		labelClanPlaces.text = string.Format("{0}/{1}", clanMembers.Length, (clan == null) ? 0 : clan.places);
		List<ClanMember> members = new List<ClanMember>(clanMembers);
		// The sort is ascending by position, so position 1 comes first; List.Sort is not stable,
		// so members with equal positions may appear in any order.
		members.Sort(Sorter);
		using (List<ClanMember>.Enumerator enumerator = members.GetEnumerator())
		{
			while (enumerator.MoveNext())
			{
				ClanMember member = enumerator.Current;
				GameObject memberObject = NGUITools.AddChild(gridClanPlayers.gameObject, clanMemberPrefab);
				ClanProfileClanMemberRenderer memberRenderer = memberObject.GetComponent<ClanProfileClanMemberRenderer>();
				memberRenderer.SetData(member, delegate
				{
					OnClanMemberClick(memberRenderer);
				}, showState);
			}
		}
		gridClanPlayers.Reposition();
		scrollViewClanPlayers.ResetPosition();
	}

	private int Sorter(ClanMember m1, ClanMember m2)
	{
		if (m1.position < m2.position)
		{
			return -1;
		}
		if (m1.position > m2.position)
		{
			return 1;
		}
		return 0;
	}

	private void OnRequestError(RequestResult requestResult)
	{
		ActionScreen.Hide();
		DialogScreen.ShowInfo(Localization.Get(requestResult.ErrorKey));
	}

	private void OnKick()
	{
		if (selectedMember != null)
		{
			// A kicked member is removed locally by id instead of requesting the list again.
			clanMembers = clanMembers.Where((ClanMember member) => member.id != selectedMember.GetMember().id).ToArray();
		}
		UpdateData();
	}

	private void OnClanMemberClick(ClanProfileClanMemberRenderer renderer)
	{
		if (selectedMember != null)
		{
			selectedMember.SetSelected(false);
		}
		selectedMember = renderer;
		selectedMember.SetSelected(true);
		// The hint anchor takes the row's world position, then its local x is pinned to -105 so
		// only the vertical position follows the row.
		hintSpawnPoint.transform.position = new Vector3(renderer.transform.position.x, renderer.transform.position.y, renderer.transform.position.z);
		hintSpawnPoint.transform.localPosition = new Vector3(-105f, hintSpawnPoint.transform.localPosition.y, hintSpawnPoint.transform.localPosition.z);
		// A leader change rebuilds the list before calling onChangeLeader; the other callbacks
		// refresh the list, pass through onLeave or run OnKick.
		ClanMemberContextMenu.Show(renderer.GetMember(), delegate
		{
			UpdateData();
			onChangeLeader();
		}, UpdateData, onLeave, OnKick, hintSpawnPoint.gameObject);
	}
}
