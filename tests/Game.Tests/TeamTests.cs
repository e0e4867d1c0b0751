/*
 * Exercises team formation, equipment, the storehouse, strengthening and the king screen by
 * clicking, then checks rules of CharAttrib, SupporterAttrib and Inventory by direct calls. Most
 * screen tests begin with Camp. Camp saves a game with the main lesson and any listed lessons
 * marked done and starts it again. A screen whose lesson is not listed therefore opens in its
 * tutorial, and one that is listed opens in free play. Tests that check persistence start again on
 * the same directory and read through Inv, which is evaluated on each use. The last five tests
 * call model methods directly and check return codes and limits.
 */
using System.Linq;
using UnityEngine;
using Xunit;
using L = Inventory.TutorLesson;

// Team formation, equipment, storehouse, king screen and their offline tutorials, through the player.
public class TeamTests
{
	/// <summary>
	/// Evaluated on every access, so after a restart assertions see the new run's inventory rather
	/// than the previous one.
	/// </summary>
	static Inventory Inv => Inventory.mainInstance;

	// A saved game whose MAIN tutorial (and the given lessons) are done, started again to the camp.
	static string Camp(params L[] done)
	{
		string dir = Play.NewSaveDir();
		Play.ToCamp(dir);
		// GUI_MAIN is always appended, so even Camp() with no arguments skips the main tutorial.
		// saveGame writes the flags before the second start loads them.
		foreach (L l in done.Append(L.GUI_MAIN)) Inv.tutorFlags[(int)l] = true;
		Inv.saveGame();
		Play.ToCamp(dir);
		return dir;
	}

	// Waits out a tip, then taps anywhere.
	static void Tap()
	{
		// 31 frames pass before each tap.
		EngineHost.Frames(31);
		Play.Click("tutorTips", "drawTool");
	}

	static string Tip(int n) => TextResLang.get(GameConfig.TextResGroupEnum.GuiTutor, n);
	static string PopupText(int n) => TextResLang.get(GameConfig.TextResGroupEnum.Popup, n);
	/// <summary>
	/// A null slot maps to 0, so a character with five empty slots compares equal to new int[5].
	/// </summary>
	static int[] Equipped(InvItemData[] equipment) => equipment.Select(e => e == null ? 0 : e.itemInfo.itemId).ToArray();

	[Fact]
	public void BuZhengTutorialLeadsThroughTeamAndEquipmentAndEndsWithTheGift()
	{
		string dir = Camp();
		Play.Click("menu", "btnBuZheng");
		// Because BU_ZHENG is not marked done, opening team formation enters its tutorial.
		Assert.True(GUITutorStateHandler.Instance.isTutorWithFlag(GUITutorStateHandler.TutorFlag.BU_ZHENG));
		Assert.Contains(Tip(45), Play.Texts);
		Tap();
		Play.Click("buZhengHeadIcon", "btnHeadIcon1");
		Tap();
		Play.Click("buZhengHeadIcon", "btnHeadIcon2");
		Play.Click("buZhengRadB", "btnChangeChar");
		Play.Click("zhuangBeiScrollList", "btnEquip");
		Assert.IsType<GUIBuZhengStateHandler>(Play.State);
		Assert.DoesNotContain(TextResLang.get(GameConfig.TextResGroupEnum.Attribute, 70), Play.Texts); // "no supporter"
		Tap();
		Play.Click("buZhengRadEquip", "radWuQi");
		Play.Click("zhuangBeiScrollList", "btnEquip");
		foreach (string slot in new[] { "radTouKui", "radKuiJia", "radTuiJia" })
		{
			Play.Click("zhuangBeiEquipType", slot);
			Play.Click("zhuangBeiScrollList", "btnEquip");
		}
		Play.Click("menu", "btnBuZheng");
		// Five taps pass the remaining tips before the gift popup 156 appears. At that point the
		// formation still holds only "1".
		for (int i = 0; i < 5; i++) Tap();
		Assert.Contains(PopupText(156), Play.Texts);
		Assert.Equal(new[] { "1" }, Inv.battleCharUniqueIds);
		Play.Click("popup", "btnOK");

		Assert.False(GUITutorStateHandler.Instance.inTutorMode());
		Assert.IsType<GUIBuZhengStateHandler>(Play.State);
		Play.ToCamp(dir);
		Assert.True(Inv.tutorFlags[(int)L.GUI_BU_ZHENG]);
		Assert.Contains(Inv.charAttribArray, c => c.charInfo.charInfoId == 1032);
		// Compared in order: after the tutorial the bag holds exactly these five item ids.
		Assert.Equal(new[] { 4001, 4003, 4004, 4005, 4018 }, Inv.invItemDataArray.Select(d => d.itemInfo.itemId));
		Assert.Empty(EngineHost.Exceptions);
	}

