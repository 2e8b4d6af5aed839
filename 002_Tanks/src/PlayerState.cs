/*
 * Repeats a start announcement in multiplayer games that were not rejoined by reconnecting. Once a
 * second, until the game state is Started or the room is gone, it sends _SendStartGame to all
 * clients with the local user's id. Each receiver adds that id through RTMModel.AddNetPlayer.
 */
using System.Collections;
using Tanks;
using UnityEngine;

public class PlayerState : Photon.MonoBehaviour
{
    public bool inGame;

    private void Start()
    {
        if (!Heap.reconnectedPlay)
        {
            StartCoroutine(waitStart());
        }
    }

    private IEnumerator waitStart()
    {

        if (Heap.GameMode == _GameMode.Multi)
        {
            while (GameControl.gameState != _GameState.Started && PhotonNetwork.room != null)
            {
                inGame = true;

                yield return new WaitForSeconds(1);

                // The room can be left during the one-second wait, so it is checked again before
                // sending.
                if (PhotonNetwork.room != null)
                {
                    photonView.RPC("_SendStartGame", PhotonTargets.All, Query.instance.CurrentUser.id);
                }
            }
        }
    }

    private void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
    {

    }

    [PunRPC]
    void _SendStartGame(int oid)
    {
        RTMModel.AddNetPlayer(oid);
    }
}
