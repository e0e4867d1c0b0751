/*
 * Drives the king profile screen, which has two pages. The detail page shows the player's level,
 * currencies, energy timers, rank, fame and salary. The battle page shows star counts of
 * characters and supporters, team totals and versus statistics. init looks up the three component
 * groups once and hides online-only widgets when GameConfig.OnlineMode is false. enterState
 * recalculates the cached star counts and team totals that onDummyDrawComponent reads on every GUI
 * pass, and subscribes to the rank-up and salary events. onButtonPressed switches pages, goes
 * back, and runs salary and rank-up actions either as server commands or directly on the
 * inventory, with upRankResult and takeSalaryResult building the resulting popups; leaveState
 * removes the event handlers that enterState added.
 */
using System;
using UnityEngine;

public class GUIKingStateHandler : GUIStateHandler {
   /// <summary>
   /// Selects which of the two pages is shown. It is set only in init and by the radio buttons, so
   /// re-entering the screen reopens the last page chosen.
   /// </summary>
   public enum Mode {
      KING_DETAIL,
      VERSUS_DETAIL
   }
   
   /// <summary>
   /// These groups are cached in init and reused by enterState and onButtonPressed to toggle
   /// visibility. kingA holds the help button and the battle-detail radio button.
   /// </summary>
   private GUIMain.GUIComponentGroup _kingAGroup;
   private GUIMain.GUIComponentGroup _kingDetailGroup;
   private GUIMain.GUIComponentGroup _battleDetailGroup;
      
   /// <summary>
   /// Counts of owned characters per quality value, with the quality used as the index. calcStarNum
   /// fills it, and AStar1 to AStar5 display it.
   /// </summary>
   private int[] _charStarNum;
   /// <summary>
   /// Counts of owned supporters per quality value, filled by calcStarNum and displayed by BStar1
   /// to BStar5.
   /// </summary>
   private int[] _supporterStarNum;
   
   /// <summary>
   /// Team totals are taken from the inventory on each enterState, so they reflect the team at
   /// entry rather than later changes made while the screen is open.
   /// </summary>
   private int _totalAtk;
   private int _totalDef;
   private int _totalPower;
   
   private Mode _selectedMode;
   
   /// <summary>
   /// The state to return to on btnBack. It is null when the screen was entered without an
   /// EnterFromGUIStateParam, and in that case back goes to GUIMainStateHandler.
   /// </summary>
   private GUIStateHandler _fromStateHandler;
   
   /// <summary>
   /// Runs before enterState. The arrays and default mode set here are what enterState and the
   /// drawing code rely on.
   /// </summary>
   public override void init() {
      _kingDetailGroup = GUIMain.Instance.getGUIComponentGroup("kingDetail");
      _kingAGroup = GUIMain.Instance.getGUIComponentGroup("kingA");
      _battleDetailGroup = GUIMain.Instance.getGUIComponentGroup("kingBattleDetail");

      GUIMain.GUIComponentGroup cg;
      GUIMain.GUIComponent gc;
      
      // The help button is hidden by default and shown only for the PAY_360 pay method, which is
      // the only case where pressing it opens a page.
      cg = GUIMain.Instance.getGUIComponentGroup("kingA");
      gc = GUIMain.Instance.getGUIComponent(cg, "btnHelp");
      gc._visible = false;
      if (GameConfig.androidPayMethod == ItemMallManager.AndroidPayMethod.PAY_360) {
         gc._visible = true;
      }

      // Offline there is no versus play, so its energy readouts, the battle-detail radio button
      // and the right background panel are hidden. The left panel is widened to 908 to fill the
      // freed space.
      if (!GameConfig.OnlineMode) {
         GUIMain.Instance.getGUIComponent(_kingDetailGroup, "vsText1")._visible = false;
         GUIMain.Instance.getGUIComponent(_kingDetailGroup, "vsText2")._visible = false;
         GUIMain.Instance.getGUIComponent(_kingDetailGroup, "versusEnergy")._visible = false;
         GUIMain.Instance.getGUIComponent(_kingDetailGroup, "nextGenVersusEnergyTime")._visible = false;
         GUIMain.Instance.getGUIComponent(_kingDetailGroup, "fullVersusEnergyTime")._visible = false;
         
         GUIMain.Instance.getGUIComponent(_kingAGroup, "radBattleDetail")._visible = false;
         
         GUIMain.Instance.getGUIComponent(_kingDetailGroup, "bgCenterRight")._visible = false;
         GUIMain.Instance.getGUIComponent(_kingDetailGroup, "bgCenterLeft")._rect.width = 908;
      }
      
      
      // Five slots per array, so calcStarNum needs every quality value to lie in 0..4.
      _charStarNum = new int[5];
      _supporterStarNum = new int[5];
      _selectedMode = Mode.KING_DETAIL;
   }
   
