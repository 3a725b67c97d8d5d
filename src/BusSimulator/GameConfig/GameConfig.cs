/*
 * Serializable, field-only classes that form a tree of multiplayer settings. GameConfig holds a
 * MultiplayerConfig, which nests API URLs, livery, convoy and lodger settings. Their public fields
 * and [Serializable] attribute let Unity's serializers fill them, with field names serving as the
 * data keys.
 */
using System;

namespace BusSimulator.GameConfig
{
    [Serializable]
    public class GameConfig
    {
        public MultiplayerConfig multiplayer;
    }

    [Serializable]
    public class MultiplayerConfig
    {
        public bool isMaintenance;
        public bool isAllowSendReport;
        public int minPlayer;
        public int maxPlayer;
        public int playerReadyWait;
        public int playerTimeToLeave;
        public int emptyRoomTimeToLeave;
        public int photonSendRate;
        public int photonSendRateOnSerialize;
        public APIURLConfig apiURLConfig;
        public LiveryConfig livery;
        public MultiplayerConvoyConfig convoy;
        public MultiplayerLodgerConfig lodger;
    }

    [Serializable]
    public class MultiplayerConvoyConfig
    {
        public int maxDuration;
    }

    [Serializable]
    public class MultiplayerLodgerConfig
    {
        public int maxDuration;
    }

    [Serializable]
    public class LiveryConfig
    {
        /// <summary>
        /// Stays null on a freshly constructed instance until deserialization or code assigns it.
        /// </summary>
        public int[] targetHeights;
        public int maxSentData;
        public float sendLiveryDelay;
        public int maxSimultaneousDownload;
    }

    [Serializable]
    public class APIURLConfig
    {
        public string liveryReportURL;
        public string liveryUploadURL;
        public string liveryTouchURL;
        public string liveryGetURL;
        public string liveryDeleteURL;
    }
}