	[Fact]
	public void TeamFormationTakesAMemberAndAutoEquipsIt()
	{
		string dir = Camp(L.GUI_BU_ZHENG);
		// The lesson is already marked done, so the gift is granted directly to get member 1032
		// and the items.
		OfflineManager.Instance.getTutorGift(GUITutorStateHandler.TutorFlag.BU_ZHENG);
		Play.Click("menu", "btnBuZheng");
		Play.Click("buZhengHeadIcon", "btnHeadIcon2");
		Play.Click("buZhengRadB", "btnChangeChar");
		CharAttrib guan = Inv.charAttribArray.Single(c => c.charInfo.charInfoId == 1032);
		Play.Click("zhuangBeiScrollList", "btnEquip");
		// The chosen member takes the second formation slot, after "1".
		Assert.Equal(new[] { "1", guan.charUniqueId }, Inv.battleCharUniqueIds);
		Assert.IsType<GUIBuZhengStateHandler>(Play.State);
		string name = TextResLang.get(GameConfig.TextResGroupEnum.Char, guan.charInfo.charUniqueNameId);
		Assert.Equal(2, Play.Texts.Count(t => t == name)); // card front and back
		Play.Click("buZhengA", "btnAutoEquip");
		// Auto equip fills slots 1 to 4 and leaves the weapon slot (index 0) empty.
		Assert.Equal(new[] { 0, 4003, 4004, 4005, 4018 }, Equipped(guan.equipment));

		EngineHost.Quit();
		Play.ToCamp(dir);
		// Looked up again by unique id, because the earlier object belongs to the previous run.
		guan = Inv.getCharAttrib(guan.charUniqueId);
		Assert.Equal(guan.charUniqueId, Inv.battleCharUniqueIds[1]);
		Assert.Equal(new[] { 0, 4003, 4004, 4005, 4018 }, Equipped(guan.equipment));
	}

	[Fact]
	public void EquipmentScreenEquipsSortsShowsCardsSetsItemsAndSupporters()
	{
		string dir = Camp(L.GUI_BU_ZHENG);
		// These extra items and supporter 2002 give the screen more than one choice for each slot.
		foreach (int id in new[] { 4027, 4001, 4003, 4010, 4030 }) OfflineManager.Instance.addItemCharSupporter("item", id, 0, 1);
		OfflineManager.Instance.addItemCharSupporter("supporter", 2002, 0, 1);
		CharAttrib lead = Inv.charAttribArray[0];
		Play.Click("menu", "btnBuZheng");
		Play.Click("buZhengRadEquip", "radWuQi");
		string[] weapons = { TextResLang.get(GameConfig.TextResGroupEnum.Item, 8), TextResLang.get(GameConfig.TextResGroupEnum.Item, 1) };
		Play.Click("zhuangBeiEquiped", "btnSort");
		Play.Click("popupSort", "btnRareAsc");
		// Skip(1) drops the equipped weapon's name, which is shown first. After the ascending rare
		// sort, the list must then show item name 1 before item name 8.
		Assert.Equal(weapons.Reverse(), Play.Texts.Where(weapons.Contains).Skip(1)); // equipped 4001, then the list
		// Index 1 picks the second row, which puts 4027 into the weapon slot.
		Play.Click("zhuangBeiScrollList", "btnEquip", 1);
		Assert.Equal(4027, lead.equipment[0].itemInfo.itemId);
		Play.Click("zhuangBeiScrollList", "btnIcon");
		Assert.True(Play.Overlay("PopupCard"));
		Play.Click("popupCard", "card");
		Assert.False(Play.Overlay("PopupCard"));
		Play.Click("zhuangBeiEquipType", "radTouKui");
		Play.Click("zhuangBeiScrollList", "btnEquip");
		Play.Click("zhuangBeiEquiped", "btnUnequip");
		Play.Click("zhuangBeiEquipType", "radWuQi");
		Play.Click("zhuangBeiEquiped", "btnUnequip");
		// After the helmet and the weapon are unequipped, the lead wears nothing in any of the
		// five slots.
		Assert.Equal(new int[5], Equipped(lead.equipment));

		Play.Click("menu", "btnBuZheng");
		Play.Click("buZhengRadB", "btnItem2");
		Play.Click("zhuangBeiScrollList", "btnEquip");
		// btnItem2 fills only the middle of the three battle item slots.
		Assert.Equal(new[] { 0, 4010, 0 }, Inv.battleItemIds);
		Play.Click("zhuangBeiA", "btnBack");
		Play.Click("buZhengHeadIcon", "btnHeadIcon4");
		Play.Click("buZhengRadEquipSupporter", "radSupporterWuQi");
		Play.Click("zhuangBeiScrollList", "btnEquip");
		// Supporter "1" has two slots, and the fan goes into the first.
		Assert.Equal(new[] { 4030, 0 }, Equipped(Inv.getSupporterAttrib("1").equipment));
		Play.Click("menu", "btnBuZheng");
		Play.Click("buZhengHeadIcon", "btnHeadIcon4");
		Play.Click("buZhengRadB", "btnChangeChar");
		Play.Click("zhuangBeiScrollList", "btnEquip");
		// Index 1 is the supporter added at 217, and it replaces "1" in the formation.
		string second = Inv.supporterAttribArray[1].charUniqueId;
		Assert.Equal(second, Inv.battleSupporterUniqueId);
		Assert.Equal(new[] { 0, 0 }, Equipped(Inv.getSupporterAttrib("1").equipment)); // the one leaving is stripped

		EngineHost.Quit();
		Play.ToCamp(dir);
		Assert.Equal(second, Inv.battleSupporterUniqueId);
		Assert.Equal(new[] { 0, 4010, 0 }, Inv.battleItemIds);
		// Read through the array after the restart, so these are the saved slots and not the
		// earlier object.
		Assert.Equal(new int[5], Equipped(Inv.charAttribArray[0].equipment));
		Assert.Empty(EngineHost.Exceptions);
	}

