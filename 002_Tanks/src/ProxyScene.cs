/*
 * Loads game maps and scenes. TransitionLoadMap saves the map in a static field and opens
 * ProxyScene. That scene's Start shows a general hint and loads the saved map through
 * ScenesLoader. DirectLoadScene skips the proxy. PostLoad runs onPostLoad once and then clears it.
 */
using System;
using Tanks;
using UnityEngine;

public class ProxyScene : MonoBehaviour
{
    public UILabel labelHint;
    /// <summary>
    /// Static, so the map name survives the switch to ProxyScene and is read in Start.
    /// </summary>
    private static string mapToLoad;
    public static Action onPostLoad;

    private void Start()
    {
        labelHint.text = Localization.Get(HintService.Instance.GetHint(HintType.General));
        LoadMap(mapToLoad);
    }

    public static void TransitionLoadMap(string map)
    {
        mapToLoad = map;
        Application.LoadLevel("ProxyScene");
    }

    public static void DirectLoadScene(string path)
    {
        LoadScene(path);
    }

    private static void LoadMap(string map)
    {
        MakePreparation();
        ScenesLoader.instance.Load(map);
    }

    private static void LoadScene(string path)
    {
        MakePreparation();
        // In multiplayer while waiting on the network, Photon loads Heap.currentMapName and the
        // given path is ignored. Otherwise the path loads asynchronously with a Pro licence and
        // synchronously without one.
        if (Heap.GameMode == _GameMode.Multi &&
            Heap.menu == _Menu.NetworkAwait)
        {
            PhotonNetwork.LoadLevel(Heap.currentMapName);
        }
        else
        {
            if (Application.HasProLicense())
            {
                Application.LoadLevelAsync(path);
            }
            else
            {
                Application.LoadLevel(path);
            }
        }
        SoundManager.StopMusic();
    }

    private static void MakePreparation()
    {
        Resources.UnloadUnusedAssets();
    }

    public static void PostLoad()
    {
        if (onPostLoad != null)
        {
            onPostLoad();
            onPostLoad = null;
        }
    }
}
