// Stand-in for the Unity player: starts the game at its first scene and reads commands, one a line.
// Options: --online URL (play against a game server), --save-dir DIR (where the save file and PlayerPrefs go),
// --set NAME=VALUE (a GameConfig setting of the build, e.g. DisplaySoundPage=true; may be repeated).
using System;
using System.Collections.Generic;
using UnityEngine;

static class Program
{
	static int Main(string[] args)
	{
		string online = null, saveDir = null;
		List<string> settings = new List<string>();
		for (int i = 0; i + 1 < args.Length; i += 2)
		{
			if (args[i] == "--online") online = args[i + 1];
			else if (args[i] == "--save-dir") saveDir = args[i + 1];
			else if (args[i] == "--set" && Player.Set(args[i + 1])) settings.Add(args[i + 1]);
			else { Console.Error.WriteLine("usage: UnityPlayer [--online URL] [--save-dir DIR] [--set NAME=VALUE]..."); return 2; }
		}
		EngineHost.LogHandler = (type, message) => Console.WriteLine(type == LogType.Log ? message : type + ": " + message);
		Player.Start(saveDir, online, settings.ToArray());
		string line;
		while (!EngineHost.QuitRequested && (line = Console.ReadLine()) != null)
		{
			if (line.Trim() == "quit") break;
			Console.WriteLine(Player.Run(line));
		}
		EngineHost.Quit();
		return 0;
	}
}
