/*
 * Plays the game against a local game server process as a user would, checking that salary, gifts,
 * stage rewards, lessons, keycodes, strengthening, purchases, achievements and the ranking are
 * answered by the server and kept across a new login. GameServerProcess starts the server and
 * waits until it reports it is listening. The class fixture shares one server among the tests,
 * which each sign in under a fresh user name; tests that need an empty, stopped or differently
 * configured server start their own. Online wraps the shared login and camp paths.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using UnityEngine;
using Xunit;

// The game server stand-in run as a process on a free loopback port; killed on Dispose.
public sealed class GameServerProcess : IDisposable
{
	readonly Process _process;
	public readonly string Url;

	public GameServerProcess() : this("") { }

	internal GameServerProcess(string options)
	{
		// Binding port 0 makes the system pick a free loopback port; the listener is stopped at
		// once so that the server can bind that port itself.
		TcpListener free = new TcpListener(IPAddress.Loopback, 0);
		free.Start();
		int port = ((IPEndPoint)free.LocalEndpoint).Port;
		free.Stop();
		Url = "http://127.0.0.1:" + port + "/";
		// The server build is looked up under the same build output subpath as this test assembly,
		// taken relative to the tests project.
		string bin = Path.GetRelativePath(Path.Combine(Player.RepoRoot, "tests", "Game.Tests"), AppContext.BaseDirectory);
		string dll = Path.Combine(Player.RepoRoot, "stubs", "GameServer", bin, "GameServer.dll");
		_process = new Process { StartInfo = new ProcessStartInfo("dotnet", $"\"{dll}\" 127.0.0.1:{port} {options}") { RedirectStandardOutput = true } };
		ManualResetEventSlim listening = new ManualResetEventSlim();
		// Output is read asynchronously. The first line beginning with "game server" marks the
		// server as ready, and the constructor fails the test if no such line comes within 20
		// seconds.
		_process.OutputDataReceived += (s, e) => { if (e.Data != null && e.Data.StartsWith("game server")) listening.Set(); };
		_process.Start();
		_process.BeginOutputReadLine();
		Assert.True(listening.Wait(20000), "the game server stand-in did not start");
	}

	public void Dispose()
	{
		// A second call finds the process already exited and only waits on it, so disposing inside
		// a using block after an explicit Dispose causes no error.
		if (!_process.HasExited) _process.Kill();
		_process.WaitForExit();
	}
}

static class Online
{
	/// <summary>
	/// Server round trips take longer than local steps, hence ten times Play.Until's default of 600
	/// frames.
	/// </summary>
	public static void Until(Func<bool> done) => Play.Until(done, 6000);

	// Start page -> server list -> sign-in as user -> game login.
	public static void Login(string url, string user, params string[] settings)
	{
		// Each call starts a fresh player with a new save directory, so only the account name ties
		// two logins together. It returns once the server list is confirmed, before the game login
		// is answered, so callers wait for whatever state they need.
		Play.Log.Clear();
		EngineHost.LogHandler = (type, message) => Play.Log.Add(message);
		Player.Start(Play.NewSaveDir(), url, settings);
		LoginAccount.UserName = user;
		Play.Until(() => Play.State is GUIStartPageStateHandler);
		Play.Click("startPage", "btnStart");
		// Yes is pressed only once the list holds at least one server entry.
		Until(() => GUIMain.Instance.getGUIComponentGroup("bypassListScroll")._listItemDetail._curItemCount > 0);
		Play.Click("bypassListA", "btnYes");
	}

	// A new player who has had the prologue and every lesson (set through the game's commands), in the camp (started
	// with the build's settings).
	public static void ToCamp(string url, string user, params string[] settings)
	{
		// Only the second start below gets the build settings; this first login uses the defaults.
		Login(url, user);
		Until(() => Application.loadedLevelName == "cs1-scene");
		// Without this, the end of the prologue cut scene would still run this handler while the
		// lesson flags are being set.
		CutSceneProgramme.cutSceneEndEvent -= GameConnectionEvent.Instance.onPrologueCutSceneEnd;
		bool done = false;
		GameConnectionEvent.Instance.setTutorFlagEvent += (result, lesson) => done = lesson == Inventory.TutorLesson.GUI_TAO_FA;
		// One command is sent for each lesson from 0 up to COUNT - 1, and the wait ends when the
		// latest flag answer is for GUI_TAO_FA.
		for (Inventory.TutorLesson l = 0; l < Inventory.TutorLesson.COUNT; l++)
			GameConnectionEvent.Instance.excuteCmd(new GameSetTutorFlagCmd { _tutorLesson = l });
		Until(() => done);
		Login(url, user, settings);
		bool answered = false;
		GameConnectionEvent.Instance.resultStateEvent += state => answered = true;
		// Reaching the main state is not enough: the wait also needs a result-state answer from
		// the server and an unfrozen GUI before clicks can land.
		Until(() => Play.State is GUIMainStateHandler && answered && !GUIMain.Instance._freezeGUI);
		Assert.False(GUITutorStateHandler.Instance.inTutorMode());
	}

	public static void TakeSalary()
	{
		Play.Click("charInfo", "btnKingDetail");
		Play.Click("kingDetail", "btnGainSalary");
	}

	public static void UntilPopup(int popupText, params object[] args)
	{
		// The popup text is looked up and formatted with ARGS as the game would, then compared
		// with whole drawn strings, so the arguments must match exactly, such as the salary
		// amount.
		Until(() => Play.Texts.Contains(string.Format(TextResLang.get(GameConfig.TextResGroupEnum.Popup, popupText), args)));
	}
}

public class OnlineTests : IClassFixture<GameServerProcess>
{
	readonly string _url;

	/// <summary>
	/// xUnit passes in the one server shared by this class's tests, so each test makes its user
	/// name unique with a 32-digit Guid suffix.
	/// </summary>
	public OnlineTests(GameServerProcess server)
	{
		_url = server.Url;
	}

	[Fact]
	public void NewPlayerSeesThePrologueWhichStartsTheFirstStageThenComesToTheCamp()
	{
		string user = "prologue" + Guid.NewGuid().ToString("N");
		Online.Login(_url, user);
		Online.Until(() => Application.loadedLevelName == "cs1-scene");
		Inventory inv = Inventory.mainInstance;
		Assert.Equal(user, inv.playerName);
		Assert.Equal(new[] { 1001, 1032 }, inv.charAttribArray.Select(c => c.charInfo.charInfoId));
		CutSceneProgramme1 cutScene = UnityEngine.Object.FindObjectOfType<CutSceneProgramme1>();
		// Step 1 shows Story text 1, and one click on the dialog moves the cut scene to step 2.
		Play.Until(() => cutScene.step == 1);
		Assert.Equal(TextResLang.get(GameConfig.TextResGroupEnum.Story, 1), GameObject.Find("DialogText").GetComponent<GUIText>().text);
		Player.Run("click DialogText");
		Assert.Equal(2, cutScene.step);
		// From step 3, two more clicks end the dialog; the server's answer then sets a nonzero
		// stage record id.
		Play.Until(() => cutScene.step == 3);
		Player.Run("click DialogText");
		Player.Run("click DialogText");
		Online.Until(() => inv.battleStageRecordId != 0);
		Assert.Equal(101, inv.battleStageInfo.stageId);
		Assert.Equal(inv.charAttribArray[0].charUniqueId, inv.battleCharUniqueIds[0]);
		// Stage 101 takes its energy cost from a starting 50, and the first character leads the
		// battle.
		Assert.Equal(50 - inv.battleStageInfo.payBattleEnergy, inv.battleEnergy);

		// The same name logs in to the camp instead of the prologue, because the server kept the
		// PROLOGUE flag.
		Online.Login(_url, user);
		Online.Until(() => Application.loadedLevelName == "Rfo_chi_camp" && Play.State is GUIMainStateHandler);
		Assert.Equal("Main", Play.State.getName());
		Assert.True(Inventory.mainInstance.tutorFlags[(int)Inventory.TutorLesson.PROLOGUE]);
	}

	[Fact]
	public void KingSalaryIsPaidByTheServer()
	{
		Online.ToCamp(_url, "salary" + Guid.NewGuid().ToString("N"));
		Inventory inv = Inventory.mainInstance;
		int cash = inv.cash;
		bool waitServer = false;
		// Records whether the wait-for-server overlay was showing when the answer arrived.
		GameConnectionEvent.Instance.takeSalaryEvent += result => waitServer = Play.Overlay("waitServer");
		Online.TakeSalary();
		Online.Until(() => inv.salaryTaken == 1);
		Assert.True(waitServer);
		// Paid once: cash grows by the rank's salary table entry, a second take returns -1, and
		// popup 35 shows the amount.
		Assert.Equal(cash + Inventory.salaryTable[inv.rank], inv.cash);
		Assert.Equal(-1, inv.canTakeSalary());
		Online.UntilPopup(35, Inventory.salaryTable[inv.rank]);
	}

	// The main screen's day login button opens the gift screen on its own tab, where the server gives day 1's 500 cash.
	[Fact]
	public void DayLoginButtonOpensTheDayLoginGiftWhichTheServerGives()
	{
		Online.ToCamp(_url, "daylogin" + Guid.NewGuid().ToString("N"));
		Inventory inv = Inventory.mainInstance;
		int cash = inv.cash;
		Play.Click("mainA", "btnDayLogin");
		// The button sends a command, and the gift is pressed only after that command is answered.
		Online.Until(() => !GameConnectionEvent.Instance.isExcutingCmd());
		Play.Click("giftLogin", "btnGetGift");
		Online.Until(() => inv.gotDayLoginGiftCount == 1);
		Assert.Equal(cash + 500, inv.cash);
	}

	[Fact]
	public void FirstStageIsWonByTurningWithTheMovePadAndTheServerKeepsItsReward()
	{
		string user = "pad" + Guid.NewGuid().ToString("N");
		Online.Login(_url, user);
		// The dialog is clicked every frame until the battle runs, so the prologue and stage start
		// need no fixed number of clicks.
		Online.Until(() => { Player.Run("click DialogText"); return BattleMain.findInstance?.State == BattleMain.InterfaceState.RUNNING; });
		Inventory inv = Inventory.mainInstance;
		int cash = inv.cash;
		Player.Run("frames 90"); // the fight starts after 3 s
		// No auto-aim online: walk away so that the enemies follow, turn back to them, attack.
		string attack = string.Concat(Enumerable.Repeat("|click btnAttack", 5));
		// One round walks one way, pushes back briefly to face the enemies and attacks five times,
		// then does the same in mirror; each entry is one player command.
		string[] round = ("hold joystick 0 -80 30|hold joystick 0 80 4" + attack + "|hold joystick 0 80 30|hold joystick 0 -80 4" + attack).Split('|');
		// Here the 30 counts rounds, not frames: each check of the condition runs a whole round,
		// and Play.Until adds one frame between checks.
		Play.Until(() => { foreach (string c in round) Player.Run(c); return BattleMain.findInstance.State == BattleMain.InterfaceState.WINNING; }, 30);
		Player.Run("frames 15");
		Player.Run("click winLabel");
		Play.Until(() => EngineHost.LastDraws.Any(d => d.Texture == "report/btnOk"));
		Player.Run("click report/btnOk");
		// The server reports stage 101 as cleared. The reward must raise cash, and after a fresh
		// login the same cash and the clear must come back.
		Online.Until(() => inv.isStageCleared(101));
		Assert.True(inv.cash > cash);
		cash = inv.cash;
		Online.Login(_url, user);
		Online.Until(() => Play.State is GUIMainStateHandler);
		Assert.Equal(cash, Inventory.mainInstance.cash);
		Assert.True(Inventory.mainInstance.isStageCleared(101));
	}

	// From the prologue's end (the first stage started; MAIN's and KING's flags set through the game's commands), a new
	// player holds what the next lessons check for: each starts in turn, is played as its tips say and ends with its flag
	// answered by the server.
	[Fact]
	public void NewPlayersLessonsBuZhengBuyItemmallUpLevelAndTaoFaRunInTurn()
	{
		string user = "lessons" + Guid.NewGuid().ToString("N");
		Online.Login(_url, user);
		// After clicking through until the stage record is set, the player is at the prologue's
		// end with the first stage started.
		Online.Until(() => { Player.Run("click DialogText"); return Inventory.mainInstance.battleStageRecordId != 0; });
		bool king = false;
		GameConnectionEvent.Instance.setTutorFlagEvent += (result, lesson) => king = lesson == Inventory.TutorLesson.GUI_KING;
		GameConnectionEvent.Instance.excuteCmd(new GameSetTutorFlagCmd { _tutorLesson = Inventory.TutorLesson.GUI_MAIN });
		GameConnectionEvent.Instance.excuteCmd(new GameSetTutorFlagCmd { _tutorLesson = Inventory.TutorLesson.GUI_KING });
		// MAIN and KING are sent in that order, and the wait ends on KING's answer.
		Online.Until(() => king);
		Online.Login(_url, user);
		List<Inventory.TutorLesson> sent = new List<Inventory.TutorLesson>();
		// Only successful flag answers are recorded, in the order they arrive, for the check after
		// the four lessons.
		GameConnectionEvent.Instance.setTutorFlagEvent += (result, lesson) => { if (result) sent.Add(lesson); };
		void Lesson(GUITutorStateHandler.TutorFlag flag, params string[] steps)
		{
			// Waits until the tutor shows FLAG, then plays each step. "tap" waits 30 frames and
			// clicks screen point 200 500; any other step names a group and a component. Each
			// click must be accepted, and any command it sends must be answered before the next
			// step.
			Online.Until(() => GUITutorStateHandler.Instance?.isTutorWithFlag(flag) == true);
			foreach (string step in steps)
			{
				if (step == "tap") EngineHost.Frames(30); // a tap anywhere once the tip is read
				Assert.StartsWith("clicked", Player.Run("click " + (step == "tap" ? "200 500" : step)));
				Online.Until(() => !GameConnectionEvent.Instance.isExcutingCmd());
			}
		}

		Lesson(GUITutorStateHandler.TutorFlag.BU_ZHENG, "menu btnBuZheng", "tap", "tap", "buZhengHeadIcon btnHeadIcon2",
			"buZhengRadB btnChangeChar", "zhuangBeiScrollList btnEquip 0", "zhuangBeiA btnBack", "tap", "buZhengRadEquip radWuQi",
			"zhuangBeiScrollList btnEquip 0", "zhuangBeiEquipType radTouKui", "zhuangBeiScrollList btnEquip 0", "zhuangBeiEquipType radKuiJia",
			"zhuangBeiScrollList btnEquip 0", "zhuangBeiEquipType radTuiJia", "zhuangBeiScrollList btnEquip 0", "menu btnBuZheng", "tap",
			"buZhengRadB btnItem2", "zhuangBeiScrollList btnEquip 0", "menu btnBuZheng");
		Assert.Equal(2, Inventory.mainInstance.invItemDataArray.Count(d => d.itemInfo.itemId == 4001)); // equipment is never stacked
		Lesson(GUITutorStateHandler.TutorFlag.BUY_ITEMMALL, "menu btnShangCheng", "shangChengRad radItem", "shangChengScroll btnBuy 0",
			"popup btnOK");
		Lesson(GUITutorStateHandler.TutorFlag.UP_LEVEL, "menu btnQiangFa", "qiangFaLeftPanelMenu btnWuQi", "cangKuScrollList btnQiangHua 0",
			"qiangFaShengJi radNormalCuiLian", "qiangFaShengJi btnChooseCard", "jiSiScrollList chkBox 0", "tap", "jiSiA btnConfirm",
			"qiangFaShengJi btnUpLevel", "popup btnOK");
		Lesson(GUITutorStateHandler.TutorFlag.TAO_FA, "menu btnMain", "mainB btnZhengTao", "zhengTaoB btnStageType", "zhengTaoB btnStageType",
			"zhengTaoVScroll btnSelectStage 0", "zhengTaoA btnZhengTao");
		// Five answers for four lessons, because BU_ZHENG's flag is sent twice.
		Online.Until(() => sent.Count == 5);
		Assert.Equal(new[] { Inventory.TutorLesson.GUI_BU_ZHENG, Inventory.TutorLesson.GUI_BU_ZHENG, Inventory.TutorLesson.GUI_BUY_ITEMMALL,
			Inventory.TutorLesson.GUI_UP_LEVEL, Inventory.TutorLesson.GUI_TAO_FA }, sent);
		GUIMainEventHandler.DefaultState(null); // the stage started: the next player starts afresh, as a new process would
	}

	[Fact]
	public void KeycodeTypedInTheShopIsRewardedOnceAndRefusedTheSecondTime()
	{
		Online.ToCamp(_url, "keycode" + Guid.NewGuid().ToString("N"));
		int cash = Inventory.mainInstance.cash;
		Play.Click("menu", "btnShangCheng");
		Online.Until(() => !GUIMain.Instance._freezeGUI);
		Play.Click("shangChengRad", "radKeycode");
		Play.Click("shangChengKeycode", "keycode");
		Player.Run("type welcome");
		// The same code is sent twice: the first press gets popup 110, the second gets 105, and
		// cash grows by 500 only once.
		for (int popup = 110; popup >= 105; popup -= 5)
		{
			Play.Click("shangChengKeycode", "btnKeycode");
			Online.UntilPopup(popup);
			Play.Click("popup", "btnOK");
		}
		Assert.Equal(cash + 500, Inventory.mainInstance.cash);
	}

	[Fact]
	public void StrengtheningIsComputedByTheServer()
	{
		string user = "qiangfa" + Guid.NewGuid().ToString("N");
		Online.ToCamp(_url, user);
		Inventory inv = Inventory.mainInstance;
		string lead = inv.charAttribArray[0].charUniqueId;
		InvItemData weapon = inv.invItemDataArray.First(d => d.itemInfo.itemId == 4001);
		bool equipped = false;
		GameConnectionEvent.Instance.charEquipItemEvent += result => equipped = result;
		// The lead goes into the first of three slots, with the other two given as "0", and the
		// weapon is then equipped on it; the test waits for the equip answer.
		GameConnectionEvent.Instance.excuteCmd(new GameEquipCharCmd { _charUID = new[] { lead, "0", "0" } });
		GameConnectionEvent.Instance.excuteCmd(new GameEuipItemCmd { _charUID = lead, _itemUID = weapon.itemUniqueId, _equipFlag = true });
		Online.Until(() => equipped);
		int cash = inv.cash;
		Play.Click("menu", "btnQiangFa");
		Play.Click("qiangFaLeftPanelMenu", "btnWuQi");
		Play.Click("cangKuScrollList", "btnQiangHua", 0);
		Play.Click("qiangFaShengJi", "btnChooseCard");
		// With two cards as material, the server answers popup 51 with attribute text 7 and 200,
		// and the weapon ends at level 1 with 100 experience for 200 cash.
		Play.Click("jiSiScrollList", "chkBox", 0);
		Play.Click("jiSiScrollList", "chkBox", 1);
		Play.Click("jiSiA", "btnConfirm");
		Play.Click("qiangFaShengJi", "btnUpLevel");
		Online.UntilPopup(51, TextResLang.get(GameConfig.TextResGroupEnum.Attribute, 7), 200);
		Assert.Equal((1, 100, cash - 200), (weapon.modLevel, weapon.modExp, inv.cash));

		// After a new login the weapon is fetched again by its unique id, because the inventory is
		// a new instance. The server kept the level, experience, cash, item list and equip.
		Online.Login(_url, user);
		Online.Until(() => Play.State is GUIMainStateHandler);
		weapon = Inventory.mainInstance.getItemData(weapon.itemUniqueId);
		Assert.Equal((1, 100, cash - 200), (weapon.modLevel, weapon.modExp, Inventory.mainInstance.cash));
		Assert.Equal(new[] { 4001, 4010, 4004, 4005, 4018 }, Inventory.mainInstance.invItemDataArray.Select(d => d.itemInfo.itemId));
		Assert.True(Inventory.mainInstance.isItemEquiped(weapon));
	}

	[Fact]
	public void RefusedTokenAsksToLogInAgain()
	{
		Online.ToCamp(_url, "token" + Guid.NewGuid().ToString("N"));
		int cash = Inventory.mainInstance.cash;
		// The server does not know this token, so the salary request gets popup 5 and no cash, and
		// OK goes back to the start page.
		LoginAccount.Token = "forgotten by the server";
		Online.TakeSalary();
		Online.UntilPopup(5);
		Assert.Equal(cash, Inventory.mainInstance.cash);
		Play.Click("popup", "btnOK");
		Play.Until(() => Application.loadedLevelName == "Rfo_chi_begin" && Play.State is GUIStartPageStateHandler);
	}

	[Fact]
	public void ServerDownShowsTheNetworkErrorAndTheCommandIsSentAgainOnRetry()
	{
		using GameServerProcess server = new GameServerProcess();
		// This test stops its own server, which leaves the shared one running for the other tests.
		Online.ToCamp(server.Url, "down");
		server.Dispose();
		Online.TakeSalary();
		Online.UntilPopup(6);
		// Each send logs one line starting "GameConnection: ". Pressing OK sends again, making
		// two, and Cancel on the repeated popup 6 returns to the start page.
		Assert.Single(Play.Log, l => l.StartsWith("GameConnection: "));
		Play.Click("popup", "btnOK");
		Online.Until(() => Play.Log.Count(l => l.StartsWith("GameConnection: ")) == 2);
		Online.UntilPopup(6);
		Play.Click("popup", "btnCancel");
		Play.Until(() => Application.loadedLevelName == "Rfo_chi_begin" && Play.State is GUIStartPageStateHandler);
	}

	[Fact]
	public void ARealMoneyOrderReachesTheServerWhichAnswersNotPaidAndNothingIsGranted()
	{
		Online.ToCamp(_url, "money" + Guid.NewGuid().ToString("N"));
		int gold = Inventory.mainInstance.goldcoin;
		bool refused = false;
		// Counts only a refusal (ok false) of the product that the first shop button orders.
		GameConnection.orderProductEvent += (ok, payMethod, product, name, guid, usd, rmb) => refused = !ok && product == "threekingdom.goldcoin60";
		Play.Click("menu", "btnShangCheng");
		Online.Until(() => !GUIMain.Instance._freezeGUI);
		Play.Click("shangChengRad", "radShop");
		Play.Click("shangChengOffline", "btn1");
		Online.Until(() => refused);
		// 30 more frames show that handling the refusal throws nothing and grants no gold.
		EngineHost.Frames(30);
		Assert.Empty(EngineHost.Exceptions);
		Assert.Equal(gold, Inventory.mainInstance.goldcoin);
	}

	// The first stage won as a user wins it, then its achievement claimed: the reward comes once.
	[Fact]
	public void TheFirstStagesAchievementIsClaimedOnceAfterItsWin()
	{
		Online.ToCamp(_url, "quest" + Guid.NewGuid().ToString("N"));
		Inventory inv = Inventory.mainInstance;
		Play.Click("menu", "btnZhengTao");
		Play.Click("zhengTaoA", "btnZhengTao");
		Online.Until(() => BattleMain.findInstance?.State == BattleMain.InterfaceState.RUNNING);
		Online.Until(() =>
		{
			// Each frame, every living NPC takes a 99999 physical attack until the battle is won;
			// the ToList copy keeps the loop off livingUnits while damage may change it.
			foreach (Unit u in Unit.livingUnits.Where(u => u.unitAttribComponent is NPCAttribCPN).ToList())
				u.onSufferDamage(null, u.unitAttribComponent.sufferAttackDamage(null, 0, new UnitBattleAttrib { phyAtk = 99999 }, 1, 0, 0), null);
			return BattleMain.findInstance.State == BattleMain.InterfaceState.WINNING;
		});
		Player.Run("frames 15");
		Player.Run("click winLabel");
		// The clear of stage 101 must be answered before OK, so that the achievement is there when
		// the list opens.
		Online.Until(() => inv.isStageCleared(101) && EngineHost.LastDraws.Any(d => d.Texture == "report/btnOk"));
		Player.Run("click report/btnOk");
		Online.Until(() => EngineHost.LastDraws.Any(d => d.Texture == "report/btnBack"));
		Player.Run("click report/btnBack");
		Online.Until(() => Application.loadedLevelName == "Rfo_chi_camp" && Play.State != null && !GUIMain.Instance._freezeGUI);
		EngineHost.Frames(30);
		Play.Click("menu", "btnChengJiu");
		Online.Until(() => GUIMain.Instance.getGUIComponentGroup("chengJiuScroll")._listItemDetail._curItemCount > 0);
		int cash = inv.cash;
		Play.Click("chengJiuScroll", "btnGainItem", 0);
		Online.Until(() => inv.cash == cash + 1000);
		// A second claim on the same entry, given 30 frames, leaves cash at exactly 1000 more than
		// before the first claim.
		Play.Click("chengJiuScroll", "btnGainItem", 0);
		EngineHost.Frames(30);
		Assert.Equal(cash + 1000, inv.cash);
	}

	[Fact]
	public void TheRankingShowsThePlayersOwnPlaceAmongAllPlayers()
	{
		using GameServerProcess server = new GameServerProcess();
		// A fresh server, so the ranking holds only these two players.
		Online.ToCamp(server.Url, "first");
		Online.ToCamp(server.Url, "second");
		Play.Click("menu", "btnPaiHang");
		Online.Until(() => GUIMain.Instance.getGUIComponentGroup("paiHangScroll")._listItemDetail._curItemCount == 2);
		EngineHost.Frames(2);
		// The first texts drawn are the viewer's own place and name: "second" logged in last and
		// is shown at place 2.
		Assert.Equal(new[] { "2", "second" }, Play.Texts.Take(2));
	}

	[Fact]
	public void TooOldVersionIsToldToGetTheNewOne()
	{
		using GameServerProcess server = new GameServerProcess("--min-version 25");
		// This server is started with a minimum version of 25, and this build's version is below
		// it, so login stops at popup 4 while still on the server list.
		Online.Login(server.Url, "old");
		Online.UntilPopup(4);
		Assert.IsType<GUIBypassListStateHandler>(Play.State);
		Play.Click("popup", "btnOK");
		Play.Until(() => Application.loadedLevelName == "Rfo_chi_begin" && Play.State is GUIStartPageStateHandler);
	}
}
