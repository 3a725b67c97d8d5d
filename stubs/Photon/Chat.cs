// Stand-in for Photon Chat (ExitGames.Client.Photon.Chat): ChatClient and its listener, answered by an in-process chat server.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace ExitGames.Client.Photon.Chat
{
    public enum ChatState
    {
        /// <summary>
        /// Only five states: Connect goes straight to Authenticating and then ConnectedToFrontEnd,
        /// without the name server and front end connecting states that Photon Chat's client passes
        /// through.
        /// </summary>
        Uninitialized, Authenticating, ConnectedToFrontEnd, Disconnecting, Disconnected
    }

    public enum CustomAuthenticationType : byte { Custom = 0, None = byte.MaxValue }

    /// <summary>What the chat client sends to authenticate; custom authentication passes its parameters to the auth service.</summary>
    public class AuthenticationValues
    {
        internal readonly Dictionary<string, string> Parameters = new Dictionary<string, string>();

        public CustomAuthenticationType AuthType { get; set; } = CustomAuthenticationType.None;
        public string UserId { get; set; }

        public virtual void AddAuthParameter(string key, string value)
        {
            Parameters[key] = value;
        }
    }

    public interface IChatClientListener
    {
        void DebugReturn(DebugLevel level, string message);
        void OnDisconnected();
        void OnConnected();
        void OnChatStateChange(ChatState state);
        void OnGetMessages(string channelName, string[] senders, object[] messages);
        void OnSubscribed(string[] channels, bool[] results);
    }

    /// <summary>A channel the client is subscribed to, with the messages it got there.</summary>
    public class ChatChannel
    {
        public readonly string Name;
        public readonly List<string> Senders = new List<string>();
        public readonly List<object> Messages = new List<object>();

        public ChatChannel(string name)
        {
            Name = name;
        }

        internal void Add(string[] senders, object[] messages)
        {
            Senders.AddRange(senders);
            Messages.AddRange(messages);
        }
    }

    /// <summary>The chat client: replies from the chat server wait in a queue that Service() hands to the listener.</summary>
    public class ChatClient
    {
        readonly IChatClientListener listener;
        readonly Queue<Action> inbox = new Queue<Action>();
        internal readonly Dictionary<string, ChatChannel> PublicChannels = new Dictionary<string, ChatChannel>();
        int session;

        /// <summary>
        /// The protocol argument is ignored, because replies come from the in-process chat server;
        /// the library uses it to pick the transport of a real connection.
        /// </summary>
        public ChatClient(IChatClientListener listener, ConnectionProtocol protocol = ConnectionProtocol.Udp)
        {
            this.listener = listener;
        }

        public string ChatRegion { get; set; } = "EU";
        /// <summary>
        /// Stored but never read here, whereas in the library it moves sending onto a background
        /// thread.
        /// </summary>
        public bool UseBackgroundWorkerForSending { get; set; }
        public AuthenticationValues AuthValues { get; set; }
        public ChatState State { get; private set; }
        public string UserId => AuthValues == null ? null : AuthValues.UserId;
        internal bool Connected => State == ChatState.ConnectedToFrontEnd;

        /// <summary>Delivers a reply from the chat server on the next frame's Service(), unless the client disconnected meanwhile.</summary>
        internal void Reply(Action<IChatClientListener> reply)
        {
            int s = session;
            StandIn.Post(() => { if (s == session) inbox.Enqueue(() => reply(listener)); });
        }

        /// <summary>
        /// appId and appVersion are ignored and no server is contacted; the whole outcome arrives
        /// in one reply on the next frame's Service().
        /// </summary>
        public bool Connect(string appId, string appVersion, AuthenticationValues authValues)
        {
            if (authValues != null)
            {
                AuthValues = authValues;
            }
            session++;
            State = ChatState.Authenticating;
            Reply(l =>
            {
                string username, token;
                AuthenticationValues values = AuthValues ?? new AuthenticationValues();
                values.Parameters.TryGetValue("username", out username);
                values.Parameters.TryGetValue("token", out token);
                // Only the username and token parameters reach PhotonStandIn.CustomAuthentication,
                // and with no check set every custom login passes; in Photon Chat, all parameters
                // go to the title's authentication service.
                if (values.AuthType == CustomAuthenticationType.Custom && PhotonStandIn.CustomAuthentication != null && !PhotonStandIn.CustomAuthentication(username, token))
                {
                    State = ChatState.Disconnected;
                    l.DebugReturn(DebugLevel.ERROR, "Custom authentication failed (the auth service rejected the token).");
                    l.OnChatStateChange(State);
                    l.OnDisconnected();
                    return;
                }
                values.UserId = values.UserId ?? username;
                AuthValues = values;
                State = ChatState.ConnectedToFrontEnd;
                l.OnChatStateChange(State);
                l.OnConnected();
            });
            return true;
        }

        /// <summary>Hands the replies that have arrived to the listener (call it every frame, as the game does).</summary>
        public void Service()
        {
            while (inbox.Count > 0)
            {
                inbox.Dequeue()();
            }
        }

        public void Disconnect()
        {
            if (State == ChatState.Disconnected || State == ChatState.Uninitialized)
            {
                return;
            }
            ChatServer.Unsubscribe(this);
            PublicChannels.Clear();
            session++;
            State = ChatState.Disconnected;
            Reply(l =>
            {
                l.OnChatStateChange(ChatState.Disconnected);
                l.OnDisconnected();
            });
        }

        /// <summary>Subscribes to the channels; the last messagesFromHistory messages of each (-1: all) follow OnSubscribed.</summary>
        public bool Subscribe(string[] channels, int messagesFromHistory)
        {
            // A null or empty channel list gets the same not-connected error here; the library
            // logs a separate warning for that case.
            if (!Connected || channels == null || channels.Length == 0)
            {
                listener.DebugReturn(DebugLevel.ERROR, "Subscribe called while not connected to front end server.");
                return false;
            }
            ChatServer.Subscribe(this, channels, messagesFromHistory);
            return true;
        }

        public bool PublishMessage(string channelName, object message)
        {
            if (!Connected || !PublicChannels.ContainsKey(channelName))
            {
                listener.DebugReturn(DebugLevel.ERROR, "PublishMessage failed: not connected, or not subscribed to channel " + channelName + ".");
                return false;
            }
            ChatServer.Publish(UserId, channelName, message);
            return true;
        }

        public bool TryGetChannel(string channelName, out ChatChannel channel)
        {
            return PublicChannels.TryGetValue(channelName, out channel);
        }
    }

    /// <summary>The chat server: public channels with their message history and subscribers.</summary>
    internal static class ChatServer
    {
        class Channel
        {
            public readonly List<string> Senders = new List<string>();
            public readonly List<object> Messages = new List<object>();
            public readonly List<ChatClient> Subscribers = new List<ChatClient>();
        }

        static readonly Dictionary<string, Channel> channels = new Dictionary<string, Channel>();

        static ChatServer()
        {
            StandIn.OnReset += channels.Clear;
        }

        static Channel Get(string name)
        {
            Channel channel;
            if (!channels.TryGetValue(name, out channel))
            {
                channels[name] = channel = new Channel();
            }
            return channel;
        }

        internal static void Subscribe(ChatClient client, string[] names, int messagesFromHistory)
        {
            var history = new List<Action<IChatClientListener>>();
            foreach (string name in names)
            {
                Channel channel = Get(name);
                if (!channel.Subscribers.Contains(client))
                {
                    channel.Subscribers.Add(client);
                }
                int count = messagesFromHistory < 0 ? channel.Messages.Count : Math.Min(messagesFromHistory, channel.Messages.Count);
                string[] senders = channel.Senders.Skip(channel.Senders.Count - count).ToArray();
                object[] messages = channel.Messages.Skip(channel.Messages.Count - count).ToArray();
                if (count > 0)
                {
                    history.Add(l => Deliver(client, l, name, senders, messages));
                }
            }
            client.Reply(l =>
            {
                foreach (string name in names)
                {
                    client.PublicChannels[name] = new ChatChannel(name);
                }
                // Every channel is reported as subscribed, so results is all true; the library
                // passes on the server's result for each channel.
                l.OnSubscribed(names, names.Select(n => true).ToArray());
                history.ForEach(deliver => deliver(l));
            });
        }

        internal static void Unsubscribe(ChatClient client)
        {
            foreach (Channel channel in channels.Values)
            {
                channel.Subscribers.Remove(client);
            }
        }

        internal static void Publish(string sender, string name, object message)
        {
            Channel channel = Get(name);
            channel.Senders.Add(sender);
            channel.Messages.Add(message);
            foreach (ChatClient client in channel.Subscribers.ToList())
            {
                client.Reply(l => Deliver(client, l, name, new[] { sender }, new[] { message }));
            }
        }

        static void Deliver(ChatClient client, IChatClientListener listener, string name, string[] senders, object[] messages)
        {
            ChatChannel channel;
            if (client.TryGetChannel(name, out channel))
            {
                channel.Add(senders, messages);
                listener.OnGetMessages(name, senders, messages);
            }
        }
    }
}
