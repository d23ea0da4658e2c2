// Stand-in for the engine's legacy networking (UnityEngine): Network, NetworkView and its RPCs, players,
// view ids and the master server, over plain TCP on the addresses and ports the scripts set. A client talks
// to the server alone; the server runs and relays its clients' RPCs and keeps the buffered ones for peers
// that join later. A message is a line of tab-separated fields; what arrives waits for the next frame.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;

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

    // An allocated view id names the peer that allocated it; that peer owns the view.
    public struct NetworkViewID
    {
        internal string m_owner;
        internal int m_id;
        public bool isMine { get { return m_id != 0 && m_owner == Network.player.guid; } }
        public static NetworkViewID unassigned { get { return new NetworkViewID(); } }
        public static bool operator ==(NetworkViewID a, NetworkViewID b) { return a.m_id == b.m_id && a.m_owner == b.m_owner; }
        public static bool operator !=(NetworkViewID a, NetworkViewID b) { return !(a == b); }
        public override bool Equals(object o) { return o is NetworkViewID v && v == this; }
        public override int GetHashCode() { return m_id; }
        public override string ToString() { return "ViewID " + m_owner + " " + m_id; }
    }

    public class NetworkView : Behaviour
    {
        public int group;
        public NetworkViewID viewID;
        public bool isMine { get { return viewID.isMine; } }
        public void RPC(string name, RPCMode mode, params object[] args) { Network.Send(this, name, mode, args); }
    }

    public class HostData
    {
        public bool useNat;
        public string gameName = "";
        public int connectedPlayers;
        public int playerLimit;
        public string comment = "";
        public string guid = "";
        internal string m_ip;
        internal int m_port;
    }

    public static class Network
    {
        // A connection to one peer: lines are written at once and read on the peer's own thread.
        internal class Link : IDisposable
        {
            internal readonly TcpClient client;
            readonly StreamReader m_reader;
            readonly StreamWriter m_writer;
            internal NetworkPlayer player;

            internal Link(TcpClient client)
            {
                this.client = client;
                m_reader = new StreamReader(client.GetStream(), Encoding.UTF8);
                m_writer = new StreamWriter(client.GetStream(), new UTF8Encoding(false)) { AutoFlush = true, NewLine = "\n" };
            }

            internal static Link Open(string address, int port)
            {
                var client = new TcpClient();
                if (!client.ConnectAsync(address, port).Wait(3000)) throw new SocketException();
                return new Link(client);
            }

            internal void Write(params string[] fields)
            {
                try { lock (m_writer) m_writer.WriteLine(Line(fields)); }
                catch (Exception e) when (e is IOException || e is ObjectDisposedException) { }
            }

            internal string[] Read()
            {
                string line = m_reader.ReadLine();
                return line == null ? null : Fields(line);
            }

            // Reads on its own thread; each line, then the end of the connection, waits in the inbox.
            internal void Listen(ConcurrentQueue<Action> inbox, Action<Link, string[]> received, Action<Link> lost)
            {
                new Thread(() =>
                {
                    try
                    {
                        for (string[] line; (line = Read()) != null;)
                        {
                            string[] f = line;
                            inbox.Enqueue(() => received(this, f));
                        }
                    }
                    catch (Exception e) when (e is IOException || e is ObjectDisposedException) { }
                    inbox.Enqueue(() => lost(this));
                }) { IsBackground = true }.Start();
            }

            public void Dispose() { client.Close(); }
        }

        public static NetworkLogLevel logLevel { get; set; }
        public static string natFacilitatorIP { get; set; } = "";
        public static int natFacilitatorPort { get; set; }
        public static string connectionTesterIP { get; set; } = "";
        public static int connectionTesterPort { get; set; }
        public static bool useNat { get; set; }
        public static bool isMessageQueueRunning { get; set; } = true;
        public static bool isServer { get { return s_type == NetworkPeerType.Server; } }
        public static bool isClient { get { return s_type == NetworkPeerType.Client; } }
        public static NetworkPeerType peerType { get { return s_type; } }
        public static NetworkPlayer player { get { return new NetworkPlayer { m_guid = s_guid, m_port = s_port }; } }
        public static NetworkPlayer[] connections { get { return s_links.ConvertAll(l => l.player).ToArray(); } }

        static readonly string s_guid = Guid.NewGuid().ToString("N").Substring(0, 16);
        internal static ConcurrentQueue<Action> s_inbox = new ConcurrentQueue<Action>();
        static NetworkPeerType s_type;
        static TcpListener s_listener;
        static readonly List<Link> s_links = new List<Link>();
        static readonly List<string[]> s_buffered = new List<string[]>();
        static readonly HashSet<int> s_silentGroups = new HashSet<int>();
        internal static int s_port, s_limit;
        internal static bool s_nat;
        static int s_lastViewID;
        static volatile ConnectionTesterStatus s_test = ConnectionTesterStatus.Undetermined;
        static bool s_testing;

        // A new start of the engine: every connection closed, nothing sent to the scripts.
        internal static void Reset()
        {
            Close();
            s_inbox = new ConcurrentQueue<Action>();
            s_silentGroups.Clear();
            isMessageQueueRunning = true;
            useNat = false;
            s_test = ConnectionTesterStatus.Undetermined;
            s_testing = false;
            MasterServer.Reset();
        }

        static void Close()
        {
            if (s_listener != null) s_listener.Stop();
            s_listener = null;
            foreach (Link l in s_links) l.Dispose();
            s_links.Clear();
            s_buffered.Clear();
            s_type = NetworkPeerType.Disconnected;
        }

        // Called by the frame loop before the scripts: what arrived since the last frame.
        internal static void Receive()
        {
            Action next;
            while (isMessageQueueRunning && s_inbox.TryDequeue(out next)) next();
        }

        // Every script of every active object gets the message, as the engine sends its network events.
        internal static void Tell(string message, object value = null)
        {
            foreach (GameObject g in GameObject.s_all.ToArray()) g.Receive(message, value);
        }

        public static NetworkConnectionError InitializeServer(int connections, int listenPort, bool useNat)
        {
            if (s_type != NetworkPeerType.Disconnected) return NetworkConnectionError.AlreadyConnectedToAnotherServer;
            try
            {
                s_listener = new TcpListener(IPAddress.Any, listenPort);
                s_listener.Start();
            }
            catch (SocketException)
            {
                s_listener = null;
                return NetworkConnectionError.CreateSocketOrThreadFailure;
            }
            s_type = NetworkPeerType.Server;
            s_port = listenPort;
            s_limit = connections;
            s_nat = useNat;
            TcpListener listener = s_listener;
            ConcurrentQueue<Action> inbox = s_inbox;
            new Thread(() =>
            {
                try
                {
                    while (true) new Link(listener.AcceptTcpClient()).Listen(inbox, Joining, Left);
                }
                catch (Exception e) when (e is SocketException || e is ObjectDisposedException) { }
            }) { IsBackground = true }.Start();
            return NetworkConnectionError.NoError;
        }

        // The server's side: the first line a client sends is its guid.
        static void Joining(Link link, string[] f)
        {
            if (link.player.m_guid != null || s_type != NetworkPeerType.Server)
            {
                Received(link, f);
                return;
            }
            if (s_links.Count >= s_limit)
            {
                link.Write("refused", ((int)NetworkConnectionError.TooManyConnectedPlayers).ToString());
                return;
            }
            var end = (IPEndPoint)link.client.Client.RemoteEndPoint;
            link.player = new NetworkPlayer { m_guid = f[1], m_ip = end.Address.ToString(), m_port = end.Port };
            s_links.Add(link);
            link.Write("welcome", s_guid, s_port.ToString());
            foreach (string[] rpc in s_buffered) link.Write(rpc);
            MasterServer.Update();
            Tell("OnPlayerConnected", link.player);
        }

        static void Left(Link link)
        {
            if (!s_links.Remove(link)) return;
            if (s_type == NetworkPeerType.Server)
            {
                MasterServer.Update();
                Tell("OnPlayerDisconnected", link.player);
                return;
            }
            if (s_type == NetworkPeerType.Connecting)
            {
                Failed(NetworkConnectionError.ConnectionFailed);
                return;
            }
            Close();
            Tell("OnDisconnectedFromServer", NetworkDisconnection.LostConnection);
        }

        public static NetworkConnectionError Connect(HostData host) { return Connect(() => Link.Open(host.m_ip, host.m_port)); }

        // Through the facilitator, which knows the address a guid registered from.
        public static NetworkConnectionError Connect(string guid)
        {
            string facilitator = natFacilitatorIP;
            int port = natFacilitatorPort;
            return Connect(() =>
            {
                string[] address;
                using (Link asked = Link.Open(facilitator, port))
                {
                    asked.Write("where", guid);
                    address = asked.Read();
                }
                if (address == null || address.Length < 2) throw new ArgumentException(guid);
                return Link.Open(address[0], int.Parse(address[1]));
            });
        }

        // Connects on its own thread; the outcome reaches the scripts in a later frame.
        static NetworkConnectionError Connect(Func<Link> open)
        {
            if (s_type != NetworkPeerType.Disconnected) return NetworkConnectionError.AlreadyConnectedToAnotherServer;
            s_type = NetworkPeerType.Connecting;
            ConcurrentQueue<Action> inbox = s_inbox;
            new Thread(() =>
            {
                try
                {
                    Link link = open();
                    link.Write("hello", s_guid);
                    inbox.Enqueue(() => { if (s_type == NetworkPeerType.Connecting) s_links.Add(link); else link.Dispose(); });
                    link.Listen(inbox, Received, Left);
                }
                catch (Exception e) when (e is SocketException || e is IOException || e is AggregateException || e is ArgumentException || e is FormatException)
                {
                    var error = e is ArgumentException ? NetworkConnectionError.NATTargetNotConnected : NetworkConnectionError.ConnectionFailed;
                    inbox.Enqueue(() => Failed(error));
                }
            }) { IsBackground = true }.Start();
            return NetworkConnectionError.NoError;
        }

        static void Failed(NetworkConnectionError error)
        {
            if (s_type != NetworkPeerType.Connecting) return;
            Close();
            Tell("OnFailedToConnect", error);
        }

        static void Received(Link link, string[] f)
        {
            if (!s_links.Contains(link)) return;
            switch (f[0])
            {
                case "welcome":
                    link.player = new NetworkPlayer { m_guid = f[1], m_ip = ((IPEndPoint)link.client.Client.RemoteEndPoint).Address.ToString(), m_port = int.Parse(f[2]) };
                    s_type = NetworkPeerType.Client;
                    Tell("OnConnectedToServer");
                    break;
                case "refused":
                    Failed((NetworkConnectionError)int.Parse(f[1]));
                    break;
                case "rpc":
                    var mode = (RPCMode)int.Parse(f[1]);
                    if (s_type == NetworkPeerType.Server)
                    {
                        // The server relays each received RPC to its other clients whatever the
                        // mode, RPCMode.Server included, whereas Unity delivers a Server-mode call
                        // to the server alone.
                        foreach (Link other in s_links) if (other != link) other.Write(f);
                        if (mode == RPCMode.AllBuffered || mode == RPCMode.OthersBuffered) s_buffered.Add(f);
                    }
                    var args = new object[f.Length - 4];
                    for (int i = 0; i < args.Length; i++) args[i] = Decode(f[i + 4]);
                    Call(f[2], f[3], args);
                    break;
            }
        }

        public static void Disconnect()
        {
            if (s_type == NetworkPeerType.Disconnected) return;
            Close();
            Tell("OnDisconnectedFromServer", NetworkDisconnection.Disconnected);
        }

        public static NetworkViewID AllocateViewID() { return new NetworkViewID { m_owner = s_guid, m_id = ++s_lastViewID }; }

        public static void SetSendingEnabled(int group, bool enabled)
        {
            if (enabled) s_silentGroups.Remove(group);
            else s_silentGroups.Add(group);
        }

        // All and AllBuffered run here at once; the others get the call unless the view's group is silent.
        internal static void Send(NetworkView view, string name, RPCMode mode, object[] args)
        {
            if (s_type != NetworkPeerType.Server && s_type != NetworkPeerType.Client) return;
            if (!s_silentGroups.Contains(view.group))
            {
                var f = new List<string> { "rpc", ((int)mode).ToString(), Key(view), name };
                foreach (object a in args) f.Add(Encode(a));
                string[] line = f.ToArray();
                // Every link gets the call whatever the mode, so a Server-mode call made on the
                // server goes to all its clients and does not run on the server, whereas Unity
                // runs that call locally on the server.
                foreach (Link l in s_links) l.Write(line);
                if (isServer && (mode == RPCMode.AllBuffered || mode == RPCMode.OthersBuffered)) s_buffered.Add(line);
            }
            if (mode == RPCMode.All || mode == RPCMode.AllBuffered) Call(view, name, args);
        }

        // A scene view is known by its object's path, an allocated one by its id.
        static string Key(NetworkView view)
        {
            if (view.viewID != NetworkViewID.unassigned) return "#" + view.viewID.m_owner + ":" + view.viewID.m_id;
            string path = "";
            for (Transform t = view.transform; t != null; t = t.parent) path = "/" + t.name + path;
            return path;
        }

        static void Call(string key, string name, object[] args)
        {
            foreach (GameObject g in GameObject.s_all.ToArray())
            {
                NetworkView view = g.networkView;
                if (view && Key(view) == key)
                {
                    Call(view, name, args);
                    return;
                }
            }
            Debug.LogWarning("No network view " + key + " for the RPC " + name);
        }

        // The [RPC] methods of that name on the view's object.
        static void Call(NetworkView view, string name, object[] args)
        {
            bool called = false;
            foreach (Component c in view.gameObject.m_components.ToArray())
            {
                if (!(c is MonoBehaviour) || c.m_destroyed) continue;
                MethodInfo m = c.GetType().GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                // A method is matched only when its parameter count equals the argument count, so
                // an RPC method that takes the trailing NetworkMessageInfo parameter Unity allows
                // is not found in this stub.
                if (m == null || m.GetCustomAttribute<RPC>() == null || m.GetParameters().Length != args.Length) continue;
                called = true;
                try { m.Invoke(c, args); }
                catch (TargetInvocationException e) { Debug.LogException(e.InnerException); }
            }
            if (!called) Debug.LogError("RPC call failed because the function '" + name + "' does not exist in any script attached to '" + view.name + "'");
        }

        static readonly CultureInfo s_invariant = CultureInfo.InvariantCulture;

        // An argument as its type's letter and its value.
        static string Encode(object a)
        {
            switch (a)
            {
                case int i: return "i" + i;
                case float x: return "f" + x.ToString("R", s_invariant);
                case bool b: return b ? "b1" : "b0";
                case Vector3 v: return "v" + string.Join(",", Floats(v.x, v.y, v.z));
                case Quaternion q: return "q" + string.Join(",", Floats(q.x, q.y, q.z, q.w));
                case NetworkViewID id: return "n" + id.m_owner + ":" + id.m_id;
                // Any other type, a NetworkPlayer among them, is sent as its ToString text and
                // arrives as a string, whereas Unity passes a NetworkPlayer RPC argument through
                // as a NetworkPlayer.
                default: return "s" + a;
            }
        }

        static string[] Floats(params float[] values) { return Array.ConvertAll(values, x => x.ToString("R", s_invariant)); }

        static object Decode(string text)
        {
            string value = text.Substring(1);
            float[] n = text[0] == 'v' || text[0] == 'q' ? Array.ConvertAll(value.Split(','), x => float.Parse(x, s_invariant)) : null;
            switch (text[0])
            {
                case 'i': return int.Parse(value, s_invariant);
                case 'f': return float.Parse(value, s_invariant);
                case 'b': return value == "1";
                case 'v': return new Vector3(n[0], n[1], n[2]);
                case 'q': return new Quaternion(n[0], n[1], n[2], n[3]);
                case 'n':
                    int colon = value.LastIndexOf(':');
                    return new NetworkViewID { m_owner = value.Substring(0, colon), m_id = int.Parse(value.Substring(colon + 1)) };
                default: return value;
            }
        }

        // Fields joined by tabs; a backslash, tab or line end inside a field is escaped.
        internal static string Line(string[] fields)
        {
            return string.Join("\t", Array.ConvertAll(fields, f => (f ?? "").Replace("\\", "\\\\").Replace("\t", "\\t").Replace("\n", "\\n")));
        }

        internal static string[] Fields(string line)
        {
            var fields = new List<string>();
            var field = new StringBuilder();
            for (int i = 0; i < line.Length; i++)
            {
                char c = line[i];
                if (c == '\t') { fields.Add(field.ToString()); field.Clear(); }
                else if (c == '\\' && i + 1 < line.Length) { char e = line[++i]; field.Append(e == 't' ? '\t' : e == 'n' ? '\n' : e); }
                else field.Append(c);
            }
            fields.Add(field.ToString());
            return fields.ToArray();
        }

        // The first call starts the test; Undetermined until the connection tester has answered or failed.
        public static ConnectionTesterStatus TestConnection()
        {
            if (s_testing || s_test != ConnectionTesterStatus.Undetermined) return s_test;
            s_testing = true;
            string address = connectionTesterIP;
            int port = connectionTesterPort;
            new Thread(() =>
            {
                ConnectionTesterStatus status = ConnectionTesterStatus.Error;
                try
                {
                    using (Link tester = Link.Open(address, port))
                    {
                        tester.Write("test");
                        if (tester.Read() != null)
                            status = HavePublicAddress() ? ConnectionTesterStatus.PublicIPIsConnectable : ConnectionTesterStatus.PrivateIPHasNATPunchThrough;
                    }
                }
                catch (Exception e) when (e is SocketException || e is IOException || e is AggregateException) { }
                s_test = status;
            }) { IsBackground = true }.Start();
            return ConnectionTesterStatus.Undetermined;
        }

        public static ConnectionTesterStatus TestConnectionNAT()
        {
            if (s_testing && s_test == ConnectionTesterStatus.Undetermined) return s_test;
            s_testing = false;
            s_test = ConnectionTesterStatus.Undetermined;
            return TestConnection();
        }

        // An IPv4 address of this machine outside the private, link-local and loopback ranges.
        public static bool HavePublicAddress()
        {
            foreach (NetworkInterface card in NetworkInterface.GetAllNetworkInterfaces())
                foreach (UnicastIPAddressInformation a in card.GetIPProperties().UnicastAddresses)
                {
                    byte[] b = a.Address.GetAddressBytes();
                    if (a.Address.AddressFamily != AddressFamily.InterNetwork || b[0] == 10 || b[0] == 127 || (b[0] == 172 && b[1] >= 16 && b[1] < 32) ||
                        (b[0] == 192 && b[1] == 168) || (b[0] == 169 && b[1] == 254)) continue;
                    return true;
                }
            return false;
        }
    }

    // The master server's host list: a registered host stays listed while its connection stays open.
    public static class MasterServer
    {
        public static string ipAddress { get; set; } = "";
        public static int port { get; set; }

        static Network.Link s_registration;
        static string[] s_registered;
        static HostData[] s_hosts = new HostData[0];

        internal static void Reset()
        {
            UnregisterHost();
            s_hosts = new HostData[0];
        }

        public static void RegisterHost(string gameTypeName, string gameName, string comment)
        {
            if (!Network.isServer)
            {
                Debug.LogError("A host can be registered only once its server is running");
                return;
            }
            UnregisterHost();
            s_registered = new[] { "register", gameTypeName, gameName, comment, Network.player.guid, Network.s_port.ToString(), Network.s_nat ? "1" : "0" };
            try { s_registration = Network.Link.Open(ipAddress, port); }
            catch (Exception e) when (e is SocketException || e is AggregateException)
            {
                Network.s_inbox.Enqueue(() => Network.Tell("OnFailedToConnectToMasterServer", NetworkConnectionError.ConnectionFailed));
                return;
            }
            // Nothing reaches the scripts when registration succeeds, whereas Unity sends
            // OnMasterServerEvent with RegistrationSucceeded.
            Update();
        }

        // The host's entry again, with the players connected now.
        internal static void Update()
        {
            if (s_registration == null) return;
            var f = new List<string>(s_registered) { (Network.connections.Length + 1).ToString(), (Network.s_limit + 1).ToString() };
            s_registration.Write(f.ToArray());
        }

        public static void UnregisterHost()
        {
            if (s_registration != null) s_registration.Dispose();
            s_registration = null;
        }

        // Asks on its own thread; PollHostList gives the last list received.
        public static void RequestHostList(string gameTypeName)
        {
            string address = ipAddress;
            int masterPort = port;
            ConcurrentQueue<Action> inbox = Network.s_inbox;
            new Thread(() =>
            {
                try
                {
                    using (Network.Link master = Network.Link.Open(address, masterPort))
                    {
                        master.Write("list", gameTypeName);
                        var hosts = new List<HostData>();
                        for (string[] f; (f = master.Read()) != null && f.Length >= 8;)
                            hosts.Add(new HostData
                            {
                                gameName = f[0], comment = f[1], guid = f[2], m_ip = f[3], m_port = int.Parse(f[4]), useNat = f[5] == "1",
                                connectedPlayers = int.Parse(f[6]), playerLimit = int.Parse(f[7])
                            });
                        // A received list is only stored for PollHostList and no message reaches
                        // the scripts, whereas Unity sends OnMasterServerEvent with
                        // HostListReceived.
                        inbox.Enqueue(() => s_hosts = hosts.ToArray());
                    }
                }
                catch (Exception e) when (e is SocketException || e is IOException || e is AggregateException || e is FormatException)
                {
                    inbox.Enqueue(() => Network.Tell("OnFailedToConnectToMasterServer", NetworkConnectionError.ConnectionFailed));
                }
            }) { IsBackground = true }.Start();
        }

        public static HostData[] PollHostList() { return s_hosts; }
    }
}
