/*
 * Drives a team setup screen with four selectable cards: indices 0 to 2 use the character
 * equipment group and index 3 uses the supporter group. init caches component groups, the 3D
 * previewer and a quantity font. enterState computes team totals and then calls changeSelected,
 * which every card switch and successful auto-equip also runs: it picks which equipment group is
 * visible, rebuilds the per-slot icon arrays through updateEquipButtonIcon and syncs the previewer
 * through updateModel. onButtonPressed hands equipment, change-character and battle-item buttons
 * to GUIZhuangBeiStateHandler with an action string. onDummyDrawComponent paints the custom
 * components on every GUI pass from the cached arrays.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class GUIBuZhengStateHandler : GUIStateHandler {
	
	/// <summary>
	/// Attached in init; supplies the card info, head icons and battle item icons for each card
	/// index.
	/// </summary>
	private GUICharIconHandler _charIconHandler = null;
	/// <summary>
	/// Only one of this group and _equipSupporterGroup is visible at a time, and only when the
	/// selected card holds data; changeSelected decides which.
	/// </summary>
	private GUIMain.GUIComponentGroup _equipTypeGroup = null;
	private GUIMain.GUIComponentGroup _equipSupporterGroup = null;
	private GUIMain.GUIComponentGroup _buZhengAGroup = null;
	/// <summary>
	/// Hidden on every enterState.
	/// </summary>
	private GUIMain.GUIComponentGroup _charCashGold = null;
	
	/// <summary>
	/// Used only by the offline tutorial branch of updateEquipButtonIcon; it counts qualifying
	/// calls up to 2 and then stays at 2.
	/// </summary>
	private int tutorStep = 0;
	
	// 3D Model 
	private UnitPreviewer _unitPreviewer = null;
    // GUI State
    private int _selectedCardIndex = 0;
    /// <summary>
    /// Both arrays are recreated with five entries on each updateEquipButtonIcon call. Entry i
    /// holds the icon of the equipped item whose subclass matches slot i, and null marks an empty
    /// slot.
    /// </summary>
    private Texture2D[]	_equipItemTexture = null;
    /// <summary>
    /// Marks the entries filled from an item icon; those are drawn inset inside the slot rect.
    /// </summary>
    private bool[] _iconTexture = null;
    
    /// <summary>
    /// Filled only in enterState by the Inventory totals calls.
    /// </summary>
    private int	_totalAtk = 0;
	private int _totalDef = 0;
    private int _totalPower = 0;
    
    /// <summary>
    /// Flipped by the btnCg3D button, and forced to true on entering when the offline server has
    /// tutorFlags[15] set; it gates the model background and preview drawing.
    /// </summary>
    private bool _displayModel = false;
    
    private GuiTextureFont _itemQtyTextureFont = null;
    
	public override void init(){
		_charIconHandler = attachComponentTo<GUICharIconHandler>(this.gameObject);
		_equipTypeGroup = GUIMain.Instance.getGUIComponentGroup("buZhengRadEquip");
		_equipSupporterGroup = GUIMain.Instance.getGUIComponentGroup("buZhengRadEquipSupporter");
		
		_buZhengAGroup = GUIMain.Instance.getGUIComponentGroup("buZhengA");
		// Offline mode moves buZhengA components at list indices 3 through 8 (six entries) down by
		// 10. The change is written into the group's stored rects, so it applies to every later
		// draw.
		if ( ! GameConfig.OnlineMode )
		{
			for( int i = 3; i <= 8; i++ )
				_buZhengAGroup._guiComponentList[i]._rect.y += 10;
		}
		
		_charCashGold = GUIMain.Instance.getGUIComponentGroup("charCashGold");

        GUIMainEventHandler scriptEngine = this.gameObject.GetComponent<GUIMainEventHandler>();
        // Uses the first previewer held by the main event handler.
        _unitPreviewer = scriptEngine._unitPreviewer[0];
        
        _itemQtyTextureFont = scriptEngine.getGUITextureFont("fontItemQty");
	}
		
	///////////////////////////////////////////////////////////////////////
	// implement GUIStateHandler
	///////////////////////////////////////////////////////////////////////
	public override string getName()
	{
		return ("BuZheng");
	}
	
	public override void enterState(EnterStateParam param)
	{
		_charCashGold._visible = false;
	
		// tutor
		if( GameConfig.GameServerID == GameConfig.ServerID.SERVER_OFFLINE && Inventory.mainInstance.tutorFlags[15] )
		{
			_displayModel = true;
		}
		
		// 3D Model 
	    _unitPreviewer.enabled = true;
	        
		 // attach character icon handler
		_charIconHandler.enterState(param);
	
	    ////////////////////////////////////////////////	
        // fill details
		Inventory.mainInstance.calcTeamTotalAtkDef(out _totalAtk, out _totalDef);
		// changeSelected reads card info from _charIconHandler, so it runs after that handler's
		// enterState above.
		Inventory.mainInstance.calcTeamTotalPower(out _totalPower);
		
		changeSelected();
	    
	    // Starts the tutorial only offline, with tutorFlags[15] unset and no tutorial already
	    // enabled.
	    if( ! GameConfig.OnlineMode && ! Inventory.mainInstance.tutorFlags[15] && ! GUITutorStateHandler.Instance.enableTutor() )
	    {
	    	GUITutorStateHandler.Instance.startTutorWithFlag(GUITutorStateHandler.TutorFlag.BU_ZHENG);
	    }
	}
	
	public override void leaveState()
	{
        // 3D Model 
        if( _unitPreviewer != null ) _unitPreviewer.enabled = false;
	}
	
	/// <summary>
	/// Returning true marks the press as handled. False lets the caller treat it as unhandled.
	/// </summary>
	public override bool onButtonPressed(GUIMain.GUIComponentGroup componentGroup, int listItemIndex, GUIMain.GUIComponent component)
	{
		String groupName = componentGroup._groupName;
		String componentName = component._name;
		
		if( groupName == "buZhengRadEquip" )
		{
			// equip item
			if( componentName == "radWuQi" || componentName == "radTouKui" ||
			    componentName == "radKuiJia" || componentName == "radTuiJia" ||
			    componentName == "radShiPin" )
			{
                // Each equipment slot button passes its own component name as the action for the
                // equipment screen.
                GUIStateHandler guiStateHandler = attachComponentTo<GUIZhuangBeiStateHandler>(this.gameObject);
                if( guiStateHandler != null )
                {
                    EnterStateZhuangBeiParam param = new EnterStateZhuangBeiParam();
                    param._selectedItemCharSupporterInfo = getSelectedCharSupporter();
                    param._action = componentName;
                    GUIMainEventHandler.Instance.updateState(guiStateHandler, param);
                }
				return true;
			}
		} 
		else if( groupName == "buZhengRadEquipSupporter" )
		{
			// equip supporter item
			if( componentName == "radSupporterWuQi" || componentName == "radSupporterFaBao" )
			{
                GUIStateHandler guiStateHandler = attachComponentTo<GUIZhuangBeiStateHandler>(this.gameObject);
                if( guiStateHandler != null )
                {
                    EnterStateZhuangBeiParam param = new EnterStateZhuangBeiParam();
                    param._selectedItemCharSupporterInfo = getSelectedCharSupporter();
                    param._action = componentName;
                    GUIMainEventHandler.Instance.updateState(guiStateHandler, param);
                }
				return true;
			}
		}
		else if( groupName == "buZhengRadB" )
		{
			if( componentName == "btnCg3D" )
			{
				// switch 2d and 3d
				changeView();
				return true;
			} 
			else if( componentName == "btnChangeChar" )
			{
                GUIStateHandler guiStateHandler = attachComponentTo<GUIZhuangBeiStateHandler>(this.gameObject);
                if( guiStateHandler != null )
                {
                    EnterStateZhuangBeiParam param = new EnterStateZhuangBeiParam();
                    param._selectedItemCharSupporterInfo = getSelectedCharSupporter();
                    // Maps the card index to an action name. An index outside 0 to 3 leaves
                    // _action unset.
                    switch( _selectedCardIndex ) {
                        case 0:   param._action = "changeChar1"; break;
                        case 1:   param._action = "changeChar2"; break;
                        case 2:   param._action = "changeChar3"; break;
                        case 3:   param._action = "changeSupporter"; break;
                    }
                    GUIMainEventHandler.Instance.updateState(guiStateHandler, param);
                }
				return true;
			}
			else if( componentName == "btnItem1" || componentName == "btnItem2" || componentName == "btnItem3" )
			{
                GUIStateHandler guiStateHandler = attachComponentTo<GUIZhuangBeiStateHandler>(this.gameObject);
                if( guiStateHandler != null )
                {
                    EnterStateZhuangBeiParam param = new EnterStateZhuangBeiParam();
                    param._selectedItemCharSupporterInfo = getSelectedCharSupporter();
                    param._action = componentName;
                    GUIMainEventHandler.Instance.updateState(guiStateHandler, param);
                }
				return true;
			}
		}
		else if( groupName == "buZhengHeadIcon" )
		{
			if( componentName == "btnHeadIcon1" )
			{
				// Each head icon only sets the index; changeSelected then refreshes group
				// visibility, icons and the model.
				_selectedCardIndex = 0;
				changeSelected();
				return true;
			}
			else if( componentName == "btnHeadIcon2" )
			{
				_selectedCardIndex = 1;
				changeSelected();
				return true;
			}
			else if( componentName == "btnHeadIcon3" )
			{
				_selectedCardIndex = 2;
				changeSelected();
				return true;
			}
			else if( componentName == "btnHeadIcon4" )
			{
				_selectedCardIndex = 3;
				changeSelected();
				return true;
			}
		}
		else if( groupName == "buZhengA" )
		{
			if( componentName == "btnAutoEquip" )
			{
				autoEquip();
				return true;
			}
		}				
		return false;
	}
		
	/// <summary>
	/// Rect is a struct, so the offsets applied to rect below change only this local copy, never
	/// the component's stored layout.
	/// </summary>
	public override bool onDummyDrawComponent(
			GUIMain.GUIComponentGroup componentGroup, 
			int listItemIndex, 
			GUIMain.GUIComponent component) {
		
		String groupName = componentGroup._groupName;
	    String componentName = component._name;
	    Rect rect = component._rect;	
	
		if( groupName == "buZhengA" )
		{
			if( componentName == "cardFrontBg" )
			{
				GUI.DrawTexture(rect, component._texture2DList[1]);
				return true;
			}
			else if( componentName == "cardBackBg" )
			{
				GUI.DrawTexture(rect, component._texture2DList[1]);
				return true;
			}
			else if( componentName == "modelBg" )
			{
				if( _displayModel )
					GUI.DrawTexture(rect, component._texture2DList[1]);
				return true;
			}
			else if( componentName == "cardFront" )
			{
				// The front card is drawn for the selected index; the last argument is the
				// opposite of the model toggle.
				_charIconHandler.drawCard(componentGroup, component, _selectedCardIndex, true, ! _displayModel);				
				return true;
			}
			else if( componentName == "cardBack" )
			{
				_charIconHandler.drawCard(componentGroup, component, _selectedCardIndex, false, true);				
				return true;
			}
			else if( componentName == "totalAtk" )
			{
				GUI.Label(rect, _totalAtk.ToString(), GUIMain._middleCenterLabel);
				return true;
			}
			else if( componentName == "totalDefense" )
			{
				GUI.Label(rect, _totalDef.ToString(), GUIMain._middleCenterLabel);
				return true;
			}
			else if( componentName == "totalZhanLi" )
			{
				// Power comes straight from Inventory.totalZhanLi on each draw, not from the
				// fields cached in enterState.
				GUI.Label(rect, Inventory.mainInstance.totalZhanLi.ToString(), GUIMain._middleCenterLabel);
				return true;
			}
			else if( componentName == "unitPreview" )
			{
				ItemCharSupporterInfo selectedInfo = _charIconHandler.getCharCardInfoList(_selectedCardIndex);
				
				// The preview draws only for a character card while model view is on; supporter
				// and empty cards show nothing.
				if( _displayModel && selectedInfo != null && selectedInfo._isChar && _unitPreviewer != null )
                    _unitPreviewer.drawGUI(rect, true);
                    
				return true;
			}
			else if( componentName == "notEq" )
			{
				// Draws the empty-slot marker over each slot whose icon entry is null, stepping 98
				// down per slot. Example: a character with slots 0 and 2 empty gets markers at
				// rect.y and rect.y+196.
				if( getSelectedCharSupporter() != null ) 
				{
					if( _selectedCardIndex != 3 ) 
					{
						for( int i = 0; i < CharAttrib.EQUIP_SLOT_SUBCLASS.Length; i++ ) 
						{
							if( _equipItemTexture[i] == null ) {
								GUI.DrawTexture(rect, component._texture2DList[0]);
							}
							rect.y += 98;
						}
					}
					else 
					{
						// The supporter card uses the supporter slot count, so only its leading
						// icon entries are checked.
						for( int i = 0; i < SupporterAttrib.EQUIP_SLOT_SUBCLASS.Length; i++ ) 
						{
							if( _equipItemTexture[i] == null ) {
								GUI.DrawTexture(rect, component._texture2DList[0]);
							}
							rect.y += 98;
						}				
					}
				}
				return true;
			}
		}
		else if( groupName == "buZhengHeadIcon" )
		{
			if( componentName == "btnHeadIcon1" )
			{
				GUI.DrawTexture(rect, component._texture2DList[0]);
				// The selection overlay appears only when drawHeadIcon returns true and this
				// icon's index is the selected one.
				if( _charIconHandler.drawHeadIcon(component, 0) && _selectedCardIndex == 0)
					GUI.DrawTexture(rect, component._texture2DList[1]);
				return true;
			}
			else if( componentName == "btnHeadIcon2" )
			{
				GUI.DrawTexture(rect, component._texture2DList[0]);
				if( _charIconHandler.drawHeadIcon(component, 1) && _selectedCardIndex == 1)
					GUI.DrawTexture(rect, component._texture2DList[1]);
				return true;
			}
			else if( componentName == "btnHeadIcon3" )
			{
				GUI.DrawTexture(rect, component._texture2DList[0]);
				if( _charIconHandler.drawHeadIcon(component, 2) && _selectedCardIndex == 2)
					GUI.DrawTexture(rect, component._texture2DList[1]);
				return true;
			}
			else if( componentName == "btnHeadIcon4" )
			{
				GUI.DrawTexture(rect, component._texture2DList[0]);
				if( _charIconHandler.drawHeadIcon(component, 3) && _selectedCardIndex == 3)
					GUI.DrawTexture(rect, component._texture2DList[1]);
				return true;
			}
		}				
		else if( groupName == "buZhengRadB" )
		{
			if( componentName == "item1" )
			{
				// When an icon is drawn, the quantity is drawn 60 to its right, anchored
				// lower-left. Returning false when no icon is drawn reports the component as not
				// handled.
				if( _charIconHandler.drawBattleItemIcon(rect, 0) )
                {
                    rect.x += 60;
                    _itemQtyTextureFont.drawString(rect, 
                        _charIconHandler.getBattleItemQty(0).ToString(), 1.0f, 1.0f, TextAnchor.LowerLeft);
					return true;
                }
                else
                    return false;
			}				
			else if( componentName == "item2" )
			{
				if( _charIconHandler.drawBattleItemIcon(rect, 1) )
                {
                    rect.x += 60;
                    _itemQtyTextureFont.drawString(rect, 
                        _charIconHandler.getBattleItemQty(1).ToString(), 1.0f, 1.0f, TextAnchor.LowerLeft);
					return true;
                }
                else
                    return false;
			}	
			else if( componentName == "item3" )
			{
				if( _charIconHandler.drawBattleItemIcon(rect, 2) )
                {
                    rect.x += 60;
                    _itemQtyTextureFont.drawString(rect, 
                        _charIconHandler.getBattleItemQty(2).ToString(), 1.0f, 1.0f, TextAnchor.LowerLeft);
					return true;
                }
                else
                    return false;
			}					
		}	
		else if( groupName == "buZhengRadEquip" )
		{
			// Equipment slots wuQi through shiPin read icon entries 0 to 4. Icon-sourced textures
			// are inset by 3 and 4 and shrunk by 10 in each dimension. Example: rect (0,0,100,100)
			// becomes (3,4,90,90).
			if( componentName == "wuQi" )
			{
				if( _equipItemTexture[0] != null ) 
				{
					if( _iconTexture[0] ) {
						rect.x += 3.0f; rect.y += 4.0f; rect.width -= 10.0f; rect.height -= 10.0f;
					}
					GUI.DrawTexture(rect, _equipItemTexture[0]);
					return true;
				}
				return false;
			}
			else if( componentName == "touKui" )
			{
				if( _equipItemTexture[1] != null ) 
				{
					if( _iconTexture[1] ) {
						rect.x += 3.0f; rect.y += 4.0f; rect.width -= 10.0f; rect.height -= 10.0f;
					}
					GUI.DrawTexture(rect, _equipItemTexture[1]);
					return true;
				}
				return false;
			}
			else if( componentName == "kuiJia" )
			{
				if( _equipItemTexture[2] != null ) 
				{
					if( _iconTexture[2] ) {
						rect.x += 3.0f; rect.y += 4.0f; rect.width -= 10.0f; rect.height -= 10.0f;
					}
					GUI.DrawTexture(rect, _equipItemTexture[2]);
					return true;
				}
				return false;
			}
			else if( componentName == "tuiJia" )
			{
				if( _equipItemTexture[3] != null ) 
				{
					if( _iconTexture[3] ) {
						rect.x += 3.0f; rect.y += 4.0f; rect.width -= 10.0f; rect.height -= 10.0f;
					}
					GUI.DrawTexture(rect, _equipItemTexture[3]);
					return true;
				}
				return false;
			}
			else if( componentName == "shiPin" )
			{
				if( _equipItemTexture[4] != null ) 
				{
					if( _iconTexture[4] ) {
						rect.x += 3.0f; rect.y += 4.0f; rect.width -= 10.0f; rect.height -= 10.0f;
					}
					GUI.DrawTexture(rect, _equipItemTexture[4]);
					return true;
				}
				return false;
			}			
		}	
		else if( groupName == "buZhengRadEquipSupporter" )
		{
			// The supporter's two slots reuse icon entries 0 and 1, which updateEquipButtonIcon
			// fills from supporter equipment when card 3 is selected.
			if( componentName == "supporterWuQi" )
			{
				if( _equipItemTexture[0] != null ) 
				{
					if( _iconTexture[0] ) {
						rect.x += 3.0f; rect.y += 4.0f; rect.width -= 10.0f; rect.height -= 10.0f;
					}
					GUI.DrawTexture(rect, _equipItemTexture[0]);
					return true;
				}
				return false;
			}
			else if( componentName == "supporterFaBao" )
			{
				if( _equipItemTexture[1] != null ) 
				{
					if( _iconTexture[1] ) {
						rect.x += 3.0f; rect.y += 4.0f; rect.width -= 10.0f; rect.height -= 10.0f;
					}
					GUI.DrawTexture(rect, _equipItemTexture[1]);
					return true;
				}
				return false;
			}
		}	
		return false;
	}

	private ItemCharSupporterInfo getSelectedCharSupporter()
	{
		return _charIconHandler.getCharCardInfoList(_selectedCardIndex);
	}
	
	/// <summary>
	/// Hides both groups first, so an index outside 0 to 3 leaves both hidden. Otherwise the group
	/// is shown only when the card has info.
	/// </summary>
	private void changeSelected()
	{
		_equipTypeGroup._visible = false;
		_equipSupporterGroup._visible = false;
		ItemCharSupporterInfo selectedInfo = getSelectedCharSupporter();
		if( _selectedCardIndex == 0 ) 
		{
			_equipTypeGroup._visible = (selectedInfo != null);
		}
		else if( _selectedCardIndex == 1 ) 
		{
			_equipTypeGroup._visible = (selectedInfo != null);
		}
		else if( _selectedCardIndex == 2 ) 
		{
			_equipTypeGroup._visible = (selectedInfo != null);
		}
		else if( _selectedCardIndex == 3 ) 
		{
			_equipSupporterGroup._visible = (selectedInfo != null);
		}

		// Icons are rebuilt before the model, and both follow the new index.
		updateEquipButtonIcon(getSelectedCharSupporter());
		updateModel();
	}
	
	/// <summary>
	/// Public, so other code can refresh the slot icons for a given card, but the tutorial check
	/// still reads _selectedCardIndex.
	/// </summary>
	public void updateEquipButtonIcon(ItemCharSupporterInfo selectedInfo)
	{
		_equipItemTexture = new Texture2D[5];
		_iconTexture = new bool[5];
		
		// Tutorial branch, offline with tutorFlags[15] unset and card 1 selected. The first two
		// qualifying calls only raise tutorStep from 0 to 1 to 2 and fall through to the real
		// equipment. From the third call on, the first four slots show icons built from the fixed
		// item ids, and the method returns without reading the card's equipment.
		if( ! GameConfig.OnlineMode && ! Inventory.mainInstance.tutorFlags[15] && _selectedCardIndex == 1 ) // tutor index 1 (shadow)
		{
			if( tutorStep == 2 ) 
			{
				int[] invItemInfoId = new int[] { 4027, 4003, 4004, 4005 };
				
				for( int i = 0; i < 4; i++ ) 
				{
					InvItemInfo itemInfo = Inventory.mainInstance.invItemInfoRes.getItemInfo(invItemInfoId[i]);
		            InvItemData invItemData = InvItemData.createItemData(itemInfo, 1, 0);
		            _equipItemTexture[i] = invItemData.itemInfo.iconTexture;
		            _iconTexture[i] = true;
				}
				return;
			}
			else
				tutorStep++;
		}
		
		// Each non-null equipment item fills the first slot whose subclass matches it; an item
		// that matches no slot is ignored. Two items with the same subclass leave the later one's
		// icon.
		if( selectedInfo != null )
		{
			if( selectedInfo._isChar )
			{
				foreach( InvItemData equipItemData in selectedInfo.CharAttrib.equipment )
				{
					if( equipItemData == null ) continue;
					for( int i = 0; i < CharAttrib.EQUIP_SLOT_SUBCLASS.Length; i++ )
					{
						if( equipItemData.itemInfo.itemSubClass == CharAttrib.EQUIP_SLOT_SUBCLASS[i] )
						{
							_equipItemTexture[i] = equipItemData.itemInfo.iconTexture;
							_iconTexture[i] = true;
							break;
						}
					}
				}
			}
			else if( selectedInfo._isSupporter )
			{
				foreach( InvItemData equipItemData in selectedInfo.SupporterAttrib.equipment )
				{
					if( equipItemData == null ) continue;
					for( int i = 0; i < SupporterAttrib.EQUIP_SLOT_SUBCLASS.Length; i++ )
					{
						if( equipItemData.itemInfo.itemSubClass == SupporterAttrib.EQUIP_SLOT_SUBCLASS[i] )
						{
							_equipItemTexture[i] = equipItemData.itemInfo.iconTexture;
							_iconTexture[i] = true;
							break;
						}
					}
				}
			}
		}
	}
		
	/// <summary>
	/// Turning the view off does not disable the previewer; drawing is gated by _displayModel
	/// instead.
	/// </summary>
	private void changeView()
	{
		_displayModel = !_displayModel;
		updateModel();
	}
	
	/// <summary>
	/// Acts only while model view is on. A character card enables the previewer and queues its
	/// attributes, and any other card, or a missing card, disables it.
	/// </summary>
	private void updateModel()
	{
		if( _displayModel && _unitPreviewer != null )
		{
			ItemCharSupporterInfo selectedInfo = _charIconHandler.getCharCardInfoList(_selectedCardIndex);
			
			if( selectedInfo != null && selectedInfo._isChar )
			{
                _unitPreviewer.enabled = true;
				_unitPreviewer.setPendingCharAttrib(selectedInfo.CharAttrib, null, Vector3.zero);
			}
			else
				_unitPreviewer.enabled = false;
		}
	}
	
	/// <summary>
	/// Only resets the index; the displayed state changes on the next changeSelected.
	/// </summary>
	public void resetSelectedCardIndex()
	{
		_selectedCardIndex = 0;
	}
	
	/// <summary>
	/// For each empty slot of the selected card, gathers the inventory's unequipped EQUIP items
	/// with that slot's subclass. It sorts them best first and tries each until equipItem returns
	/// zero or more. A null card returns at once.
	/// </summary>
	public void autoEquip()
	{
		ItemCharSupporterInfo selectedInfo = getSelectedCharSupporter();
		if( selectedInfo == null )
			return;
		
		bool anyChange = false;
		List<InvItemData> foundItemList = new List<InvItemData>();
		if( selectedInfo._isChar )
		{
			CharAttrib charAttrib = selectedInfo.CharAttrib;
			for( int i = 0; i < CharAttrib.EQUIP_SLOT_SUBCLASS.Length; i++ )
			{
				// Slot i of the equipment array is checked against subclass i, so an occupied slot
				// is never replaced.
				if( charAttrib.equipment[i] != null ) 
					continue;
								
				foundItemList.Clear();
				foreach( InvItemData invItemData in Inventory.mainInstance.invItemDataArray )
				{
					if( invItemData.itemInfo.itemClass == InvItemClass.EQUIP &&
						invItemData.itemInfo.itemSubClass == CharAttrib.EQUIP_SLOT_SUBCLASS[i] &&
						! Inventory.mainInstance.isItemEquiped(invItemData) )
					{
						foundItemList.Add(invItemData);
					}
				}
				
				// Sorting makes the highest modLevel, then the highest quality, the first try.
				foundItemList.Sort(new EquipLevelQualityComparer());
				
				for( int j = 0; j < foundItemList.Count; j++ )
				{
					InvItemData prevItemData;
					if( charAttrib.equipItem(foundItemList[j],-1,out prevItemData, true) >= 0 )
					{
						anyChange = true;
						break;
					}
				}
			}
		}
		else if( selectedInfo._isSupporter )
		{
			SupporterAttrib supporterAttrib = selectedInfo.SupporterAttrib;
			for( int i = 0; i < SupporterAttrib.EQUIP_SLOT_SUBCLASS.Length; i++ )
			{
				if( supporterAttrib.equipment[i] != null ) 
					continue;
								
				foundItemList.Clear();
				foreach( InvItemData invItemData in Inventory.mainInstance.invItemDataArray )
				{
					if( invItemData.itemInfo.itemClass == InvItemClass.EQUIP &&
						invItemData.itemInfo.itemSubClass == SupporterAttrib.EQUIP_SLOT_SUBCLASS[i] &&
						! Inventory.mainInstance.isItemEquiped(invItemData) )
					{
						foundItemList.Add(invItemData);
					}
				}
				
				foundItemList.Sort(new EquipLevelQualityComparer());

				for( int j = 0; j < foundItemList.Count; j++ )
				{
					InvItemData prevItemData;
					if( supporterAttrib.equipItem(foundItemList[j],-1,out prevItemData, true) >= 0 )
					{
						anyChange = true;
						break;
					}
				}
			}		
		}
		
		// The refresh runs only when something was equipped, so a run with no matches changes
		// nothing.
		if( anyChange ) {
			changeSelected();
		}
	}
	
    /// <summary>
    /// Orders items by modLevel descending, then quality descending. Example: levels 5 and 3 give
    /// 3-5 = -2, so level 5 sorts first; with equal levels, qualities 2 and 1 give 1-2 = -1, so
    /// quality 2 sorts first.
    /// </summary>
    public class EquipLevelQualityComparer : IComparer<InvItemData>
    {
        public EquipLevelQualityComparer()
        {
        }
        
        public int Compare(InvItemData v1, InvItemData v2)
        {
            int level1 = v1.modLevel;
            int level2 = v2.modLevel;
            if (level1 != level2)
                return level2 - level1;

            int quality1 = v1.quality;
            int quality2 = v2.quality;
            return quality2 - quality1;
        }

    }	
}
