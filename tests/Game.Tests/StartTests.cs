/*
 * Drives the game from launch through the player's screens and checks the startup flow, the save
 * round trip, refusal of an edited save, the exit popup and the music setting. Each test starts
 * from its own directory from Play.NewSaveDir. The persistence tests call EngineHost.Quit and then
 * Play.ToCamp again on the same directory, so the second run sees only what the first one wrote
 * there. Assertions read shared singletons such as Inventory.mainInstance and GUIMain.Instance,
 * which belong to whichever run is current.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

public class StartTests
{
	[Fact]
	public void StartsFromTheLogoToTheCampMainScreen()
	{
		Play.Start(Play.NewSaveDir());
		// The two waits follow the screen order: the logo state first, then the start page.
		Play.Until(() => Play.State is GUIZenvaliaLogoStateHandler);
		Play.Until(() => Play.State is GUIStartPageStateHandler);
		// The stage resource is checked as soon as the start page shows, before any click.
		Assert.NotNull(Inventory.mainInstance.stageInfoRes);
		Play.Click("startPage", "btnStart");
		// Both the camp level name and the main state must hold together before the test goes on.
		Play.Until(() => Application.loadedLevelName == "Rfo_chi_camp" && Play.State is GUIMainStateHandler);
		// Two more frames pass before the screen texts in Play.Texts are read.
		EngineHost.Frames(2);

		Assert.Equal("Offline", Play.State.getName());
		Assert.True(GUIMain.Instance.getGUIComponentGroup("menu")._visible);
		Inventory inv = Inventory.mainInstance;
		Assert.Contains(inv.playerName, Play.Texts);
		Assert.Contains(inv.cash.ToString(), Play.Texts);
		Assert.Contains(inv.goldcoin.ToString(), Play.Texts);
		Assert.Empty(EngineHost.Exceptions);
	}

	[Fact]
	public void NewGameIsSavedAndLoadedOnTheNextStart()
	{
		string dir = Play.NewSaveDir();
		Play.ToCamp(dir);
		Assert.True(File.Exists(Path.Combine(dir, Inventory.saveFilename)));
		// The cash is changed after the save file exists, so the value 777 read back at the next
		// start must come from the write made around Quit.
		Inventory.mainInstance.cash = 777;
		EngineHost.Quit();

		Play.ToCamp(dir);
		Assert.Contains("load game finish", Play.Log);
		Assert.Equal(777, Inventory.mainInstance.cash);
	}

	[Fact]
	public void TamperedSaveIsRefusedAndANewGameStarts()
	{
		string dir = Play.NewSaveDir();
		Play.ToCamp(dir);
		int newGameCash = Inventory.mainInstance.cash;
		Inventory.mainInstance.cash = 777;
		EngineHost.Quit();
		string file = Path.Combine(dir, Inventory.saveFilename);
		string[] lines = File.ReadAllLines(file);
		// Cash 777 is expected on the third save line as ",777,". Only that value is changed and
		// the stored hash is not, so the next load must fail.
		lines[2] = lines[2].Replace(",777,", ",99999,");
		File.WriteAllLines(file, lines);

		Play.ToCamp(dir);
		Assert.Contains("loadGame fail, hash incorrect", Play.Log);
		// After the refused load a new game starts, so cash equals the value captured before it
		// was set to 777.
		Assert.Equal(newGameCash, Inventory.mainInstance.cash);
	}

	[Fact]
	public void EscapeOpensTheExitPopupAndCancelClosesIt()
	{
		Play.ToCamp(Play.NewSaveDir());
		Player.Run("key Escape");
		EngineHost.Frames(1);
		Assert.True(Play.Overlay("Popup"));
		Assert.Contains(TextResLang.get(GameConfig.TextResGroupEnum.Popup, 50), Play.Texts);

		Play.Click("popup", "btnCancel");
		EngineHost.Frames(1);
		Assert.False(Play.Overlay("Popup"));
		// Cancel must neither ask the engine to quit nor leave the camp level.
		Assert.False(EngineHost.QuitRequested);
		Assert.Equal("Rfo_chi_camp", Application.loadedLevelName);
	}
}

public class SettingsTests
{
	[Fact]
	public void SettingsPopupSwitchesTheMusicOffAndOnAndTheChoiceIsKeptOnTheNextStart()
	{
		string dir = Play.NewSaveDir();
		Play.ToCamp(dir);
		// A fresh save starts in tutor mode. The two clicks finish the main lesson and set its
		// flag, so the second start is out of tutor mode and btnMain reaches the main screen.
		Assert.True(GUITutorStateHandler.Instance.inTutorMode());
		Play.Click("menu", "btnZhengTao");
		Play.Click("zhengTaoA", "btnZhengTao");
		Assert.True(Inventory.mainInstance.tutorFlags[(int)Inventory.TutorLesson.GUI_MAIN]);
		EngineHost.Quit();

		Play.ToCamp(dir);
		Play.Click("menu", "btnMain");
		Assert.IsType<GUIMainStateHandler>(Play.State);
		Assert.False(GUITutorStateHandler.Instance.inTutorMode());
		AudioSource music = GUIMainEventHandler.Instance.audio;
		Assert.True(music.isPlaying);
		Play.Click("mainOffline", "btnSetting");
		Assert.True(Play.Overlay("PopupSetting"));
		Play.Click("popupSetting", "btnMusic");
		Assert.False(GameConfig.EnableBackgroundMusic);
		Assert.False(music.isPlaying);
		Play.Click("popupSetting", "btnMusic");
		Assert.True(GameConfig.EnableBackgroundMusic);
		Assert.True(music.isPlaying);
		// A third click leaves the music off, so the restart checks that the off choice was saved.
		Play.Click("popupSetting", "btnMusic");
		Play.Click("popupSetting", "btnClose");
		Assert.False(Play.Overlay("PopupSetting"));
		EngineHost.Quit();

		Play.ToCamp(dir);
		Play.Click("menu", "btnMain");
		Assert.False(GameConfig.EnableBackgroundMusic);
		Assert.False(GUIMainEventHandler.Instance.audio.isPlaying);
		// Turning music off leaves the sound effect setting on.
		Assert.True(GameConfig.EnableSoundEffect);
	}
}
