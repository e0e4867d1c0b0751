/*
 * Each test starts the player with GameConfig settings, as the player's --set gives them, and
 * checks the pages and sign-in routes those settings switch on, then the shop's real-money orders
 * under each pay method, then the GameCenter client's commands. Every test shares the single game
 * server of the class fixture, so each online test signs in under a new name built from a GUID and
 * no two tests use one account. Play drives the offline start, and Online signs in and waits
 * against the server.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

// The pages a build shows with its GameConfig setting on (the player's --set), and the GameCenter client.
public class BuildSettingsTests : IClassFixture<GameServerProcess>
{
	readonly string _url;

	public BuildSettingsTests(GameServerProcess server)
	{
		// The base URL of the game server that the fixture runs and that every test of this class
		// shares.
		_url = server.Url;
	}

	[Fact]
	public void SoundPageChoiceIsKeptOnTheNextStart()
	{
		string dir = Play.NewSaveDir();
		Play.Start(dir, "DisplaySoundPage=true");
		Play.Until(() => Play.State is GUISoundPageStateHandler);
		// Choosing No on the sound page leads to the start page; the second start in the same save
		// directory shows that the choice was saved.
		Play.Click("soundPage", "btnNo");
		Assert.IsType<GUIStartPageStateHandler>(Play.State);
		EngineHost.Quit();

		Play.Start(dir, "DisplaySoundPage=true");
		Play.Until(() => Play.State is GUISoundPageStateHandler);
		Assert.False(GameConfig.EnableBackgroundMusic);
		Assert.False(GameConfig.EnableSoundEffect);
	}

	[Fact]
	public void DaldarioNewPlayerIsNamedInTheNicknameBoxAndAnEmptyNameIsRefused()
	{
		Online.Login(_url, "daldario" + Guid.NewGuid().ToString("N"), "DALDARIO_LOGIN_DOOR=true");
		Online.Until(() => Play.State is GUILoginStateHandler);
		// Yes with the nickname box still empty stays on the login page, even 30 frames later.
		Play.Click("login", "btnYes");
		EngineHost.Frames(30);
		Assert.IsType<GUILoginStateHandler>(Play.State);
		// The click focuses the nickname box, so the typed text goes into it.
		Play.Click("login", "nickname");
		Player.Run("type Cao Cao");
		Play.Click("login", "btnYes");
		Online.Until(() => Application.loadedLevelName == "cs1-scene");
		Assert.Equal("Cao Cao", Inventory.mainInstance.playerName);
	}

	[Fact]
	public void JalbeRixSignInGoesFromTheServerListIntoTheGame()
	{
		string user = "jalberix" + Guid.NewGuid().ToString("N");
		Online.Login(_url, user, "JALBERIX_LOGIN_DOOR=true");
		Online.Until(() => Application.loadedLevelName == "cs1-scene");
		// This sign-in skips the nickname box, and the player's name is the user name it signed in
		// with.
		Assert.Equal(user, Inventory.mainInstance.playerName);
	}

	// A real-money order of the shop through each pay method of the build reaches its billing or the server and ends unpaid:
	// nothing granted, no error, the waiting popup gone, the camp reachable.
	[Theory]
	[InlineData("PAY_CM", "order CMPay False")]
	[InlineData("PAY_360", "order 360Pay False")]
	[InlineData("PAY_VAC", "UnicomVACPlugin.purchase threekingdom.goldcoin60")]
	[InlineData("PAY_GAMEVIEW_MOL", "MFaceUI.OnOrderDetail threekingdom.goldcoin60")]
	public void EachPayMethodEndsARealMoneyOrderUnpaidAndTheShopStaysUsable(string payMethod, string reached)
	{
		Online.ToCamp(_url, "pay" + Guid.NewGuid().ToString("N"), "androidPayMethod=" + payMethod);
		Inventory inv = Inventory.mainInstance;
		int gold = inv.goldcoin, cash = inv.cash;
		// The handlers log each order's pay method and result, which is the text the "order ..."
		// cases wait for.
		GameConnection.orderProductEvent += (ok, method, product, name, guid, usd, rmb) => Play.Log.Add("order " + method + " " + ok);
		GameConnection.order360ProductEvent += (ok, method, product, order) => Play.Log.Add("order " + method + " " + ok);
		Play.Click("menu", "btnShangCheng");
		// The shop opens only after its data arrives, and the GUI stays frozen until then.
		Online.Until(() => !GUIMain.Instance._freezeGUI);
		Play.Click("shangChengRad", "radShop");
		// Item 0 of the scroll list, the first product the shop offers.
		Play.Click("shangChengScroll", "btnBuy", 0);
		Online.Until(() => Play.Log.Any(l => l.StartsWith(reached)));
		// Waiting until the item mall is idle means its answer has been handled before anything is
		// checked.
		Online.Until(() => ItemMallManager.Instance.IsIdle());
		EngineHost.Frames(30);
		Assert.Empty(EngineHost.Exceptions);
		Assert.DoesNotContain(TextResLang.get(GameConfig.TextResGroupEnum.Popup, 58), Play.Texts);
		Assert.Equal((gold, cash), (inv.goldcoin, inv.cash));
		Play.Click("menu", "btnMain");
		Assert.IsType<GUIMainStateHandler>(Play.State);
	}

	// Nothing in the game calls GameCenter: called here as a signed-in caller would, through its commands.
	[Fact]
	public void GameCenterKeepsWhatIsReportedAndAnExpiredTokenAsksForALogin()
	{
		string user = "gamecenter" + Guid.NewGuid().ToString("N");
		Online.Login(_url, user);
		Online.Until(() => Application.loadedLevelName == "cs1-scene");
		GameCenter center = new GameObject("GameCenter").AddComponent<GameCenter>();
		center.URL_PREFIX = _url;
		center.URL_REPORT_ACHIEVEMENT = "reportAchievement.php";
		center.URL_REPORT_LEADERBOARD = "reportLeaderboard.php";
		center.URL_LOAD_ACH_LIST = "loadAchievementList.php";
		center.URL_LOAD_PLAYER_ACH_LIST = "loadPlayerAchievementList.php";
		center.URL_LOAD_LEADERBOARD_LIST = "loadLeaderboardList.php";
		center.URL_LOAD_PLAYER_LEADERBOARD_LIST = "loadPlayerLeaderboardList.php";
		List<GameCenter.ResultState> states = new List<GameCenter.ResultState>();
		GameCenter.OnResultStateDelegate onState = states.Add;
		GameCenter.resultStateEvent += onState;
		// Sends the command, waits until the client is no longer busy, and returns whether the
		// command was sent.
		Func<GameCenterCmd, bool> call = cmd => { bool sent = cmd.excute(); Online.Until(() => !center.isBusy()); return sent; };
		try
		{
			call(new GameCenterInitCmd { _gameIdentifier = GameConfig.GameIdentifier });
			Assert.True(call(new GameCenterReportAchievementCmd { _achievementIdentifier = "stage101", _percentage = 100f }));
			Assert.True(call(new GameCenterReportLeaderboardCmd { _leaderboardIdentifier = "maxDamage", _value = 1234 }));
			Assert.True(call(new GameCenterLoadAchievementListCmd()));
			Assert.True(call(new GameCenterLoadPlayerAchievementListCmd()));
			Assert.True(call(new GameCenterLoadLeaderboardListCmd()));
			Assert.True(call(new GameCenterLoadPlayerLeaderboardListCmd { _leaderboardIdentifier = "maxDamage" }));
			// Six FINISHED states for the six commands after init; init itself adds none.
			Assert.Equal(Enumerable.Repeat(GameCenter.ResultState.STATE_FINISHED, 6), states);
			Assert.Contains("stage101", center._achievementList.Keys);
			Assert.Equal(100f, center._playerAchievementList["stage101"]);
			Assert.Contains("maxDamage", center._leaderboardList.Keys);
			// The player's own leaderboard entry is keyed by the signed-in user name.
			Assert.Equal(1234, center._playerLeaderboardList[user]);

			// With the token's expiry set to now, the token counts as expired: the command is not
			// sent and asks for a login.
			LoginAccount.TokenExpireTime = LoginAccount.getUnixTimeStamp();
			Assert.False(call(new GameCenterReportLeaderboardCmd { _leaderboardIdentifier = "maxDamage", _value = 5000 }));
			Assert.Equal(GameCenter.ResultState.STATE_LOGIN_REQUIRE, states.Last());
		}
		finally
		{
			// The event is static, so the handler is removed before another test could add states
			// to this list.
			GameCenter.resultStateEvent -= onState;
		}
	}
}
