// Stand-in for the engine's master server, on 127.0.0.1: the host list (port 8000), the NAT facilitator that
// gives the address a guid registered from (8001) and the connection tester (8002). A request is a line of
// tab-separated fields; a host stays listed while the connection it registered on stays open.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace MasterServer
{
    public static class Program
    {
        // A registered host: type, name, comment, guid, its address, port, whether it uses NAT, players and limit.
        static readonly Dictionary<TcpClient, string[]> s_hosts = new Dictionary<TcpClient, string[]>();

        public static void Main()
        {
            var services = new Dictionary<int, Func<TcpClient, string[], IEnumerable<string>>> { { 8000, HostList }, { 8001, Facilitator }, { 8002, Tester } };
            foreach (var service in services)
            {
                var listener = new TcpListener(IPAddress.Loopback, service.Key);
                listener.Start();
                new Thread(() => { while (true) Serve(listener.AcceptTcpClient(), service.Value); }) { IsBackground = true }.Start();
            }
            Console.WriteLine("master server on 127.0.0.1: host list 8000, facilitator 8001, connection tester 8002");
            Thread.Sleep(Timeout.Infinite);
        }

        // Each connection on its own thread: every request line gets its answer lines.
        static void Serve(TcpClient client, Func<TcpClient, string[], IEnumerable<string>> answer)
        {
            new Thread(() =>
            {
                try
                {
                    var reader = new StreamReader(client.GetStream(), Encoding.UTF8);
                    var writer = new StreamWriter(client.GetStream(), new UTF8Encoding(false)) { AutoFlush = true, NewLine = "\n" };
                    for (string line; (line = reader.ReadLine()) != null;)
                        foreach (string reply in answer(client, line.Split('\t'))) writer.WriteLine(reply);
                }
                catch (IOException) { }
                lock (s_hosts) s_hosts.Remove(client);
                client.Close();
            }) { IsBackground = true }.Start();
        }

        // register TYPE NAME COMMENT GUID PORT NAT PLAYERS LIMIT keeps the host; list TYPE answers its hosts and an empty line.
        static IEnumerable<string> HostList(TcpClient client, string[] f)
        {
            var replies = new List<string>();
            lock (s_hosts)
            {
                if (f[0] == "register" && f.Length >= 9)
                {
                    s_hosts[client] = new[] { f[1], f[2], f[3], f[4], ((IPEndPoint)client.Client.RemoteEndPoint).Address.ToString(), f[5], f[6], f[7], f[8] };
                    Console.WriteLine("registered " + f[2] + " (" + f[4] + ")");
                }
                if (f[0] == "list" && f.Length >= 2)
                {
                    foreach (string[] h in s_hosts.Values)
                        if (h[0] == f[1]) replies.Add(string.Join("\t", h, 1, h.Length - 1));
                    replies.Add("");
                }
            }
            return replies;
        }

        // where GUID answers the registered host's address and port, or an empty line when no host has that guid.
        static IEnumerable<string> Facilitator(TcpClient client, string[] f)
        {
            lock (s_hosts)
                foreach (string[] h in s_hosts.Values)
                    if (f.Length >= 2 && f[0] == "where" && h[3] == f[1]) return new[] { h[4] + "\t" + h[5] };
            return new[] { "" };
        }

        // test answers with the address the request came from.
        static IEnumerable<string> Tester(TcpClient client, string[] f)
        {
            return new[] { ((IPEndPoint)client.Client.RemoteEndPoint).Address.ToString() };
        }
    }
}
