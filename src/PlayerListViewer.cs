/*
 * Lists the nicknames of all room players in the first Text found under the scroll view's content,
 * refreshed every two seconds.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using BusSimulator.Core;

[RequireComponent(typeof(ScrollRect))]
public class PlayerListViewer : MonoBehaviour
{
    ScrollRect scrollRect;
    Text playerTexts;
    Coroutine UpdatePlayerRoutine;

    void Awake()
    {
        scrollRect = GetComponent<ScrollRect>();
        playerTexts = scrollRect.content.GetComponentInChildren<Text>(true);
    }

    void OnEnable()
    {
        UpdatePlayerNames();
    }

    void UpdatePlayerNames()
    {
        // Stopping the running loop first keeps repeated enables from leaving two loops writing
        // the same text.
        if (UpdatePlayerRoutine != null) StopCoroutine(UpdatePlayerRoutine);
        UpdatePlayerRoutine = StartCoroutine(IEUpdatePlayerNames());
    }

    IEnumerator IEUpdatePlayerNames()
    {
        string playerNames = string.Empty;

        while (true)
        {
            playerNames = string.Empty;
            // Each nickname ends with a newline, so three players give three lines followed by a
            // trailing empty line.
            for (int i = 0; i < PhotonNetwork.playerList.Length; i++)
            {
                var playerName = PhotonNetwork.playerList[i].NickName;
                playerNames += playerName + "\n";
            }
            playerTexts.text = playerNames;
            yield return new WaitForSeconds(2f);
        }
    }
}
