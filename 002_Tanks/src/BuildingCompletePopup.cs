/*
 * Shows that a building has finished, with a preview of the building and a label built from its
 * type, level and district. The onClose callback passed to Show runs when the close button is
 * pressed, before the popup itself closes.
 */
using System;
using Tanks;
using UnityEngine;

public class BuildingCompletePopup : UIMenu
{
    public GameObject buildingContainer;
    public UILabel buildingNameLabel;
    private Action onClose;

    public static void Show(UserBuilding building, Action onClose)
    {
        GameObject popupObject = UIMenu.Create<UIRoot, BuildingCompletePopup>("GUI/popups/buildings/BuildingCompletePopup", Vector4.zero, true);
        BuildingCompletePopup popup = popupObject.GetComponent<BuildingCompletePopup>();
        popup.onClose = onClose;
        // With a null building, the popup opens without a preview or name label but still closes
        // normally.
        if (building != null)
        {
            GameObject original = Resources.Load("GUI/popups/buildings/BuildingRenderer") as GameObject;
            GameObject rendererObject = NGUITools.AddChild(popup.buildingContainer, original);
            rendererObject.GetComponent<BuildingRenderer>().SetData(building.GetBuilding(), true);
            // The district is shown as zone minus one, so zone 3 is displayed as district 2.
            popup.buildingNameLabel.text = string.Format(Localization.Get("buildingCompletePopup.buildingName"), Localization.Get(building.type.ToString()), building.GetLevel(), string.Format(Localization.Get("buildingPopup.district"), building.zone - 1));
        }
        popup.Init(null);
    }

    public void OnBtnClickClose()
    {
        // onClose is optional; a null callback only closes the popup.
        if (onClose != null)
        {
            onClose();
        }
        Close();
    }
}
