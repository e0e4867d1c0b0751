/*
 * Each test drives a new game or a built fixture through the player's typed commands and checks
 * the battle rules, from a whole stage won with the HUD buttons down to single formulas.
 * StartStage and Play.ToCamp read and write a fresh save directory, so no test reads another's
 * save. Battle is looked up again on each use, so it always names the battle of the scene now
 * loaded. Kill applies a lethal hit straight to a unit, without an attack animation, when a test
 * needs enemies gone at once.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;
using S = BattleMain.InterfaceState;

public class BattleTests : System.IDisposable
{
	/// <summary>
	/// Read on each access rather than stored, because a stage load replaces the BattleMain object.
	/// </summary>
	static BattleMain Battle => BattleMain.findInstance;

	// Starting a stage sets the camp's next screen (ZhengTao); a battle left unfinished would pass it to the next test.
	public void Dispose() => GUIMainEventHandler.DefaultState(null);
	/// <summary>
	/// The living enemies: units whose attribute component is an NPCAttribCPN, the player's members
	/// not among them.
	/// </summary>
	static List<Unit> Npcs() => Unit.livingUnits.Where(u => u.unitAttribComponent is NPCAttribCPN).ToList();

	// A new game's MAIN tutorial leads from the camp to the first stage, with its one character (and a second one).
	static void StartStage(string dir, bool twoMembers = false)
	{
		Play.ToCamp(dir);
		Inventory inv = Inventory.mainInstance;
		// Character 1002 joins the battle party as well, so the team still has a member to fight
		// with after the first one dies.
		if (twoMembers) inv.battleCharUniqueIds.Add(inv.addCharAttrib(inv.charInfoRes.getCharInfo(1002), 0, 1, true).charUniqueId);
		Play.Click("menu", "btnZhengTao");
		Play.Click("zhengTaoA", "btnZhengTao");
		// Battle?.State stays null until stage1 has created its BattleMain, so the wait holds
		// until that battle is running.
		Play.Until(() => Application.loadedLevelName == "stage1" && Battle?.State == S.RUNNING);
	}

	// What a hit that kills does (Unit.damageTarget): the damage, then the hit reaction.
	static void Kill(Unit u)
	{
		// An attack of 99999 at para1 1 and para2 0, less any defence, is above any hp a test unit
		// has; the null attacker means no unit gets credit for the kill.
		DamageResult r = u.unitAttribComponent.sufferAttackDamage(null, 0, new UnitBattleAttrib { phyAtk = 99999 }, 1, 0, 0);
		u.onSufferDamage(null, r, null);
	}

	// Presses a button the report (EndStageMenu.OnGUI) drew in the last frame, found by its texture.
	static void Tap(string texture) => Assert.StartsWith("clicked", Player.Run("click " + texture));

	[Fact]
	public void AStageIsWonWithTheHudButtonsAndItsRewardsAreSavedInTheCamp()
	{
		string dir = Play.NewSaveDir();
		StartStage(dir);
		Inventory inv = Inventory.mainInstance;
		int cash = inv.cash, gold = inv.goldcoin;
		// Each poll presses btnAttack only while the battle is RUNNING, and stops at WINNING, when
		// the last enemy is dead.
		Play.Until(() => { if (Battle.State == S.RUNNING) Player.Run("click btnAttack"); return Battle.State == S.WINNING; });
		Assert.Equal(6, inv.totalKoCount);
		// The frames let the win banner appear before winLabel is pressed; that press opens the
		// report.
		Player.Run("frames 15");
		Player.Run("click winLabel");
		Assert.Equal(S.WIN_REPORT, Battle.State);
		Play.Until(() => EngineHost.LastDraws.Any(d => d.Texture == "report/btnOk"));
		Tap("report/btnOk");
		RewardItemReceived item = Battle.reportMenu.baseBox.itemReceived;
		// The reward item's quantity counts only toward the resource it gives, so exactly one of
		// the two checks below includes it.
		int qty(Inventory.QuantityResourceEnum t) => item.sourceRec.resourceType == t ? item.rewardItemQty : 0;
		// 6 kills at 30 cash each, as the kill test shows, plus 300 plus the reward item when that
		// item is cash.
		Assert.Equal(cash + 6 * 30 + 300 + qty(Inventory.QuantityResourceEnum.CASH), inv.cash);
		Assert.Equal(gold + qty(Inventory.QuantityResourceEnum.GOLDCOIN), inv.goldcoin);
		// 6 kills x 20 exp + the first clear's 60: king and character go from level 1 (100 exp) to 2 with 80
		Assert.Equal((2, 80, 2, 80), (inv.kingLevel, inv.exp, inv.charAttribArray[0].level, inv.charAttribArray[0].exp));
		Tap("report/btnBack");
		Play.Until(() => Play.State is GUIZhengTaoStateHandler);
		Assert.True(inv.isStageCleared(101));
		Assert.Empty(EngineHost.Exceptions);
		int savedCash = inv.cash;
		// Quitting and loading the same save directory again shows that the clear, the cash and
		// the levels were written to the save.
		EngineHost.Quit();

		Play.ToCamp(dir);
		inv = Inventory.mainInstance;
		Assert.True(inv.isStageCleared(101));
		Assert.Equal((savedCash, 2, 2), (inv.cash, inv.kingLevel, inv.charAttribArray[0].level));
	}

	// A VIP's replay draws the base and the VIP reward from one table, each after its roulette has run.
	[Fact]
	public void EachRouletteOfTheReportDrawsOnFromTheGeneratorNotFromOneFixedState()
	{
		StartStage(Play.NewSaveDir());
		// A win already recorded for stage 101 makes this battle a replay; the list is sorted
		// again after the add.
		Inventory.mainInstance.stageProgressArray.Add(new StageProgress { stageId = 101, winCount = 1 });
		Inventory.mainInstance.stageProgressArray.Sort();
		Battle.isVipInRound = true;
		Play.Until(() => { if (Battle.State == S.RUNNING) Player.Run("click btnAttack"); return Battle.State == S.WINNING; });
		Player.Run("frames 15");
		Player.Run("click winLabel");
		Play.Until(() => EngineHost.LastDraws.Any(d => d.Texture == "report/btnOk"));
		// The base reward is taken before OK is pressed; the VIP roulette runs only after that
		// press.
		RewardItemReceived baseItem = Battle.reportMenu.baseBox.itemReceived;
		Tap("report/btnOk");
		Play.Until(() => Battle.reportMenu.vipBox.itemReceived != null && EngineHost.LastDraws.Any(d => d.Texture == "report/btnOk"));
		RewardItemReceived vipItem = Battle.reportMenu.vipBox.itemReceived;
		Assert.NotEqual((baseItem.sourceRec.resourceType, baseItem.rewardItemQty), (vipItem.sourceRec.resourceType, vipItem.rewardItemQty));
	}

	[Fact]
	public void AHitDealsAttackTimesPara1PlusPara2LessDefenceAtLeastOneAndKillsAtZeroHp()
	{
		NPCInfo info = new GameObject().AddComponent<NPCInfo>();
		info.unitAttrib = new UnitAttrib { hpMax = 100, phyDef = 30 };
		NPCAttribCPN target = new GameObject().AddComponent<NPCAttribCPN>();
		target.npcInfo = info;
		target.replayHeal();
		// 10 × 1 + 0 − 30 = −20, raised to the minimum of 1; the damage sits in the result's low
		// bits next to the HIT flag, and replayHeal has filled hp to 100, so 99 remain.
		Assert.Equal(DamageResult.HIT | (DamageResult)1, target.sufferAttackDamage(null, 0, new UnitBattleAttrib { phyAtk = 10 }, 1, 0, 0));
		Assert.Equal(99, target.CurHp);
		// 100 × 1.2 + 10 − 30 = 100 damage is reported even though only 99 hp remain; hp stops at
		// 0 and the result carries KILL.
		Assert.Equal(DamageResult.HIT | DamageResult.KILL | (DamageResult)100, target.sufferAttackDamage(null, 0, new UnitBattleAttrib { phyAtk = 100 }, 1.2f, 10, 0));
		Assert.Equal(0, target.CurHp);
		Assert.True(target.IsDead);
		// A dead target takes no further hit and returns NONE.
		Assert.Equal(DamageResult.NONE, target.sufferAttackDamage(null, 0, new UnitBattleAttrib { phyAtk = 100 }, 1, 0, 0));
	}

	[Fact]
	public void AKillGivesTheEnemysExpRaisedByExpGainCashAndFameDoubledForAVip()
	{
		StartStage(Play.NewSaveDir());
		int ko = Inventory.mainInstance.totalKoCount;
		Play.Until(() => Npcs().Count == 2);
		Unit player = Battle.PlayerUnit, first = Npcs()[0], second = Npcs()[1];
		Kill(first);
		player.onKill(first);
		// One kill gives 20 exp, 30 cash and 2 fame, and adds one to the saved KO count.
		Assert.Equal((20, 30, 2, ko + 1), (Battle.GetExpToAdd(), Battle.GetCashToAdd(), Battle.GetFameToAdd(), Inventory.mainInstance.totalKoCount));
		BuffInfo expGain = new GameObject().AddComponent<BuffInfo>();
		expGain.modifierType = UnitAttribModifierEnum.EXP_GAIN;
		expGain.modifierValue = 50;
		expGain.duration = 60;
		player.unitAttribComponent.addBuff(expGain, false);
		Kill(second);
		player.onKill(second);
		// With EXP_GAIN at 50, the second kill's exp is 20 × 1.5 = 30.
		Assert.Equal(20 + 30, Battle.GetExpToAdd());
		Battle.isVipInRound = true;
		// VIP doubles all three totals: exp (20 + 30) × 2 = 100, cash 2 × 30 × 2 = 120, fame 2 × 2
		// × 2 = 8.
		Assert.Equal((100, 120, 8), (Battle.GetExpToAdd(), Battle.GetCashToAdd(), Battle.GetFameToAdd()));
	}

	[Fact]
	public void ASpawnEventWaitsForItsTimeAndForRoomInTheHeadCountAndNoEnemyLeftIsNoWinWhileEventsRemain()
	{
		StartStage(Play.NewSaveDir());
		Play.Until(() => Npcs().Count == 2);
		// Both enemies of the first event die at once, which gives the next event room in the head
		// count.
		Npcs().ForEach(Kill);
		EngineHost.Frames(60); // 2 s: room for the second event, not its time (3 s); no enemy lives, but events remain
		Assert.Empty(Npcs());
		Assert.Equal(S.RUNNING, Battle.State);
		Play.Until(() => Npcs().Count == 2);
		EngineHost.Frames(60); // the third event's time (3 s) has come, but 2 living + 2 would pass the programme's 3 heads
		Assert.Equal(2, Npcs().Count);
		Kill(Npcs()[0]);
		EngineHost.Frames(2); // 1 + 2 fit
		Assert.Equal(3, Npcs().Count);
	}

	// A member without a skill (as the HUD's default skill button allows) fights on with the skill button off.
	[Fact]
	public void AMemberWithoutASkillFightsWithTheSkillButtonOff()
	{
		StartStage(Play.NewSaveDir());
		CharInfo info = Battle.PlayerUnit.unitAttribComponent.getCharInfo();
		SkillInfo[] skills = info.skillAttacks;
		// The skill list is emptied on the CharInfo object itself, so the finally block puts it
		// back for the code that uses this object later.
		info.skillAttacks = new SkillInfo[0];
		try
		{
			Play.Until(() => { if (Battle.State == S.RUNNING) Player.Run("click btnAttack"); return Battle.State == S.WINNING; });
			Assert.False(Battle.skillButton.enabled);
			Assert.Empty(EngineHost.Exceptions);
		}
		finally { info.skillAttacks = skills; }
	}

	[Fact]
	public void WhenTheWholeTeamIsDeadTheUnpaidReviveIsRefusedAndTheStageIsLost()
	{
		StartStage(Play.NewSaveDir(), true);
		Unit first = Battle.PlayerUnit;
		Kill(first);
		// When the first member dies, the second one becomes the player unit and the battle goes
		// on.
		Play.Until(() => Battle.PlayerUnit != first);
		Assert.Equal(S.RUNNING, Battle.State);
		Kill(Battle.PlayerUnit);
		// Once every member is dead, the battle asks whether to pay for a revive.
		Play.Until(() => Battle.State == S.REVIVE_CONFIRMING);
		Player.Run("click btnReviveYes");
		// The revive's payment reaches no billing, so the state and the dead unit do not change.
		Assert.EndsWith("no billing service", Play.Log.Last(l => l.StartsWith("ItemmallPay")));
		Assert.Equal(S.REVIVE_CONFIRMING, Battle.State);
		Assert.True(Battle.PlayerUnit.unitAttribComponent.IsDead);
		Player.Run("click btnReviveNo");
		Assert.Equal(S.LOSING, Battle.State);
		// The loss records one play and no win for stage 101.
		Play.Until(() => Inventory.mainInstance.getStageProcess(101) != null);
		StageProgress progress = Inventory.mainInstance.getStageProcess(101);
		Assert.Equal((1, 0), (progress.playCount, progress.winCount));
		Tap("report/btnBack");
		Play.Until(() => Application.loadedLevelName == "Rfo_chi_camp" && Play.State != null);
	}

	[Fact]
	public void TheChaptersLastStageBringsItsBossWithTheBannerOfItsMessageAndIconForTwoSeconds()
	{
		string dir = Play.NewSaveDir();
		Play.ToCamp(dir);
		Inventory inv = Inventory.mainInstance;
		// With the GUI_MAIN lesson marked done, and stages 101–104 cleared and saved, loading the
		// camp again starts at the chapter's last stage.
		inv.tutorFlags[(int)Inventory.TutorLesson.GUI_MAIN] = true;
		for (int id = 101; id <= 104; id++) inv.updateStageProgress(id, true, true, 60, 6, 1);
		inv.kingLevel = 5;
		inv.saveGame();
		Play.ToCamp(dir);
		Play.Click("menu", "btnZhengTao"); // selects the stage after the last one played: 105
		Play.Click("zhengTaoA", "btnZhengTao");
		Play.Until(() => Application.loadedLevelName == "stage1" && Battle?.State == S.RUNNING);
		BossMsgBox box = GameObject.Find("BossMsgBox").GetComponent<BossMsgBox>();
		Play.Until(() => Npcs().Count == 3);
		// The first wave has 3 ordinary enemies; the boss does not come with it.
		Assert.False(Battle.isLastBoss || box.bossBox.gameObject.active || box.dialogRoot.gameObject.active);
		Npcs().ForEach(Kill);
		Play.Until(() => Npcs().Any(u => ((NPCAttribCPN)u.unitAttribComponent).npcInfo.isBoss));
		Assert.True(Battle.isLastBoss && box.bossBox.gameObject.active);
		Play.Until(() => box.dialogRoot.gameObject.active, 30);
		Assert.Equal(("BossMessage 0", "headIcon/BOSS001"), (box.dialogText.text, box.actorTexture.texture.name));
		Assert.Contains("BossMessage 0", Player.Run("screen"));
		// At 30 frames a second the banner lasts 2 s (60 frames): it is still shown after 55
		// frames and gone after 65.
		EngineHost.Frames(55);
		Assert.True(box.dialogRoot.gameObject.active);
		EngineHost.Frames(10);
		Assert.False(box.dialogRoot.gameObject.active);
		Assert.Empty(EngineHost.Exceptions);
	}

	[Fact]
	public void AnEnemysHeadHpBarShrinksFromItsRightWithItsHpAfterAHit()
	{
		StartStage(Play.NewSaveDir());
		Play.Until(() => Npcs().Count == 2);
		UnitAttribCPN npc = Npcs()[0].unitAttribComponent;
		Transform bar = npc.GetComponentInChildren<UnitHeadHpBar>().transform;
		// At full hp the bar has scale 1 and is centred at 0.
		Assert.Equal((1f, 0f), (bar.localScale.x, bar.localPosition.x));
		Play.Until(() => { if (npc.CurHp == 150) Player.Run("click btnAttack"); return npc.CurHp < 150; });
		// One more frame lets the bar take up the new hp.
		EngineHost.Frame();
		float hp = npc.CurHp / 150f;
		Assert.True(hp > 0);
		// The position −0.5 + 0.5 × hp keeps the left edge at −0.5 for any scale; for hp 0.6 the
		// scale is 0.6, the centre −0.2 and the right edge 0.1, so the bar shrinks from the right.
		Assert.Equal((hp, -0.5f + 0.5f * hp), (bar.localScale.x, bar.localPosition.x));
	}

	[Fact]
	public void PauseStopsTheBattleContinueGoesOnAndRetireLosesIt()
	{
		StartStage(Play.NewSaveDir());
		Player.Run("click btnPause");
		// A pause stops game time by setting timeScale to 0, and Continue sets it back to 1.
		Assert.Equal((S.PAUSED, 0f), (Battle.State, Time.timeScale));
		Player.Run("click btnContinue");
		Assert.Equal((S.RUNNING, 1f), (Battle.State, Time.timeScale));
		Player.Run("click btnPause");
		Player.Run("click btnRetire");
		// Retire first asks for a confirmation, and only Yes ends the stage as lost.
		Assert.Equal(S.CONFIRMING, Battle.State);
		Player.Run("click btnYes");
		Assert.Equal(S.LOSING, Battle.State);
	}
}
