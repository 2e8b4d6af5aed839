/*
 * On Start, copies the current map's width and height onto the scene's FogOfWar. The size comes
 * from ScenesManager settings for the scene's map config, falling back to stored map info. An
 * error is logged if there is no fog or no size source.
 */
using UnityEngine;

public class FOWInit : MonoBehaviour
{
	void Start ()
	{
		var fog = FindObjectOfType<FogOfWar>();
		if (fog != null)
		{
		    Scene scene = ScenesLoader.instance.GetCurrentScene();
			ScenesManager.Settings settings = ScenesManager.Instance.GetSettingsFor(scene.MapConfig);

			if (settings != null)
			{
				SetSettings(fog, settings.Width, settings.Height);
			}
			else
			{
			    // Used only when GetSettingsFor returned null.
			    if (ScenesManager.Instance.HasMapInfo(scene.MapConfig))
			    {
			        var info = ScenesManager.Instance.GetMapInfo(scene.MapConfig);
                    SetSettings(fog, info.settings.Width, info.settings.Height);   
			    }
			    else
			    {
                    Debug.LogError("Scene setting not found for: " + scene);    
			    }
			}
		}
		else
		{
			Debug.LogError("Can not init FOW Projector width and height");
		}
	}

	void SetSettings(FogOfWar fow, float width, float height)
	{
		fow.mapWidth = width;
		fow.mapHeight = height;
	}
}
