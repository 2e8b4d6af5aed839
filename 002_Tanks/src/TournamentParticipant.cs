/*
 * Tournament participant data. UpdateData copies another participant's fields into this object in
 * place and then fires onChange so listeners can refresh.
 */
using System;
using System.Collections.Generic;
using Tanks;


public class TournamentParticipant
{
    public int id;
    public int clanId;
    public string name;
    public int level;
    public int position;
    public int power;
    public List<HangarUnit> squad;

    public Action onChange;

    public void UpdateData(TournamentParticipant participant)
    { 
        id = participant.id;
        clanId = participant.clanId;
        name = participant.name;
        level = participant.level;
        position = participant.position;
        power = participant.power;
        // The squad list is assigned by reference, so both participants share the same list.
        squad = participant.squad;
        Update();
    }

    public void Update()
    {
        // Does nothing when no handler is attached.
        if (onChange != null)
        {
            onChange();
        }
    }
}
