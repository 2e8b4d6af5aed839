/*
 * The marker shown where the player sends a unit: PlayTap shows it and plays its tap animation
 * from the start.
 */
using UnityEngine;

public class CursorAnimate : MonoBehaviour
{
    public string tapClip = "tap";

    public void PlayTap()
    {
        gameObject.SetActive(true);
        Animation anim = GetComponent<Animation>();
        if (anim != null)
        {
            anim.Stop();
            anim.Play(tapClip);
        }
    }
}
