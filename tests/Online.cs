using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net.Sockets;
using System.Threading;

// The master server stand-in, started once for the online tests unless one already answers, and the other
// players: each an example process of its own, booted to the game menu while it waits to be taken.
public sealed class Online : IDisposable
{
    readonly Process m_master;
    Peer m_spare = new Peer();

    public Online()
    {
        if (!Answers()) m_master = Peer.Start("MasterServer.dll", System.IO.Path.GetTempPath());
        for (int i = 0; i < 100 && !Answers(); i++) Thread.Sleep(100);
    }

    static bool Answers()
    {
        try
        {
            using (var client = new TcpClient()) return client.ConnectAsync("127.0.0.1", 8000).Wait(1000) && client.Connected;
        }
        catch (AggregateException) { return false; }
    }

    // A player in the game menu, signed in under the name; the next one starts booting.
    public Peer Take(string name)
    {
        Peer peer = m_spare;
        m_spare = new Peer();
        peer.Send("send /Game SetUserSignedIn " + name);
        return peer;
    }

    public void Dispose()
    {
        m_spare.Dispose();
        if (m_master != null) m_master.Kill(true);
    }
}

// An example process driven by its standard input. Ask sends a command between two unknown ones, whose
// usage lines fence its answer, after a tenth of a second of frames; it gives the last answer to that command
// received since the last Send.
public sealed class Peer : IDisposable
{
    readonly string m_folder = Directory.CreateTempSubdirectory().FullName;
    readonly Process m_process;
    readonly List<string> m_lines = new List<string>();
    readonly Dictionary<string, string> m_answers = new Dictionary<string, string>();
    List<string> m_block;
    string m_pending;
    int m_sent, m_pendingSent;

    public Peer()
    {
        m_process = Start("Example.dll", m_folder);
        m_process.OutputDataReceived += (sender, e) => Output(e.Data);
        m_process.BeginOutputReadLine();
        Send("wait 10", "key space");
    }

    internal static Process Start(string program, string folder)
    {
        var start = new ProcessStartInfo("dotnet", "\"" + System.IO.Path.Combine(AppContext.BaseDirectory, program) + "\"")
        {
            WorkingDirectory = folder, RedirectStandardInput = true, RedirectStandardOutput = true, UseShellExecute = false
        };
        return Process.Start(start);
    }

    void Output(string line)
    {
        if (line == null) return;
        lock (m_lines)
        {
            m_lines.Add(line);
            if (!line.StartsWith("commands:"))
            {
                if (m_block != null) m_block.Add(line);
            }
            else if (m_block == null) m_block = new List<string>();
            else
            {
                if (m_pendingSent == m_sent) m_answers[m_pending] = string.Join("\n", m_block);
                m_block = null;
                m_pending = null;
            }
        }
    }

    public void Send(params string[] lines)
    {
        lock (m_lines) m_sent++;
        foreach (string line in lines) m_process.StandardInput.WriteLine(line);
    }

    public string Ask(string command)
    {
        lock (m_lines)
        {
            if (m_pending == null)
            {
                m_pending = command;
                m_pendingSent = m_sent;
                foreach (string line in new[] { "wait 0.1", "?", command, "?" }) m_process.StandardInput.WriteLine(line);
            }
            string answer;
            return m_answers.TryGetValue(command, out answer) ? answer : "";
        }
    }

    // Waits until the last question is answered: the player runs no frames until the next Send or Ask.
    public void Settle()
    {
        for (int i = 0; i < 100 && m_pending != null; i++) Thread.Sleep(50);
    }

    public bool Shows(string text) { return Ask("screen").Contains(text); }

    public string Log { get { lock (m_lines) return string.Join("\n", m_lines); } }

    public void Dispose()
    {
        m_process.Kill(true);
        m_process.WaitForExit();
        Directory.Delete(m_folder, true);
    }
}
