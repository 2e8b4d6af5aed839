/*
 * Serializable record of one build spot: whether it is buildable, its platform and position, and
 * which tower types or special IDs it accepts, set through the BuildSpotInto overloads.
 */
using System;
using UnityEngine;

[Serializable]
public class BuildableInfo
{
    public bool buildable = false;
    public Platform platform;
    public Vector3 position = Vector3.zero;
    public _TowerType[] buildableType = null;
    public int[] specialBuildableID = null;


    public void BuildSpotInto()
    {
        
    }

    public void BuildSpotInto(Vector3 pos)
    {
        this.position = pos;
    }

    public void BuildSpotInto(Vector3 pos, _TowerType[] bT)
    {
        this.position = pos;
        this.buildableType = bT;
    }
}
