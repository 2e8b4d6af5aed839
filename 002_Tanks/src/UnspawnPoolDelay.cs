/*
 * Returns a pooled effect object to ObjectPoolManager a set number of seconds after it is enabled.
 * Awake caches the object and finds a ParticleSystem on it or on its children. Each OnEnable
 * replays the particles and starts the delayed unspawn.
 */
using System.Collections;
using UnityEngine;

public class UnspawnPoolDelay : MonoBehaviour
{
    public float duration;
    private GameObject thisObj;
    private ParticleSystem particle;

    public UnspawnPoolDelay()
    {
    }

    private void Awake()
    {
        this.thisObj = base.gameObject;
        this.particle = this.thisObj.GetComponent<ParticleSystem>();
        if (this.particle == null)
        {
            this.particle = this.thisObj.GetComponentInChildren<ParticleSystem>();
        }
    }

    public IEnumerator Disable()
    {
        yield return new WaitForSeconds(this.duration);
        ObjectPoolManager.Unspawn(this.thisObj);
    }

    private void OnEnable()
    {
        // With no ParticleSystem found, no coroutine starts, so this component never unspawns the
        // object.
        if (this.particle != null)
        {
            this.particle.Play(true);
            base.StartCoroutine(this.Disable());
        }
    }
}
