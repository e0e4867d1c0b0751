/*
 * Runs the game's player in this process and gives tests the steps they repeat: starting offline
 * with a captured log, running frames until a condition holds, clicking named GUI parts, and
 * reading the current state, the drawn texts and the overlays.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

// Drives the player in-process, as a user would: start, run frames, press, read the screen.
static class Play
{
	public static readonly List<string> Log = new List<string>();

	public static string NewSaveDir() => Directory.CreateTempSubdirectory("sok-test-").FullName;

	public static void Start(string saveDir, params string[] settings)
	{
		Log.Clear();
		EngineHost.LogHandler = (type, message) => Log.Add(message);
		Player.Start(saveDir, null, settings);
	}

	public static void Until(Func<bool> done, int maxFrames = 600)
	{
		// The condition is checked before each frame, so one that is already true costs no frames.
		// On failure the message gives the level, the GUI state and the last 20 log lines.
		for (int i = 0; i < maxFrames && !done(); i++) EngineHost.Frame();
		Assert.True(done(), "not reached in " + maxFrames + " frames at " + Application.loadedLevelName + " " + State + "; log:\n" + string.Join("\n", Log.TakeLast(20)));
	}

	/// <summary>
	/// Null until the GUI and its event handler exist.
	/// </summary>
	public static GUIStateHandler State => GUIMain.Instance?._eventHandler?.CurStateHandler;

	// From the first scene to the camp's main screen, offline.
	public static void ToCamp(string saveDir)
	{
		Start(saveDir);
		Until(() => State is GUIStartPageStateHandler);
		Click("startPage", "btnStart");
		Until(() => Application.loadedLevelName == "Rfo_chi_camp" && State != null);
		EngineHost.Frames(2);
	}

	public static string Click(string group, string component, int item = 0)
	{
		// ITEM picks a row in lists; the player must answer "clicked" or the test fails.
		string r = Player.Run($"click {group} {component} {item}");
		Assert.StartsWith("clicked", r);
		return r;
	}

	public static string[] Texts => EngineHost.LastDraws.Where(d => !string.IsNullOrEmpty(d.Text)).Select(d => d.Text).ToArray();

	public static bool Overlay(string name) => GUIMain.Instance.getNonFreezableGUIComponentGroup(name)._visible;
}
