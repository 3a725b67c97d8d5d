namespace BusSimulator.Multiplayer
{
    /// <summary>
    /// Base of the multiplayer game rules that MultiplayerGameHandler runs: StartGame once all
    /// players are ready, then Update every frame.
    /// </summary>
    public abstract class MultiplayerGameController
    {
        public virtual void StartGame()
        {
        }

        public virtual void Update()
        {
        }
    }
}
