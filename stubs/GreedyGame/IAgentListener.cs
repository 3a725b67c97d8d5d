// Stand-in for the GreedyGame SDK's IAgentListener: the callbacks the agent makes to the game.
namespace GreedyGame.Commons
{
    public interface IAgentListener
    {
        void onAvailable(string campaignId);
    }
}
