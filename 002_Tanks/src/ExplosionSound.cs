/*
 * On Start, replaces any assigned clip with SoundManager's tank explosion effect and plays it once
 * at this object's position.
 */
using UnityEngine;

public class ExplosionSound : MonoBehaviour
{
	public AudioClip sound;

	private AudioSource _soundComponent;

	private void Awake()
	{
	}

	private void Start()
	{
		sound = SoundManager.instance.GetTankExplosionEffect();
		AudioManager.PlaySound(sound, base.transform.position);
	}

	private void Update()
	{
	}
}
