/*
 * Sizes the scene's BoxCollider to the current map once, when the component starts. Start looks up
 * the map's dimensions from the ScenesManager settings first and falls back to the stored map
 * info. SetSize then turns those dimensions into a thin collider that covers the map. If there is
 * no collider or no data for the map, only an error is logged and the collider keeps its size.
 */
using UnityEngine;

public class TilemapInit : MonoBehaviour
{
    private void Start()
    {
        var boxCollider = GetComponent<BoxCollider>();
        if (boxCollider != null)
        {
            // The scene's MapConfig is the key for both lookups below, so both must know the same
            // map name.
            var scene = ScenesLoader.instance.GetCurrentScene();
            var settings = ScenesManager.Instance.GetSettingsFor(scene.MapConfig);
            if (settings != null)
            {
                SetSize(boxCollider, settings.Width, settings.Height);
            }
            else if(ScenesManager.Instance.HasMapInfo(scene.MapConfig))
            {
                var mapInfo = ScenesManager.Instance.GetMapInfo(scene.MapConfig);
                SetSize(boxCollider, mapInfo.settings.Width, mapInfo.settings.Height);
            }
            else
            {
                Debug.LogError("Scene setting not found for: " + scene);
            }
        }
        else
        {
            Debug.LogError("Can not init 'Tilemap' box collider size and center");
        }
    }

    private void SetSize(BoxCollider box, float width, float height)
    {
        // Size and center are in the collider's local space. The thickness is kept tiny so the
        // collider acts as a flat ground plane. Example: width 40 and height 20 give size (40,
        // 0.001, 20).
        box.size = new Vector3(width, 0.001f, height);
        // Halving width and height moves the box so it spans from the local origin to (width,
        // height) on X and Z, not around it. For 40 by 20 the center is (20, 0.05, 10).
        box.center = new Vector3(width / 2, 0.05f, height / 2);
    }
}
