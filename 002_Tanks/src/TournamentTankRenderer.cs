/*
 * Renders one tournament squad slot as locked, empty or filled. A filled slot gets gold or green
 * styling for elite or normal tanks, plus tier, power, type and icon.
 */
using UnityEngine;
using Tanks;

public class TournamentTankRenderer : MonoBehaviour {

    public UILabel tierLabel;
    public UILabel powerLabel;
    public UILabel typeLabel;
    public UITexture icon;

    public UISprite bg;
    public UISprite line;
    public UISprite frame;

    public UIWidget emptyContainer;
    public UIWidget normalContainer;
    public UIWidget lockedContainer;

	public void SetData(DefaultUnit tank, bool isLocked = false)
    {
        // Exactly one container is shown: locked comes first, then empty for a null tank. A null
        // tank returns before any other field is touched.
        lockedContainer.gameObject.SetActive(isLocked);
        emptyContainer.gameObject.SetActive(!isLocked && tank == null);
        normalContainer.gameObject.SetActive(!isLocked && tank != null);

        if (tank == null)
            return;

        bg.color = tank.IsElite() ? new Color32(198, 155, 51, 255) : new Color32(132, 136, 84, 255);
        line.spriteName = tank.IsElite() ? "divider_gold_01" : "divider_green_01";
        frame.spriteName = tank.IsElite() ? "frame_yellow" : "frame_green";

        tierLabel.text = Heap.romanTierSymbols[tank.tier];
        powerLabel.text = tank.power.ToString();
		typeLabel.text = tank.type.GetLabel ();
        icon.mainTexture = DLCManager.GetData<Texture>(tank.GetIcon());
    }
}
