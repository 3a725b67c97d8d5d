// Stand-in for the GreedyGame SDK's GGAdConfig: holds the unit ids, mediation flag and listener handed to the agent.
using System.Collections.Generic;
using GreedyGame.Commons;

namespace GreedyGame.Runtime
{
    public class GGAdConfig
    {
        public readonly List<string> unitList = new List<string>();
        public bool admobMediation;
        public IAgentListener listener;

        public void addUnitList(List<string> units) { unitList.AddRange(units); }
        public void enableAdmobMediation(bool enable) { admobMediation = enable; }
        public void setListener(IAgentListener agentListener) { listener = agentListener; }
    }
}
