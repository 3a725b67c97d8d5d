using System.Reflection;

namespace BusSimulator.Multiplayer
{
    /// <summary>
    /// Base of the multiplayer game rules that MultiplayerGameHandler runs. A game mode declares
    /// its own public StartGame and Update, and the base passes each call on to them by name.
    /// </summary>
    public abstract class MultiplayerGameController
    {
        public void StartGame()
        {
            Dispatch("StartGame");
        }

        public void Update()
        {
            Dispatch("Update");
        }

        private void Dispatch(string methodName)
        {
            MethodInfo method = GetType().GetMethod(methodName, BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly, null, System.Type.EmptyTypes, null);
            if (method != null)
            {
                method.Invoke(this, null);
            }
        }
    }
}
