/*
 * Ends a convoy round on a time limit. StartGame stores the current multiplayer mode and reads the
 * maximum duration from the game config. Update then compares the mode's elapsed play time against
 * that limit. StartGame must run first, because Update does nothing while the mode is null. Once
 * the limit is passed, one notification popup is raised, and its OK action clears the last joined
 * room, exits the game mode, disconnects from Photon and loads the main scene.
 */
using System;
using System.Collections.Generic;
using BusSimulator.Modules;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace BusSimulator.Multiplayer {
    /// <summary>
    /// Convoy controller
    /// This controller is triggered by ConvoyGameMode
    /// So the modules differ by each scenemode in MultiplayerMode
    /// But the game configurations remain the same
    /// </summary>
    public class ConvoyController: MultiplayerGameController {
        DateTime startingTime;

        MultiplayerMode multiplayerMode;

        /// <summary>
        /// Compared directly with GetPlayTimeElapsed, so both must use the same unit.
        /// </summary>
        private double maxTimeElapsed;

        private double timeElapsed;
        /// <summary>
        /// Set after the first overrun, so the popup is raised only once per StartGame.
        /// </summary>
        private bool isTimesUp;
        
        public override void StartGame(){
            // The explicit cast throws if the current game mode is not a MultiplayerMode.
            multiplayerMode = (MultiplayerMode)GameController.Instance.gameMode;

            // time
            maxTimeElapsed = GameController.Instance.database.gameConfig.multiplayer.convoy.maxDuration;
            isTimesUp = false;
        }

        public override void Update()
        {
            if (multiplayerMode != null && !isTimesUp) {

                // check time
                timeElapsed = multiplayerMode.GetPlayTimeElapsed();

                // Strictly greater: with a limit of 600, an elapsed 600 keeps playing and 600.1
                // ends the round.
                if (timeElapsed > maxTimeElapsed) {
                    isTimesUp = true;

                    EventManager.TriggerEvent (new UIEvent.ShowPopup (new PopupParam () {
                        mode = PopupMode.Notification,
                        title = "multiplayer_popup_timesup_title",
                        message = "multiplayer_popup_timesup_text",
                        actions = new List<PopupAction> () {
                            new PopupAction ("popup_ok", () => {

                                        // Cleanup runs only when the player presses OK; until then
                                        // Update stays idle because isTimesUp is set.
                                        BOContinue.ClearLastJoinedRoom ();

                                        GameController.Instance.gameMode.Exit ();

                                        PhotonNetwork.Disconnect ();
                                        SceneManager.LoadScene ("main");

                                    }, false, false, null, null, true)
                        }
                    }));
                }
            }
        }
    }
}
