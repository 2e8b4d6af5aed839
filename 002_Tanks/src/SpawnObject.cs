/*
 * On Start, asks TankBuilder to build the named tank at this object's position or the overridden
 * one. Does nothing without a name.
 */
using UnityEngine;
using Tanks;

public class SpawnObject : MonoBehaviour
{
  public string tankName;
  public bool overrideSpawnPosition = false;
  public Vector3 position = new Vector3(0, 0, 0);
  
  void Start()
  {
    Spawn();
  }
  
  public void Spawn ()
  {
    if (string.IsNullOrEmpty(tankName))
    {
      Debug.Log("Tank name to spawn not set");
      return;
    }
    var pos = overrideSpawnPosition == false ? transform.position : position;
    TankBuilder.GetTank(tankName, pos);
  }
}
