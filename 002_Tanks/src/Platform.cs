/*
 * A place on a battle map where a side builds or sets down its units. Each side's platforms carry
 * that side's spawn spot tag; buildableType lists what may be placed there and specialBuildableID,
 * where set, the only units that may.
 */
using Assets.Scripts;
using Tanks;
using UnityEngine;

public class Platform : MonoBehaviour
{
    public _TowerType[] buildableType;
    public int[] specialBuildableID;

    [HideInInspector]
    public Transform thisT;

    void Awake()
    {
        thisT = transform;
    }

    public static string GetTagPlatformBySide(_PlayerSide side)
    {
        return side == _PlayerSide.SideB ? Tags.SPAWN_SPOT_B : Tags.SPAWN_SPOT_A;
    }
}
