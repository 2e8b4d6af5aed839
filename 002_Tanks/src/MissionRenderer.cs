/*
 * Shows a mission marker's state by activating one of three icons, with a separate selection
 * highlight.
 */
using System.Collections;
using UnityEngine;
using Hashtable = ExitGames.Client.Photon.Hashtable;

public class MissionRenderer : MonoBehaviour
{
    public UISprite lockedIcon;
    public UISprite completedIcon;
    public UISprite finalIcon;
    public UIWidget selection;

    /// <summary>
    /// Final wins over completed, and anything neither final nor completed shows the locked icon.
    /// Example: isFinal and isCompleted both true shows only the final icon.
    /// </summary>
    public void SetCampaignState(bool isSelected, bool isCompleted, bool isFinal)
    {
        if (isFinal)
        {
            SetCampaignFinal();
        }
        else if (isCompleted)
        {
            SetCampaignCompleted();
        }
        else
        {
            SetCampaignLocked();
        }
        selection.gameObject.SetActive(isSelected);
    }

    public void SetCampaignFinal()
    {
        finalIcon.gameObject.SetActive(true);
        lockedIcon.gameObject.SetActive(false);
        completedIcon.gameObject.SetActive(false);
    }
	
    public void SetCampaignCompleted()
    {
        finalIcon.gameObject.SetActive(false);
        lockedIcon.gameObject.SetActive(false);
        completedIcon.gameObject.SetActive(true);
    }
	
    public void SetCampaignLocked()
    {
        finalIcon.gameObject.SetActive(false);
        lockedIcon.gameObject.SetActive(true);
        completedIcon.gameObject.SetActive(false);
    }
}
