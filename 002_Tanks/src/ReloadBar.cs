/*
 * Fills the bar above a turret with reload progress, and then with shot progress, through the
 * shader's "_Progress" value. Start deactivates the object, so Update runs only after something
 * enables it.
 */
using UnityEngine;

[RequireComponent(typeof(UnitTower))]
public class ReloadBar : MonoBehaviour {
    public GameObject border;

    private UnitTower tower;
    private Renderer barRenderer;
    private Renderer borderRenderer;
    private Quaternion defaultRotation;

    private void Start() {
        // UnitTower is taken from the parent, not from this object.
        tower = transform.parent.GetComponent<UnitTower>();
        barRenderer = renderer;
        borderRenderer = border.renderer;
        defaultRotation = transform.localRotation;
        gameObject.SetActive(false);
    }

    private void Update() {
        // This keeps a fixed world rotation, so the bar doesn't turn with the turret.
        transform.rotation = defaultRotation;
	    float value = tower.GetReloadProgress();
	    if (value >= 1.0f)
	        value = tower.GetShootProgress();

        barRenderer.material.SetFloat("_Progress", Mathf.Clamp01(value));
    }

    private void SetVisible(bool value) {
        renderer.enabled = value;
        borderRenderer.enabled = value;
    }
}