	[Fact]
	public void StorehouseListsTheBagAndLeadsToStrengthening()
	{
		Camp(L.GUI_BU_ZHENG);
		Play.Click("menu", "btnCangKu");
		Assert.IsType<GUICangKuStateHandler>(Play.State);
		foreach (InvItemData d in Inv.invItemDataArray)
			Assert.Contains(TextResLang.get(GameConfig.TextResGroupEnum.Item, d.itemInfo.itemNameId), Play.Texts);
		Play.Click("cangKuScrollList", "btnQiangHua");
		Assert.IsType<GUIQiangFaStateHandler>(Play.State);
	}

	[Fact]
	public void StrengtheningRaisesTheWornWeaponWithTwoMaterialsAndIsSaved()
	{
		string dir = Camp(L.GUI_BU_ZHENG);
		foreach (int id in new[] { 4003, 4004 }) OfflineManager.Instance.addItemCharSupporter("item", id, 0, 1);
		// Cash and team attack are captured before strengthening so the changes can be checked
		// later.
		int cash = Inv.cash, atk, def, atkAfter;
		Inv.calcTeamTotalAtkDef(out atk, out def);
		Play.Click("menu", "btnQiangFa");
		Play.Click("qiangFaLeftPanelMenu", "btnWuQi");
		Play.Click("cangKuScrollList", "btnQiangHua", 0);
		Play.Click("qiangFaShengJi", "btnUpLevel");
		Assert.Contains(PopupText(165), Play.Texts); // no material ticked
		Play.Click("popup", "btnOK");
		Play.Click("qiangFaShengJi", "btnChooseCard");
		// Two materials are ticked. Popup 165 shows that upgrading with none ticked is refused.
		Play.Click("jiSiScrollList", "chkBox", 0);
		Play.Click("jiSiScrollList", "chkBox", 1);
		Play.Click("jiSiA", "btnConfirm");
		Play.Click("qiangFaShengJi", "btnUpLevel");
		Assert.Contains(string.Format(PopupText(51), TextResLang.get(GameConfig.TextResGroupEnum.Attribute, 7), 200), Play.Texts);

		EngineHost.Quit();
		Play.ToCamp(dir);
		InvItemData weapon = Inv.invItemDataArray.Single(d => d.itemInfo.itemId == 4001);
		// After the upgrade the weapon is at level 1 with 100 exp, and 200 cash was spent.
		Assert.Equal((1, 100, cash - 200), (weapon.modLevel, weapon.modExp, Inv.cash));
		// Both materials are used up by the upgrade.
		Assert.DoesNotContain(Inv.invItemDataArray, d => d.itemInfo.itemId == 4003 || d.itemInfo.itemId == 4004);
		Inv.calcTeamTotalAtkDef(out atkAfter, out def);
		Assert.Equal(atk + 2, atkAfter); // the weapon's 20 raised 10%
	}

