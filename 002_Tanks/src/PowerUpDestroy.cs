/*
 * Keeps a power-up's fog-of-war reveal alive for a set time, then removes the revealer and
 * destroys the object. DestroyAfter sets the particle size to the range and starts the timer. If
 * the lifetime is more than twice the two-second resize, the revealed radius also grows from zero
 * to the range at the start and shrinks back to zero before removal.
 */
using System.Collections;
using UnityEngine;

public class PowerUpDestroy : MonoBehaviour
{
    private ParticleSystem ps;
    private float time, range;
    private float resizeDuration = 2;
    private bool canAnimate;

    public void DestroyAfter(float t, float r)
    {
        time = t;
        range = r;

        // For example, t = 5 animates because 4 < 5, while t = 4 does not animate.
        canAnimate = resizeDuration*2 < time;

        ps = GetComponent<ParticleSystem>();
        ps.startSize = range;

        StartCoroutine(DestroyDelay());

        if (canAnimate)
        {
            StartCoroutine(Resize());
        }
    }

    private IEnumerator Resize(bool reverse = false)
    {
        float st = Time.time;

        while (resizeDuration < time*2 && Time.time < st + resizeDuration)
        {
            float r;

            if (reverse)
            {
                r = Mathf.Lerp(range, 0, (Time.time - st)/resizeDuration);
            }
            else
            {
                r = Mathf.Lerp(0, range, (Time.time - st)/resizeDuration);
            }

            FogOfWar.UpdateRevealer(transform, r);

            yield return null;
        }
    }

    private IEnumerator DestroyDelay()
    {
        // With animation, the shrink starts resizeDuration early. For t = 5, this waits 3 s and
        // then shrinks for 2 s, so removal still comes 5 s after the call.
        yield return new WaitForSeconds(!canAnimate ? time : time - resizeDuration);

        if (canAnimate)
        {
            StartCoroutine(Resize(true));
            yield return new WaitForSeconds(resizeDuration);
        }

        FogOfWar.RemoveRevealer(transform);

        Destroy(gameObject);
    }
}
