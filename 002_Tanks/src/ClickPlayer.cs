/*
 * Plays the assigned clip through the shared sound manager when clicked.
 */
using UnityEngine;

public class ClickPlayer : MonoBehaviour
{
  public AudioClip clip;
  
  void OnClick()
  {
    // Does nothing if no clip is assigned.
    SoundManager.PlayClip(clip);
  }
}
