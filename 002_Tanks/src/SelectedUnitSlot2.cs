/*
 * One slot of a unit selection row, which is full, empty or locked, with exactly one of the three
 * containers active. Clicking a full slot calls DeselectTank on su. Clicking an empty unlocked
 * slot calls SelectMaxPowerfulUnit with this index. A long tap opens the crew screen, and slots
 * start empty in Awake.
 */
using Tanks;
using UnityEngine;

public class SelectedUnitSlot2 : MonoBehaviour
{
    public HangarUnit tank;

    public UITexture icon;
    public ProgressBar hpBar;

    public UILabel tankPower;

    public GameObject fullSlot;
    public GameObject emptySlot;
    public GameObject lockedSlot;

    public UISprite frame;

    public int index;

    public SelectionUnits su;

    /// <summary>
    /// Cleared by filling or emptying the slot; set only by SetLocked.
    /// </summary>
    public bool isLocked = false;

    private void Awake()
    {
        SetEmpty();
    }

    public void OnClick()
    {
        // A full slot deselects whether locked or not, while an empty slot reacts only when
        // unlocked.
        if (tank != null)
        {
            su.DeselectTank(tank);
        }
        else if (tank == null && !isLocked)
        {
            su.SelectMaxPowerfulUnit(index);
        }
    }

    public void SetTank(HangarUnit tank)
    {
        this.tank = tank;
        icon.mainTexture = DLCManager.GetData<Texture>(tank.unit.GetIcon());
        // Falls back to the Textures/Tanks resource folder when DLC data lacks the icon.
        if (icon.mainTexture == null) {
            icon.mainTexture = Resources.Load<Texture>("Textures/Tanks/" + tank.unit.GetIcon());
        }
        tankPower.text = tank.unit.power.ToString();
        tankPower.text = tank.power.ToString();
        ShowFullSlot();
    }

    public void SetEmpty()
    {
        icon.mainTexture = null;
        tankPower.text = string.Empty;
        hpBar.gameObject.SetActive(false);
        tank = null;
        ShowEmptySlot();
    }

    public void SetLocked()
    {
        ShowLockSlot();
        // ShowLockSlot leaves isLocked alone, so it is set here. The locked look also halves the
        // frame alpha.
        isLocked = true;
    }

    private void ShowFullSlot()
    {
        fullSlot.SetActive(true);
        emptySlot.SetActive(false);
        lockedSlot.SetActive(false);
        isLocked = false;
        frame.alpha = 1;
    }

    private void ShowEmptySlot()
    {
        fullSlot.SetActive(false);
        emptySlot.SetActive(true);
        lockedSlot.SetActive(false);
        isLocked = false;
        frame.alpha = 1;
    }

    private void ShowLockSlot()
    {
        fullSlot.SetActive(false);
        emptySlot.SetActive(false);
        lockedSlot.SetActive(true);
        frame.alpha = 0.5f;
    }

    public void OnLongTap()
    {
        if (tank != null && tank.crew != null)
        {
            CrewInfoScreen.Show(tank.crew);
        }
    }

    public void OnDestroy()
    {
        icon.mainTexture = null;
    }
}
