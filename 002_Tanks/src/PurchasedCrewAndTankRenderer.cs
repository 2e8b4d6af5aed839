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
        var item = NGUITools.AddChild(this.tankContainer, this.tankPrefab);
        item.GetComponent<HangarTankRenderer>().SetTank(tank);
        item.GetComponent<HangarTankRenderer>().statusGrid.gameObject.SetActive(false);
        item.GetComponent<HangarTankRenderer>().collider.enabled = false;
        item.transform.localScale = new Vector3(.5f,.5f,.5f);

        var item2 = NGUITools.AddChild(this.crewContainer, this.crewPrefab);
        item2.GetComponent<OfficerSchoolSelectedCrew>().SetData(crew);
        item2.GetComponent<OfficerSchoolSelectedCrew>().collider.enabled = false;
    }
}
