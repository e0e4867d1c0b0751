/*
 * Runs the screen where the player picks a chapter and stage and starts a battle, either offline
 * or through a server start-stage command. init caches the GUI groups and selects chapter 0 of the
 * regular, normal-mode list. enterState subscribes to start-stage results and can jump to the
 * latest progressed stage or the last started one. The GUI callbacks below then rebuild or read
 * the shared _displayStageInfo and _selectedStageInfo, which are filled by selectChapter from the
 * current _stageType and _hardMode. startStage leads to startStageResult, which pays, saves and
 * loads the battle level when offline.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class GUIZhengTaoStateHandler : GUIStateHandler , PopupHandler {

	// View constants
	private const int INSTANCE_BASE_CHAPTER = 11;
	/// <summary>
	/// Horizontal shear factor for the sloped list backgrounds; each pixel below the component's
	/// top edge shifts the drawing about 0.2 px left.
	/// </summary>
	private const float _stageBgSlope = -0.2011f;
	/// <summary>
	/// Indexed by _hardMode to tint stage backgrounds: white in normal mode (0) and orange in hard
	/// mode (1), so _hardMode must stay 0 or 1.
	/// </summary>
	private static Color[] _stageSetBgColor = new Color[]{ Color.white, new Color(1.0f,0.78f,0.46f) };
	
	// Data refrernece
	private GUIMain.GUIComponentGroup _chapterGroup;
	/// <summary>
	/// Shared template item of the chapter list; its two textures are swapped per item in
	/// onDummyDrawComponent before that item is drawn.
	/// </summary>
	private GUIMain.GUIComponent _chapterGroupListItem;
	private GUIMain.GUIComponentGroup _stageGroup;
	private GUIMain.GUIComponent _btnStageType;
	private GUIMain.GUIComponent _btnHardMode;
	private GUIMain.GUIComponent _nextStageGroupComponent;
	private GUIMain.GUIComponentGroup _charCashGold;
	private GUIMain.GUIComponentGroup _charInfo;
	
	// Data scructures
	private StageInfoRes _stageInfoRes;
	/// <summary>
	/// Stages of the selected chapter and mode, in stageInfoArray order; its indices are the stage
	/// list's item indices.
	/// </summary>
	private List<StageInfo> _displayStageInfo;
	/// <summary>
	/// False lists regular chapters, true lists instance chapters.
	/// </summary>
	private bool _stageType;
	private int  _hardMode;
	/// <summary>
	/// Chapter name id of the selection, i.e. _selectedChapterIndex plus INSTANCE_BASE_CHAPTER for
	/// instance chapters.
	/// </summary>
	private int _selectedChapterNameId;
	private int _selectedChapterIndex;
	/// <summary>
	/// Null until a chapter with stages is selected; the right-hand info panel draws only when it
	/// is set.
	/// </summary>
	private StageInfo _selectedStageInfo;
	
	// Char Handler
	private GUICharIconHandler _charIconHandler;

	// Cache
	private int _totalPower;
	private bool _requirementPass;
	/// <summary>
	/// Static so it outlives this handler; startStage sets it and the "PreStage" entry parameter
	/// reselects it.
	/// </summary>
	private static StageInfo _prePlayedStage = null;
	
	// For chars
	private int _selectedCardIndex;
	
	/// <summary>
	/// Needs the "zhengTaoB" buttons found here before the last call, which writes their _selected
	/// flags.
	/// </summary>
	public override void init()
	{
		_displayStageInfo = new List<StageInfo>();
		_charIconHandler = GUIStateHandler.attachComponentTo<GUICharIconHandler>(this.gameObject);
		
		_charCashGold = GUIMain.Instance.getGUIComponentGroup("charCashGold");
		
		_chapterGroup = GUIMain.Instance.getGUIComponentGroup("zhengTaoHScroll");
		_chapterGroupListItem = GUIMain.Instance.getGUIComponent(_chapterGroup, "btnStageCategory");
		_stageGroup = GUIMain.Instance.getGUIComponentGroup("zhengTaoVScroll");
		
		GUIMain.GUIComponentGroup componentGroup = GUIMain.Instance.getGUIComponentGroup("zhengTaoB");
		if(componentGroup != null)
		{
			_nextStageGroupComponent = GUIMain.Instance.getGUIComponent(componentGroup, "btnNextStageGroup");
			_btnStageType = GUIMain.Instance.getGUIComponent(componentGroup, "btnStageType");
			_btnHardMode = GUIMain.Instance.getGUIComponent(componentGroup, "btnHardMode");
		}
		_stageInfoRes = Inventory.mainInstance.stageInfoRes;
		
		// Builds the chapter list for regular, normal-mode chapters and fills the stage list with
		// chapter 0.
		selectStageTypeHardMode(false, 0);
	}
	
	public override string getName()
	{
		return "ZhengTao";
	}
	
	/// <summary>
	/// Adds or removes startStageResult on the connection's start-stage event; enterState and
	/// leaveState pair the calls so the handler is registered at most once. Removal works with a
	/// fresh delegate because delegate equality compares target and method.
	/// </summary>
	private void setGameConnectionEventHandler(bool flag)
	{
		if(!GameConfig.OnlineMode) return;
		if(GameConnectionEvent.Instance==null) return;
		
		if(flag)
		{
			GameConnectionEvent.Instance.startStageEvent += new GameConnectionEvent.OnStartStageDelegate(startStageResult);
		}
		else
		{
			GameConnectionEvent.Instance.startStageEvent -= new GameConnectionEvent.OnStartStageDelegate(startStageResult);
		}
	}
	
	/// <summary>
	/// The string parameter picks the initial selection: "progressStage" jumps to the latest played
	/// regular stage, "PreStage" to the stage last started; otherwise the previous selection stays.
	/// </summary>
	public override void enterState(EnterStateParam param)
	{
		_charCashGold._visible = false;
		_charInfo = GUIMain.Instance.getGUIComponentGroup("charInfo");
		if(!GameConfig.OnlineMode){
			// Offline, the character info group moves to the top edge.
			_charInfo._groupRect.y = 0.0f;
		}
		_charIconHandler.enterState(param);
		
		setGameConnectionEventHandler(true);
		
		// -1 means no team card is highlighted.
		_selectedCardIndex=-1;
		
		// check param
		bool autoSelectProgressChapterStageFlag = false;
		bool preSelectForPreStage = false;
		if(param!=null && param is EnterStateStringParam)
		{
			autoSelectProgressChapterStageFlag = ((EnterStateStringParam)param)._stringParam=="progressStage";
			preSelectForPreStage = ((EnterStateStringParam)param)._stringParam=="PreStage";
		}

		if(autoSelectProgressChapterStageFlag){
			autoSelectProgressChapterStage();

		}else if(_prePlayedStage!=null && preSelectForPreStage)
		{
			// Chapter ids at or above the base belong to the instance list, so that list must be
			// shown before the chapter can be found.
			bool instanceFlag = _prePlayedStage.chapterNameId>=INSTANCE_BASE_CHAPTER;
			autoChapterSelect(instanceFlag, _prePlayedStage.hardMode, _prePlayedStage.chapterNameId);
			// False selects the stage itself rather than an unlocked follow-up stage.
			autoStageSelect(_prePlayedStage.stageId, false);
		}
				
		// Caches the team power once per entry.
		Inventory.mainInstance.calcTeamTotalPower(out _totalPower);
	}
	
	public override void leaveState()
	{
		setGameConnectionEventHandler(false);
	}
	
	/// <summary>
	/// Handles the two popups this screen opens; every popup id is reported as handled.
	/// </summary>
	public bool onPopupButtonPressed(string popupId, PopupButtonType buttonType)
	{
		if(popupId=="chargeEnergy")
		{
			if(buttonType==PopupButtonType.OK)
			{
				// We assume that this is only available in ZhengTaoState
				GUIStateHandler state = GUIStateHandler.attachComponentTo<GUIShangChengStateHandler>(this.gameObject);
				EnterStateStringParam param = new EnterStateStringParam();
				param._stringParam = popupId; // "chargeEnergy"
				GUIMainEventHandler.Instance.updateState(state, param);
			}
			return true;
		}else if(popupId=="invSizeFull"){
			if(buttonType==PopupButtonType.OK)
			{
				// The player confirmed starting although the bag is full.
				startStage(_selectedStageInfo);
			}
			return true;
		}

		return true;
	}
	
	/// <summary>
	/// Returns true for the handled screen-change and start buttons and false for the two mode
	/// toggles and anything else.
	/// </summary>
	public override bool onButtonPressed(GUIMain.GUIComponentGroup componentGroup, int listItemIndex, GUIMain.GUIComponent component)
	{
		string compName = component._name;
		
		// TOP-right : Buy Energy
		// NOTE! We assume that only ZhengTaoState has this option
		if(compName=="btnBingFu")
		{
			// We assume that this is only available in ZhengTaoState
			GUIStateHandler state = GUIStateHandler.attachComponentTo<GUIShangChengStateHandler>(this.gameObject);
			if(state!=null)
			{
				EnterStateStringParam param = new EnterStateStringParam();
				param._stringParam = "chargeEnergy";
				GUIMainEventHandler.Instance.updateState(state, param);
			}
			
			return true;
		// back button
		}else if(compName == "btnBack")
		{
			GUIStateHandler state = GUIStateHandler.attachComponentTo<GUIMainStateHandler>(this.gameObject);
			if(state!=null){
				GUIMainEventHandler.Instance.updateState(state, null);
			}

			return true;
		}else if(compName=="btnZhengTao"){
			if(_selectedStageInfo != null)
			{
				// Result codes as used here: above 0 may start; -1 offers the energy-charge popup;
				// -2 and other values show fixed error texts; -4 names the required stage from
				// reqStageId.
				int passResult = Inventory.mainInstance.isStageRequirementPass(_selectedStageInfo);
				if(passResult > 0){
						// A full bag asks for confirmation first; OK continues in
						// onPopupButtonPressed.
						if(Inventory.mainInstance.isInvBagSizeFull(1)==true){
							PopupInfo info = PopupInfo.Create(this, "invSizeFull", 
								TextResLang.get(GameConfig.TextResGroupEnum.Popup, 62) + "\n" + TextResLang.get(GameConfig.TextResGroupEnum.Popup, 63) , 
								PopupType.MANUAL_CANCEL, PopupButtonType.OK, PopupButtonType.CANCEL, 1.0f);
							GUIPopupStateHandler.Instance.addPopup(info);
						}else{
							startStage(_selectedStageInfo);
						}
					
				}else if(passResult == -1){
					PopupInfo info = PopupInfo.Create(this, "chargeEnergy", 
						TextResLang.get(GameConfig.TextResGroupEnum.Popup, 46), 
						PopupType.MANUAL_CANCEL, PopupButtonType.OK, PopupButtonType.CANCEL, 1.0f);
					GUIPopupStateHandler.Instance.addPopup(info);
				}else if(passResult == -2){
					PopupInfo info = PopupInfo.Create(null, "Error", 
						TextResLang.get(GameConfig.TextResGroupEnum.Popup, 8), 
						PopupType.MANUAL_CANCEL, PopupButtonType.OK, PopupButtonType.NONE, 1.0f);
					GUIPopupStateHandler.Instance.addPopup(info);
				}else if(passResult == -4){
					StageInfo requiredStageInfo = Inventory.mainInstance.stageInfoRes.getStage(_selectedStageInfo.reqStageId);
					int stageNameId = requiredStageInfo.stageNameId;
					string stageName = TextResLang.get(GameConfig.TextResGroupEnum.Stage, stageNameId);
					PopupInfo info = PopupInfo.Create(null, "Error", 
						string.Format(TextResLang.get(GameConfig.TextResGroupEnum.Popup, 9), stageName), 
						PopupType.MANUAL_CANCEL, PopupButtonType.OK, PopupButtonType.NONE, 1.0f);
					GUIPopupStateHandler.Instance.addPopup(info);
				}else{
					PopupInfo info = PopupInfo.Create(null, "Error", 
						TextResLang.get(GameConfig.TextResGroupEnum.Popup, 10), 
						PopupType.MANUAL_CANCEL, PopupButtonType.OK, PopupButtonType.NONE, 1.0f);
					GUIPopupStateHandler.Instance.addPopup(info);
				}
			}
			return true;
		}else if(compName=="btnStageType"){
			// The toggle's new _selected state is the stage type, so a selected toggle shows
			// instance chapters.
			selectStageType(component._selected);
		}else if(compName=="btnHardMode"){
			// Maps the toggle to hard mode 1 or normal mode 0, the two indices of
			// _stageSetBgColor.
			selectHardMode(component._selected?1:0);
		}
		
		return false;
	}
	
	/// <summary>
	/// Records the stage for a later "PreStage" return and makes this screen the default state
	/// before leaving it. Online, the guest fields are cleared and the flow goes either to the
	/// backing screen or straight to the server command, whose reply arrives in startStageResult;
	/// offline, startStageResult is called directly with record id 0.
	/// </summary>
	public void startStage(StageInfo stageInfo)
	{
		_prePlayedStage = stageInfo;
		GUIMainEventHandler.DefaultState("ZhengTao");
		Inventory.mainInstance.battleStageInfo = stageInfo;
		Inventory.mainInstance.battleEndLevelName = "Rfo_chi_camp";
		
		if(GameConfig.OnlineMode){
			Inventory.mainInstance.battleGuestPlayerId = string.Empty;
			Inventory.mainInstance.battleGuestPlayerIsAlly = 0;
			Inventory.mainInstance.battleGuestCharArray = null;
			
			if(GameConfig.EnableAllyBacking)
			{
				// go to showing-backing-test
				GUIStateHandler state = GUIStateHandler.attachComponentTo<GUIBackingStateHandler>(this.gameObject);
				GUIMainEventHandler.Instance.updateState(state, null);
			}else{
				GameStartStageCmd cmd = new GameStartStageCmd();
				cmd._stageInfoId = stageInfo.stageId;
				// Backing player id "0" is sent when no backing screen is shown.
				cmd._backingPlayerId = "0";
				GameConnectionEvent.Instance.excuteCmd(cmd);				
			}
		}else{
			startStageResult(true, stageInfo.stageId, 0);
		}
	}
	
	public override bool onListItemPressed(GUIMain.GUIComponentGroup componentGroup, int listItemIndex, GUIMain.GUIComponent component)
	{
		string groupName = componentGroup._groupName;
		string compName = component._name;
		// chapter(hscroll) list
		if(groupName=="zhengTaoHScroll")
		{
			if(compName=="btnStageCategory"){
				// The list item index is the chapter index within the current type and mode.
				selectChapter(_stageType, _hardMode, listItemIndex);
			}
		
		// stage(vscroll) list
		}else if(groupName=="zhengTaoVScroll"){
			// Out-of-range indices leave the selection unchanged.
			if(listItemIndex>=0 && listItemIndex<_displayStageInfo.Count){
				_selectedStageInfo = _displayStageInfo[listItemIndex];
			}
		}
		return false;
	}
	
	/// <summary>
	/// Draws custom parts of the chapter list, stage list and info panel; returning true means the
	/// component was drawn here, false leaves it to the default drawing.
	/// </summary>
	public override bool onDummyDrawComponent(GUIMain.GUIComponentGroup componentGroup, int listItemIndex, GUIMain.GUIComponent component)
	{
		string groupName = componentGroup._groupName;
		string compName = component._name;
		Rect rect = component._rect;
		// draw background of hscroll items
		if(groupName=="zhengTaoHScroll"){
			if(compName=="dummySetBg"){
				// The dummy holds two textures per chapter item: item i uses entries 2i and 2i+1,
				// so item 2 needs at least six entries. Items without textures keep the previous
				// item's pair.
				if(listItemIndex*2+1<component._texture2DList.Length)
				{
					_chapterGroupListItem._texture2DList[0] = component._texture2DList[listItemIndex*2];
					_chapterGroupListItem._texture2DList[1] = component._texture2DList[listItemIndex*2+1];
				}
				return true;
			}
		
		// draw background of vscroll items
		}else if(groupName=="zhengTaoVScroll"){
			if(listItemIndex>=0 && listItemIndex<_displayStageInfo.Count){
				// Component rects describe the first item, so each is offset by its item index;
				// with a delta Y of 60, item 3 moves down 180 px.
				rect.x += listItemIndex*componentGroup._listItemDetail._nextItemDeltaX;
				rect.y += listItemIndex*componentGroup._listItemDetail._nextItemDeltaY;
				
				// stage set selection
				if(compName=="select1" || compName=="select2"){
					if(_displayStageInfo[listItemIndex]==_selectedStageInfo){
						GUI.DrawTexture(rect, component._texture2DList[0]);
					}
					return true;
				// stage set bg
				}else if(compName=="stageSetBg"){
					Color oldColor = GUI.color;
					// Multiplies the current color with the mode tint and restores it after
					// drawing.
					GUI.color = oldColor * _stageSetBgColor[_hardMode];
					GUI.DrawTexture(rect, component._texture2DList[0]);
					GUI.color = oldColor;
					
				// stage set fg
				}else if(compName=="stageSetFg"){
					StageInfo stageInfo = _displayStageInfo[listItemIndex];
					// mapNameId is a 1-based texture index, hence the -1 below; id 3 draws entry
					// 2.
					if(component._texture2DList.Length >= stageInfo.mapNameId)
					{
						int passResult = Inventory.mainInstance.isStageRequirementPass(stageInfo);
						Color oldColor = GUI.color;
						// Stages that cannot be started yet are drawn gray.
						if(passResult <= 0){
							GUI.color = oldColor * Color.gray;
						}
						GUI.DrawTexture(rect, component._texture2DList[stageInfo.mapNameId-1]);
						GUI.color = oldColor;
					}
				// index
				}else if(compName=="index"){
					GUI.Label(rect, (listItemIndex+1).ToString());
					
				//name of stage
				}else if(compName=="name"){
					int stageNameId = _displayStageInfo[listItemIndex].stageNameId;
					string stageName = TextResLang.get(GameConfig.TextResGroupEnum.Stage, stageNameId);
					GUI.Label(rect, stageName);
				}else if(compName=="reqLevel"){
					GUI.Label(rect, _displayStageInfo[listItemIndex].reqKingLevel.ToString());
				}else if(compName=="reqEnergy"){
					GUI.Label(rect, _displayStageInfo[listItemIndex].payBattleEnergy.ToString());
				// name of previous stage
				}else if(compName=="reqStageId"){
					StageInfo stageInfo = _displayStageInfo[listItemIndex];
					// The requirement label appears only when the required stage has no win yet,
					// the stage is in an instance chapter, and the required stage lies in another
					// chapter; chapter texts use the chapter id plus 1.
					if(stageInfo.reqStageId!=0){
						StageProgress stageProgress = Inventory.mainInstance.getStageProcess(stageInfo.reqStageId);
						if(stageProgress==null || stageProgress.winCount <= 0){
							if(stageInfo.chapterNameId>=INSTANCE_BASE_CHAPTER && Inventory.mainInstance!=null){
								StageInfo requiredStageInfo = Inventory.mainInstance.stageInfoRes.getStage(stageInfo.reqStageId);
								StageInfo prevStageInfo = requiredStageInfo;
								if(requiredStageInfo!=null && stageInfo.chapterNameId!=prevStageInfo.chapterNameId){
									string requiredChapterAndStage = string.Format(TextResLang.get(GameConfig.TextResGroupEnum.Extra, 26),
										TextResLang.get(GameConfig.TextResGroupEnum.Chapter, prevStageInfo.chapterNameId+1),
										TextResLang.get(GameConfig.TextResGroupEnum.Stage, prevStageInfo.stageNameId));
									GUI.Label(rect, requiredChapterAndStage);
								}
							}
						}
					}
				}
				return true;
			}
		// draw representation of selected stage info (right info panel) items
		}else if(groupName=="zhengTaoA"){
			// With nothing selected, the info panel falls back to default drawing.
			if(_selectedStageInfo==null)
			{
				return false;
			}
			// draw go/no-go button "start challenge"
			if(compName=="btnZhengTao"){
				// check go/no-go
				int passResult = 1;
				if(_selectedStageInfo!=null){
					passResult = Inventory.mainInstance.isStageRequirementPass(_selectedStageInfo);
				}
				// Only result 1 gets the active look; other results draw the button grayed, and a
				// press still goes through onButtonPressed, which shows the reason.
				if(passResult==1){
					GUI.DrawTexture(rect, component._texture2DList[1]);
					Color oldColor = GUI.color;
					if(GameConfig.OnlineMode==false && GUITutorStateHandler.Instance.enableTutor())
					{
						// in tutor mode, not blink
					}else{
				        // Blinks with a 0.8 s period: white for the first 0.4 s, dimmed gray for
				        // the rest; at Time.time 1.5 the remainder is 0.7, so the button is gray.
				        GUI.color = (Time.time % 0.8f) <= 0.4f ? Color.white : Color.gray * 0.7f;
					}
					// The style from getGUIStyle is changed in place, so its backgrounds are set
					// on every draw before use.
					GUIStyle guiStyle = GUIMain.Instance.getGUIStyle();
					guiStyle.normal.background = component._texture2DList[0];
					guiStyle.active.background = component._texture2DList[2];
					if(GUI.Button(rect, string.Empty, guiStyle))
					{
						// Clicks go through GUIMain, which leads back to onButtonPressed.
						GUIMain.Instance.onButtonPressed(componentGroup, listItemIndex, component);
					}
					GUI.color = oldColor;
				}else{
					Color oldColor = GUI.color;
					GUI.color = Color.gray;
					GUIStyle guiStyle = GUIMain.Instance.getGUIStyle();
					guiStyle.normal.background = component._texture2DList[0];
					guiStyle.active.background = component._texture2DList[1];
					if(GUI.Button(rect, string.Empty, guiStyle))
					{
						GUIMain.Instance.onButtonPressed(componentGroup, listItemIndex, component);
					}
					GUI.color = oldColor;
				}
				return true;
			// energy bar
			}else if(compName=="zhengTaoBar"){
				// Width scales with the energy ratio: 30 of 60 energy on a 200 px bar draws 100
				// px.
				rect.width=GuiProgressBar.safeDiv(Inventory.mainInstance.battleEnergy, Inventory.mainInstance.BattleEnergyMax) * rect.width;
				GUI.DrawTexture(rect, component._texture2DList[0]);
				return true;
			}else if(compName=="zhengTaoBarNum"){
				GUI.Label(rect, Inventory.mainInstance.battleEnergy.ToString() + "/" + Inventory.mainInstance.BattleEnergyMax.ToString());
				return true;
			}else if(compName=="zhengTaoTime"){
				System.TimeSpan ts = Inventory.mainInstance.nextAvailableGenBattleEnergyTime();
				// Only hours, minutes and seconds of the span are shown, so whole days are not
				// displayed.
				string str = string.Format("{0:00}:{1:00}:{2:00}", ts.Hours, ts.Minutes, ts.Seconds);
				GUI.Label(rect, str, GUIMain._middleCenterLabel);
				return true;
			}else if(compName=="chapterName"){
				string chapterName;
				// The selected stage's chapter takes precedence over the selected chapter id.
				int id = _selectedChapterNameId;
				if(_selectedStageInfo != null){
					id = _selectedStageInfo.chapterNameId;
				}
				// All instance chapters share the chapter text at INSTANCE_BASE_CHAPTER; regular
				// chapter id n uses text n+1.
				if(id >= INSTANCE_BASE_CHAPTER){
					chapterName = TextResLang.get(GameConfig.TextResGroupEnum.Chapter, INSTANCE_BASE_CHAPTER);
				}else{

					chapterName = TextResLang.get(GameConfig.TextResGroupEnum.Chapter, id+1);
				}
				GUI.Label(rect, chapterName);
				
				return true;
			}else if(compName=="stageName"){
				int stageNameId = _selectedStageInfo.stageNameId;
				string stageName = TextResLang.get(GameConfig.TextResGroupEnum.Stage, stageNameId);
				GUI.Label(rect, stageName);
				return true;
			}else if(compName=="reqLevel"){
				GUI.Label(rect, _selectedStageInfo.reqKingLevel.ToString());
				return true;
			}else if(compName=="reqEnergy"){
				GUI.Label(rect, _selectedStageInfo.payBattleEnergy.ToString());
				return true;
			}else if(compName=="winConditions"){
				// draw winning conditions
				int yDelta = 28;
				Color oldColor = GUI.color;
				GUI.color=Color.white;
				string str = null;
				bool desc = false;
				if(_selectedStageInfo.timeLimit>0){
					// Splits the limit in seconds, e.g. 150 becomes minutes 2 and seconds 30.
					int seconds = _selectedStageInfo.timeLimit%60;
					int minutes = (_selectedStageInfo.timeLimit-seconds)/60;
					str = TextResLang.get(GameConfig.TextResGroupEnum.Extra, 10);
					GUI.Label(rect, string.Format(str, minutes, seconds), GUIMain._upperLeftLabel);
					// Each condition line moves the next one 28 px down.
					rect.y += yDelta;
					desc = true;
				}
				if(_selectedStageInfo.winKoCount>0){
					str = TextResLang.get(GameConfig.TextResGroupEnum.Extra, 11);
					GUI.Label(rect, str+_selectedStageInfo.winKoCount.ToString(), GUIMain._upperLeftLabel);
					rect.y += yDelta;
					desc = true;
				}
				str = TextResLang.get(GameConfig.TextResGroupEnum.Extra, 12);
				for(int i=0; i<_selectedStageInfo.winBossNameIds.Length; ++i){
					string bossName = TextResLang.get(GameConfig.TextResGroupEnum.Char, _selectedStageInfo.winBossNameIds[i]);
					GUI.Label(rect, str+bossName, GUIMain._upperLeftLabel);
					rect.y += yDelta;
					desc = true;
				}
				// no condition will be shown as "normal win
				if(!desc){
					str = TextResLang.get(GameConfig.TextResGroupEnum.Extra, 13);
					GUI.Label(rect, str, GUIMain._upperLeftLabel);
				}
				GUI.color = oldColor;
				return true;
			}else if(compName=="chapterUnavail"){
				// The note appears when the selected chapter has no stages.
				if(_stageGroup._listItemDetail._curItemCount==0){
					GUI.Label(rect, TextResLang.get(GameConfig.TextResGroupEnum.Popup, 70), GUIMain._middleCenterLabel);
				}
				return true;
			}else if(compName=="name"){
				// Four name slots, 80 px apart, one per team slot.
				for(int i=0;i<4;++i)
				{
					_charIconHandler.drawName(rect, i);
					rect.x += 80;
				}
				return true;
			}else if(compName=="totalPower"){
				GUI.Label(rect, Inventory.mainInstance.totalZhanLi.ToString());
				return true;
			}else if(compName=="headIcon1"){
				Rect iconRect = rect;
				for(int i=0;i<4;++i)
				{
					GUI.DrawTexture(iconRect, component._texture2DList[0]);
					// drawHeadIcon reads component._rect, so its x is moved to the current slot
					// for the call and restored afterward.
					component._rect.x = iconRect.x;
					_charIconHandler.drawHeadIcon(component, i);
					component._rect.x = rect.x;
					
					if(_selectedCardIndex==i)
					{
						GUI.DrawTexture(iconRect, component._texture2DList[1]);
					}
					// A click on a slot highlights it and opens its card popup.
					if(GUIMain.Instance.drawDummyButton(iconRect))
					{
						_selectedCardIndex=i;
						GUIPopupCardStateHandler.Instance.display(_charIconHandler.getCharCardInfoList(i), false);
					}
					iconRect.x += 80;
				}
				return true;
			}else if(compName=="stageListBg" || compName=="chapterListBg"){
				// draw a slope background
				Matrix4x4 oldMat = GUI.matrix;
				Matrix4x4 scaleMat = Matrix4x4.identity;
				// Shears x by the slope times y, and the offset cancels it at the component's top
				// edge: a point 100 px lower moves about 20 px left.
				scaleMat[0,1]=_stageBgSlope;
				scaleMat[0,3]=-_stageBgSlope*component._rect.y;
				GUI.matrix = oldMat * scaleMat;
				GUI.DrawTexture(rect, component._texture2DList[1]);
				GUI.matrix = oldMat;
				return true;
			}
		}
		return false;
	}
	
	/// <summary>
	/// Sets both list type and mode, updates both toggles, rebuilds the chapter count and selects
	/// chapter 0.
	/// </summary>
	private void selectStageTypeHardMode(bool stageType, int hardMode)
	{
		_stageType = stageType;
		_hardMode = hardMode;
		
		_btnStageType._selected = stageType;
		_btnHardMode._selected = hardMode>0;
		
		int numChapters = countChapters(_stageType, _hardMode);
		if(!_stageType)
		{// this is a workaround
			++numChapters;
		}
		// countChapters returns the highest chapter id, so +1 turns it into a count; regular ids 0
		// to 4 give 4, the regular-list increment makes 5, and 6 items are shown unless the
		// maximum is smaller.
		_chapterGroup._listItemDetail._curItemCount=Mathf.Min(numChapters+1, _chapterGroup._listItemDetail._maxDisplayItemCount);
		GUIMain.Instance.resetScrollPos(_chapterGroup);
		selectChapter(_stageType, _hardMode, 0);
	}
	
	/// <summary>
	/// Same as selectStageTypeHardMode but keeps the current mode.
	/// </summary>
	private void selectStageType(bool stageType)
	{
		_stageType = stageType;
		_btnStageType._selected = stageType;
		
		int numChapters = countChapters(_stageType, _hardMode);
		if(!_stageType)
		{// this is a workaround
			++numChapters;
		}
		_chapterGroup._listItemDetail._curItemCount=Mathf.Min(numChapters+1, _chapterGroup._listItemDetail._maxDisplayItemCount);
		GUIMain.Instance.resetScrollPos(_chapterGroup);
		selectChapter(_stageType, _hardMode, 0);
	}
	
	/// <summary>
	/// Switches mode while keeping the chapter index when it still exists and reselecting the stage
	/// with the same name id, i.e. the same stage in the other mode.
	/// </summary>
	private void selectHardMode(int hardMode)
	{
		int oldStageNameId = _selectedStageInfo!=null ? _selectedStageInfo.stageNameId : -1;
		int oldChapter = _selectedStageInfo!=null ? _selectedStageInfo.chapterNameId : -1;
		_hardMode = hardMode;
		_btnHardMode._selected = hardMode>0;
		
		int numChapters = countChapters(_stageType, _hardMode);
		if(!_stageType)
		{// this is a workaround
			++numChapters;
		}
		_chapterGroup._listItemDetail._curItemCount=Mathf.Min(numChapters+1, _chapterGroup._listItemDetail._maxDisplayItemCount);
		// Saved before selectChapter, which resets the stage scroll.
		float scrollX = _stageGroup._listItemDetail._scrolledX;
		float scrollY = _stageGroup._listItemDetail._scrolledY;
		selectChapter(_stageType, _hardMode, (_selectedChapterIndex<=numChapters)?_selectedChapterIndex:0);
		
		if(oldStageNameId>=0)
		{
			// select same stage when hardmode get changed
			Debug.Log("start select stage");
			for(int i=0;i<_displayStageInfo.Count;++i)
			{
				if(_displayStageInfo[i].stageNameId==oldStageNameId)
				{
					// The item index goes in the upper 16 bits of the selection index.
					_stageGroup._selectedComponentIndex=i<<16;
					_selectedStageInfo=_displayStageInfo[i];
					// The scroll is restored only when the chapter did not change.
					if(oldChapter==_selectedChapterNameId)
					{
						GUIMain.Instance.onScroll(_stageGroup, scrollX, scrollY);
						Debug.Log("preserve scoll");
					}
					break;
				}
			}
		}
	}
	
	/// <summary>
	/// Returns the highest chapter id of the chosen list type, instance ids counted from
	/// INSTANCE_BASE_CHAPTER, or -1 when none match. The mode filter reads the _hardMode field,
	/// which callers set before calling.
	/// </summary>
	private int countChapters(bool stageType, int hardMode)
	{
		int maxChapterNameId = -1;
		foreach(StageInfo stageInfo in _stageInfoRes.stageInfoArray)
		{
			if(stageInfo==null) continue;
			if(stageInfo.hardMode != _hardMode) continue;
			if(!stageType && stageInfo.chapterNameId < INSTANCE_BASE_CHAPTER)
			{
				maxChapterNameId = Mathf.Max(maxChapterNameId, stageInfo.chapterNameId);
			}else if(stageType && stageInfo.chapterNameId >= INSTANCE_BASE_CHAPTER)
			{
				maxChapterNameId = Mathf.Max(maxChapterNameId, stageInfo.chapterNameId-INSTANCE_BASE_CHAPTER);
			}
		}
		return maxChapterNameId;
	}
	
	/// <summary>
	/// Rebuilds _displayStageInfo for one chapter and selects its first stage; for an empty chapter
	/// _selectedStageInfo keeps its previous value.
	/// </summary>
	private void selectChapter(bool stageType, int hardMode, int chapterIndex)
	{
		GUIMain.Instance.resetScrollPos(_stageGroup);
		_displayStageInfo.Clear();
		_selectedChapterNameId = (stageType?INSTANCE_BASE_CHAPTER:0)+chapterIndex;
		_selectedChapterIndex = chapterIndex;
		// The chapter index goes in the upper 16 bits with 1 in the low bits, so chapter 3 is
		// stored as 196609.
		_chapterGroup._selectedComponentIndex = (chapterIndex<<16)+1;
		foreach(StageInfo stageInfo in _stageInfoRes.stageInfoArray)
		{
			if(stageInfo==null){
				continue;
			}
			if(stageInfo.hardMode == _hardMode && stageInfo.chapterNameId == _selectedChapterNameId){
				_displayStageInfo.Add(stageInfo);
			}
		}
		if(_displayStageInfo.Count>0){
			_selectedStageInfo = _displayStageInfo[0];
		}
		
		_stageGroup._listItemDetail._curItemCount = _displayStageInfo.Count;
	}
	
	/// <summary>
	/// Called directly offline or through the start-stage event online. A false result does
	/// nothing; online, only the waiting popup is shown here. Offline it pays the stage cost,
	/// saves, and loads the level and its battle wave, directly or through the loading page.
	/// </summary>
	void startStageResult(bool result, int stageInfoId, long stageRecordId)
	{
		if(result){
			StageInfo stageInfo = _stageInfoRes.getStage(stageInfoId);
			// Stops when the stage id is not found in the stage data.
			if(!stageInfo){
				return;
			}
			PopupInfo info = PopupInfo.Create(this, "zhengTao", 
				TextResLang.get(GameConfig.TextResGroupEnum.Popup, 11), 
				PopupType.MANUAL_CANCEL, PopupButtonType.NONE, PopupButtonType.NONE, 1.0f);
			GUIPopupStateHandler.Instance.addPopup(info);
			if(GameConfig.OnlineMode==false)
			{
			Inventory.mainInstance.payStageRequirement(stageInfo);
			Inventory.mainInstance.saveGame();
		
			GUIMainEventHandler.DefaultState("ZhengTao");

			Inventory.mainInstance.battleStageInfo = stageInfo;
			Inventory.mainInstance.battleEndLevelName = "Rfo_chi_camp";
			Inventory.mainInstance.battleStageRecordId = stageRecordId;
			if(GameConfig.EnableLoadingScene==false)
			{
				// The level loads first and the wave is added on top of it.
				Application.LoadLevel(stageInfo.levelName);
				Application.LoadLevelAdditive(stageInfo.battleWaveName);
				
			}else
			{
				GUILoadindPageEventHandler.helpLoadZhengTaoLevelWithStory(stageInfo.levelName, stageInfo.battleWaveName, stageInfo.stageNameId);
			}
			}
		}
	}
	
	/// <summary>
	/// Scans progress entries from the end and picks the first played stage of a regular chapter in
	/// the given mode, selecting its chapter and then it or its unlocked successor.
	/// </summary>
	private void autoSelectProgressChapterStage(int hardMode=0)
	{
		for(int i=Inventory.mainInstance.stageProgressArray.Count-1; i>=0; --i){
			StageProgress stageProgress = Inventory.mainInstance.stageProgressArray[i];
			if(stageProgress.playCount<=0){
				continue;
			}
			StageInfo stageInfo = _stageInfoRes.getStage(stageProgress.stageId);
			if(stageInfo==null){
				continue;
			}
			if(stageInfo.chapterNameId >= INSTANCE_BASE_CHAPTER){
				continue;
			}
			if(stageInfo.hardMode!=hardMode){
				continue;
			}
			autoChapterSelect(false, stageInfo.hardMode, stageInfo.chapterNameId);
			autoStageSelect(stageInfo.stageId, true);
			
			break;
		}
	}
	
	/// <summary>
	/// Shows the chapter's list type and mode, selects the chapter and scrolls the chapter list so
	/// it is visible without passing the end.
	/// </summary>
	private void autoChapterSelect(bool stageType, int hardMode, int chapterNameId)
	{
		selectStageTypeHardMode(stageType, hardMode);
		int chapterIndex = stageType?(chapterNameId-INSTANCE_BASE_CHAPTER):chapterNameId;
		selectChapter(stageType, hardMode, chapterIndex);
		float maxScrollX = _chapterGroup._listItemDetail._curItemCount * _chapterGroup._listItemDetail._nextItemDeltaX
						   - _chapterGroup._groupRect.width; 
		// Scroll stops at the list end: 8 items at 100 px in a 500 px wide group allow at most
		// 300, so chapter 5 (500) scrolls to -300.
		float scrollX = -Mathf.Min(maxScrollX, chapterIndex*_chapterGroup._listItemDetail._nextItemDeltaX);
		GUIMain.Instance.onScroll(_chapterGroup, scrollX, 0);
	}
	
	/// <summary>
	/// Finds the stage in the current list; when enabled, scanning continues, and the first entry
	/// requiring that stage becomes the selection if its requirements pass. The selected row is
	/// then scrolled into view.
	/// </summary>
	public void autoStageSelect(int stageInfoId, bool enableSelectNextStage=true)
	{
		int index = -1;
		for(int i=0; i<_displayStageInfo.Count; ++i){
			if(_displayStageInfo[i].stageId==stageInfoId){
				index = i;
				// Without follow-up selection the scan ends at the stage itself.
				if(!enableSelectNextStage) break;
			}else if(_displayStageInfo[i].reqStageId==stageInfoId){
				if(Inventory.mainInstance.isStageRequirementPass(_displayStageInfo[i])>0)
				{
					index= i;
				}
				// The scan ends at the first entry requiring the given stage, whether or not it
				// was selected.
				break;
			}
		}
		
		if(index!=-1){
			_stageGroup._selectedComponentIndex = index<<16;
			_selectedStageInfo = _displayStageInfo[index];
			
			float maxScrollY = _stageGroup._listItemDetail._curItemCount * _stageGroup._listItemDetail._nextItemDeltaY
							   - _stageGroup._groupRect.height; 
			// Scroll is clamped as for chapters: 10 rows of 60 px in a 300 px group allow 300, so
			// index 4 scrolls to -240.
			float scrollY = -Mathf.Min(maxScrollY, index*_stageGroup._listItemDetail._nextItemDeltaY);
			// Rows also step sideways, so X follows Y in proportion: scrollY -240 with deltas 60
			// and 10 gives scrollX -40.
			float scrollX = (scrollY/_stageGroup._listItemDetail._nextItemDeltaY)*_stageGroup._listItemDetail._nextItemDeltaX;
			GUIMain.Instance.onScroll(_stageGroup, scrollX, scrollY);
		}
	}
	
	public int getSelectedStageId()
	{
		// 0 means no stage is selected.
		return _selectedStageInfo!=null ? _selectedStageInfo.stageId : 0;
	}
}
