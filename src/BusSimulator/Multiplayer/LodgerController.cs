/*
 * Lodger chase controller: on start it caches the active multiplayer mode and logs the elapsed
 * play time. Its per-frame update does nothing.
 */
using BusSimulator.Modules;
using System;


using UnityEngine;

namespace BusSimulator.Multiplayer {
    public class LodgerController : MultiplayerGameController {

        private DateTime startingTime;

        private BusSimulator.Modules.MultiplayerMode multiplayerMode;
        public override void StartGame()
        {
            // The active game mode must be a MultiplayerMode, or this cast throws.
            multiplayerMode = (BusSimulator.Modules.MultiplayerMode)GameController.Instance.gameMode;
            Debug.Log("time elapsed:" + multiplayerMode.GetPlayTimeElapsed());
        }

        public override void Update()
        {
        }

    }
}