	[Fact]
	public void StrengtheningIsRefusedWithoutAnItemAndWhenCashOrGoldFallShort()
	{
		Camp(L.GUI_BU_ZHENG);
		OfflineManager.Instance.addItemCharSupporter("item", 4003, 0, 1);
		Play.Click("menu", "btnQiangFa");
		Play.Click("qiangFaShengJi", "btnChooseCard");
		// Choosing materials before an item is picked opens popup 164.
		Assert.Contains(PopupText(164), Play.Texts);
		Play.Click("popup", "btnOK");
		Play.Click("qiangFaLeftPanelMenu", "btnWuQi");
		Play.Click("cangKuScrollList", "btnQiangHua", 0);
		Play.Click("qiangFaShengJi", "btnChooseCard");
		Play.Click("jiSiScrollList", "chkBox", 0);
		Play.Click("jiSiA", "btnConfirm");
		(Inv.cash, Inv.goldcoin) = (99, 0);
		Play.Click("qiangFaShengJi", "btnUpLevel");
		Assert.Contains("[popUpSellCash]", Player.Run("screen"));
		Play.Click("popUpSell", "btnClose");
		Inv.cash = 100;
		// With cash raised to 100, the high option is chosen, and zero gold opens the gold
		// shortfall popup.
		Play.Click("qiangFaShengJi", "radHighCuiLian");
		Play.Click("qiangFaShengJi", "btnUpLevel");
		Assert.Contains("[popUpSellGoldcoin]", Player.Run("screen"));
		// Neither refusal raised the weapon's level or used up material 4003.
		Assert.Equal(0, Inv.invItemDataArray.Single(d => d.itemInfo.itemId == 4001).modLevel);
		Assert.Contains(Inv.invItemDataArray, d => d.itemInfo.itemId == 4003);
	}

	[Fact]
	public void KingTutorialShowsSalaryAndRankThenEndsOnBack()
	{
		string dir = Camp();
		int cash = Inv.cash;
		Play.Click("charInfo", "btnKingDetail");
		Assert.Contains(Tip(4), Play.Texts);
		Play.Click("kingDetail", "btnGainSalary");
		Play.Click("popup", "btnOK");
		Assert.Contains(Tip(5), Play.Texts);
		Play.Click("kingDetail", "btnUpRank");
		EngineHost.Frames(31);
		Play.Click("kingA", "btnBack");
		Assert.IsType<GUIMainStateHandler>(Play.State);
		Assert.False(GUITutorStateHandler.Instance.inTutorMode());

		Play.ToCamp(dir);
		Assert.True(Inv.tutorFlags[(int)L.GUI_KING]);
		// The tutorial took one salary, the first table entry, and that salary was saved.
		Assert.Equal(cash + Inventory.salaryTable[0], Inv.cash);
	}

	[Fact]
	public void KingTakesSalaryOncePerPeriodAndRanksUpWithFame()
	{
		string dir = Camp(L.GUI_KING);
		int cash = Inv.cash;
		Play.Click("charInfo", "btnKingDetail");
		Play.Click("kingDetail", "btnGainSalary");
		Assert.Contains(string.Format(PopupText(35), Inventory.salaryTable[0]), Play.Texts);
		Play.Click("popup", "btnOK");
		Play.Click("kingDetail", "btnGainSalary");
		// A second take in the same period shows popup 36 and adds no cash.
		Assert.Contains(PopupText(36), Play.Texts);
		Assert.Equal(cash + Inventory.salaryTable[0], Inv.cash);
		EngineHost.Frames(31);
		Play.Click("kingDetail", "btnUpRank");
		// Without enough fame, rank-up shows popup 41 and rank stays at 0.
		Assert.Contains(PopupText(41), Play.Texts);
		Assert.Equal(0, Inv.rank);
		EngineHost.Frames(31);
		Inv.fame = 200;
		Play.Click("kingDetail", "btnUpRank");
		Assert.Equal(1, Inv.rank);

		Play.ToCamp(dir);
		// Fame of 50 after the reload means the rank-up spent 150 of the 200. The same subtraction
		// appears at 443.
		Assert.Equal((cash + Inventory.salaryTable[0], 1, 1, 50), (Inv.cash, Inv.SalaryTaken, Inv.rank, Inv.fame));
	}