   /// <summary>
   /// Pairs with the subscription in enterState, so a later enter does not add a second copy of
   /// each handler.
   /// </summary>
   public override void leaveState() {
      setGameConnectionEventHandler(false);
   }

   /// <summary>
   /// Adds or removes upRankResult and takeSalaryResult on the shared GameConnectionEvent. It does
   /// nothing offline or when that instance is null, and in that case server replies do not reach
   /// this screen.
   /// </summary>
   private void setGameConnectionEventHandler(bool flag) {
      if (!GameConfig.OnlineMode) return;
      if (GameConnectionEvent.Instance == null) {return;}
      
      if (flag) {
         GameConnectionEvent.Instance.upRankEvent += upRankResult;
         GameConnectionEvent.Instance.takeSalaryEvent += takeSalaryResult;
      } else {
         GameConnectionEvent.Instance.upRankEvent -= upRankResult;
         GameConnectionEvent.Instance.takeSalaryEvent -= takeSalaryResult;
      }
   }
   
   public override void enterState(EnterStateParam param) {
      // When offline, with tutorial flag 14 unset and no tutorial enabled, entering this screen
      // starts the KING tutorial.
      if (!GameConfig.OnlineMode && Inventory.mainInstance.tutorFlags[14] == false && GUITutorStateHandler.Instance.enableTutor() == false) {
         GUITutorStateHandler.Instance.startTutorWithFlag(GUITutorStateHandler.TutorFlag.KING);
      }
      
      // Reset on each entry so that an origin from an earlier visit is not reused.
      _fromStateHandler = null;
      if (param != null && (param is EnterFromGUIStateParam)) {
         _fromStateHandler = (param as EnterFromGUIStateParam)._stateHandler;
      }
      
      setGameConnectionEventHandler(true);
      
      // Recomputes the values that onDummyDrawComponent reads every frame. Before the first
      // enterState the totals are still zero.
      calcStarNum();
      
      Inventory.mainInstance.calcTeamTotalAtkDef(out _totalAtk, out _totalDef);
      Inventory.mainInstance.calcTeamTotalPower(out _totalPower);
      
      // Restores the last page. VERSUS_DETAIL can only be reached through radBattleDetail, which
      // is hidden offline.
      _kingDetailGroup._visible = _selectedMode == Mode.KING_DETAIL;
      _battleDetailGroup._visible = _selectedMode == Mode.VERSUS_DETAIL;
   }
   
   public override string getName() {
      return "King";
   }

