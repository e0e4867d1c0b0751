/*
 * Drives the tutorials as one instance that runs nested tutorial screens on its own GameObject. In
 * online mode Update picks the next unfinished lesson each frame, depending on the current screen.
 * In offline mode it starts the lesson set through startTutorWithFlag, attaching it once.
 * startTutorMode checks each lesson's inventory preconditions, attaches the lesson's state
 * handler, records the current flag and freezes every GUI group except "Tutor". finishedTutorMode
 * marks the lesson done in Inventory.tutorFlags and sends it to the server or saves locally.
 * endTutorMode then clears the flag, leaves the nested state and unfreezes the GUI.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class GUITutorStateHandler : GUIStateHandler
{
	/// <summary>
	/// Flags convert to Inventory.TutorLesson through tutorFlagToTutorLesson, not by casting their
	/// numeric values.
	/// </summary>
	public enum TutorFlag
	{
		NONE	 	= 0,
		MAIN		= 16,
		KING		= 17,
		BU_ZHENG	= 18,
		BUY_ITEMMALL= 19,
		UP_LEVEL	= 20,
		UP_QUALITY	= 21,
		TAO_FA		= 22,
	}
	
	private static GUITutorStateHandler _instance;
	
	/// <summary>
	/// NONE means no lesson is running; inTutorMode and the selection in Update both read this.
	/// </summary>
	private GUITutorStateHandler.TutorFlag _curTutorFlag = GUITutorStateHandler.TutorFlag.NONE;
	/// <summary>
	/// While set, Update does nothing; only a successful start clears it, so a failed precondition
	/// check stops any further lesson from starting automatically.
	/// </summary>
	private bool _failTutor = false;
	
	/// <summary>
	/// Offline, tutorials stay off until startTutorWithFlag turns them on.
	/// </summary>
	private bool _enableTutor = GameConfig.OnlineMode;
	
	/// <summary>
	/// Makes offlineUpdate attach a lesson screen only once for each startTutorWithFlag call.
	/// </summary>
	private bool _firstTime = true;
	
	private void Awake()
	{
		// A second instance removes its whole GameObject, so the first one stays registered.
		if(_instance != null)
		{
			Destroy(this.gameObject);
			return;
		}
		
		_instance = this;
	}
	
	private void OnDestroy()
	{
		// Only the registered instance clears the reference, so destroying a duplicate does not
		// unset it.
		if(_instance == this)
		{
			_instance = null;
		}
	}
	
	public static GUITutorStateHandler Instance
	{
		get
		{
			return _instance;
		}
	}
	
	private void Update()
	{
		// Selection pauses while tutorials are off, no screen is active, or any popup is open.
		if(_failTutor || !_enableTutor || GUIMainEventHandler.Instance == null || GUIMainEventHandler.Instance.CurStateHandler == null
			|| GUIPopupStateHandler.Instance != null && GUIPopupStateHandler.Instance.hasPopup())
		{
			return;
		}
		if(!GameConfig.OnlineMode)
		{
			offlineUpdate();
			return;
		}
		else
		{
			if(!this.inTutorMode())
			{
				GUIStateHandler curStateHandler = GUIMainEventHandler.Instance.CurStateHandler;
				
				// Priority order: MAIN only on the main screen, KING only on the king screen, then
				// BU_ZHENG, BUY_ITEMMALL, UP_LEVEL and TAO_FA on any screen; UP_QUALITY is never
				// chosen here.
				if(_curTutorFlag != GUITutorStateHandler.TutorFlag.MAIN && !this.isTutorFinished(GUITutorStateHandler.TutorFlag.MAIN) 
					&& curStateHandler is GUIMainStateHandler)
				{
					this.startTutorMode(GUITutorStateHandler.TutorFlag.MAIN);
				}
				else if(_curTutorFlag != GUITutorStateHandler.TutorFlag.KING && !this.isTutorFinished(GUITutorStateHandler.TutorFlag.KING) 
						&& curStateHandler is GUIKingStateHandler)
				{
					this.startTutorMode(GUITutorStateHandler.TutorFlag.KING);
				}
				else if(_curTutorFlag != GUITutorStateHandler.TutorFlag.BU_ZHENG && !this.isTutorFinished(GUITutorStateHandler.TutorFlag.BU_ZHENG))
				{
					this.startTutorMode(GUITutorStateHandler.TutorFlag.BU_ZHENG);
				}
				else if(_curTutorFlag != GUITutorStateHandler.TutorFlag.BUY_ITEMMALL && !this.isTutorFinished(GUITutorStateHandler.TutorFlag.BUY_ITEMMALL))
				{
					this.startTutorMode(GUITutorStateHandler.TutorFlag.BUY_ITEMMALL);
				}
				else if(_curTutorFlag != GUITutorStateHandler.TutorFlag.UP_LEVEL && !this.isTutorFinished(GUITutorStateHandler.TutorFlag.UP_LEVEL))
				{
					this.startTutorMode(GUITutorStateHandler.TutorFlag.UP_LEVEL);
				}
				else if(_curTutorFlag != GUITutorStateHandler.TutorFlag.TAO_FA && !this.isTutorFinished(GUITutorStateHandler.TutorFlag.TAO_FA))
				{
					this.startTutorMode(GUITutorStateHandler.TutorFlag.TAO_FA);
				}
			}
		}
		
		// Freezes the GUI again if anything unfroze it while a lesson is active.
		if(_curTutorFlag != GUITutorStateHandler.TutorFlag.NONE && !GUIMain.Instance._freezeGUI)
		{
			GUIMain.Instance.setNonFreezableComponentGroup("Tutor");
			GUIMain.Instance.setFreezeGUI(true);
		}
	}
	
	/// <summary>
	/// Sets the lesson without checking preconditions and turns tutorials on. Online, this makes
	/// inTutorMode true, so Update stops choosing lessons itself.
	/// </summary>
	public void startTutorWithFlag(GUITutorStateHandler.TutorFlag curTutorFlag)
	{
		_curTutorFlag		= curTutorFlag;
		_firstTime			= true;
		
		_enableTutor = true;
	}
	
	/// <summary>
	/// Attaches the lesson screen for MAIN, BU_ZHENG, UP_LEVEL or KING on the first frame after
	/// startTutorWithFlag. Any other flag only keeps the GUI frozen.
	/// </summary>
	private void offlineUpdate()
	{
		if(_curTutorFlag != GUITutorStateHandler.TutorFlag.NONE)
		{
			if(_firstTime && _curTutorFlag == GUITutorStateHandler.TutorFlag.MAIN && !this.isTutorFinished(GUITutorStateHandler.TutorFlag.MAIN))
			{
				_firstTime = false;
				GUIStateHandler newState = GUIStateHandler.attachComponentTo<GUITutorMainOfflineStateHandler>(this.gameObject);
				
				this.updateState(newState);
				
				_failTutor = false;
				
				GUIMain.Instance.setNonFreezableComponentGroup("Tutor");
				GUIMain.Instance.setFreezeGUI(true);
			}
			else if(_firstTime && _curTutorFlag == GUITutorStateHandler.TutorFlag.BU_ZHENG && !this.isTutorFinished(GUITutorStateHandler.TutorFlag.BU_ZHENG))
			{
				_firstTime = false;
				GUIStateHandler newState = GUIStateHandler.attachComponentTo<GUITutorBuZhengStateHandler>(this.gameObject);
				
				this.updateState(newState);
				
				_failTutor = false;
				
				GUIMain.Instance.setNonFreezableComponentGroup("Tutor");
				GUIMain.Instance.setFreezeGUI(true);
			}
			else if(_firstTime && _curTutorFlag == GUITutorStateHandler.TutorFlag.UP_LEVEL && !this.isTutorFinished(GUITutorStateHandler.TutorFlag.UP_LEVEL))
			{
				_firstTime = false;
				GUIStateHandler newState = GUIStateHandler.attachComponentTo<GUITutorUpLevelStateHandler>(this.gameObject);
				
				this.updateState(newState);
				
				_failTutor = false;
				
				GUIMain.Instance.setNonFreezableComponentGroup("Tutor");
				GUIMain.Instance.setFreezeGUI(true);
			}
			else if(_firstTime && _curTutorFlag == GUITutorStateHandler.TutorFlag.KING && !this.isTutorFinished(GUITutorStateHandler.TutorFlag.KING))
			{
				_firstTime = false;
				GUIStateHandler newState = GUIStateHandler.attachComponentTo<GUITutorKingStateHandler>(this.gameObject);
				
				this.updateState(newState);
				
				_failTutor = false;
				
				GUIMain.Instance.setNonFreezableComponentGroup("Tutor");
				GUIMain.Instance.setFreezeGUI(true);
			}
		}
		
		if(_curTutorFlag != GUITutorStateHandler.TutorFlag.NONE && !GUIMain.Instance._freezeGUI)
		{
			GUIMain.Instance.setNonFreezableComponentGroup("Tutor");
			GUIMain.Instance.setFreezeGUI(true);
		}
	}
	
	public bool isTutorWithFlag(GUITutorStateHandler.TutorFlag tutorFlag)
	{
		return _curTutorFlag == tutorFlag;
	}
	
	public bool isTutorFinished(GUITutorStateHandler.TutorFlag tutorFlag)
	{
		// Reads the lesson's completion entry from the inventory, indexed by the TutorLesson
		// value.
		return Inventory.mainInstance.tutorFlags[(int)this.tutorFlagToTutorLesson(tutorFlag)];
	}
	
	//**************************************************
	//* Override Func
	//**************************************************

	public override void init()
	{
	}
	
	public override string getName()
	{
		return "Tutor";
	}
	
	public override bool onDummyDrawComponent(GUIMain.GUIComponentGroup componentGroup, int listItemIndex, GUIMain.GUIComponent component)
	{
		string groupName = componentGroup._groupName;
		string componentName = component._name;
		Rect rect = component._rect;
		
		if(groupName == "tutorBg")
		{
			if(componentName == "bg")
			{
				GUI.DrawTexture(rect, component._texture2DList[1]);
				return true;
			}
		}
		else if(groupName == "tutorTips")
		{
			if( componentName == "drawTool")
			{
				// The "drawTool" component is drawn by the base state handler.
				base.onDummyDrawComponent(componentGroup, listItemIndex, component);
				return true;
			}
		}
		return false;
	}
	
	public void startTutorMode(GUITutorStateHandler.TutorFlag tutorFlag)
	{
		//**** Check Start Tutor Flag *****
		_failTutor = true;
		
		// Stays null unless a case passes its checks; every failing case returns early and leaves
		// _failTutor set.
		GUIStateHandler newTutorState = null;

		switch(tutorFlag)
		{
		case GUITutorStateHandler.TutorFlag.MAIN:
			newTutorState = GUIStateHandler.attachComponentTo<GUITutorMainStateHandler>(this.gameObject);
			this.updateState(newTutorState);
			break;
		case GUITutorStateHandler.TutorFlag.KING:
			newTutorState = GUIStateHandler.attachComponentTo<GUITutorKingStateHandler>(this.gameObject);
			this.updateState(newTutorState);
			break;
		case GUITutorStateHandler.TutorFlag.BU_ZHENG:
			List<int> equipIdList = new List<int>();
			equipIdList.Add(4018);
			equipIdList.Add(4003);
			equipIdList.Add(4004);
			equipIdList.Add(4005);
			
			foreach(InvItemData tempInvItemData in Inventory.mainInstance.invItemDataArray)
			{
				for(int i = 0; i < equipIdList.Count; i++)
				{
					if(tempInvItemData.itemInfo.itemId == equipIdList[i] && !Inventory.mainInstance.isItemEquiped(tempInvItemData))
					{
						equipIdList.RemoveAt(i);
					}
				}
			}
			
			// Requires a nonzero quantity of item id 4010 in the inventory.
			if(Inventory.mainInstance.getItemQtyX(4010) == 0)
			{
				Debug.Log("Tutor BU_ZHENG cannot found: " + 4010);
				return;
			}
			
			bool havingArbor = false;
			// Also requires a character with info id 1032 that is not in the battle lineup.
			foreach(CharAttrib charAttrib in Inventory.mainInstance.charAttribArray)
			{
				if(charAttrib.charInfo.charInfoId == 1032 && !Inventory.mainInstance.isBattleCharUniqueId(charAttrib.charUniqueId))
				{
					havingArbor = true;
					break;
				}
			}
			
			if(!havingArbor)
			{
				return;
			}
			
			newTutorState = GUIStateHandler.attachComponentTo<GUITutorBuZhengStateHandler>(this.gameObject);
			this.updateState(newTutorState);
			break;
		case GUITutorStateHandler.TutorFlag.BUY_ITEMMALL:
			// Each lesson has its own cash minimum: 3500 here, 152 for UP_LEVEL and 1500 for
			// UP_QUALITY.
			if(Inventory.mainInstance.cash < 3500)
			{
				Debug.Log("Tutor BUY_ITEMMALL cash less than: " + 3500);
				return;
			}
			
			newTutorState = GUIStateHandler.attachComponentTo<GUITutorBuyItemmallStateHandler>(this.gameObject);
			this.updateState(newTutorState);
			break;
		case GUITutorStateHandler.TutorFlag.UP_LEVEL:
			if(Inventory.mainInstance.cash < 152)
			{
				Debug.Log("Tutor UP_LEVEL cash less than: " + 152);
				return;
			}
			
			bool fishingEquip = false;
			bool havingEquip = false;
			// Needs at least one unequipped and one equipped copy of item id 4001; the scan stops
			// once both are found.
			foreach(InvItemData tempInvItemData in Inventory.mainInstance.invItemDataArray)
			{
				if(tempInvItemData.itemInfo.itemId == 4001)
				{
					if(!Inventory.mainInstance.isItemEquiped(tempInvItemData))
					{
						fishingEquip = true;
					}
					else
					{
						havingEquip = true;
					}
					
					if(fishingEquip && havingEquip)
					{
						break;
					}
				}
			}
			
			if(!fishingEquip || !havingEquip)
			{
				Debug.Log("Tutor UP_LEVEL not found two 4001 equip");
				return;
			}
			
			newTutorState = GUIStateHandler.attachComponentTo<GUITutorUpLevelStateHandler>(this.gameObject);
			this.updateState(newTutorState);
			break;
		case GUITutorStateHandler.TutorFlag.UP_QUALITY:
			if(Inventory.mainInstance.cash < 1500)
			{
				Debug.Log("Tutor UP_QUALITY cash less than: " + 1500);
				return;
			}
			
			bool havingFishing = false;
			int fishingingCharNoBattleNum = 0;
			
			// Needs at least one quality-0 character with info id 1032 in battle and at least two
			// more not in battle.
			foreach(CharAttrib tempCharAttrib in Inventory.mainInstance.charAttribArray)
			{
				if(tempCharAttrib.charInfo.charInfoId == 1032 && tempCharAttrib.quality == 0)
				{
					if(Inventory.mainInstance.isBattleCharUniqueId(tempCharAttrib.charUniqueId))
					{
						havingFishing = true;
					}
					else
					{
						fishingingCharNoBattleNum++;
					}
					
					if(havingFishing && fishingingCharNoBattleNum == 2)
					{
						break;
					}
				}
			}
			
			if(!havingFishing || fishingingCharNoBattleNum < 2)
			{
				return;
			}
			
			newTutorState = GUIStateHandler.attachComponentTo<GUITutorUpQualityStateHandler>(this.gameObject);
			this.updateState(newTutorState);
			break;
		case GUITutorStateHandler.TutorFlag.TAO_FA:
			newTutorState = GUIStateHandler.attachComponentTo<GUITutorTaoFaStateHandler>(this.gameObject);
			this.updateState(newTutorState);
			break;
		default:
			// NONE and unknown flags log and return with _failTutor still set.
			Debug.Log("unhandle tutor flag");
			return;
		}
		
		// Reached only after a lesson screen was attached, so the flag and freeze are applied only
		// on success.
		_failTutor = false;
		
		_curTutorFlag = tutorFlag;
		
		GUIMain.Instance.setNonFreezableComponentGroup("Tutor");
		GUIMain.Instance.setFreezeGUI(true);
	}
	
	public Inventory.TutorLesson tutorFlagToTutorLesson(GUITutorStateHandler.TutorFlag tutorFlag)
	{
		switch(tutorFlag)
		{
		case GUITutorStateHandler.TutorFlag.MAIN:
			return Inventory.TutorLesson.GUI_MAIN;
		case GUITutorStateHandler.TutorFlag.KING:
			return Inventory.TutorLesson.GUI_KING;
		case GUITutorStateHandler.TutorFlag.BU_ZHENG:
			return Inventory.TutorLesson.GUI_BU_ZHENG;
		case GUITutorStateHandler.TutorFlag.BUY_ITEMMALL:
			return Inventory.TutorLesson.GUI_BUY_ITEMMALL;
		case GUITutorStateHandler.TutorFlag.UP_LEVEL:
			return Inventory.TutorLesson.GUI_UP_LEVEL;
		case GUITutorStateHandler.TutorFlag.UP_QUALITY:
			return Inventory.TutorLesson.GUI_UP_QUALITY;
		case GUITutorStateHandler.TutorFlag.TAO_FA:
			return Inventory.TutorLesson.GUI_TAO_FA;
		default:
			Debug.Log("unhandle finishedTutorMode: " + tutorFlag);
			// Unknown flags, including NONE, map to GUI_MAIN, so isTutorFinished(NONE) reports
			// MAIN's state.
			return Inventory.TutorLesson.GUI_MAIN;
		}
	}
	
	public void finishedTutorMode(GUITutorStateHandler.TutorFlag tutorFlag, bool endTutor = true)
	{
		Inventory.TutorLesson tutorLesson = this.tutorFlagToTutorLesson(tutorFlag);
		
		// Marked done locally before persisting, so isTutorFinished is true at once even if the
		// command or save is still under way.
		Inventory.mainInstance.tutorFlags[(int)tutorLesson] = true;
		
		if(GameConfig.OnlineMode)
		{
			GameSetTutorFlagCmd gameSetTutorFlagCmd = new GameSetTutorFlagCmd();
			gameSetTutorFlagCmd._tutorLesson = tutorLesson;
			GameConnectionEvent.Instance.excuteCmd(gameSetTutorFlagCmd);
		}
		else
		{
			Debug.Log("save");
			Inventory.mainInstance.saveGame();
		}
		
		// Offline, finishing always ends the lesson. Online, passing false keeps the current flag,
		// nested screen and freeze in place so the caller can continue.
		if(!GameConfig.OnlineMode)
		{
			this.endTutorMode();
		}
		else
		{
			if(endTutor)
			{
				this.endTutorMode();
			}
		}
	}
	
	public void endTutorMode()
	{
		_curTutorFlag = GUITutorStateHandler.TutorFlag.NONE;
		if(_curStateHandler != null)
		{
			_curStateHandler.leaveState();
			_curStateHandler = null;
		}
		// Sets the freeze field directly instead of calling setFreezeGUI.
		GUIMain.Instance._freezeGUI = false;
		
		if(!GameConfig.OnlineMode)
		{
			// Offline, tutorials stay off until startTutorWithFlag is called again.
			_enableTutor = false;
		}
	}
	
	public bool inTutorMode()
	{
		return _curTutorFlag != GUITutorStateHandler.TutorFlag.NONE;
	}
	
	public bool enableTutor()
	{
		return _enableTutor;
	}
	
}
