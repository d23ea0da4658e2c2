// The example: it does the engine's part for the game's scripts. It builds the scenes, starts at Boot
// and runs the commands read from standard input, one a line, until quit or the end of the input.
using System;
using UnityEngine;

namespace Example
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            PlayerPrefs.path = "playerprefs.txt";
            Scenes.Start();
            var commands = new Commands();
            string line;
            while ((line = Console.ReadLine()) != null && commands.Run(line)) { }
        }
    }
}
