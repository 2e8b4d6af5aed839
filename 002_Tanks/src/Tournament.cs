/*
 * Client copy of a clan's tournament standing, with the squad list that UpdateSquad merges against
 * fresh clan member data.
 */
using System.Collections.Generic;

public class Tournament
{
	public int points;
	public int place;
	public TournamentParticipant participant;
	public List<TournamentParticipant> participants;
	public List<TournamentDivisionTop> top;

	public Tournament()
	{

	}

	public void UpdateSquad(TournamentParticipant[] clanMembers)
	{
		List<TournamentParticipant> newList = new List<TournamentParticipant>();

		foreach (TournamentParticipant p in clanMembers)
		{
			// participants must already be non-null here, or Find throws.
			var member = participants.Find(element => element.id == p.id);

			if (member == null)
			{
				// Members not previously known are added as given. Known ones keep their existing
				// object, refreshed through UpdateData, so references held elsewhere stay current.
				newList.Add(p);
			}
			else
			{
				member.UpdateData(p);
				newList.Add(member);
			}
		}

		// The new list follows clanMembers' order and drops anyone absent from it.
		participants = newList;
	}
}