   /// <summary>
   /// Handled names other than the two radio buttons return true. The radio buttons change the page
   /// and then reach the final return false.
   /// </summary>
   public override bool onButtonPressed(GUIMain.GUIComponentGroup componentGroup, int listItemIndex, GUIMain.GUIComponent component) {
      string componentName = component._name;
      
      if (componentName == "radKingDetail") {
         _kingDetailGroup._visible = true;
         _battleDetailGroup._visible = false;
         _selectedMode = Mode.KING_DETAIL;
      } else if (componentName == "radBattleDetail") {
         _kingDetailGroup._visible = false;
         _battleDetailGroup._visible = true;
         _selectedMode = Mode.VERSUS_DETAIL;
      } else if (componentName == "btnBack") {
         // Returns to the recorded origin if there is one. Otherwise it attaches
         // GUIMainStateHandler to this GameObject and switches to it, and nothing happens if
         // attaching yields null.
         if (_fromStateHandler != null) {
            GUIMainEventHandler.Instance.updateState(_fromStateHandler, null);
         } else {
            GUIStateHandler stateHandler = GUIStateHandler.attachComponentTo<GUIMainStateHandler>(base.gameObject);
            if (stateHandler != null) {
               GUIMainEventHandler.Instance.updateState(stateHandler, null);
            }
         }
         return true;
      } else if (componentName == "btnHelp") {
         // Opens an external page only for PAY_360. On other pay methods the press is consumed
         // with no effect.
         if (GameConfig.androidPayMethod == ItemMallManager.AndroidPayMethod.PAY_360) {
            Application.OpenURL("http://bbs.360safe.com/thread-1655758-1-2.html");
            return true;
         } else {
            return true;
         }
      } else if (componentName == "btnGainSalary") {
         // canTakeSalary returns -1 when no rank pays a salary, -2 when all salaries are taken,
         // and 1 when taking is allowed. Any other value gets neither a popup nor an action.
         int canTakeSalaryResult = Inventory.mainInstance.canTakeSalary();
         
         if (canTakeSalaryResult == -1) {  //no rank to take salary
            PopupInfo popupInfo = PopupInfo.Create(null, "takeSalary", TextResLang.get(GameConfig.TextResGroupEnum.Popup, 36), PopupType.AUTO_CANCEL, PopupButtonType.NONE, PopupButtonType.NONE);
            GUIPopupStateHandler.Instance.addPopup(popupInfo);
         } else if (canTakeSalaryResult == -2) { //already take all salaries
            PopupInfo popupInfo = PopupInfo.Create(null, "takeSalary", TextResLang.get(GameConfig.TextResGroupEnum.Popup, 37), PopupType.AUTO_CANCEL, PopupButtonType.NONE, PopupButtonType.NONE);
            GUIPopupStateHandler.Instance.addPopup(popupInfo);
         }
         
         if (canTakeSalaryResult == 1) {
            // Online, the server reply arrives through takeSalaryEvent, which calls
            // takeSalaryResult. Offline, the inventory is changed directly, the success popup
            // appears only when takeSalary returns true, and the game is saved either way.
            if (GameConfig.OnlineMode) {
               //submit
               GameTakeSalaryCmd gcmd = new GameTakeSalaryCmd();
               GameConnectionEvent.Instance.excuteCmd(gcmd);
            } else {
               if (Inventory.mainInstance.takeSalary()) {
                  takeSalaryResult(true);
               }
               Inventory.mainInstance.saveGame();
            }
         }
         
         return true;
      } else if (componentName == "btnUpRank") {
         // canLevelUpRank returns -1 at max rank, -2 when fame is not enough, and 1 when rank-up
         // is allowed.
         int canLevelUpRankResult = Inventory.mainInstance.canLevelUpRank();

         if (canLevelUpRankResult == -1) { //already max rank
            PopupInfo popupInfo = PopupInfo.Create(null, "upRank", TextResLang.get(GameConfig.TextResGroupEnum.Popup, 41), PopupType.AUTO_CANCEL, PopupButtonType.NONE, PopupButtonType.NONE);
            GUIPopupStateHandler.Instance.addPopup(popupInfo);
         } else if (canLevelUpRankResult == -2) { //fame not enough
            PopupInfo popupInfo = PopupInfo.Create(null, "upRank", TextResLang.get(GameConfig.TextResGroupEnum.Popup, 42), PopupType.AUTO_CANCEL, PopupButtonType.NONE, PopupButtonType.NONE);
            GUIPopupStateHandler.Instance.addPopup(popupInfo);
         }
         
         if (canLevelUpRankResult == 1) {
            // Uses the same online and offline split as the salary button. Online, it waits for
            // upRankEvent. Offline, it calls levelUpRank and saves whether or not that succeeded.
            if (GameConfig.OnlineMode) {
               //submit
               GameUpRankCmd gcmd = new GameUpRankCmd();
               GameConnectionEvent.Instance.excuteCmd(gcmd);
            } else {
               bool levelUpRankResult = Inventory.mainInstance.levelUpRank();
               if (levelUpRankResult == true) {
                  upRankResult(true);
               }
               Inventory.mainInstance.saveGame();
            }
         }
            
         return true;
      }
      
      return false;
   }
   
