/*
 * Multiplayer game mode that tracks a persisted session start time, checks the player's coins
 * against the entry fee for a chosen match type, and tears down the online session on exit. The
 * start time is written to PlayerPrefs so that a continued session measures elapsed time from the
 * original start. Fees come from the transaction database. The affordability check asks the
 * backend for currency through an event and answers through callbacks. Every in-game payment check
 * returns false in this mode, and the save and load hooks do nothing.
 */
using System;
using UnityEngine;
using BusSimulator.Core;
using BusSimulator.Vehicle;
using BusSimulator.CustomEVP;
using BusSimulator.UI;

namespace BusSimulator.Modules
{
    public class MultiplayerMode : GameMode
    {
        /// <summary>
        /// Read through the shared multiplayer instance when setting the start time, and reset to
        /// false on exit.
        /// </summary>
        public bool IsContinue = false;
        DateTime startTime;
        double elapsedTime;

        public MultiplayerGameMode mode;
        public MultiplayerMode()
        {
        }

        /// <summary>
        /// Branches on the flag of GameMode.MULTIPLAYER_MODE rather than on this instance's own
        /// field. A fresh session records the current time, while a continued one reloads the
        /// stored start and writes it back.
        /// </summary>
        public void SetCurrentTime()
        {
            if (!GameMode.MULTIPLAYER_MODE.IsContinue)
            {
                startTime = DateTime.Now;
                // The round-trip format keeps the date, so a start before midnight parses back
                // to that day.
                PlayerPrefs.SetString("LongPlayStartTime", startTime.ToString("o"));
            }
            else
            {
                string dateStr = PlayerPrefs.GetString("LongPlayStartTime");
                if (dateStr != null)
                {
                    startTime = DateTime.Parse(dateStr);
                }
                else
                {
                    startTime = DateTime.Now;
                }
                PlayerPrefs.SetString("LongPlayStartTime", startTime.ToString("o"));
            }
        }
        /// <summary>
        /// Seconds from startTime to now. SetCurrentTime must run first, since until then startTime
        /// is DateTime's default value.
        /// </summary>
        public double GetPlayTimeElapsed()
        {
            elapsedTime = DateTime.Now.Subtract(startTime).TotalSeconds;
            return elapsedTime;
        }
        #region IGameMode
        public override void Enter()
        {
            base.Enter();
        }

        protected override void Save(string key)
        {
        }

        public override void SaveState()
        {
        }

        public override void SetState(RouteSceneController sceneControl, GameObject bus, DayNightController tod, PassengerController passengerController)
        {
        }

        public override void LoadGameplayState()
        {
        }

        public override void ShowContinueGamePopup()
        {

        }

        public override void Exit()
        {
            // The level-end analytics event is sent only if a level was in progress, so this check
            // must run before the state is reset to not-started below.
            if (GameController.Instance.GameState == GameState.ON_PAUSED || GameController.Instance.GameState == GameState.ON_GOING)
            {
                Fabric.Answers.Answers.LogLevelEnd(fabricKey);
            }
            GameController.Instance.GameState = GameState.NOT_STARTED;
            PhotonNetwork.Disconnect();
            IsContinue = false;
            GameController.Instance.ClearGameResidue();
        }

        public override void StartGame (bool isContinue = false,
            Action onStart = null,
            Action onError = null)
        {
        }

        /// <summary>
        /// Picks the larger of the two fees with a linear scan that starts from zero. The position
        /// in the fee array is cast to the enum, so the array order must match the enum order:
        /// lodger first, convoy second. Ties keep the first entry, and if neither fee is above zero
        /// the result is fee 0 with the first mode. Example: fees 50 and 80 give HAPPY_CONVOY with
        /// fee 80.
        /// </summary>
        public MultiplayerGameModeInfo GetMostExpensiveMode()
        {
            MultiplayerGameModeInfo mgm = new MultiplayerGameModeInfo();

            Transaction t1 = Database.GetTransactionData("PlayMultiplayerLodger");
            Transaction t2 = Database.GetTransactionData("PlayMultiplayerConvoy");

            int[] fee = new int[2] { t1.Value, t2.Value };

            int index = 0;
            int maxIndex = 0;
            for (int i = 0; i < fee.Length; i++)
            {
                if (fee[i] > index)
                {
                    index = fee[i];
                    maxIndex = i;
                }
            }

            mgm.fee = index;
            mgm.mode = (MultiplayerGameMode) maxIndex;

            return mgm;
        }

        /// <summary>
        /// Answers asynchronously. onFinish gets true when the first value of the loaded currency
        /// is at least the selected mode's fee. A backend failure calls onError instead, and
        /// onFinish is not called.
        /// </summary>
        public void IsPlayerMoneySufficient(MultiplayerGameMode gameMode, Action<bool> onFinish, Action onError)
        {
            EventManager.TriggerEvent(new BackendEvent.LoadCurrency(
                OnSuccess: (result) =>
                {
                    int currentPlayerCoin = result[0];

                    int currentCoinTransaction = 0;
                    Transaction t = null;
                    if (gameMode == MultiplayerGameMode.HAPPY_CONVOY)
                    {
                        t = Database.GetTransactionData("PlayMultiplayerConvoy");
                    }
                    else if (gameMode == MultiplayerGameMode.LODGER_CHASE)
                    {
                        t = Database.GetTransactionData("PlayMultiplayerLodger");
                    }
                    currentCoinTransaction = t.Value;

                    if(currentPlayerCoin >= currentCoinTransaction)
                    {
                        onFinish(true);
                    }
                    else
                    {
                        onFinish(false);
                    }
                    return;
                },
                OnError: () =>
                {
                    onError();
                }));
        }

        /// <summary>
        /// All four payment checks return false in this mode.
        /// </summary>
        public override bool IsPayFuelExchange()
        {
            return false;
        }

        public override bool IsPayToll()
        {
            return false;
        }

        public override bool IsPayBuyFuel()
        {
            return false;
        }
        public override bool IsPayCrane()
        {
            return false;
        }

        #endregion

        public class MultiplayerGameModeInfo
        {
            public MultiplayerGameMode mode;
            public int fee;
        }

        public enum MultiplayerGameMode
        {
            LODGER_CHASE,
            HAPPY_CONVOY
        }
    }

}
