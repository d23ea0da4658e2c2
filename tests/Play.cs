using System;
using System.IO;
using Example;
using UnityEngine;

// A new start of the example, unpaced, with its own saved preferences and its log captured.
public abstract class Play
{
    protected readonly Commands commands = new Commands { paced = false };
    protected readonly StringWriter log = new StringWriter();

    protected Play()
    {
        PlayerPrefs.path = System.IO.Path.GetTempFileName();
        Console.SetOut(log);
        Scenes.Start();
    }

    protected void Do(params string[] lines)
    {
        foreach (string line in lines) commands.Run(line);
    }

    protected string Screen { get { return string.Join("\n", Host.screen); } }

    protected static GameMaster Master { get { return GameObject.Find("/Game").GetComponent<GameMaster>(); } }

    // From the boot intro to the main menu, then to the game menu.
    protected void ToMainMenu() { Do("wait 10"); }
    protected void ToMenuGame() { Do("wait 10", "key space"); }
    // The offline race on Track01 from the game menu, and SandBoxDev from the developer menu.
    protected void ToTrainingRace() { Do("wait 10", "key space", "click Training", "click Go"); }
    protected void ToSandBox() { Do("wait 10", "click SandBoxDev", "wait 0.1"); }

    protected static Transform Car(int slot) { return Master.m_players[slot].m_car; }
    protected static T Find<T>(string path) where T : Component { return Host.Find(path).GetComponent<T>(); }
}
