// Stand-in for the GreedyGame SDK's GreedyGameAgent: no campaign is available and no branded texture is given unless a test's own call says so.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace GreedyGame.Runtime
{
    /// <summary>
    /// Registering an object answers on the next frame with the default texture (no campaign), or with the branded
    /// texture a test gave for that unit (StandInBrand). StandInMakeAvailable tells the listener a campaign is on.
    /// </summary>
    public class GreedyGameAgent
    {
        class Registration
        {
            public GameObject target;
            public Texture2D defaultTexture;
            public string unitId;
            public Action<string, Texture2D> callback;
        }

        static GreedyGameAgent instance;
        public static GreedyGameAgent Instance { get { return instance ?? (instance = new GreedyGameAgent()); } }

        static GreedyGameAgent()
        {
            StandIn.OnReset += () => instance = null;
        }

        readonly List<Registration> registrations = new List<Registration>();
        readonly Dictionary<string, Texture2D> branded = new Dictionary<string, Texture2D>();

        /// <summary>Stand-in only: the config given to init, or null.</summary>
        public GGAdConfig StandInConfig { get; private set; }
        /// <summary>Stand-in only: how often startEventRefresh was called.</summary>
        public int StandInRefreshCount { get; private set; }
        /// <summary>Stand-in only: the units whose engagement window was asked for, in order.</summary>
        public readonly List<string> StandInEngagements = new List<string>();

        /// <summary>Stand-in only: a campaign is available; the listener hears of it on the next frame.</summary>
        public void StandInMakeAvailable(string campaignId)
        {
            GGAdConfig config = StandInConfig;
            if (config != null && config.listener != null) StandIn.Post(() => config.listener.onAvailable(campaignId));
        }

        /// <summary>Stand-in only: the unit shows this texture; objects registered for it are told on the next frame.</summary>
        public void StandInBrand(string unitId, Texture2D texture)
        {
            branded[unitId] = texture;
            foreach (Registration r in registrations.FindAll(x => x.unitId == unitId)) Answer(r);
        }

        public void init(GGAdConfig config)
        {
            StandInConfig = config;
        }

        public void startEventRefresh()
        {
            StandInRefreshCount++;
        }

        public void registerGameObject(GameObject target, Texture2D defaultTexture, string unitId, Action<string, Texture2D> callback)
        {
            var r = new Registration { target = target, defaultTexture = defaultTexture, unitId = unitId, callback = callback };
            registrations.Add(r);
            Answer(r);
        }

        public void unregisterGameObject(GameObject target)
        {
            registrations.RemoveAll(r => r.target == target);
        }

        public void showEngagementWindow(string unitId)
        {
            StandInEngagements.Add(unitId);
        }

        void Answer(Registration r)
        {
            StandIn.Post(() =>
            {
                if (!registrations.Contains(r)) return;
                Texture2D tex;
                r.callback(r.unitId, r.unitId != null && branded.TryGetValue(r.unitId, out tex) ? tex : r.defaultTexture);
            });
        }
    }
}
