/*
 * A bar that shows a share between 0 and 1 (experience, hit points, ammunition, build time) by
 * filling its foreground sprite; values outside that range are clamped. A bar can also preview a
 * gain: the current share on the foreground and the share after the gain on the sprite behind it.
 */
using UnityEngine;

public class ProgressBar : MonoBehaviour
{
    public UISprite foreground;

    public UISprite betterForeground;

    public float progress;

    public void UpdateProgress(float value)
    {
        progress = Mathf.Clamp01(value);
        foreground.fillAmount = progress;
        if (betterForeground != null)
        {
            betterForeground.fillAmount = progress;
        }
    }

    public void UpdateBetterProgress(float betterValue, float value)
    {
        progress = Mathf.Clamp01(value);
        foreground.fillAmount = progress;
        betterForeground.fillAmount = Mathf.Clamp01(betterValue);
    }
}
