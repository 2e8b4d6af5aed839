/*
 * Shows a building config as a tile: texture and icon by type name, localized name, and optionally
 * its level.
 */
using UnityEngine;
using Tanks;

public class BuildingRenderer : MonoBehaviour {
    public UILabel nameLabel;
    public UISprite icon;
    public UITexture image;
    public UILabel levelLabel;

    Building building;

    public void SetData(Building building, bool showLevel = false) {
		this.building = building;

        image.mainTexture = DLCManager.GetData<Texture>(building.type.ToString());
        // The icon sprite name is the type name followed by a fixed suffix.
        icon.spriteName = building.type + "_building_01";
        nameLabel.text = Localization.Get(building.type.ToString()) + " " + (!showLevel ? string.Empty :
			string.Format(Localization.Get("buildingPopup.labelLevelValue"), building.bLevel));

		if (showLevel) {
			levelLabel.text = building.bLevel.ToString();
		}
	}

	public Building GetBuilding() {
		return building;
	}

/// <summary>
/// Clears the texture reference when the tile is destroyed.
/// </summary>
public void OnDestroy() {
		image.mainTexture = null;
	}
}