   /// <summary>
   /// Draws text into placeholder components, chosen by group and component name. It returns true
   /// when it drew something, and false for unknown names or when Inventory.mainInstance is null.
   /// </summary>
   public override bool onDummyDrawComponent(GUIMain.GUIComponentGroup componentGroup, int listItemIndex, GUIMain.GUIComponent component) {
      string groupName = componentGroup._groupName;
      string componentName = component._name;
      Rect rect = component._rect;
      
      Inventory inventory = Inventory.mainInstance;
      if (inventory == null) {
         return false;
      }
      
      if (groupName == "kingDetail") {
         if (componentName == "nickname") {
            GUI.Label(rect, inventory.playerName, GUIMain._middleLeftLabel);
            return true;
         } else if (componentName == "level") {
            GUI.Label(rect, inventory.kingLevel.ToString(), GUIMain._middleLeftLabel);
            return true;
         } else if (componentName == "cash") {
            GUI.Label(rect, inventory.cash.ToString(), GUIMain._middleLeftLabel);
            return true;
         } else if (componentName == "kingdomName") {
            GUI.Label(rect, TextResLang.get(GameConfig.TextResGroupEnum.Kingdom, inventory.kingdomNameId), GUIMain._middleLeftLabel);
            return true;
         } else if (componentName == "exp") {
            // Shows current exp over the expTable entry at the king level, e.g. exp 120 at level 3
            // shows 120/expTable[3].
            GUI.Label(rect, inventory.exp.ToString() + "/" + CharAttrib.expTable[inventory.kingLevel].ToString(), GUIMain._middleLeftLabel);
            return true;
         } else if (componentName == "goldcoin") {
            GUI.Label(rect, inventory.goldcoin.ToString(), GUIMain._middleLeftLabel);
            return true;
         } else if (componentName == "battleEnergy") {
            GUI.Label(rect, inventory.battleEnergy.ToString() + "/" + inventory.BattleEnergyMax.ToString(), GUIMain._middleLeftLabel);
            return true;
         } else if (componentName == "nextGenBattleEnergyTime") {
            TimeSpan timeSpan = Inventory.mainInstance.nextAvailableGenBattleEnergyTime();
            // Only Hours, Minutes and Seconds are formatted, so a span of one day or more loses
            // its day part: 1 day 2 h 5 min shows as 02:05:00.
            string strTag = string.Format("{0:00}:{1:00}:{2:00}", timeSpan.Hours, timeSpan.Minutes, timeSpan.Seconds);
            GUI.Label(rect, strTag, GUIMain._middleCenterLabel);
            return true; 
         } else if (componentName == "fullBattleEnergyTime") {
            TimeSpan timeSpan = Inventory.mainInstance.fullBattleEnergyTime();
            string strTag = string.Format("{0:00}:{1:00}:{2:00}", timeSpan.Hours, timeSpan.Minutes, timeSpan.Seconds);
            GUI.Label(rect, strTag, GUIMain._middleCenterLabel);
            return true; 
         } else if (componentName == "versusEnergy") {
            GUI.Label(rect, inventory.versusEnergy.ToString() + "/" + inventory.VersusEnergyMax.ToString(), GUIMain._middleLeftLabel);
            return true;
         } else if (componentName == "nextGenVersusEnergyTime") {
            TimeSpan timeSpan = Inventory.mainInstance.nextAvailableGenVersusEnergyTime();
            string strTag = string.Format("{0:00}:{1:00}:{2:00}", timeSpan.Hours, timeSpan.Minutes, timeSpan.Seconds);
            GUI.Label(rect, strTag, GUIMain._middleCenterLabel);
            return true;
         } else if (componentName == "fullVersusEnergyTime") {
            TimeSpan timeSpan = Inventory.mainInstance.fullVersusEnergyTime();
            string strTag = string.Format("{0:00}:{1:00}:{2:00}", timeSpan.Hours, timeSpan.Minutes, timeSpan.Seconds);
            GUI.Label(rect, strTag, GUIMain._middleCenterLabel); 
            return true;
         } else if (componentName == "rank") {
            GUI.Label(rect, TextResLang.get(GameConfig.TextResGroupEnum.Rank, inventory.rank), GUIMain._middleLeftLabel);
            return true;
         } else if (componentName == "fame") {
            // Takes the fame target for the current rank from fameTable, and falls back to the
            // last entry once rank reaches the table length. With a 5-entry table, rank 2 uses
            // fameTable[2] and rank 5 uses fameTable[4].
            int curRankMaxFame = (inventory.rank < Inventory.fameTable.Length) ? Inventory.fameTable[inventory.rank] : Inventory.fameTable[inventory.rank - 1];
            GUI.Label(rect, inventory.fame.ToString() + "/" + curRankMaxFame.ToString(), GUIMain._middleLeftLabel);
            return true;
         } else if (componentName == "addAtk") {
            // Entry 0 of the modifier array is shown as the attack bonus and entry 1 as the
            // defence bonus. A null array means the rank gives no bonus, which is shown as 0.
            UnitAttribModifierInfo[] addAttackAndDefenceInfo = Inventory.kingAttribModifierAtRank(inventory.rank);
            if (addAttackAndDefenceInfo != null) {
               GUI.Label(rect, addAttackAndDefenceInfo[0].modifierValue.ToString(), GUIMain._middleLeftLabel);
            } else {
               GUI.Label(rect, "0", GUIMain._middleLeftLabel);
            }
            return true;
         } else if (componentName == "addDef") {
            UnitAttribModifierInfo[] addAttackAndDefenceInfo = Inventory.kingAttribModifierAtRank(inventory.rank);
            if (addAttackAndDefenceInfo != null) {
               GUI.Label(rect, addAttackAndDefenceInfo[1].modifierValue.ToString(), GUIMain._middleLeftLabel);
            } else {
               GUI.Label(rect, "0", GUIMain._middleLeftLabel);
            }
            return true;
         } else if (componentName == "reqFame") {
            int curRankMaxFame = (inventory.rank < Inventory.fameTable.Length) ? Inventory.fameTable[inventory.rank] : Inventory.fameTable[inventory.rank - 1];
            // Shows the fame still needed, using the same target as the fame label. The value
            // reaches zero or below once fame meets or passes that target.
            GUI.Label(rect, (curRankMaxFame - inventory.fame).ToString(), GUIMain._middleLeftLabel);
            return true;
         } else if (componentName == "salary") {
            TimeSpan timeSpan = inventory.nextSalaryAvailabelTime();
            // Shows the salary amount, how many salaries were taken out of a fixed 3, and then the
            // countdown to the next one.
            string strTag = string.Format("{0} ({1}/{2}) {3:00}:{4:00}:{5:00}", inventory.SalaryCash, inventory.salaryTaken, 3, timeSpan.Hours, timeSpan.Minutes, timeSpan.Seconds);
            GUI.Label(rect, strTag, GUIMain._middleLeftLabel);
            return true;
         }
      } else if (groupName == "kingBattleDetail") {
         // AStarN shows _charStarNum[N-1] and BStarN shows _supporterStarNum[N-1], as counted by
         // calcStarNum in enterState.
         if (componentName == "AStar1") {
            GUI.Label(rect, _charStarNum[0].ToString(), GUIMain._middleCenterLabel);
            return true;
         } else if (componentName == "AStar2") {
            GUI.Label(rect, _charStarNum[1].ToString(), GUIMain._middleCenterLabel);
            return true;
         } else if (componentName == "AStar3") {
            GUI.Label(rect, _charStarNum[2].ToString(), GUIMain._middleCenterLabel);
            return true;
         } else if (componentName == "AStar4") {
            GUI.Label(rect, _charStarNum[3].ToString(), GUIMain._middleCenterLabel);
            return true;
         } else if (componentName == "AStar5") {
            GUI.Label(rect, _charStarNum[4].ToString(), GUIMain._middleCenterLabel);
            return true;
         } else if (componentName == "BStar1") {
            GUI.Label(rect, _supporterStarNum[0].ToString(), GUIMain._middleCenterLabel);
            return true;
         } else if (componentName == "BStar2") {
            GUI.Label(rect, _supporterStarNum[1].ToString(), GUIMain._middleCenterLabel);
            return true;
         } else if (componentName == "BStar3") {
            GUI.Label(rect, _supporterStarNum[2].ToString(), GUIMain._middleCenterLabel);
            return true;
         } else if (componentName == "BStar4") {
            GUI.Label(rect, _supporterStarNum[3].ToString(), GUIMain._middleCenterLabel);
            return true;
         } else if (componentName == "BStar5") {
            GUI.Label(rect, _supporterStarNum[4].ToString(), GUIMain._middleCenterLabel);
            return true;
         } else if (componentName == "totalZhanLi") {
            GUI.Label(rect, inventory.totalZhanLi.ToString(), GUIMain._middleLeftLabel);
            return true;
         } else if (componentName == "totalAtk") {
            GUI.Label(rect, _totalAtk.ToString(), GUIMain._middleLeftLabel);
            return true;
         } else if (componentName == "totalDef") {
            GUI.Label(rect, _totalDef.ToString(), GUIMain._middleLeftLabel);
            return true;
         } else if (componentName == "versusAtkCount") {
            GUI.Label(rect, inventory.totalVersusCount.ToString(), GUIMain._middleLeftLabel);
            return true;
         } else if (componentName == "versusDefenseCount") {
            GUI.Label(rect, inventory.totalVersusByCount.ToString(), GUIMain._middleLeftLabel);
            return true;
         } else if (componentName == "versusWinRatio") {
            // The win ratio is an integer percentage truncated toward zero: 7 wins of 9 gives
            // 700/9 = 77. With zero battles it shows 0 and skips the division.
            GUI.Label(rect, inventory.totalVersusCount > 0 ? (inventory.totalVersusWinCount * 100 / inventory.totalVersusCount).ToString() : "0", GUIMain._middleLeftLabel);
            return true;
         } else if (componentName == "versusWinRatio2") {
            // Computed the same way for the battles counted by versusDefenseCount.
            GUI.Label(rect, inventory.totalVersusByCount > 0 ? (inventory.totalVersusByWinCount * 100 / inventory.totalVersusByCount).ToString() : "0", GUIMain._middleLeftLabel);
            return true;
         } else if (componentName == "versusTotalGainCash") {
            GUI.Label(rect, inventory.totalVersusWinCash.ToString(), GUIMain._middleLeftLabel);
            return true;
         } else if (componentName == "versusTotalLoseCash") {
            GUI.Label(rect, inventory.totalVersusByLoseCash.ToString(), GUIMain._middleLeftLabel);
            return true;
         } else if (componentName == "versusTotalGainFame") {
            GUI.Label(rect, inventory.totalVersusWinFame.ToString(), GUIMain._middleLeftLabel);
            return true;
         } else if (componentName == "versusTotalLoseFame") {
            GUI.Label(rect, inventory.totalVersusByLoseFame.ToString(), GUIMain._middleLeftLabel);
            return true;
         }
      }

      return false;
   }
   
