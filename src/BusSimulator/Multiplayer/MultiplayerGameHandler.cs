/*
 * Waits for the all-players-ready event, then picks a controller for the current multiplayer mode
 * and starts it once. Awake and OnDestroy add and remove the event listener as a pair. The
 * controller is chosen from the multiplayer mode's mode value, which is either happy convoy or
 * lodger chase. Each frame after that forwards Update to the chosen controller. Before the start,
 * frames do nothing because the controller is still null.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using BusSimulator.Multiplayer;

namespace BusSimulator.Multiplayer
{
    public class MultiplayerGameHandler : MonoBehaviour
    {
        private MultiplayerGameController _multiplayerGameController;
        /// <summary>
        /// Set after the first ready event, so later ready events neither recreate nor restart the
        /// controller.
        /// </summary>
        private bool isGameStarted;

        #region unity callbacks
        private void Awake()
        {
            EventManager.AddListener<GameplayEvent.AllPlayerReady>(OnAllPlayerReady);
        }

        private void OnDestroy()
        {

            EventManager.RemoveListener<GameplayEvent.AllPlayerReady>(OnAllPlayerReady);
        }
        #endregion



        /// <summary>
        /// used to set multiplayer game controller 
        /// </summary>
        private void SetGameController()
        {
            // Builds a controller only when none exists and the game is in multiplayer mode, so
            // repeated calls keep the first one.
            if (_multiplayerGameController == null && GameController.Instance.gameMode == Modules.GameMode.MULTIPLAYER_MODE)
            {
                var multiplayerMode = Modules.GameMode.MULTIPLAYER_MODE;
                switch (multiplayerMode.mode)
                {
                    case Modules.MultiplayerMode.MultiplayerGameMode.HAPPY_CONVOY:
                        _multiplayerGameController = new ConvoyController();
                        break;
                    case Modules.MultiplayerMode.MultiplayerGameMode.LODGER_CHASE:

                        _multiplayerGameController = new LodgerController();
                        break;
                }
            }
        }

        //called on all player ready
        private void OnAllPlayerReady(GameplayEvent.AllPlayerReady eve)
        {
            if (!isGameStarted)
            {
                SetGameController();
                _multiplayerGameController.StartGame();
                Modules.GameMode.MULTIPLAYER_MODE.SetCurrentTime();
                isGameStarted = true;
            }

        }


        // Update is called once per frame
        void Update()
        {
            if (_multiplayerGameController != null)
            {
                SetGameController();
                _multiplayerGameController.Update();
            }
        }
    }
}