	[Fact]
	public void EquipRulesSlotBySubclassMinLevelAndReplace()
	{
		Play.ToCamp(Play.NewSaveDir());
		InvItemData Item(int id) => InvItemData.createItemData(Inv.invItemInfoRes.getItemInfo(id), 1);
		CharAttrib c = CharAttrib.createCharAttrib(Inv.charInfoRes.getCharInfo(1001), 0);
		InvItemData sword = Item(4001), spear = Item(4027), helmet = Item(4003), fan = Item(4030);
		InvItemData replaced;
		// A non-negative result is the slot used. A result of -1 is a refusal for a wrong slot, a
		// wrong item kind or too low a level. A result of -2 means the slot is taken and replacing
		// was not asked for.
		Assert.Equal(0, c.equipItem(sword, -1, out replaced));
		Assert.Equal(1, c.equipItem(helmet, -1, out replaced));
		Assert.Equal(-1, c.equipItem(helmet, 0, out replaced));
		Assert.Equal(-1, c.equipItem(fan, -1, out replaced));
		Assert.Equal(-2, c.equipItem(spear, -1, out replaced));
		Assert.Same(sword, c.equipment[0]);
		// With the replace flag set, the spear takes slot 0 and the sword comes back through
		// replaced.
		Assert.Equal(0, c.equipItem(spear, -1, out replaced, true));
		Assert.Same(sword, replaced);
		Assert.True(c.unequipItem(helmet) && !c.isItemEquiped(helmet));
		InvItemData hat = Item(4003);
		hat.minLevel = 2;
		// minLevel 2 is above the new character's level, so the hat is refused until level is set
		// to 2.
		Assert.Equal(-1, c.equipItem(hat, -1, out replaced));
		c.level = 2;
		Assert.Equal(1, c.equipItem(hat, -1, out replaced));
		SupporterAttrib s = SupporterAttrib.createSupporterAttrib(Inv.supporterInfoRes.getSupporterInfo(2001), 0);
		// A supporter refuses the sword but takes the fan, in slot 0.
		Assert.Equal(-1, s.equipItem(sword, -1, out replaced));
		Assert.Equal(0, s.equipItem(fan, -1, out replaced));
	}

	[Fact]
	public void GainExpRaisesLevelsUpToTheLastLevel()
	{
		Play.ToCamp(Play.NewSaveDir());
		CharAttrib c = CharAttrib.createCharAttrib(Inv.charInfoRes.getCharInfo(1001), 0);
		// Exp one short of expTable[1] gives no level-up, so the call returns false.
		Assert.False(c.gainExp(CharAttrib.expTable[1] - 1));
		// The added 1 completes level 1's need and expTable[2] completes level 2's, which leaves 5
		// exp at level 3.
		Assert.True(c.gainExp(1 + CharAttrib.expTable[2] + 5));
		Assert.Equal((3, 5), (c.level, c.exp));
		c.gainExp(10000000);
		// A huge gain stops at the last table level, with exp held at 999999.
		Assert.Equal((CharAttrib.expTable.Length - 1, 999999), (c.level, c.exp));
	}

	[Fact]
	public void SalaryIsTakenThreeTimesAPeriodApartThenRefusedUntilTomorrow()
	{
		Play.ToCamp(Play.NewSaveDir());
		int cash = Inv.cash;
		// A result of 1 means the salary can be taken. A result of -1 means it was already taken
		// in this period.
		Assert.Equal(1, Inv.canTakeSalary());
		Assert.True(Inv.takeSalary());
		Assert.Equal(-1, Inv.canTakeSalary());
		Assert.False(Inv.takeSalary());
		Assert.Equal(cash + Inv.SalaryCash, Inv.cash);
		for (int i = 0; i < 2; i++)
		{
			// Passing -1 makes the next period available at once, so the loop takes two more
			// salaries.
			Inv.syncSalaryAvailableTime(-1);
			Assert.True(Inv.takeSalary());
		}
		// After the third take the result is -2, and cash has grown by exactly three salaries.
		Assert.Equal(-2, Inv.canTakeSalary());
		Assert.Equal(cash + 3 * Inv.SalaryCash, Inv.cash);
	}

	[Fact]
	public void RankUpNeedsTheRankFameAndStopsAtTheLastRank()
	{
		Play.ToCamp(Play.NewSaveDir());
		Inv.fame = Inventory.fameTable[0] - 1;
		// A result of -1 means fame is below the next rank's need. Adding 11 leaves 10 fame after
		// rank 1 costs fameTable[0].
		Assert.Equal(-1, Inv.canLevelUpRank());
		Assert.False(Inv.levelUpRank());
		Inv.fame += 11;
		Assert.True(Inv.levelUpRank());
		Assert.Equal((1, 10), (Inv.rank, Inv.fame));
		Inv.rank = Inventory.fameTable.Length - 1;
		Inv.fame = 999999;
		// At the last rank the result is -2, even with ample fame.
		Assert.Equal(-2, Inv.canLevelUpRank());
	}
}
