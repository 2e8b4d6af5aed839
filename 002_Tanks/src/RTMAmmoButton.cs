/*
 * Shows one TowerStat's shell count as an ammo button and subscribes to its onChanged event, so
 * the count and visibility refresh whenever the stat changes. The button hides itself on Awake,
 * when given a null stat, and when the shell count reaches 0.
 */
using UnityEngine;

public class RTMAmmoButton : MonoBehaviour
{
    public UISprite icon;
    public UILabel ammoCount;
    public UISprite reloadIcon;

    private TowerStat currentStat;
    private bool _selected;

    public bool Selected
    {
        get
        {
            return _selected;
        }
        set
        {
            _selected = value;
            // Unselected buttons shrink to 0.8 scale and show the reload icon when they still have
            // shells.
            reloadIcon.gameObject.SetActive(!Selected && currentStat != null && currentStat.ShellsCount > 0);
            transform.localScale = !Selected ? new Vector3(0.8f, 0.8f, 0.8f) : Vector3.one;
        }
    }

	private void Awake() 
	{
		gameObject.SetActive(false);
	}

    public void SetShell(TowerStat stat) 
    {
        // Passing the same stat again returns here, so the handler is never subscribed twice.
        if (currentStat == stat)
        {
            return;
        }

        // Unsubscribe from the previous stat so that only the current one updates this button.
        if (currentStat != null)
        {
            currentStat.onChanged -= StatChanged;
        }

        currentStat = stat;

        if (currentStat != null)
        {
            currentStat.onChanged += StatChanged;
        }

        if (stat == null) { gameObject.SetActive(false); return; }
		gameObject.SetActive(true);

        currentStat = stat;
        // Falls back to the empty_ammo sprite when the stat has no icon.
        icon.spriteName = !string.IsNullOrEmpty(stat.icon) ? stat.icon : "empty_ammo";
        StatChanged();
    }

    private void StatChanged() 
    {
        // Relies on currentStat being set; this runs only after a non-null stat was assigned and
        // subscribed.
        ammoCount.text = string.Empty + currentStat.ShellsCount;

        // The reload icon first follows canReload and the icon, then is forced on for an
        // unselected button with shells.
        reloadIcon.gameObject.SetActive(currentStat.canReload && !string.IsNullOrEmpty(currentStat.icon));
        if (!Selected && currentStat != null && currentStat.ShellsCount > 0)
        {
            reloadIcon.gameObject.SetActive(true);
        }

        if (currentStat.ShellsCount == 0)
        {
            gameObject.SetActive(false);
        }
        else
        {
            gameObject.SetActive(true);
        }
    }
}
