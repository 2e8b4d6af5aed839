/*
 * Builds a combined tank-and-crew preview by spawning one tank prefab and one crew prefab into
 * their containers. Colliders are disabled so neither preview takes input, and the tank's status
 * grid is hidden.
 */
using Tanks;
using UnityEngine;



public class PurchasedCrewAndTankRenderer : MonoBehaviour
{
    public GameObject crewContainer;
    public GameObject tankContainer;
    public GameObject tankPrefab;
    public GameObject crewPrefab;

    public void SetData(HangarUnit tank, UserCrew crew)
    {
        // Each call adds new children rather than updating existing ones.
        var tankGo = NGUITools.AddChild(this.tankContainer, this.tankPrefab);
        tankGo.GetComponent<HangarTankRenderer>().SetTank(tank);
        tankGo.GetComponent<HangarTankRenderer>().statusGrid.gameObject.SetActive(false);
        tankGo.GetComponent<HangarTankRenderer>().collider.enabled = false;
        // The tank preview is drawn at half its prefab scale.
        tankGo.transform.localScale = new Vector3(.5f,.5f,.5f);

        var crewGo = NGUITools.AddChild(this.crewContainer, this.crewPrefab);
        crewGo.GetComponent<OfficerSchoolSelectedCrew>().SetData(crew);
        crewGo.GetComponent<OfficerSchoolSelectedCrew>().collider.enabled = false;
    }
}
