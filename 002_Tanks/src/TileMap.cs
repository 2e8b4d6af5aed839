/*
 * Routes pan, tap and scale gestures on this object to GameControl handlers; the gestures and
 * GameControl.gameControl must exist at Awake.
 */
using UnityEngine;

using TouchScript.Gestures;

public class TileMap : MonoBehaviour {


  protected virtual void Awake() {
    this.GetComponent<PanGesture>().StateChanged += GameControl.gameControl.flickHandler;
    this.GetComponent<TapGesture>().StateChanged += GameControl.gameControl.tapHandler;
    this.GetComponent<ScaleGesture>().StateChanged += GameControl.gameControl.zoomHandler;
	}

  // Use this for initialization
  void Start() {
  }
}
