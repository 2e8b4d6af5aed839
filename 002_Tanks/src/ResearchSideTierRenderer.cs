/*
 * Shows a tier column as locked or unlocked by toggling a lock icon and tinting the background.
 */
using UnityEngine;

public class ResearchSideTierRenderer : MonoBehaviour
{

    public UISprite lockIcon;

    public UISprite bg;

    public void SetLocked(bool isLocked) {
        lockIcon.gameObject.SetActive(isLocked);
        bg.color = isLocked ? new Color32(73, 69, 66, 178) : new Color32(83, 87, 69, 128);
    }

}
