/*
 * Checkpoint for RAIN navigation, tagged with tank type, side and team. IsValid filters
 * checkpoints by side and team, and SetColorBySide tints the navigation target by side.
 */
using RAIN.Navigation.Targets;
using Tanks;
using UnityEngine;

[RequireComponent(typeof(NavigationTargetRig))]
public class CheckPointSettings : MonoBehaviour
{	
    public TankType tankType;
    public _PlayerSide side = _PlayerSide.Neutral;
    public int teamNumber = 1;

    /// <summary>
    /// With useNeutral a Neutral checkpoint matches any side, and the team number must match in
    /// every case.
    /// </summary>
    public bool IsValid(_PlayerSide side, int teamNumber, bool useNeutral)
    {
        if (useNeutral)
            return (this.side == side || this.side == _PlayerSide.Neutral) && this.teamNumber == teamNumber;
        return this.side == side && this.teamNumber == teamNumber;
    }
	
	public void SetColorBySide()
	{
		NavigationTargetRig rig = GetComponent<NavigationTargetRig>();
        
        if (side == _PlayerSide.SideA)
			rig.Target.TargetColor = Color.blue;
        else if (side == _PlayerSide.SideB)
			rig.Target.TargetColor = Color.red;
        else if (side == _PlayerSide.Neutral)
			rig.Target.TargetColor = Color.green;
		
		rig.Serialize();
	}
}
