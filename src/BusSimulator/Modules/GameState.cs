/*
 * Models the game's run states as shared singleton objects. Each state's Enter sets Unity's time
 * scale, the audio pause, the bus rigidbody pause and the driving UI. Their history lives in one
 * static stack that every state shares. Entering not-started resets that history with itself at
 * the bottom, entering ongoing or paused pushes the state just entered, and loading changes the
 * settings without recording itself. Back walks the history, so the order in the stack is what
 * lets a paused game return to driving.
 */
using UnityEngine;
using System.Collections.Generic;
using BusSimulator.CustomEVP;
using UnityEngine.UI;
using BusSimulator.UI;
using BusSimulator.Vehicle;

namespace BusSimulator.Modules
{
    public class GameState
    {
        public static NotStarted NOT_STARTED = new NotStarted();
        public static OnLoading ON_LOADING = new OnLoading();
        public static OnGoing ON_GOING = new OnGoing();
        public static OnPaused ON_PAUSED = new OnPaused();

        /// <summary>
        /// History shared by every state instance, with the most recently recorded state on top.
        /// Example: entering not-started, ongoing and paused in turn leaves three entries, and Back
        /// then returns ongoing.
        /// </summary>
        public static Stack<GameState> _olds = new Stack<GameState>();

        public GameState()
        {

        }

        public virtual void Enter(UIController uiControl, BUSSIDRigidbodyPause rigidbodyPause)
        {

        }

        /// <summary>
        /// Drops the top entry and returns the one beneath it, but never empties the stack: with
        /// one or no entries it returns the current state unchanged.
        /// </summary>
        public virtual GameState Back()
        {
            if (_olds.Count > 1)
            {
                _olds.Pop();
                return _olds.Peek();
            }
            else
            {
                return this;
            }
        }

        public void Clear()
        {
            _olds.Clear();
        }

        /// <summary>
        /// Pushes only when the state differs from the current top, so entering the same state
        /// twice in a row leaves a single entry and one Back call is enough to leave it.
        /// </summary>
        public void Push(GameState state)
        {
            if (_olds.Count > 0)
            {
                if (_olds.Peek() != state)
                {
                    _olds.Push(state);
                }
            }
            else
            {
                _olds.Push(state);
            }
        }

        /// <summary>
        /// Same no-repeat rule as Push, applied to the state being entered.
        /// </summary>
        protected void PushMe()
        {
            if (_olds.Count > 0)
            {
                if (_olds.Peek() != this)
                {
                    _olds.Push(this);
                }
            }
            else
            {
                _olds.Push(this);
            }
        }
    }

    public class NotStarted : GameState
    {
        public NotStarted()
        {

        }

        /// <summary>
        /// Restores normal time and audio but keeps the rigidbody paused. It then clears the
        /// history so this state is its only entry.
        /// </summary>
        public override void Enter(UIController uiControl, BUSSIDRigidbodyPause rigidbodyPause)
        {
            Time.timeScale = 1;
            AudioListener.pause = false;

            if (rigidbodyPause != null)
            {
                rigidbodyPause.pause = true;
            }

            _olds.Clear();
            PushMe();
        }
    }

    public class OnLoading : GameState
    {
        public OnLoading()
        {

        }

        /// <summary>
        /// Audio is muted and physics held while time keeps running. The state is not pushed, so
        /// the stack still ends with the state that was active before loading.
        /// </summary>
        public override void Enter(UIController uiControl, BUSSIDRigidbodyPause rigidbodyPause)
        {
            Time.timeScale = 1;
            AudioListener.pause = true;

            if (rigidbodyPause != null)
            {
                rigidbodyPause.pause = true;
            }
        }

        /// <summary>
        /// Returns the top without popping it, because loading never pushed itself, so that top is
        /// the state entered before loading. With an empty stack it falls through to the base,
        /// which returns this.
        /// </summary>
        public override GameState Back()
        {
            if (_olds.Count > 0)
            {
                return _olds.Peek();
            }
            return base.Back();
        }
    }

    public class OnGoing : GameState
    {
        public OnGoing()
        {

        }

        /// <summary>
        /// Shows the controller rig and dashboard again. The rigidbody is unpaused only when the
        /// bus's machine controller reports the engine on, so a bus with its engine off stays
        /// frozen after resuming.
        /// </summary>
        public override void Enter(UIController uiControl, BUSSIDRigidbodyPause rigidbodyPause)
        {
            Time.timeScale = 1;
            AudioListener.pause = false;

            if (uiControl != null)
            {
                uiControl.controllerRig.gameObject.SetActive(true);
                uiControl.dashboardCanvas.SetActive(true);
            }

            if (rigidbodyPause != null)
            {
                MachineController mc = rigidbodyPause.gameObject.GetComponent<MachineController>();
                if (mc != null)
                {
                    if (mc.engineState == VehicleState.ENGINE_ON)
                    {
                        rigidbodyPause.pause = false;
                    }
                }
            }

            PushMe();
        }
    }

    public class OnPaused : GameState
    {
        public OnPaused()
        {

        }

        public override void Enter(UIController uiControl, BUSSIDRigidbodyPause rigidbodyPause)
        {
            // Time, physics and audio are frozen only when neither connected nor in a room, so an
            // online session keeps simulating while the UI is hidden.
            if (!PhotonNetwork.connected && !PhotonNetwork.inRoom)
            {
                Time.timeScale = 0;
                if (rigidbodyPause != null)
                {
                    rigidbodyPause.pause = true;
                }
                AudioListener.pause = true;
            }

            if (uiControl != null)
            {
                uiControl.controllerRig.gameObject.SetActive(false);
                uiControl.dashboardCanvas.SetActive(false);
            }

            PushMe();
        }
    }
}
