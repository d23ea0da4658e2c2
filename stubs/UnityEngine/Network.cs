// Stand-in for the engine's legacy networking (UnityEngine): Network, NetworkView and its RPCs, players,
// view ids and the master server. Here no peer is reached: the session stays disconnected.
using System;

namespace UnityEngine
{
    public enum NetworkPeerType { Disconnected = 0, Server = 1, Client = 2, Connecting = 3 }
    public enum NetworkLogLevel { Off = 0, Informational = 1, Full = 3 }
    public enum RPCMode { Server = 0, Others = 1, OthersBuffered = 5, All = 2, AllBuffered = 6 }
    public enum NetworkDisconnection { LostConnection = 20, Disconnected = 19 }
    public enum NetworkConnectionError
    {
        NoError = 0, RSAPublicKeyMismatch = 21, InvalidPassword = 23, ConnectionFailed = 15, TooManyConnectedPlayers = 18,
        ConnectionBanned = 22, AlreadyConnectedToServer = 16, AlreadyConnectedToAnotherServer = -1, CreateSocketOrThreadFailure = -2,
        IncorrectParameters = -3, EmptyConnectTarget = -4, InternalDirectConnectFailed = -5, NATTargetNotConnected = 69,
        NATTargetConnectionLost = 71, NATPunchthroughFailed = 73
    }
    public enum ConnectionTesterStatus
    {
        Error = -2, Undetermined = -1, PublicIPIsConnectable = 2, PublicIPPortBlocked = 3, PublicIPNoServerStarted = 4,
        LimitedNATPunchthroughPortRestricted = 5, LimitedNATPunchthroughSymmetric = 6, NATpunchthroughFullCone = 7,
        NATpunchthroughAddressRestrictedCone = 8, PrivateIPNoNATPunchthrough = 0, PrivateIPHasNATPunchThrough = 1
    }

    public struct NetworkPlayer
    {
        internal string m_guid;
        internal string m_ip;
        internal int m_port;
        public string guid { get { return m_guid ?? ""; } }
        public string externalIP { get { return m_ip ?? ""; } }
        public int externalPort { get { return m_port; } }
        public static bool operator ==(NetworkPlayer a, NetworkPlayer b) { return a.guid == b.guid; }
        public static bool operator !=(NetworkPlayer a, NetworkPlayer b) { return !(a == b); }
        public override bool Equals(object o) { return o is NetworkPlayer p && p == this; }
        public override int GetHashCode() { return guid.GetHashCode(); }
        public override string ToString() { return guid; }
    }

    public struct NetworkViewID
    {
        internal int m_id;
        internal bool m_mine;
        public bool isMine { get { return m_mine; } }
        public static NetworkViewID unassigned { get { return new NetworkViewID(); } }
        public static bool operator ==(NetworkViewID a, NetworkViewID b) { return a.m_id == b.m_id; }
        public static bool operator !=(NetworkViewID a, NetworkViewID b) { return a.m_id != b.m_id; }
        public override bool Equals(object o) { return o is NetworkViewID v && v == this; }
        public override int GetHashCode() { return m_id; }
        public override string ToString() { return "ViewID " + m_id; }
    }

    public class NetworkView : Behaviour
    {
        public int group;
        public NetworkViewID viewID;
        public bool isMine { get { return viewID.isMine; } }
        public void RPC(string name, RPCMode mode, params object[] args) { }
    }

    public class HostData
    {
        public bool useNat;
        public string gameName = "";
        public int connectedPlayers;
        public int playerLimit;
        public string comment = "";
        public string guid = "";
    }

    public static class Network
    {
        public static NetworkLogLevel logLevel { get; set; }
        public static string natFacilitatorIP { get; set; } = "";
        public static int natFacilitatorPort { get; set; }
        public static string connectionTesterIP { get; set; } = "";
        public static int connectionTesterPort { get; set; }
        public static bool useNat { get; set; }
        public static bool isMessageQueueRunning { get; set; } = true;
        public static bool isServer { get { return false; } }
        public static bool isClient { get { return false; } }
        public static NetworkPeerType peerType { get { return NetworkPeerType.Disconnected; } }
        public static NetworkPlayer player { get { return new NetworkPlayer { m_guid = s_guid }; } }
        public static NetworkPlayer[] connections { get { return new NetworkPlayer[0]; } }

        static readonly string s_guid = Guid.NewGuid().ToString("N").Substring(0, 16);

        public static NetworkConnectionError InitializeServer(int connections, int listenPort, bool useNat)
        {
            return NetworkConnectionError.CreateSocketOrThreadFailure;
        }
        public static NetworkConnectionError Connect(HostData host) { return NetworkConnectionError.ConnectionFailed; }
        public static NetworkConnectionError Connect(string guid) { return NetworkConnectionError.ConnectionFailed; }
        public static void Disconnect() { }
        public static NetworkViewID AllocateViewID() { return new NetworkViewID(); }
        public static void SetSendingEnabled(int group, bool enabled) { }
        public static ConnectionTesterStatus TestConnection() { return ConnectionTesterStatus.Error; }
        public static ConnectionTesterStatus TestConnectionNAT() { return ConnectionTesterStatus.Error; }
        public static bool HavePublicAddress() { return false; }
    }

    public static class MasterServer
    {
        public static string ipAddress { get; set; } = "";
        public static int port { get; set; }
        public static void RegisterHost(string gameTypeName, string gameName, string comment) { }
        public static void UnregisterHost() { }
        public static void RequestHostList(string gameTypeName) { }
        public static HostData[] PollHostList() { return new HostData[0]; }
    }
}
