/*
 * Plays the offline shop, gifts, quick play and achievements from a camp save, checking what each
 * purchase or claim costs and grants and that the result survives a restart. Camp builds the
 * starting save once per run and gives every test its own copy. Saved quits and restarts from that
 * copy, so values read after it come from disk. Counts are read from Inventory.mainInstance, which
 * is a new instance after each restart.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

// The shop, the gifts, the quests and the achievements, offline, from a game past the MAIN tutorial.
public class ShopTests
{
	/// <summary>
	/// Directory of the shared starting save; it is static because xUnit creates a new class
	/// instance for each test.
	/// </summary>
	static string _done;
	string _dir;
	Inventory Inv => Inventory.mainInstance;

	// A copy of a saved game whose MAIN tutorial is done, started to the camp.
	void Camp()
	{
		// The first test to run builds the save: it goes to the camp, starts the first stage from
		// the menu, then quits before the directory is kept.
		if (_done == null)
		{
			string dir = Play.NewSaveDir();
			Play.ToCamp(dir);
			Play.Click("menu", "btnZhengTao");
			Play.Click("zhengTaoA", "btnZhengTao");
			EngineHost.Quit();
			_done = dir;
		}
		_dir = Play.NewSaveDir();
		// Only top-level files are copied into a fresh directory, so a test's changes are written
		// to its own copy and not to the shared save.
		foreach (string f in Directory.GetFiles(_done)) File.Copy(f, Path.Combine(_dir, Path.GetFileName(f)));
		Play.ToCamp(_dir);
	}

	// The game as saved: a new start from the same save.
	Inventory Saved()
	{
		EngineHost.Quit();
		Play.ToCamp(_dir);
		return Inv;
	}

	/// <summary>
	/// Summed over every stack of the item id.
	/// </summary>
	int Qty(int itemId) => Inv.invItemDataArray.Where(d => d.itemInfo.itemId == itemId).Sum(d => d.qty);
	static string Popup(int id) => TextResLang.get(GameConfig.TextResGroupEnum.Popup, id);
	/// <summary>
	/// Card ids of the two egg pools that the draws are checked against.
	/// </summary>
	static readonly int[] Pool1 = { 1001, 1002, 1003, 1004, 2002 }, Pool2 = { 1005, 1006 };
	List<int> CardIds => Inv.charAttribArray.Select(c => c.charInfo.charInfoId).Concat(Inv.supporterAttribArray.Select(s => s.supporterInfo.charInfoId)).ToList();

	// The cards added since BEFORE.
	List<int> Added(List<int> before)
	{
		// Removes each earlier id once, so duplicates remain: before [1001] and now [1001, 1001,
		// 1002] give [1001, 1002].
		List<int> now = CardIds;
		foreach (int id in before) now.Remove(id);
		return now;
	}

	void Shop(string tab)
	{
		Play.Click("menu", "btnShangCheng");
		Play.Click("shangChengRad", tab);
	}

	void Gift()
	{
		Play.Click("menu", "btnMain");
		Play.Click("mainOffline", "btnGift");
	}

	[Fact]
	public void FoodIsBoughtWithCashAndSaved()
	{
		Camp();
		int cash = Inv.cash, food = Qty(4010);
		Shop("radFood");
		Play.Click("shangChengScroll", "btnBuy", 0);
		Play.Click("popup", "btnOK");
		Assert.Equal(cash - 500, Inv.cash);
		// One buy costs 500 cash and adds 5 of item 4010, and both are still so after a restart.
		Assert.Equal(food + 5, Qty(4010));
		Assert.Equal(cash - 500, Saved().cash);
		Assert.Equal(food + 5, Qty(4010));
	}

	[Fact]
	public void EggDrawGrantsACardOfItsPoolAndShowsIt()
	{
		Camp();
		int cash = Inv.cash;
		var before = CardIds;
		Shop("radEgg");
		Play.Click("eggpoolOffline", "btn");
		Play.Click("popup", "btnOK");
		EngineHost.Frames(40);
		// Single fails unless exactly one card was added.
		int got = Added(before).Single();
		Assert.Contains(got, Pool1);
		Assert.True(Play.Overlay("PopupEggList"));
		Assert.Contains(Play.Texts, t => t.EndsWith(" x1"));
		Assert.Equal(cash - 500, Inv.cash);
		Saved();
		Assert.Equal(before.Count + 1, CardIds.Count);
	}

	[Fact]
	public void TenDrawsGrantTenCardsOneFromTheFiveStarPool()
	{
		Camp();
		Inv.cash = 5000;
		var before = CardIds;
		Shop("radEgg");
		Player.Run("click 176 435"); // the second of the buttons the code draws from eggpoolOffline's btn (centre 84 435)
		Play.Click("popup", "btnOK");
		// The 5000 set above buys ten cards and leaves 0; exactly one of them comes from the
		// second pool.
		var got = Added(before);
		Assert.Equal(10, got.Count);
		Assert.Single(got, id => Pool2.Contains(id));
		Assert.All(got, id => Assert.Contains(id, Pool1.Concat(Pool2)));
		Assert.Equal(0, Inv.cash);
		Assert.True(Play.Overlay("PopupEggListGroup"));
		Play.Click("popupEggListGroup", "btnConfirm");
		Assert.False(Play.Overlay("PopupEggListGroup"));
		Saved();
		Assert.Equal(before.Count + 10, CardIds.Count);
	}

	[Fact]
	public void BoxGivesEveryItemOfItsGroup()
	{
		Camp();
		int gold = Inv.goldcoin;
		int[] box = { 4003, 4004, 4005, 4018 };
		int[] qty = box.Select(Qty).ToArray();
		Shop("radItem");
		// Entry 1 costs 30 gold and adds one of each item in its group.
		Play.Click("shangChengScroll", "btnBuy", 1);
		Play.Click("popup", "btnOK");
		Assert.Equal(gold - 30, Inv.goldcoin);
		Assert.Equal(qty.Select(q => q + 1), box.Select(Qty));
	}

	[Fact]
	public void RealMoneyPurchasesEndUnpaidAndGrantNothing()
	{
		Camp();
		// Each real-money path logs its product with no billing service and grants nothing: cash
		// stays 100, gold is unchanged and VIP is 0.
		int cash = Inv.cash = 100, gold = Inv.goldcoin;
		Shop("radEgg");
		Play.Click("eggpoolOffline", "btn");
		Assert.Contains("ItemmallPayMMPayOffline.purchase threekingdom.offline.itmmallegg2004: no billing service", Play.Log);
		Shop("radShop");
		Play.Click("shangChengOffline", "btn1");
		Play.Click("popup", "btnOK");
		Assert.Contains("ItemmallPayMMPayOffline.purchase threekingdom.goldcoin60: no billing service", Play.Log);
		Assert.Contains(TextResLang.get(GameConfig.TextResGroupEnum.LogMessage, 15), Play.Texts);
		Play.Click("popup", "btnOK");

		Shop("radItem");
		Play.Click("shangChengScroll", "btnBuy", 0);
		Assert.True(Play.Overlay("PopUpSell"));
		Assert.Contains("50000 現金\n6 RMB", Play.Texts);
		Play.Click("popUpSellCash", "btnBuy");
		Assert.Contains("ItemmallPayMMPayOffline.purchase threekingdom.cash50000: no billing service", Play.Log);
		Play.Click("popup", "btnOK");
		Play.Click("popUpSell", "btnClose");

		Play.Click("shangChengRad", "radPromote");
		Play.Click("shangChengVip", "btnPayVip");
		Play.Click("popup", "btnOK");
		Assert.Contains("ItemmallPayMMPayOffline.purchase threekingdom.offline.vip1.6coins: no billing service", Play.Log);
		Assert.Equal((cash, gold, 0), (Inv.cash, Inv.goldcoin, Inv.vip));
	}

	[Fact]
	public void PaidPackIsGrantedAndDoubledOnlyTheFirstTime()
	{
		Camp();
		int gold = Inv.goldcoin;
		// A static switch that makes the offline payment answer paid; it is reset in finally so
		// that later tests see unpaid purchases.
		ItemmallPayMMPayOffline.answerPaid = true;
		try
		{
			Shop("radShop");
			for (int i = 0; i < 2; i++)
			{
				Play.Click("shangChengOffline", "btn2");
				Play.Click("popup", "btnOK");
				EngineHost.Frames(2);
				Play.Click("popup", "btnOK");
			}
		}
		finally { ItemmallPayMMPayOffline.answerPaid = false; }
		// 600 for the first purchase and 300 for the second: the pack is doubled only once, and
		// the total is saved.
		Assert.Equal(gold + 600 + 300, Inv.goldcoin);
		Assert.Equal(gold + 900, Saved().goldcoin);
	}

	[Fact]
	public void PurchaseIsRefusedWhenShortOfCashOrGoldOrTheBagIsFull()
	{
		Camp();
		// With no gold, entry 1 shows the sell popup's third child and entry 0 its second, and
		// neither buys anything.
		Inv.goldcoin = 0;
		int cash = Inv.cash, cards = CardIds.Count, items = Inv.invItemDataArray.Count;
		Shop("radItem");
		Play.Click("shangChengScroll", "btnBuy", 1);
		Assert.True(Play.Overlay("PopUpSell"));
		Assert.True(GUIMain.Instance.getNonFreezableGUIComponentGroup("PopUpSell")._guiComponentGroupData._componentGroupdList[2]._visible);
		Play.Click("popUpSell", "btnClose");
		Play.Click("shangChengScroll", "btnBuy", 0);
		Assert.True(GUIMain.Instance.getNonFreezableGUIComponentGroup("PopUpSell")._guiComponentGroupData._componentGroupdList[1]._visible);
		Play.Click("popUpSell", "btnClose");

		// A bag size equal to cards plus items leaves no room, so the food buy gets popup 61.
		Inv.invBagSize = cards + items;
		Play.Click("shangChengRad", "radFood");
		Play.Click("shangChengScroll", "btnBuy", 0);
		Assert.Contains(Popup(61), Play.Texts);
		Play.Click("popup", "btnOK");
		Assert.Equal((cash, 0, cards, items), (Inv.cash, Inv.goldcoin, CardIds.Count, Inv.invItemDataArray.Count));

		bool? bought = null;
		// Calling buyItemmall directly with a 30-gold box of group 1, with no gold and a full bag,
		// reports false and adds nothing.
		GameItemmallData.Data box = new GameItemmallData.Data { _id = "x", _costGoldcoin = 30, _boxGroupId = 1 };
		OfflineManager.Instance.buyItemmall("x", new List<GameItemmallData.Data> { box }, null, null, (r, s, d) => bought = r);
		Assert.False(bought);
		Assert.Equal(items, Inv.invItemDataArray.Count);
	}

	[Fact]
	public void PromotionPriceIsChargedOnlyInItsDays()
	{
		Camp();
		Inv.goldcoin = 100;
		// Each entry costs 20 gold, or 5 while promoted, and is sold only as promoted; the end
		// date runs to 23:00, so today's entry is in range.
		GameItemmallData.Data Energy(string id, int fromDays, int toDays) => new GameItemmallData.Data { _id = id, _addBattleEnergy = 1, _costGoldcoin = 20, _promoteCostGoldcoin = 5,
			_sellOnlyPromote = 1, _promoteDateBegin = DateTime.Today.AddDays(fromDays), _promoteDateEnd = DateTime.Today.AddDays(toDays).AddHours(23) };
		// From 100 gold: "now" is in its days and charges 5, leaving 95; "past" ended 35 days ago
		// and charges the full 20, leaving 75.
		var list = new List<GameItemmallData.Data> { Energy("now", 0, 0), Energy("past", -40, -35) };
		OfflineManager.Instance.buyItemmall("now", list, null, null, (r, s, d) => { });
		Assert.Equal(95, Inv.goldcoin);
		OfflineManager.Instance.buyItemmall("past", list, null, null, (r, s, d) => { });
		Assert.Equal(75, Inv.goldcoin);
	}

	[Fact]
	public void EggDrawIsWeightedWithinItsPool()
	{
		Camp();
		List<GameItemmallData.Data> mall = null;
		List<GameItemmallEggPoolData.Data> pool = null;
		OfflineManager.Instance.ResourceLoader.loadItemmall((r, d) => mall = d._dataList);
		OfflineManager.Instance.ResourceLoader.loadItemmallEggPool((r, d) => pool = d._dataList);
		Play.Until(() => mall != null && pool != null);
		// A fixed seed makes the 200 draws repeatable.
		UnityEngine.Random.seed = 7;
		var before = CardIds;
		for (int i = 0; i < 200; i++)
			OfflineManager.Instance.buyItemmall("2004", mall, pool, null, (r, s, d) => Assert.True(r), true);
		var got = Added(before);
		Assert.Equal(200, got.Count);
		Assert.All(got, id => Assert.Contains(id, Pool1));
		// The draw is weighted: 1001 must come 40 to 80 times out of 200, and 1004 only 8 to 35
		// times.
		Assert.InRange(got.Count(id => id == 1001), 40, 80);
		Assert.InRange(got.Count(id => id == 1004), 8, 35);
	}

	[Fact]
	public void DailyGiftIsGivenOncePerDay()
	{
		Camp();
		int cash = Inv.cash;
		Gift();
		Play.Click("giftLogin", "btnPayGift");
		// The popup begins with text 109 and a newline. A second press on the same day changes
		// neither the count, which stays 1, nor the cash.
		Assert.Contains(Play.Texts, t => t.StartsWith(Popup(109) + "\n"));
		Play.Click("popup", "btnOK");
		Assert.True(Inv.cash > cash);
		cash = Inv.cash;
		Play.Click("giftLogin", "btnPayGift");
		Assert.Equal((1, cash), (Inv.gotPayDayLoginGiftCount, Inv.cash));

		// Setting the last gift date to yesterday on the restarted game lets the next press count
		// again; the count of 2 is read after another restart.
		Saved().lastGotPayDayLoginGiftDate = DateTime.Today.AddDays(-1);
		Gift();
		Play.Click("giftLogin", "btnPayGift");
		Assert.Equal(2, Saved().gotPayDayLoginGiftCount);
	}

	[Fact]
	public void LevelGiftIsGivenOnlyAtItsLevelAndOnce()
	{
		Camp();
		Gift();
		Play.Click("giftOptionBtn", "radLevel");
		Play.Click("giftLevelScroll", "btn", 0);
		// Below its level, pressing the first gift changes nothing: one character per gift, all 0.
		Assert.Equal("0000000000", Inv.levelGiftCount);

		Inv.kingLevel = 10;
		int cash = Inv.cash, gold = Inv.goldcoin, exp = Inv.exp, fame = Inv.fame, food = Qty(4010), helm = Qty(4003);
		// At level 10 each of the first two gifts is pressed twice, but only the first is given,
		// once: 5000 cash, 10 gold, 200 exp, 5 of 4010 and one 4003, with no fame.
		for (int i = 0; i < 2; i++)
		{
			Play.Click("giftLevelScroll", "btn", 0);
			Play.Click("giftLevelScroll", "btn", 1);
		}
		Assert.Equal((cash + 5000, gold + 10, exp + 200, fame, food + 5, helm + 1), (Inv.cash, Inv.goldcoin, Inv.exp, Inv.fame, Qty(4010), Qty(4003)));
		Assert.Equal("1000000000", Saved().levelGiftCount);
	}

	[Fact]
	public void VipIsBoughtOnlyWhenPaidAndItsGiftIsGivenOnceADay()
	{
		Camp();
		Gift();
		Play.Click("giftOptionBtn", "radVIP");
		Play.Click("giftVIP", "btnPayVip");
		// Unpaid, the press leaves vip at 0; once paid, it becomes 1.
		Assert.Equal(0, Inv.vip);
		ItemmallPayMMPayOffline.answerPaid = true;
		try { Play.Click("giftVIP", "btnPayVip"); }
		finally { ItemmallPayMMPayOffline.answerPaid = false; }
		Assert.Equal(1, Inv.vip);
		int cash = Inv.cash;
		Play.Click("giftVIP", "btnGetGift");
		Play.Click("popup", "btnOK");
		// A second claim on the same day shows a popup starting "Popup 153" and adds nothing
		// beyond the first 2000.
		Play.Click("giftVIP", "btnGetGift");
		Assert.Contains(Play.Texts, t => t.StartsWith("Popup 153"));
		Assert.Equal((cash + 2000, 1), (Inv.cash, Inv.vipGiftCount));
		Assert.Equal(1, Saved().vipGiftCount);
	}

	/// <summary>
	/// Non-null stages of chapter 0 in normal mode, in array order.
	/// </summary>
	StageInfo[] Chapter0 => Inv.stageInfoRes.stageInfoArray.Where(s => s != null && s.chapterNameId == 0 && s.hardMode == 0).ToArray();

	[Fact]
	public void QuickPlaySweepsAStageAndRestartResetsTheCount()
	{
		Camp();
		StageInfo stage = Chapter0[0];
		int energy = Inv.battleEnergy, cash = Inv.cash;
		Play.Click("menu", "btnRenWu");
		Play.Click("renWuExpVScroll", "btnTaoFa", 0);
		// A sweep takes the stage's energy, pays its quick play cash and counts 1, which the save
		// keeps; a restart confirmed with OK sets the count back to 0.
		Assert.Equal((energy - stage.payBattleEnergy, cash + stage.quickPlayRewardCash, 1), (Inv.battleEnergy, Inv.cash, Inv.getStageProcess(stage.stageId).quickPlayCount));
		Assert.Equal(1, Saved().getStageProcess(stage.stageId).quickPlayCount);
		Play.Click("menu", "btnRenWu");
		Play.Click("renWuExpA", "btnRestart");
		Play.Click("popup", "btnOK");
		Assert.Equal(0, Inv.getStageProcess(stage.stageId).quickPlayCount);
	}

	[Fact]
	public void QuickPlayNeedsEnergyLevelAndTheStageBeforeAndStopsAtItsLimit()
	{
		Camp();
		StageInfo first = Chapter0[0], second = Chapter0[1];
		Inv.battleEnergy = 0;
		Play.Click("menu", "btnRenWu");
		Play.Click("renWuExpVScroll", "btnTaoFa", 0);
		// With no energy the first stage gives popup 46. With energy, the second stage gives popup
		// 8 until the king level meets its requirement, then a popup starting "Popup 9" while the
		// first stage is unplayed.
		Assert.Contains(Popup(46), Play.Texts);
		Play.Click("popup", "btnCancel");
		Inv.battleEnergy = 1000;
		Play.Click("renWuExpVScroll", "btnTaoFa", 1);
		Assert.Contains(Popup(8), Play.Texts);
		Play.Click("popup", "btnOK");
		Inv.kingLevel = second.reqKingLevel;
		Play.Click("renWuExpVScroll", "btnTaoFa", 1);
		Assert.Contains(Play.Texts, t => t.StartsWith("Popup 9"));
		Play.Click("popup", "btnOK");
		// None of the refused attempts created stage progress.
		Assert.Null(Inv.getStageProcess(first.stageId));
		Assert.Null(Inv.getStageProcess(second.stageId));

		// limit + 1 presses: the count stops at the limit, the requirement check then returns -5,
		// and after that the second stage can be swept.
		for (int i = 0; i <= first.reqQuickPlayLimit; i++)
		{
			Play.Click("renWuExpVScroll", "btnTaoFa", 0);
			if (Play.Overlay("Popup")) Play.Click("popup", "btnOK");
		}
		Assert.Equal(first.reqQuickPlayLimit, Inv.getStageProcess(first.stageId).quickPlayCount);
		Assert.Equal(-5, Inv.isStageRequirementPassQuickPlay(first));
		Play.Click("renWuExpVScroll", "btnTaoFa", 1);
		Assert.Equal(1, Inv.getStageProcess(second.stageId).quickPlayCount);
		Play.Click("popup", "btnOK");
		Play.Click("renWuExpA", "btnRestart");
		Play.Click("popup", "btnOK");
		// After the first stage's progress is updated directly, the next restart is refused with a
		// popup starting "Popup 28", and its count stays at 1.
		Inv.updateStageProgress(first.stageId, false, false, 0, 0, 0, true);
		Play.Click("renWuExpA", "btnRestart");
		Assert.Contains(Play.Texts, t => t.StartsWith("Popup 28"));
		Assert.Equal(1, Inv.getStageProcess(first.stageId).quickPlayCount);
	}

	[Fact]
	public void TheCardGridsOfThePoolViewAndTheCollectionHoldStillSoATapReachesItsCard()
	{
		Camp();
		Play.Click("menu", "btnShangCheng");
		// Tapping a head icon in the pool contents shows that card's name (Char text 2); in the
		// collection, two taps on one icon open the card popup.
		Play.Click("eggpoolOffline", "btnContent");
		Player.Run("click headIcon/KG002");
		Assert.Contains(TextResLang.get(GameConfig.TextResGroupEnum.Char, 2), Play.Texts);
		Play.Click("menu", "btnChengJiu");
		Play.Click("chengJiuA", "radCardAll");
		Player.Run("click headIcon/KG001");
		Player.Run("click headIcon/KG001");
		Assert.True(Play.Overlay("PopupCard"));
	}

	[Fact]
	public void AchievementFileFailingItsSignatureListsNoQuest()
	{
		Camp();
		Play.Log.Clear();
		Play.Click("menu", "btnChengJiu");
		// The offline achievement file fails its signature check, logs the error and leaves the
		// quest list empty. The card tab still draws one head icon for each defined character and
		// supporter.
		Assert.Contains("Error format download from server", Play.Log);
		Assert.Equal(0, GUIMain.Instance.getGUIComponentGroup("chengJiuScroll")._listItemDetail._curItemCount);
		Play.Click("chengJiuA", "radCardAll");
		int cards = Inv.charInfoRes.charInfoArray.Count(c => c != null) + Inv.supporterInfoRes.supporterInfoArray.Count(s => s != null);
		Assert.Equal(cards, EngineHost.LastDraws.Count(d => d.Texture != null && d.Texture.StartsWith("headIcon/")));
	}
}
