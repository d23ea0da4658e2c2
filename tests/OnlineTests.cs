/*
 * Runs multiplayer scenarios between the in-process example, where Alice hosts, and peer processes
 * taken from the shared Online fixture. Each test instance boots Alice to the game menu, signs her
 * in and opens Multiplayer, then switches to paced commands. Alice is driven with Do and read
 * through Screen, Master and reflected ConnectGUI fields, while peers are driven with Send and
 * read with Ask, Shows and Log. Until ties both sides together by running Alice's frames while it
 * polls, and Dispose kills every peer taken before the host is reset.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using Xunit;

// The online jobs and their rules: Alice plays here and hosts, the others are example processes of
// their own; all meet through the master server stand-in on 127.0.0.1. Frames follow the clock once Alice
// is in the game menu, as the others' frames do.
public class OnlineTests : Play, IClassFixture<Online>, IDisposable
{
    /// <summary>
    /// xUnit creates the Online fixture once for the whole class, so the master server and the
    /// spare peer outlive each test; only the peers in the list below belong to one test.
    /// </summary>
    readonly Online m_online;
    readonly List<Peer> m_peers = new List<Peer>();

    /// <summary>
    /// Play's constructor has already started a fresh example here. Pacing is switched on only
    /// after the game menu is reached, so the ten-second boot wait runs unpaced, and later waits
    /// follow the clock as the peers' frames do.
    /// </summary>
    public OnlineTests(Online online)
    {
        m_online = online;
        ToMenuGame();
        Do("send /Game SetUserSignedIn Alice", "click Multiplayer");
        commands.paced = true;
    }

    public void Dispose()
    {
        foreach (Peer peer in m_peers) peer.Dispose();
        Host.Reset();
    }

    /// <summary>
    /// The condition is checked before each step, so one already true costs no frames; each failure
    /// advances Alice by 0.1 s, about 300 checks at the default 30 s. Conditions built on Ask fail
    /// at least once, since the first Ask only sends the question and returns an empty string.
    /// </summary>
    void Until(Func<bool> done, string what, float seconds = 30)
    {
        for (float t = 0; !done(); t += 0.1f)
        {
            Assert.True(t < seconds, "timed out waiting for " + what);
            Do("wait 0.1");
        }
    }

    Peer Take(string name)
    {
        // The fixture hands over a peer that has been booting to the game menu in the background
        // and has been sent its sign-in, and starts booting the next one.
        Peer peer = m_online.Take(name);
        m_peers.Add(peer);
        peer.Send("click Multiplayer");
        // The trailing space makes the match need a session row that goes on, such as "label
        // IceRacing 1 / 8".
        Until(() => peer.Shows("label IceRacing "), name + " listing the session");
        return peer;
    }

    // The player lists Alice's session and joins it; Alice has the name in her roster.
    Peer Join(string name)
    {
        Peer peer = Take(name);
        peer.Send("click Connect");
        // Both sides are awaited: the peer's own screen, and Alice's roster in Master.m_players,
        // which lives in this process.
        Until(() => peer.Shows("label [You are Client]") && Master.m_players.Exists(p => p.m_name == name), name + " in Alice's roster");
        return peer;
    }

    static object Private(string field)
    {
        // GetField returns null for a name that is no non-public instance field, so a misspelt
        // name makes GetValue throw a NullReferenceException.
        return typeof(ConnectGUI).GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(Find<ConnectGUI>("/Game"));
    }

    /// <summary>
    /// The comma closes the level name, so "Track0" does not match a screen of "Track01". An
    /// unanswered Ask gives an empty string, which matches no level.
    /// </summary>
    static bool IsLevel(Peer peer, string level) { return peer.Ask("screen").StartsWith("--- screen (" + level + ","); }

    [Fact]
    public void TheConnectionTestAnswersHostingRegistersTheSessionAnotherPlayerJoinsAndLeaves()
    {
        Until(() => (bool)Private("doneTesting"), "the connection test");
        Assert.DoesNotContain("Problem", (string)Private("testMessage"));
        Assert.Contains("window Active Sessions:", Screen);
        Do("click Host a Session");
        Assert.Contains("label [You are Host]", Screen);
        Assert.DoesNotContain("window Active Sessions:", Screen);
        Assert.Contains("button [Go]", Screen);
        Peer bob = Take("Bob");
        // "1 / 8" counts only Alice, since Bob has listed the session but not connected.
        Assert.Contains("  label IceRacing 1 / 8\n  label track_01\n  button [Connect]", bob.Ask("screen"));
        bob.Send("click Connect");
        Until(() => bob.Shows("label [You are Client]") && bob.Shows("label [infos]-Connected..."), "Bob connected");
        Assert.Contains("label [info]-127.0.0.1:", Screen);
        Assert.Contains("] Enters the game session", Screen);
        bob.Send("click Back");
        Until(() => Screen.Contains("] Leaves the game session"), "Bob leaving");
        // Alice holds slot 0, so Bob's slot is 1.
        Assert.True(Master.m_players[1].IsFree());
        Until(() => IsLevel(bob, "MainMenu"), "Bob back in the main menu");
    }

    [Fact]
    public void EveryPlayerSeesTheSlotsAndNamesOfThoseBeforeHimAndALeavingPlayerFreesHisSlotEverywhere()
    {
        Do("click Host a Session");
        Peer bob = Join("Bob");
        Until(() => bob.Ask("screen").Contains("label [You are Client]\nlabel Alice\nlabel Bob\n"), "Bob's roster");
        Peer carol = Join("Carol");
        string roster = "label Alice\nlabel Bob\nlabel Carol\n";
        Until(() => Screen.Contains("label [You are Host]\n" + roster), "Alice's roster");
        Until(() => carol.Ask("screen").Contains("label [You are Client]\n" + roster), "Carol's roster");
        Assert.Equal(PlayerType.e_LocalPlayer, Master.m_players[0].m_type);
        Assert.Equal(PlayerType.e_NetPlayer, Master.m_players[2].m_type);
        // Carol is the second connection to Alice and sits in slot 2, so that connection's guid
        // must be the one stored for her slot.
        Assert.Equal(Network.connections[1].guid, Master.m_players[2].m_guid);
        bob.Send("click Back");
        Until(() => carol.Ask("screen").Contains("label [You are Client]\nlabel Alice\nlabel Carol\n"), "Bob's slot freed at Carol's");
        Assert.True(Master.m_players[1].IsFree());
        Assert.Contains("label [You are Host]\nlabel Alice\nlabel Carol\n", Screen);
    }

    // Alice's lap from the first place of the grid.
    static readonly string[] s_lap =
    {
        "hold up 17", "wait 0.4", "hold up+right 0.9", "wait 0.4", "hold up 6.3", "wait 0.4", "hold up+right 0.93", "wait 0.4",
        "hold up 20", "wait 0.4", "hold up+right 0.9", "wait 0.4", "hold up 6", "wait 0.4", "hold up+right 0.93", "wait 0.4", "hold up 4",
    };

    [Fact]
    public void GoLoadsTheHostsTrackEverywhereTheGridWaitsForAllEachCarMovesEverywhereAndTheHostSendsThePoints()
    {
        Do("click Host a Session");
        Peer bob = Join("Bob");
        Do("click >");
        Until(() => bob.Shows("texture vignette-Track02"), "the track choice at Bob's");
        // Settle lets Bob's last question finish, so he runs no frames until the next Send.
        bob.Settle();
        Do("click Go", "wait 0.5");
        Assert.Equal("Track02", Host.level);
        Assert.Equal(GameState.e_LevelLoaded, Master.m_gamemaster_state);
        // Half a second after Go the level is loaded but Alice's car is not yet placed.
        Assert.Null(Car(0));
        Until(() => IsLevel(bob, "Track02") && Master.m_gamemaster_state == GameState.e_StartingGrid && Car(1) != null, "the starting grid");
        Assert.True(Car(0).GetComponent<VehicleControlKeyboard>().enabled);
        Assert.False(Car(1).networkView.isMine);
        Assert.True(Master.m_players[1].m_bnetworked);

        // Alice's lap adds up to 60.16 s (56.96 s of holds and eight 0.4 s pauses), so Bob's 80 s
        // of frames outlasts it; this Send also makes Bob drop answers to questions asked before
        // it.
        bob.Send("wait 80");
        Do(s_lap);
        Until(() => bob.Ask("show /PLAYER0").Contains("position=" + Car(0).position), "Alice's car at its place at Bob's");
        Until(() => Screen.Contains("window Overall Rankings:") && bob.Shows("window Overall Rankings:"), "the rankings");
        Assert.Contains("box [ 10 ] - Alice", Screen);
        Assert.Contains("button [Next Round>>]", Screen);
        Assert.DoesNotContain("button [Next Round>>]", bob.Ask("screen"));
        // Points flow only from the host: Bob's log shows them received and none sent, and Alice's
        // own log shows none received.
        Assert.Contains("UpdatePlayerPoints(Alice) = 10", bob.Log);
        Assert.DoesNotContain("Sending Points", bob.Log);
        Assert.DoesNotContain("UpdatePlayerPoints(", log.ToString());
        Do("click Next Round>>");
        Until(() => Host.level == "MenuGame" && IsLevel(bob, "MenuGame") && bob.Shows("Back to the Race selection..."), "both back at the track selection");
        Assert.Contains("button [Go]", Screen);
    }

    [Fact]
    public void ChatLinesGoBothWaysOpenTheReceiversChatAndEmptyTextIsNotSent()
    {
        Do("click Host a Session");
        Peer bob = Join("Bob");
        Assert.Contains("label Chat:", Screen);
        Do("key f1");
        Assert.DoesNotContain("label Chat:", Screen);
        // The first return comes with no text typed, which must put no empty line at Bob's.
        Do("key f1", "key return", "type hi Bob", "key return");
        Until(() => bob.Shows("label [Alice] hi Bob"), "Alice's line at Bob's");
        Assert.Contains("label [Alice] hi Bob", Screen);
        Assert.DoesNotContain("label [Alice] \n", bob.Ask("screen"));
        bob.Send("key f1");
        Until(() => !bob.Shows("label Chat:"), "Bob's chat closed");
        Do("type hello again", "key return");
        // Alice's newer line is listed above the older one, and it reopens Bob's closed chat.
        Until(() => bob.Shows("label [Alice] hello again\nlabel [Alice] hi Bob\nlabel Chat:"), "Bob's chat opened by Alice's line");
        bob.Send("type hi Alice", "key return");
        Until(() => Screen.Contains("label [Bob] hi Alice"), "Bob's line at Alice's");
    }

    [Fact]
    public void TheHostsGameOptionsPickATrackForTheClientsAndGoLoadsItThere()
    {
        Do("click Host a Session");
        Peer bob = Join("Bob");
        Until(() => bob.Shows("window Game Options\n  label Track Selection:\n  label Track:Track01"), "Bob's game options");
        Do("click Track03");
        Assert.Contains("grid Track01 | Track02 | [Track03] | Track04", Screen);
        Until(() => bob.Shows("label Track:Track03"), "the track at Bob's");
        Do("click Go!");
        Until(() => IsLevel(bob, "Track03"), "Bob on Track03");
        Assert.Equal("Track03", Host.level);
        Assert.Equal(GameMaster.StartLevelMode.e_OnlineRace, Master.m_startlevel_mode);
    }

    [Fact]
    public void APlayerJoiningDuringARaceIsMadeSpectator()
    {
        Do("click Host a Session");
        Peer bob = Join("Bob");
        Do("click Go");
        Until(() => IsLevel(bob, "Track01") && Master.m_gamemaster_state == GameState.e_StartingGrid, "the starting grid");
        Peer carol = Join("Carol");
        // Carol, joining after the grid formed, is a spectator in slot 2 on Alice's side and
        // trains on the track at her own.
        Until(() => Master.m_players[2].m_gamestate == GameState.e_Spectate, "Carol spectating at Alice's");
        Until(() => IsLevel(carol, "Track01") && carol.Shows("[Training while Next Online Race Round Begin]"), "Carol training on the track");
    }

    [Fact]
    public void AFailedConnectionReportsBackToTheMenu()
    {
        Do("click Host a Session");
        Peer bob = Take("Bob");
        // Alice stops hosting after Bob has listed her session but before he connects, so his
        // Connect has nothing to reach.
        Do("click Back");
        bob.Send("click Connect");
        Until(() => bob.Shows("label [infos]-Connection Failed...") && bob.Shows("button [Training]"), "the failure at Bob's");
    }
}