   /// <summary>
   /// Clears both counts and then counts each character and supporter by its quality, which is used
   /// directly as the array index. A quality outside 0..4 would throw IndexOutOfRangeException.
   /// </summary>
   private void calcStarNum() {
      for (int i = 0; i < _charStarNum.Length; i++) {
         _charStarNum[i] = 0;
      }
      for (int i = 0; i < _supporterStarNum.Length; i++) {
         _supporterStarNum[i] = 0;
      }
      
      foreach (CharAttrib charAttrib in Inventory.mainInstance.charAttribArray) {
         _charStarNum[charAttrib.quality]++;
      }
      
      foreach (SupporterAttrib supporterAttrib in Inventory.mainInstance.supporterAttribArray) {
         _supporterStarNum[supporterAttrib.quality]++;
      }
   }
   
   /// <summary>
   /// Builds the rank-up popup: the new rank name and its salary, then the attack and defence
   /// bonuses before and after. When the previous rank has no modifiers, the old values are shown
   /// as 0. A false result shows nothing.
   /// </summary>
   void upRankResult(bool result) {
      if (result) {
         string content = string.Format(TextResLang.get(GameConfig.TextResGroupEnum.Popup, 38), TextResLang.get(GameConfig.TextResGroupEnum.Rank, Inventory.mainInstance.rank), Inventory.salaryTable[Inventory.mainInstance.rank]);
         content += "\n";
         
         UnitAttribModifierInfo[] prevAttackAndDefense = Inventory.kingAttribModifierAtRank(Inventory.mainInstance.rank - 1);
         UnitAttribModifierInfo[] curAttackAndDefense = Inventory.kingAttribModifierAtRank(Inventory.mainInstance.rank);
         if (prevAttackAndDefense == null) {
            content += string.Format(TextResLang.get(GameConfig.TextResGroupEnum.Popup, 39), 0, curAttackAndDefense[0].modifierValue);
            content += "\n";
            prevAttackAndDefense = Inventory.kingAttribModifierAtRank(Inventory.mainInstance.rank);
            content += string.Format(TextResLang.get(GameConfig.TextResGroupEnum.Popup, 40), 0, curAttackAndDefense[1].modifierValue);
         } else {
            content += string.Format(TextResLang.get(GameConfig.TextResGroupEnum.Popup, 39), prevAttackAndDefense[0].modifierValue, curAttackAndDefense[0].modifierValue);
            content += "\n";
            content += string.Format(TextResLang.get(GameConfig.TextResGroupEnum.Popup, 40), prevAttackAndDefense[1].modifierValue, curAttackAndDefense[1].modifierValue);
         }
         
         PopupInfo popupInfo = PopupInfo.Create(null, "upRank", content, PopupType.MANUAL_CANCEL, PopupButtonType.OK, PopupButtonType.NONE);
         GUIPopupStateHandler.Instance.addPopup(popupInfo);
      }
   }
   
   /// <summary>
   /// On success, shows the salary amount for the current rank with an OK button. On failure, it
   /// reuses the auto-closing popup text 36 that the -1 case of canTakeSalary also shows.
   /// </summary>
   void takeSalaryResult(bool result) {
      PopupInfo popupInfo;
      if (result) {
         string content = string.Format(TextResLang.get(GameConfig.TextResGroupEnum.Popup, 35), Inventory.salaryTable[Inventory.mainInstance.rank]);
         popupInfo = PopupInfo.Create(null, "takeSalary", content, PopupType.MANUAL_CANCEL, PopupButtonType.OK, PopupButtonType.NONE);
      } else {
         popupInfo = PopupInfo.Create(null, "takeSalary", TextResLang.get(GameConfig.TextResGroupEnum.Popup, 36), PopupType.AUTO_CANCEL, PopupButtonType.NONE, PopupButtonType.NONE);
      }
      GUIPopupStateHandler.Instance.addPopup(popupInfo);
   }
}
