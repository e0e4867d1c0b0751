/*
 * Runs the equipment screen, where the player picks gear, battle foods, team characters or the
 * supporter for the currently selected character or supporter. `enterState` reads the entry
 * parameter and calls `changeMode`. `changeMode` rebuilds `_displayList`, fills the shared
 * "equipped" slot object and lays out the panels. `onDummyDrawComponent` then draws rows from that
 * state, and `onButtonPressed` routes equip and unequip presses to the helper methods. Offline,
 * the helpers change `Inventory` directly and call `changeMode` again. Online, they send a command
 * and wait for a result event, subscribed in `enterState` and removed in `leaveState`, which calls
 * `changeMode`. `init` must run before any of this, because it creates the reused lists and looks
 * up the GUI groups.
 */
using UnityEngine;
using System.Collections.Generic;

public class GUIZhuangBeiStateHandler :GUIStateHandler
{
	/// <summary>
	/// The order of these members matters. `changeMode` tests `mode &lt; SUPPORTER_WEAPON` to
	/// choose the panel. It also uses `(int)mode` to index a seven-entry subclass array that
	/// matches the first seven members. Battle-item slots are found as `mode - FOOD_1`, giving 0 to
	/// 2, so reordering would mismatch slots and lists.
	/// </summary>
	public enum Mode
	{
		WEAPON,
		TOU_KUI,
		KUI_JIA,
		TUI_JIA,
		SHI_PIN,
		SUPPORTER_WEAPON,
		SUPPORTER_FA_BAO,
		FOOD_1,
		FOOD_2,
		FOOD_3,
		CHAR_1,
		CHAR_2,
		CHAR_3,
		SUPPORTER,
	}
	
	// GUI component groups.
	GUIMain.GUIComponentGroup _bgGroup = null;
	GUIMain.GUIComponentGroup _equipTypeGroup = null;
	GUIMain.GUIComponentGroup _equipSupporterGroup = null;
	GUIMain.GUIComponentGroup _rMenuGroup = null;
	GUIMain.GUIComponentGroup _rMenuItemGroup = null;
	GUIMain.GUIComponentGroup _equipedGroup = null;
	GUIMain.GUIComponentGroup _scrollList = null;
	
	/// <summary>
	/// Hidden in the seven equipment modes and shown in the food, character and supporter modes.
	/// </summary>
	GUIMain.GUIComponent _btnBack = null;
	
	/// <summary>
	/// Attached in `init`, given every `enterState` call, and used to draw and refresh the three
	/// battle-item icons.
	/// </summary>
	GUICharIconHandler _charIconHandler;
	
	string _pendingButtonPressName = null;
	
	/// <summary>
	/// When true, `changeMode` sorts the list by rare in descending order; when false, in ascending
	/// order.
	/// </summary>
	bool _sortFlag = true;
	
	// display list.
	List<ItemCharSupporterInfo> _displayList = null;
	
	// equiped item data.
	ItemCharSupporterInfo _equipedItemCharSupporterInfo = null;
	
	// char attribute.
	ItemCharSupporterInfo _selectedItemCharSupporterInfo = null;
	
	/// <summary>
	/// Holds the character sent in an online `GameEquipCharCmd` until `equipCharResult` finds it
	/// among the returned team ids.
	/// </summary>
	ItemCharSupporterInfo _pendingEquipCharAttrib = null;
	
	// Popup position delta.
	float _rightMenuDeltaX = -90f;
	
	// Current mode.
	Mode _selectedMode;
	
	/// <summary>
	/// One texture per equipment slot, indexed by position in the owner's `EQUIP_SLOT_SUBCLASS`;
	/// rebuilt by `updateEquipButtonIcon`, with null meaning the slot is empty.
	/// </summary>
	Texture2D[] _equipItemTexture;
	
	/// <summary>
	/// Parallel to `_equipItemTexture`: true marks a slot whose texture is an item icon, which is
	/// drawn inset and shrunk.
	/// </summary>
	bool[] _iconTexture;
	
	/// <summary>
	/// Original x positions captured in `init`, so `changeMode` can restore them before applying
	/// `_rightMenuDeltaX`.
	/// </summary>
	float _defaultBgGroupX;
	float _defaultEquipedGroupX;
	float _defaultScrollListX;
	
	/// <summary>
	/// Tutorial progress: at 0, entering `CHAR_2` offers one fixed character and moves it to 1; at
	/// 1, the equipment modes list one generated item instead of the inventory.
	/// </summary>
	int _tutorStep;
	
	/// <summary>
	/// Looks up every GUI group by name, records the default positions, attaches the icon handler
	/// and allocates the objects that later code clears and refills instead of recreating.
	/// </summary>
	public override void init()
	{
		_bgGroup = GUIMain.Instance.getGUIComponentGroup("zhuangBeiA");
		_equipTypeGroup = GUIMain.Instance.getGUIComponentGroup("zhuangBeiEquipType");
		_equipSupporterGroup = GUIMain.Instance.getGUIComponentGroup("zhuangBeiEquipSupporter");
		
		_rMenuGroup = GUIMain.Instance.getGUIComponentGroup("zhuangBeiRMenu");
		
		_rMenuItemGroup = GUIMain.Instance.getGUIComponentGroup("zhuangBeiRMenuItem");
		
		_equipedGroup = GUIMain.Instance.getGUIComponentGroup("zhuangBeiEquiped");
		
		_scrollList = GUIMain.Instance.getGUIComponentGroup("zhuangBeiScrollList");
		
		GUIMain.GUIComponentGroup bgGroup = GUIMain.Instance.getGUIComponentGroup("zhuangBeiA");
		// The back button lives inside the same "zhuangBeiA" background group.
		_btnBack = GUIMain.Instance.getGUIComponent(bgGroup, "btnBack");
		
		_defaultBgGroupX = _bgGroup._groupRect.x;
		_defaultEquipedGroupX = _equipedGroup._groupRect.x;
		_defaultScrollListX = _scrollList._groupRect.x;
		
		_charIconHandler = GUIStateHandler.attachComponentTo<GUICharIconHandler>(gameObject);
		
		_equipedItemCharSupporterInfo = new ItemCharSupporterInfo();
		
		_displayList = new List<ItemCharSupporterInfo>();
		
		_pendingEquipCharAttrib = new ItemCharSupporterInfo();
	}
	
	public override string getName()
	{
		return "ZhuangBei";
	}
	
	/// <summary>
	/// Removing the subscriptions stops late server results from calling `changeMode` on this
	/// screen after it has been left.
	/// </summary>
	public override void leaveState()
	{
		setGameConnectionEventHandler(false);
	}
	
	/// <summary>
	/// Does nothing offline or when no connection instance exists. Each `enterState` must be
	/// matched by a `leaveState`; otherwise the handlers are added a second time, and every result
	/// runs `changeMode` twice.
	/// </summary>
	void setGameConnectionEventHandler(bool flag)
	{
		if (!GameConfig.OnlineMode)
		{
			return;
		}
		
		if (GameConnectionEvent.Instance == null)
		{
			return;
		}
		
		if (flag)
		{
			GameConnectionEvent.Instance.charEquipItemEvent += charEquipItemResult;
			GameConnectionEvent.Instance.supporterEquipItemEvent += supporterEquipItemResult;
			GameConnectionEvent.Instance.equipCharEvent += equipCharResult;
			GameConnectionEvent.Instance.equipSupporterEvent += equipSupporterResult;
			GameConnectionEvent.Instance.setBattleItemEvent += setBattleItemResult;
		}
		else
		{
			GameConnectionEvent.Instance.charEquipItemEvent -= charEquipItemResult;
			GameConnectionEvent.Instance.supporterEquipItemEvent -= supporterEquipItemResult;
			GameConnectionEvent.Instance.equipCharEvent -= equipCharResult;
			GameConnectionEvent.Instance.equipSupporterEvent -= equipSupporterResult;
			GameConnectionEvent.Instance.setBattleItemEvent -= setBattleItemResult;
		}
	}
	
	// called while enter this state.
	public override void enterState(EnterStateParam param)
	{
		setGameConnectionEventHandler(true);
		
		_charIconHandler.enterState(param);
		
		_selectedItemCharSupporterInfo = null;
		
		if (param is EnterStateZhuangBeiParam)
		{
			// State param.
			_selectedItemCharSupporterInfo = ((EnterStateZhuangBeiParam)param)._selectedItemCharSupporterInfo;
			
			#region Item
			// The action string names the control to highlight and chooses the mode, and `true`
			// resets the scroll position. An unmatched action applies no mode.
			switch (((EnterStateZhuangBeiParam)param)._action)
			{
			case "radWuQi":
				GUIMain.Instance.selectGUIComponent(_equipTypeGroup, ((EnterStateZhuangBeiParam)param)._action);
				changeMode(Mode.WEAPON, true);
				break;
				
			case "radTouKui":
				GUIMain.Instance.selectGUIComponent(_equipTypeGroup, ((EnterStateZhuangBeiParam)param)._action);
				changeMode(Mode.TOU_KUI, true);
				break;
				
			case "radKuiJia":
				GUIMain.Instance.selectGUIComponent(_equipTypeGroup, ((EnterStateZhuangBeiParam)param)._action);
				changeMode(Mode.KUI_JIA, true);
				break;
				
			case "radTuiJia":
				GUIMain.Instance.selectGUIComponent(_equipTypeGroup, ((EnterStateZhuangBeiParam)param)._action);
				changeMode(Mode.TUI_JIA, true);
				break;
				
			case "radShiPin":
				GUIMain.Instance.selectGUIComponent(_equipTypeGroup, ((EnterStateZhuangBeiParam)param)._action);
				changeMode(Mode.SHI_PIN, true);
				break;
				
			case "radSupporterWuQi":
				GUIMain.Instance.selectGUIComponent(_equipSupporterGroup, ((EnterStateZhuangBeiParam)param)._action);
				changeMode(Mode.SUPPORTER_WEAPON, true);
				break;
				
			case "radSupporterFaBao":
				GUIMain.Instance.selectGUIComponent(_equipSupporterGroup, ((EnterStateZhuangBeiParam)param)._action);
				changeMode(Mode.SUPPORTER_FA_BAO, true);
				break;
				
			case "btnItem1":
				GUIMain.Instance.selectGUIComponent(_rMenuItemGroup, ((EnterStateZhuangBeiParam)param)._action);
				changeMode(Mode.FOOD_1, true);
				break;
				
			case "btnItem2":
				GUIMain.Instance.selectGUIComponent(_rMenuItemGroup, ((EnterStateZhuangBeiParam)param)._action);
				changeMode(Mode.FOOD_2, true);
				break;
				
			case "btnItem3":
				GUIMain.Instance.selectGUIComponent(_rMenuItemGroup, ((EnterStateZhuangBeiParam)param)._action);
				changeMode(Mode.FOOD_3, true);
				break;
			#endregion
			
			#region Char
			// All three character slots highlight the same `btnChangeChar` button; only the mode
			// differs.
			case "changeChar1":
				GUIMain.Instance.selectGUIComponent(_rMenuGroup, "btnChangeChar");
				changeMode(Mode.CHAR_1, true);
				break;
				
			case "changeChar2":
				GUIMain.Instance.selectGUIComponent(_rMenuGroup, "btnChangeChar");
				changeMode(Mode.CHAR_2, true);
				break;
				
			case "changeChar3":
				GUIMain.Instance.selectGUIComponent(_rMenuGroup, "btnChangeChar");
				changeMode(Mode.CHAR_3, true);
				break;
			#endregion
			
			#region support
			case "changeSupporter":
				GUIMain.Instance.selectGUIComponent(_rMenuGroup, "btnChangeChar");
				changeMode(Mode.SUPPORTER, true);
				break;
			#endregion
			}
		}
	}
	
	/// <summary>
	/// Returns true when the press is handled here. Every press in the scroll-list group counts as
	/// handled, even when the button is not `btnEquip`.
	/// </summary>
	public override bool onButtonPressed(GUIMain.GUIComponentGroup componentGroup, int listItemIndex, GUIMain.GUIComponent component)
	{
		string groupName = componentGroup._groupName;
		string name = component._name;

		if (groupName == "zhuangBeiA")
		{
			if (name == "btnBack")
			{
				// Back always returns to the `GUIBuZhengStateHandler` screen with no parameter.
				GUIStateHandler guiStateHandler = GUIStateHandler.attachComponentTo<GUIBuZhengStateHandler>(gameObject);
				GUIMainEventHandler.Instance.updateState(guiStateHandler, null);
				return true;
			}
		}
		else if (groupName == "zhuangBeiEquipType")
		{
			if (name == "radWuQi")
			{
				changeMode(Mode.WEAPON, true);
				return true;
			}
			else if (name == "radTouKui")
			{
				changeMode(Mode.TOU_KUI, true);
				return true;
			}
			else if (name == "radKuiJia")
			{
				changeMode(Mode.KUI_JIA, true);
				return true;
			}
			else if (name == "radTuiJia")
			{
				changeMode(Mode.TUI_JIA, true);
				return true;
			}
			else if (name == "radShiPin")
			{
				changeMode(Mode.SHI_PIN, true);
				return true;
			}
		}
		else if (groupName == "zhuangBeiEquipSupporter")
		{
			if (name == "radSupporterWuQi")
			{
				changeMode(Mode.SUPPORTER_WEAPON, true);
				return true;
			}
			else if (name == "radSupporterFaBao")
			{
				changeMode(Mode.SUPPORTER_FA_BAO, true);
				return true;
			}
		}
		else if (groupName == "zhuangBeiRMenuItem")
		{
			if (name == "btnItem1")
			{
				changeMode(Mode.FOOD_1, true);
				return true;
			}
			else if (name == "btnItem2")
			{
				changeMode(Mode.FOOD_2, true);
				return true;
			}
			else if (name == "btnItem3")
			{
				changeMode(Mode.FOOD_3, true);
				return true;
			}
		}
		else if (groupName == "zhuangBeiEquiped")
		{
		    if (name == "btnSort")
			{
				GUIPopupSortStateHandler.FilterMethod filterMethod = GUIPopupSortStateHandler.FilterMethod.CANG_KU_JIANG_FU;
				// The popup key adds the mode number to this object's hash code, so each mode
				// sorts under its own key; the popup hands its reordered list back through
				// `sortDelegate`.
				GUIPopupSortStateHandler.Instance.display(filterMethod, this.GetHashCode() + (int)_selectedMode, _displayList, sortDelegate);
				return true;
			}
			else if (name == "btnUnequip")
			{
				// Unequipping needs a selected target; which action runs depends on the kind of
				// thing shown in the equipped slot.
				if (_selectedItemCharSupporterInfo != null && _equipedItemCharSupporterInfo != null)
				{
					if (_equipedItemCharSupporterInfo._isItem) // Item.
					{
						if (_equipedItemCharSupporterInfo.ItemData.itemInfo.itemClass == InvItemClass.EQUIP)
						{
							unequipItem(_equipedItemCharSupporterInfo.ItemData);
						}
						else if (_equipedItemCharSupporterInfo.ItemData.itemInfo.itemClass == InvItemClass.FOOD)
						{
							// For food, a null item clears the battle-item slot that belongs to
							// the current food mode.
							setBattleItem(null);
						}
					}
					else if (_equipedItemCharSupporterInfo._isChar) // Character.
					{
						// A character is removed only while the team has at least two members, so
						// this button cannot empty the team.
						if (Inventory.mainInstance.battleCharUniqueIds.Count >= 2)
						{
							unequipChar();
						}
					}
					else if (_equipedItemCharSupporterInfo._isSupporter) // Supporter.
					{
						unequipSupporter();
					}
				}
				return true;
			}
		}
		else if (groupName == "zhuangBeiScrollList")
		{
			if (name == "btnEquip")
			{
				// `listItemIndex` is the scroll row, which indexes `_displayList` directly.
				if (_displayList[listItemIndex]._isItem) // Item.
				{
					if (_displayList[listItemIndex].ItemData.itemInfo.itemClass == InvItemClass.EQUIP)
					{
						equipItem(_displayList[listItemIndex].ItemData);
					}
					else if (_displayList[listItemIndex].ItemData.itemInfo.itemClass == InvItemClass.FOOD)
					{
						setBattleItem(_displayList[listItemIndex].ItemData);
					}
				}
				else if (_displayList[listItemIndex]._isChar) // Character.
				{
					// Offline, before tutorial flag 15 is set, characters go into the tutorial
					// team list instead of the real battle team.
					if (!GameConfig.OnlineMode && !Inventory.mainInstance.tutorFlags[15])
					{
						equipTutorChar(_displayList[listItemIndex].CharAttrib);
					}
					else
					{
						equipChar(_displayList[listItemIndex].CharAttrib);
					}
					
					// Offline, the change is already applied, so the screen returns to the
					// `GUIBuZhengStateHandler` screen at once; online, it stays until the result
					// event refreshes it.
					if (!GameConfig.OnlineMode)
					{
						GUIStateHandler guiStateHandler = GUIStateHandler.attachComponentTo<GUIBuZhengStateHandler>(gameObject);
						GUIMainEventHandler.Instance.updateState(guiStateHandler, null);
						return true;
					}
				}
				else if (_displayList[listItemIndex]._isSupporter) // Supporter.
				{
					equipSupporter(_displayList[listItemIndex].SupporterAttrib);
					
					if (!GameConfig.OnlineMode)
					{
						GUIStateHandler guiStateHandler = GUIStateHandler.attachComponentTo<GUIBuZhengStateHandler>(gameObject);
						GUIMainEventHandler.Instance.updateState(guiStateHandler, null);
						return true;
					}
				}
			}
			
			return true;
		}
		
		return false;
	}
	
	/// <summary>
	/// Draws the placeholder components of this screen by hand. Returns true once a component is
	/// drawn here, and false for names not handled here or for empty slot icons.
	/// </summary>
	public override bool onDummyDrawComponent(GUIMain.GUIComponentGroup componentGroup, int listItemIndex, GUIMain.GUIComponent component)
	{
		string groupName = componentGroup._groupName;
		string name = component._name;
		
		Rect drawRect = component._rect;
		
		if (groupName == "zhuangBeiRMenuItem")
		{
			if (name == "battleItemIcon1")
			{
				// The three icons map to battle-item slots 0, 1 and 2.
				return _charIconHandler.drawBattleItemIcon(drawRect, 0);
			}
			else if (name == "battleItemIcon2")
			{
				return _charIconHandler.drawBattleItemIcon(drawRect, 1);
			}
			else if (name == "battleItemIcon3")
			{
				return _charIconHandler.drawBattleItemIcon(drawRect, 2);
			}
		}
		else if (groupName == "zhuangBeiEquiped" || groupName == "zhuangBeiScrollList")
		{
			ItemCharSupporterInfo itemCharSupporterInfo = null;
			if (groupName == "zhuangBeiScrollList")
			{
				// Rows past the list end draw nothing. Each row's rect is offset by its index
				// times the per-item delta; for example, row 2 with a delta Y of 80 draws 160
				// below row 0.
				if (listItemIndex < _displayList.Count)
				{
					drawRect.x += listItemIndex * componentGroup._listItemDetail._nextItemDeltaX;
					drawRect.y += listItemIndex * componentGroup._listItemDetail._nextItemDeltaY;
					itemCharSupporterInfo = _displayList[listItemIndex];
				}
			}
			else
			{
				// The equipped panel uses the shared slot object, and an empty slot becomes null
				// so nothing is drawn.
				itemCharSupporterInfo = _equipedItemCharSupporterInfo.isEmpty()? null: _equipedItemCharSupporterInfo;
			}
			
			// no icon!
			if (itemCharSupporterInfo == null)
			{
				return true;
			}
			
			if (name == "icon")
			{
				// The frame texture fills the rect; the item icon is then drawn 3 px inside it at
				// 62×62.
				GUI.DrawTexture(drawRect, component._texture2DList[0]);
				
				drawRect.x += 3f;
				drawRect.y += 3f;
				drawRect.width = 62;
				drawRect.height = 62;
				
				GUI.DrawTexture(drawRect, itemCharSupporterInfo.getDisplayIcon());
				return true;
			}
			// Pop up item info listener.
			else if (name == "btnIcon")
			{
				// Popup card.
				if (ItemCharSupporterInfo.canDisplayPopupCard(itemCharSupporterInfo))
				{
					// The dummy button returns true when clicked; the card popup opens only for
					// entries that allow it.
					if (GUIMain.Instance.drawDummyButton(drawRect))
					{
						if (ItemCharSupporterInfo.canDisplayPopupCard(itemCharSupporterInfo))
						{
							GUIPopupCardStateHandler.Instance.display(itemCharSupporterInfo, false);
						}
					}
				}
				return true;
			}
			else if (name == "embedIcon")
			{
				if (itemCharSupporterInfo._isItem)
				{
					// Draws one socket frame per embed entry and overlays the filled texture where
					// the entry is non-null, stepping 24 px each time. For example, three entries
					// with only the middle one set draw sockets at x, x+24 and x+48, with only
					// x+24 filled.
					InvItemInfo[] embedItemInfo = itemCharSupporterInfo.getEmbedItemInfo();
					if (embedItemInfo != null)
					{
						for (int i = 0; i < embedItemInfo.Length; i++)
						{
							GUI.DrawTexture(drawRect, component._texture2DList[0]);
							
							if (embedItemInfo[i] != null)
							{
								GUI.DrawTexture(drawRect, component._texture2DList[1]);
							}
							
							drawRect.x += 24f;
						}
					}
				}
				return true;
			}
			else if (name == "star")
			{
				if (itemCharSupporterInfo.canDisplayQuality())
				{
					int maxStar = itemCharSupporterInfo.getMaxQuality();
					// The loop is inclusive, so it draws `maxStar + 1` stars, and stars 0 through
					// the quality are filled. For example, max 4 and quality 2 give five stars
					// with the first three filled; each star advances x by its own texture width.
					for (int i = 0; i <= maxStar; i++)
					{
						if (itemCharSupporterInfo.getQuality() >= i)
						{
							GUI.DrawTexture(drawRect, component._texture2DList[1]);
							drawRect.x += component._texture2DList[1].width;
						}
						else
						{
							GUI.DrawTexture(drawRect, component._texture2DList[0]);
							drawRect.x += component._texture2DList[0].width;
						}
					}
				}
				return true;
			}
			else if (name == "rare")
			{
				if (itemCharSupporterInfo.canDisplayRare())
				{
					// The rare value is used directly as the index into the component's texture
					// list.
					GUI.DrawTexture(drawRect, component._texture2DList[itemCharSupporterInfo.getRare()]);
				}
				return true;
			}
			else if (name == "level")
			{
				string itemName;
				int levelOrQuantity;
				if (itemCharSupporterInfo.getLevelOrQuantity(TextResLang.textResInstance, out itemName, out levelOrQuantity))
				{
					GUI.Label(drawRect, itemName + levelOrQuantity.ToString(), GUIMain._middleLeftLabel);
				}
				return true;
			}
			else if (name == "name")
			{
				GUI.Label(drawRect, itemCharSupporterInfo.getDisplayName(TextResLang.textResInstance), GUIMain._middleLeftLabel);
				return true;
			}
			else if (name == "attr")
			{
				// Checks up to four attribute slots, and only those that `getAttr` accepts are
				// drawn and advance x. Style 1 appends "%", style 2 shows only the name, and any
				// other style shows the name and value. Style 4 steps 130 px; others step 160 px.
				for (int i = 0; i < 4; i++)
				{
					string attrName;
					string attrDisplayName;
					int attrValue;
					int attrDisplayStyle;
					
					if (itemCharSupporterInfo.getAttr(TextResLang.textResInstance, i, out attrName, out attrDisplayName, out attrValue, out attrDisplayStyle, false))
					{
						if (attrDisplayStyle == 1)
						{
							GUI.Label(drawRect, attrDisplayName + attrValue.ToString() + "%", GUIMain._upperLeftLabel);
						}
						else if (attrDisplayStyle == 2)
						{
							GUI.Label(drawRect, attrDisplayName, GUIMain._upperLeftLabel);
						}
						else
						{
							GUI.Label(drawRect, attrDisplayName + attrValue.ToString(), GUIMain._upperLeftLabel);
						}
						
						drawRect.x += (attrDisplayStyle == 4) ? 130 : 160;
					}
				}
				return true;
			}
			else if (name == "btnEquip")
			{
				// In food modes, a food already assigned to any battle slot gets no equip button,
				// so one food cannot fill two slots from this list. Food-mode lists hold only
				// items, so `ItemData` is set.
				if (_selectedMode == Mode.FOOD_1 || _selectedMode == Mode.FOOD_2 || _selectedMode == Mode.FOOD_3)
				{
					foreach (int itemId in Inventory.mainInstance.battleItemIds)
					{
						if (itemCharSupporterInfo.ItemData.itemInfo.itemId == itemId)
						{
							{
								// Ignore draw this button.
								return true;
							}
						}
					}
				}

				// The equip button is drawn here instead of by default, so it can be skipped per
				// row. It reuses the style from `GUIMain` with this component's two backgrounds
				// swapped in.
				GUIStyle guiStyle = GUIMain.Instance.getGUIStyle();
				guiStyle.normal.background = component._texture2DList[0];
				guiStyle.active.background = component._texture2DList[1];
				
				if (GUI.Button(drawRect, string.Empty, guiStyle))
				{
					// trigger onButtonPressed.
					GUIMain.Instance.onButtonPressed(componentGroup, listItemIndex, component);
				}
				
				return true;
			}
		}
		else if (groupName == "zhuangBeiEquipType")
		{
			if (name == "wuQi")
			{
				// The char equipment slots use texture indices 0 to 4. An empty slot returns
				// false, and an item icon is moved in by 3 and 4 px and shrunk by 10 px in both
				// directions.
				if (_equipItemTexture[0] != null)
				{
					if (_iconTexture[0])
					{
						drawRect.x += 3f;
						drawRect.y += 4f;
						drawRect.width -= 10f;
						drawRect.height -= 10f;
					}
					GUI.DrawTexture(drawRect, _equipItemTexture[0]);
					return true;
				}
				return false;
			}
			else if (name == "touKui")
			{
				if (_equipItemTexture[1] != null)
				{
					if (_iconTexture[1])
					{
						drawRect.x += 3f;
						drawRect.y += 4f;
						drawRect.width -= 10f;
						drawRect.height -= 10f;
					}
					GUI.DrawTexture(drawRect, _equipItemTexture[1]);
					return true;
				}
				return false;
			}
			else if (name == "kuiJia")
			{
				if (_equipItemTexture[2] != null)
				{
					if (_iconTexture[2])
					{
						drawRect.x += 3f;
						drawRect.y += 4f;
						drawRect.width -= 10f;
						drawRect.height -= 10f;
					}
					GUI.DrawTexture(drawRect, _equipItemTexture[2]);
					return true;
				}	return false;
			}
			else if (name == "tuiJia")
			{
				if (_equipItemTexture[3] != null)
				{
					if (_iconTexture[3])
					{
						drawRect.x += 3f;
						drawRect.y += 4f;
						drawRect.width -= 10f;
						drawRect.height -= 10f;
					}
					GUI.DrawTexture(drawRect, _equipItemTexture[3]);
					return true;
				}
				return false;
			}
			else if (name == "shiPin")
			{
				if (_equipItemTexture[4] != null)
				{
					if (_iconTexture[4])
					{
						drawRect.x += 3f;
						drawRect.y += 4f;
						drawRect.width -= 10f;
						drawRect.height -= 10f;
					}
					GUI.DrawTexture(drawRect, _equipItemTexture[4]);
					return true;
				}
				return false;
			}
		}
		else if (groupName == "zhuangBeiEquipSupporter")
		{
			if (name == "supporterWuQi")
			{
				// Supporter slots reuse indices 0 and 1 of the same arrays, which
				// `updateEquipButtonIcon` fills in the order of
				// `SupporterAttrib.EQUIP_SLOT_SUBCLASS`.
				if (_equipItemTexture[0] != null)
				{
					if (_iconTexture[0])
					{
						drawRect.x += 3f;
						drawRect.y += 4f;
						drawRect.width -= 10f;
						drawRect.height -= 10f;
					}
					GUI.DrawTexture(drawRect, _equipItemTexture[0]);
					return true;
				}
				return false;
			}
			else if (name == "supporterFaBao")
			{
				if (_equipItemTexture[1] != null)
				{
					if (_iconTexture[1])
					{
						drawRect.x += 3f;
						drawRect.y += 4f;
						drawRect.width -= 10f;
						drawRect.height -= 10f;
					}
					GUI.DrawTexture(drawRect, _equipItemTexture[1]);
					return true;
				}
				return false;
			}
		}
		return false;
	}
	
	/// <summary>
	/// Rebuilds the whole screen for `mode`: it resets the equipped slot, hides every panel and
	/// restores default positions, then lets the mode's case refill the list and show its panels.
	/// Afterwards it sorts the list and syncs the scroll count. Button presses pass `true` to jump
	/// back to the top; refresh calls keep the current scroll position.
	/// </summary>
	void changeMode(Mode mode, bool resetScrollPos=false)
	{
		_selectedMode = mode;
		
		_displayList.Clear();
		
		Inventory inventory = Inventory.mainInstance;
		
		CharAttrib charAttrib; // Char的属性
		
		// 清除已装备的物件。
		_equipedItemCharSupporterInfo.reset();
		
		// 隐藏所有界面控件。
		_rMenuGroup._visible = false;
		_rMenuItemGroup._visible = false;
		_equipTypeGroup._visible = false;
		_equipSupporterGroup._visible = false;
		_btnBack._visible = false;
		
		// Restoring the defaults before a case adds the delta keeps positions from drifting. A
		// default x of 200 becomes 110 in food mode and stays 110 on every later refresh.
		_bgGroup._groupRect.x = _defaultBgGroupX;
		_equipedGroup._groupRect.x = _defaultEquipedGroupX;
		_scrollList._groupRect.x = _defaultScrollListX;
		
		switch (mode)
		{
		#region Weapon, ToukKui, Kuijia, Tuijia, ShiPin, SupporterWeapon, Supporter FaBao
		case Mode.WEAPON:
		case Mode.TOU_KUI:
		case Mode.KUI_JIA:
		case Mode.TUI_JIA:
		case Mode.SHI_PIN:
		case Mode.SUPPORTER_WEAPON:
		case Mode.SUPPORTER_FA_BAO:
			// The five character modes show the char equipment tabs, and the two supporter modes
			// show the supporter tabs.
			_equipTypeGroup._visible = mode < Mode.SUPPORTER_WEAPON? true: false;
			_equipSupporterGroup._visible = mode >= Mode.SUPPORTER_WEAPON? true: false;
			
			// Indexed by `(int)mode` for the seven equipment modes; for example,
			// `SUPPORTER_FA_BAO` is 6 and maps to `SUPPORTER_FABAO`.
			InvItemSubClass[] invItemSubClass = {InvItemSubClass.WEAPON, InvItemSubClass.TOUKUI, InvItemSubClass.KUIJIA, InvItemSubClass.TUIJIA, InvItemSubClass.SHIPIN, InvItemSubClass.SUPPORTER_WEAPON, InvItemSubClass.SUPPORTER_FABAO};
			
			// In the offline tutorial, the inventory is ignored. Once `_tutorStep` is 1, each
			// equipment mode lists one item created from a fixed info id. `SHI_PIN` and the two
			// supporter modes fall through and keep the initial id 4027.
			if (!GameConfig.OnlineMode && !Inventory.mainInstance.tutorFlags[15] && GUITutorStateHandler.Instance.enableTutor())
			{
				if (_tutorStep == 1)
				{
					int itemInfoId = 4027;
					
					if (mode == Mode.WEAPON) // WEAPON
					{
						itemInfoId = 4027;
					}
					else if (mode == Mode.TOU_KUI) // TOUKUI
					{
						itemInfoId = 4003;
					}
					else if (mode == Mode.KUI_JIA) // KUIJIA
					{
						itemInfoId = 4004;
					}
					else if (mode == Mode.TUI_JIA) // TUIJIA
					{
						itemInfoId = 4005;
					}
					
					InvItemInfo itemInfo = Inventory.mainInstance.invItemInfoRes.getItemInfo(itemInfoId);
					InvItemData itemData = InvItemData.createItemData(itemInfo, 1, 0);
					ItemCharSupporterInfo pendingItemCharSupporterInfo = new ItemCharSupporterInfo();
					pendingItemCharSupporterInfo.ItemData = itemData;
					
					_displayList.Add(pendingItemCharSupporterInfo);
				}
			}
			else
			{
				foreach (InvItemData invItemData in inventory.invItemDataArray)
				{
					InvItemInfo itemInfo = invItemData.itemInfo;
					
					// An item is listed when its subclass matches the mode, it is not equipped by
					// anyone, and the selected character or supporter can equip it. With no
					// selected target, the list stays empty.
					if (itemInfo.itemSubClass == invItemSubClass[(int)mode] && !Inventory.mainInstance.isItemEquiped(invItemData))
					{
						if (_selectedItemCharSupporterInfo != null && 
							((_selectedItemCharSupporterInfo._isChar && _selectedItemCharSupporterInfo.CharAttrib.canEquipItem(invItemData))
							||
							(_selectedItemCharSupporterInfo._isSupporter && _selectedItemCharSupporterInfo.SupporterAttrib.canEquipItem(invItemData))))
						{
							ItemCharSupporterInfo itemCharSupporterInfo = new ItemCharSupporterInfo();
							itemCharSupporterInfo.ItemData = invItemData;
							_displayList.Add(itemCharSupporterInfo);
						}
					}
				}
			}
			
			// The equipped panel shows the first item of the selected target whose subclass
			// matches the mode.
			if (_selectedItemCharSupporterInfo != null) {
				if (_selectedItemCharSupporterInfo._isChar) {
					foreach (InvItemData invItemData_ in _selectedItemCharSupporterInfo.CharAttrib.equipment) {
						if (invItemData_ != null)
						{
							InvItemInfo itemInfo = invItemData_.itemInfo;
							if (itemInfo.itemSubClass == invItemSubClass[(int)mode])
							{
								_equipedItemCharSupporterInfo.ItemData = invItemData_;
								break;
							}
						}
					}
				}
				else if (_selectedItemCharSupporterInfo._isSupporter) {
					foreach (InvItemData invItemData_ in _selectedItemCharSupporterInfo.SupporterAttrib.equipment) {
						if (invItemData_ != null) {
							InvItemInfo itemInfo = invItemData_.itemInfo;
							if (itemInfo.itemSubClass == invItemSubClass[(int)mode])
							{
								_equipedItemCharSupporterInfo.ItemData = invItemData_;
								break;
							}
						}
					}
				}
			}
			
			// Only the equipment modes refresh the slot icons on the tab buttons.
			updateEquipButtonIcon();
			break;
		#endregion
		
		#region Item1, Item2, Item3
		case Mode.FOOD_1:
		case Mode.FOOD_2:
		case Mode.FOOD_3:
			// 显示相关控件。
			_rMenuItemGroup._visible = true;
			_btnBack._visible = true;
			_bgGroup._groupRect.x += _rightMenuDeltaX;
			_equipedGroup._groupRect.x += _rightMenuDeltaX;
			_scrollList._groupRect.x += _rightMenuDeltaX;
			
			// Every food in the inventory is listed, whether or not it is already in a battle
			// slot.
			foreach (InvItemData invItemData in inventory.invItemDataArray)
			{
				InvItemInfo itemInfo = invItemData.itemInfo;
				
				if (itemInfo.itemClass == InvItemClass.FOOD)
				{
					bool flag = false;
					
					if (!flag)
					{
						ItemCharSupporterInfo itemCharSupporterInfo = new ItemCharSupporterInfo();
						itemCharSupporterInfo.ItemData = invItemData;
						_displayList.Add(itemCharSupporterInfo);
					}
				}
			}
			
			// The slot for the mode is `mode - FOOD_1`; for example, `FOOD_2` is slot 1. It is
			// shown as equipped only when `battleItemIds` reaches that index and its id matches a
			// listed food.
			for (int i = 0; i < inventory.battleItemIds.Count; i++)
			{
				if ((int)mode - (int)Mode.FOOD_1 == i)
				{
					int battleItemId = inventory.battleItemIds[i];
					foreach (ItemCharSupporterInfo itemCharSupporterInfo in _displayList)
					{
						if (itemCharSupporterInfo._isItem && itemCharSupporterInfo.ItemData.itemInfo.itemId == battleItemId)
						{
							_equipedItemCharSupporterInfo.ItemData = itemCharSupporterInfo.ItemData;
							break;
						}
					}
					break;
				}
			}
			
			_charIconHandler.refreshBattleItemInfo();
			break;
		#endregion
		
		#region Char1, Char2, Char3
		case Mode.CHAR_1:
		case Mode.CHAR_2:
		case Mode.CHAR_3:
			// 显示相关控件。
			_rMenuGroup._visible = true;
			_btnBack._visible = true;
			_bgGroup._groupRect.x += _rightMenuDeltaX;
			_equipedGroup._groupRect.x += _rightMenuDeltaX;
			_scrollList._groupRect.x += _rightMenuDeltaX;
			
			// In the offline tutorial, only `CHAR_2` lists anything. At step 0 it offers the fixed
			// character and advances to step 1, and that step then switches the equipment modes to
			// their tutorial items.
			if (!GameConfig.OnlineMode && !Inventory.mainInstance.tutorFlags[15] && GUITutorStateHandler.Instance.enableTutor() && (mode == Mode.CHAR_2))
			{
				if (_tutorStep == 0)
				{
					CharInfo charInfo = Inventory.mainInstance.charInfoRes.getCharInfo(1006);
					charAttrib = CharAttrib.createCharAttrib(charInfo, 0);
					ItemCharSupporterInfo itemCharSupporterInfo = new ItemCharSupporterInfo();
					itemCharSupporterInfo.CharAttrib = charAttrib;
					_displayList.Add(itemCharSupporterInfo);
					
					_tutorStep++;
				}
			}
			else
			{
				// Characters are listed only when nothing is selected or the selection is a
				// character, so a selected supporter gets an empty character list.
				if (_selectedItemCharSupporterInfo == null || _selectedItemCharSupporterInfo.isEmpty() || _selectedItemCharSupporterInfo._isChar == true)
				{
					List<int> uniqueNameIdList = new List<int>();
					// Collects the name ids of all team characters and the battle supporter. The
					// selected character's own id is removed so that it can be swapped for another
					// character with the same name id; `Remove` drops only the first match.
					getBattleUniqueNameId(uniqueNameIdList);
					
					// 去掉已经选择的Char.
					if (_selectedItemCharSupporterInfo != null && _selectedItemCharSupporterInfo._isChar)
					{
						uniqueNameIdList.Remove(_selectedItemCharSupporterInfo.CharAttrib.charInfo.charUniqueNameId);
					}
					
					
					// A character is excluded when its unique id is in the team, or when its name
					// id matches a team member's, so two copies of the same character cannot be
					// fielded.
					foreach (CharAttrib att in inventory.charAttribArray)
					{
						bool flag = false;
						
						// 已经在战场上的Char.
						foreach (string charUniqueId in inventory.battleCharUniqueIds)
						{
							if (att.charUniqueId == charUniqueId)
							{
								flag = true;
								break;
							}
						}
						
						// 已经装备的Char.
						if (!flag)
						{
							foreach (int uniqueNameId in uniqueNameIdList)
							{
								if (att.charInfo.charUniqueNameId == uniqueNameId)
								{
									flag = true;
									break;
								}
							}
						}
						
						// 过滤掉已经出战的单位。
						if (!flag)
						{
							ItemCharSupporterInfo itemCharSupporterInfo = new ItemCharSupporterInfo();
							itemCharSupporterInfo.CharAttrib = att;
							_displayList.Add(itemCharSupporterInfo);
						}
					}
				}
			}
			
			// Init value.
			if (_selectedItemCharSupporterInfo != null && _selectedItemCharSupporterInfo._isChar)
			{
				_equipedItemCharSupporterInfo.CharAttrib = _selectedItemCharSupporterInfo.CharAttrib;
			}
			break;
		#endregion
		
		#region Supporter
		case Mode.SUPPORTER:
			// 显示相关控件。
			_rMenuGroup._visible = true;
			_btnBack._visible = true;
			_bgGroup._groupRect.x += _rightMenuDeltaX;
			_equipedGroup._groupRect.x += _rightMenuDeltaX;
			_scrollList._groupRect.x += _rightMenuDeltaX;
			
			// The supporter list follows the same rules as the character list: it is built only
			// with no selection or a selected supporter, it skips the current battle supporter by
			// unique id, and it skips name ids already in use.
			if (_selectedItemCharSupporterInfo == null || _selectedItemCharSupporterInfo.isEmpty() || _selectedItemCharSupporterInfo._isSupporter == true)
			{
				List<int> uniqueNameIdList = new List<int>();
				getBattleUniqueNameId(uniqueNameIdList);
				
				// 去掉已经选择的Char.
				if (_selectedItemCharSupporterInfo != null && _selectedItemCharSupporterInfo._isSupporter)
				{
					uniqueNameIdList.Remove(_selectedItemCharSupporterInfo.SupporterAttrib.supporterInfo.charUniqueNameId);
				}
				
				foreach (SupporterAttrib att in inventory.supporterAttribArray)
				{
					if (att.charUniqueId != Inventory.mainInstance.battleSupporterUniqueId)
					{
						bool flag = false;
						
						// 已经装备的Char.
						if (!flag)
						{
							foreach (int uniqueNameId in uniqueNameIdList)
							{
								if (att.supporterInfo.charUniqueNameId == uniqueNameId)
								{
									flag = true;
									break;
								}
							}
						}
						
						// 过滤掉已经出战的单位。
						if (!flag)
						{
							ItemCharSupporterInfo itemCharSupporterInfo = new ItemCharSupporterInfo();
							itemCharSupporterInfo.SupporterAttrib = att;
							
							_displayList.Add(itemCharSupporterInfo);
						}
					}
				}
			}
			
			// Init value.
			if (_selectedItemCharSupporterInfo != null && _selectedItemCharSupporterInfo._isSupporter)
			{
				_equipedItemCharSupporterInfo.SupporterAttrib = _selectedItemCharSupporterInfo.SupporterAttrib;
			}
			break;
		#endregion
		default:
			// Unreachable for the members listed, but it would skip the sorting and the
			// scroll-count update.
			return;
		}
		
		// Offline, once tutorial flag 15 is set, every rebuild in `CHAR_2` saves the game.
		if (!GameConfig.OnlineMode && Inventory.mainInstance.tutorFlags[15])
		{
			if (mode == Mode.CHAR_2)
			{
				Inventory.mainInstance.saveGame();
			}
		}
		
		// Sort.
		if (_displayList.Count > 1)
		{
			if (_sortFlag == true)
			{
				ItemCharSupporterInfo.Sort(_displayList, new ItemCharSupporterInfo.RareDecendingComparer());
			}
			else
			{
				ItemCharSupporterInfo.Sort(_displayList, new ItemCharSupporterInfo.RareAscendingComparer());
			}
		}
		
		// The scroll list draws and accepts presses for exactly this many rows, so this must
		// follow every change to `_displayList`.
		_scrollList._listItemDetail._curItemCount = _displayList.Count;
		GUIMain.Instance.fixScrollPos(_scrollList, resetScrollPos);
	}
	
	/// <summary>
	/// Sets or clears (when null) the battle-item slot of the current food mode; the slot index is
	/// only meaningful in the `FOOD_1` to `FOOD_3` modes. Online, it sends the full slot list with
	/// that one entry replaced and waits for `setBattleItemResult`. Offline, it writes the id
	/// directly, ignores an index past the list end, and refreshes.
	/// </summary>
	void setBattleItem(InvItemData invItemData)
	{
		int index = (int)_selectedMode - (int)Mode.FOOD_1;
		
		if (invItemData == null)
		{
			// 装备取消
			if (GameConfig.OnlineMode)
			{
				GameSetBattleItemCmd cmd = new GameSetBattleItemCmd();
				cmd.reset();
				
				// Only the entries that exist in `battleItemIds` are copied; the rest of the
				// command stays as `reset` left it.
				for (int i = 0; i < Inventory.mainInstance.battleItemIds.Count; i++)
				{
					if (index == i)
					{
						cmd._itemId[i] = 0;
					}
					else
					{
						cmd._itemId[i] = Inventory.mainInstance.battleItemIds[i];
					}
				}
				GameConnectionEvent.Instance.excuteCmd(cmd);
			}
			else if (index < Inventory.mainInstance.battleItemIds.Count)
			{
				Inventory.mainInstance.battleItemIds[index] = 0;
				changeMode(_selectedMode);
			}
		}
		else
		{
			// 补充物品至3个空位
			while (Inventory.mainInstance.battleItemIds.Count < 3)
			{
				Inventory.mainInstance.battleItemIds.Add(0);
			}
			
			if (GameConfig.OnlineMode)
			{
				GameSetBattleItemCmd cmd = new GameSetBattleItemCmd();
				cmd.reset();
				
				for (int i = 0; i < Inventory.mainInstance.battleItemIds.Count; i++)
				{
					if (index == i)
					{
						cmd._itemId[i] = invItemData.itemInfo.itemId;
					}
					else
					{
						cmd._itemId[i] = Inventory.mainInstance.battleItemIds[i];
					}
				}
				GameConnectionEvent.Instance.excuteCmd(cmd);
			}
			else if (index < Inventory.mainInstance.battleItemIds.Count)
			{
				Inventory.mainInstance.battleItemIds[index] = invItemData.itemInfo.itemId;
				changeMode(_selectedMode);
			}
		}
	}
	
	/// <summary>
	/// Removes an item from the selected character or supporter. It returns at once with no such
	/// target. Online, it sends an unequip command carrying the item's unique id and the owner's
	/// id. Offline, it changes the owner directly and rebuilds the mode.
	/// </summary>
	void unequipItem(InvItemData equipItemData)
	{
		if (_selectedItemCharSupporterInfo == null || (!_selectedItemCharSupporterInfo._isChar && !_selectedItemCharSupporterInfo._isSupporter))
			return;
		
		// 装备取消
		if (GameConfig.OnlineMode)
		{
			GameEuipItemCmd cmd = new GameEuipItemCmd();
			cmd._equipFlag = false;
			cmd._itemUID = equipItemData.itemUniqueId;
			cmd._itemId = equipItemData.itemInfo.itemId;
			
			if (_selectedItemCharSupporterInfo._isChar)
			{
				cmd._charUID = _selectedItemCharSupporterInfo.CharAttrib.charUniqueId;
			}
			else if (_selectedItemCharSupporterInfo._isSupporter)
			{
				cmd._supporterUID = _selectedItemCharSupporterInfo.SupporterAttrib.charUniqueId;
			}
			
			GameConnectionEvent.Instance.excuteCmd(cmd);
		}
		else
		{
			if (_selectedItemCharSupporterInfo._isChar)
			{
				_selectedItemCharSupporterInfo.CharAttrib.unequipItem(equipItemData);
				changeMode(_selectedMode);
			}
			else if (_selectedItemCharSupporterInfo._isSupporter)
			{
				_selectedItemCharSupporterInfo.SupporterAttrib.unequipItem(equipItemData);
				changeMode(_selectedMode);
			}
		}
	}
	
	/// <summary>
	/// Equips an item on the selected character or supporter, following the same online and offline
	/// paths as `unequipItem`. Offline, the previously equipped item returned through `out` is not
	/// used, because `changeMode` rereads the equipment anyway.
	/// </summary>
	void equipItem(InvItemData equipItemData)
	{
		if (_selectedItemCharSupporterInfo == null || (!_selectedItemCharSupporterInfo._isChar && !_selectedItemCharSupporterInfo._isSupporter))
			return;
		
		// 装备
		if (GameConfig.OnlineMode)
		{
			GameEuipItemCmd cmd = new GameEuipItemCmd();
			cmd._equipFlag = true;
			cmd._itemUID = equipItemData.itemUniqueId;
			cmd._itemId = equipItemData.itemInfo.itemId;

			if (_selectedItemCharSupporterInfo._isChar)
			{
				cmd._charUID = _selectedItemCharSupporterInfo.CharAttrib.charUniqueId;
			}
			else if (_selectedItemCharSupporterInfo._isSupporter)
			{
				cmd._supporterUID = _selectedItemCharSupporterInfo.SupporterAttrib.charUniqueId;
			}
			
			GameConnectionEvent.Instance.excuteCmd(cmd);
		}
		else
		{
			if (_selectedItemCharSupporterInfo._isChar)
			{
				InvItemData preEquipItemData;
				_selectedItemCharSupporterInfo.CharAttrib.equipItem(equipItemData, -1, out preEquipItemData, true);
				changeMode(_selectedMode);
			}
			else if (_selectedItemCharSupporterInfo._isSupporter)
			{
				InvItemData preEquipItemData;
				_selectedItemCharSupporterInfo.SupporterAttrib.equipItem(equipItemData, -1, out preEquipItemData, true);
				changeMode(_selectedMode);
			}
		}
	}
	
	// For normal online bu zhang trade off system.
	void equipChar(CharAttrib charAttrib)
	{
		// Battle team char unique id list.
		// -1 means no equiped char.
		int index = -1;
		if (_selectedItemCharSupporterInfo != null && _selectedItemCharSupporterInfo._isChar)
		{
			for (int i = 0; i < Inventory.mainInstance.battleCharUniqueIds.Count; i++)
			{
				if (Inventory.mainInstance.battleCharUniqueIds[i] == _selectedItemCharSupporterInfo.CharAttrib.charUniqueId)
				{
					index = i;
					break;
				}
			}
		}
		
		if (GameConfig.OnlineMode)
		{
			// For online game.
			
			_pendingEquipCharAttrib.reset();
			_pendingEquipCharAttrib.CharAttrib = charAttrib;
			
			GameEquipCharCmd cmd = new GameEquipCharCmd();
			cmd.reset();
			
			// Get curent index.
			int j = 0;
			for (int i = 0; i < Inventory.mainInstance.battleCharUniqueIds.Count; i++)
			{
				string charUniqueId = Inventory.mainInstance.battleCharUniqueIds[i];
				if (i == index)
				{
					cmd._charUID[j] = charAttrib.charUniqueId;
					// Each slot also needs the character's info id, taken from the inventory's
					// record for that unique id.
					cmd._charInfoId[j] = Inventory.mainInstance.getCharAttrib(charAttrib.charUniqueId).charInfo.charInfoId;
					++j;
				}
				else
				{
					cmd._charUID[j] = charUniqueId;
					cmd._charInfoId[j] = Inventory.mainInstance.getCharAttrib(charUniqueId).charInfo.charInfoId;
					++j;
				}
			}
			
			// No equip char, add new char
			if (index == -1 && j < 3)
			{
				cmd._charUID[j] = charAttrib.charUniqueId;
				cmd._charInfoId[j] = Inventory.mainInstance.getCharAttrib(charAttrib.charUniqueId).charInfo.charInfoId;
				++j;
			}
			
			GameConnectionEvent.Instance.excuteCmd(cmd);
		}
		else
		{
			// Offline, a replaced character first loses all its items, and only then is its slot
			// overwritten. A full team with no matching slot changes nothing, but the screen is
			// still rebuilt.
			bool isModified = false;
			if (index >= 0)
			{
				_selectedItemCharSupporterInfo.CharAttrib.unequipAllItem();
				Inventory.mainInstance.battleCharUniqueIds[index] = charAttrib.charUniqueId;
				isModified = true;
			}
			else if (Inventory.mainInstance.battleCharUniqueIds.Count < 3)
			{
				Inventory.mainInstance.battleCharUniqueIds.Add(charAttrib.charUniqueId);
				isModified = true;
			}
			
			if (isModified)
			{
				if (_selectedItemCharSupporterInfo == null)
				{
					_selectedItemCharSupporterInfo = new ItemCharSupporterInfo();
				}
				_selectedItemCharSupporterInfo.reset();
				_selectedItemCharSupporterInfo.CharAttrib = charAttrib;
			}
			changeMode(_selectedMode);
		}
	}
	
	// For tutorial, wait for char upgrade.
	void equipTutorChar(CharAttrib charAttrib)
	{
		// 重置
		Inventory.mainInstance.tutorBattleCharUniqueIds = new List<string>();
		// 把自己添加进行去
		Inventory.mainInstance.tutorBattleCharUniqueIds.Add(Inventory.mainInstance.battleCharUniqueIds[0]);
		
		// Battle team char unique id list.
		// -1 means no equiped char.
		int index = -1;
		if (_selectedItemCharSupporterInfo != null && _selectedItemCharSupporterInfo._isChar)
		{
			for (int i = 0; i < Inventory.mainInstance.tutorBattleCharUniqueIds.Count; i++)
			{
				if (Inventory.mainInstance.tutorBattleCharUniqueIds[i] == _selectedItemCharSupporterInfo.CharAttrib.charUniqueId)
				{
					index = i;
					break;
				}
			}
		}
		
		bool isModified = false;
		if (index >= 0)
		{
			Inventory.mainInstance.tutorBattleCharUniqueIds[index] = charAttrib.charUniqueId;
			isModified = true;
		}
		else if (Inventory.mainInstance.tutorBattleCharUniqueIds.Count < 3)
		{
			Inventory.mainInstance.tutorBattleCharUniqueIds.Add(charAttrib.charUniqueId);
			isModified = true;
		}
		
		if (isModified)
		{
			if (_selectedItemCharSupporterInfo == null)
			{
				_selectedItemCharSupporterInfo = new ItemCharSupporterInfo();
			}
			_selectedItemCharSupporterInfo.reset();
			_selectedItemCharSupporterInfo.CharAttrib = charAttrib;
		}
		changeMode(_selectedMode);
	}
	
	// For normal and tutorial buzhen system.
	void unequipChar()
	{
		// 装备取消
		if (_selectedItemCharSupporterInfo == null || !_selectedItemCharSupporterInfo._isChar)
			return;
		
		if (GameConfig.OnlineMode)
		{
			GameEquipCharCmd cmd = new GameEquipCharCmd();
			cmd.reset();

			int j = 0;
			for (int i = 0; i < Inventory.mainInstance.battleCharUniqueIds.Count; i++)
			{
				string charUniqueId = Inventory.mainInstance.battleCharUniqueIds[i];
				if (charUniqueId != _selectedItemCharSupporterInfo.CharAttrib.charUniqueId)
				{
					cmd._charUID[j] = charUniqueId;
					cmd._charInfoId[j] = Inventory.mainInstance.getCharAttrib(charUniqueId).charInfo.charInfoId;
					++j;
				}
			}
			GameConnectionEvent.Instance.excuteCmd(cmd);
		}
		else
		{
			for (int i = 0; i < Inventory.mainInstance.battleCharUniqueIds.Count; i++)
			{
				if (Inventory.mainInstance.battleCharUniqueIds[i] == _selectedItemCharSupporterInfo.CharAttrib.charUniqueId)
				{
					_selectedItemCharSupporterInfo.CharAttrib.unequipAllItem();
					Inventory.mainInstance.battleCharUniqueIds.RemoveAt(i);
					_selectedItemCharSupporterInfo.reset();
					break;
				}
			}
			changeMode(_selectedMode);
		}
	}
	
	/// <summary>
	/// Online, it sends the supporter's ids and waits for `equipSupporterResult`. Offline, it
	/// strips the items of the previously selected supporter, makes the new one the battle
	/// supporter and selects it.
	/// </summary>
	void equipSupporter(SupporterAttrib supporterAttrib)
	{
		if (GameConfig.OnlineMode)
		{
			GameEquipSupporterCmd cmd = new GameEquipSupporterCmd();
			cmd._supporterUID = supporterAttrib.charUniqueId;
			cmd._charInfoId = supporterAttrib.supporterInfo.charInfoId;
			
			GameConnectionEvent.Instance.excuteCmd(cmd);
		}
		else
		{
			if (_selectedItemCharSupporterInfo != null && _selectedItemCharSupporterInfo._isSupporter)
			{
				_selectedItemCharSupporterInfo.SupporterAttrib.unequipAllItem();
			}
			Inventory.mainInstance.battleSupporterUniqueId = supporterAttrib.charUniqueId;
			if (_selectedItemCharSupporterInfo == null)
			{
				_selectedItemCharSupporterInfo = new ItemCharSupporterInfo();
			}
			_selectedItemCharSupporterInfo.reset();
			_selectedItemCharSupporterInfo.SupporterAttrib = supporterAttrib;
			changeMode(_selectedMode);
		}
	}
	
	/// <summary>
	/// Online, an id of "0" and info id 0 mean "no supporter"; `equipSupporterResult` treats "0" or
	/// empty as a removal. Offline, the battle supporter id becomes an empty string, and the old
	/// supporter loses its items and its selection.
	/// </summary>
	void unequipSupporter()
	{
		if (_selectedItemCharSupporterInfo == null || !_selectedItemCharSupporterInfo._isSupporter)
			return;
		
		if (GameConfig.OnlineMode)
		{
			GameEquipSupporterCmd cmd = new GameEquipSupporterCmd();
			cmd._supporterUID = "0";
			cmd._charInfoId = 0;
			
			GameConnectionEvent.Instance.excuteCmd(cmd);
		}
		else
		{
			Inventory.mainInstance.battleSupporterUniqueId = string.Empty;
			_selectedItemCharSupporterInfo.SupporterAttrib.unequipAllItem();
			_selectedItemCharSupporterInfo.reset();
			changeMode(_selectedMode);
		}
	}
	
	/// <summary>
	/// Appends the name ids of every team character and of the battle supporter, at most one
	/// supporter, to the list the caller passes in; duplicates are kept.
	/// </summary>
	void getBattleUniqueNameId(List<int> uniqueNameIdList)
	{
		foreach (CharAttrib att in Inventory.mainInstance.charAttribArray)
		{
			foreach (string charUniqueId in Inventory.mainInstance.battleCharUniqueIds)
			{
				if (att.charUniqueId == charUniqueId)
				{
					uniqueNameIdList.Add(att.charInfo.charUniqueNameId);
					break;
				}
			}
		}
		
		foreach (SupporterAttrib att in Inventory.mainInstance.supporterAttribArray)
		{
			if (Inventory.mainInstance.battleSupporterUniqueId == att.charUniqueId)
			{
				uniqueNameIdList.Add(att.supporterInfo.charUniqueNameId);
				break;
			}
		}
	}
	
	/// <summary>
	/// Allocates fresh five-slot arrays on each call. Each equipped item goes into the slot whose
	/// position in the owner's `EQUIP_SLOT_SUBCLASS` matches its subclass. Slots with no item stay
	/// null and fall back to default drawing.
	/// </summary>
	void updateEquipButtonIcon()
	{
		_equipItemTexture = new Texture2D[5];
		_iconTexture = new bool[5];
		
		if (_selectedItemCharSupporterInfo != null)
		{
			if (_selectedItemCharSupporterInfo._isChar)
			{
				foreach (InvItemData invItemData in _selectedItemCharSupporterInfo.CharAttrib.equipment)
				{
					if (invItemData == null)
						continue;
					
					// Battle char all equipment's icon.
					for (int i = 0; i < CharAttrib.EQUIP_SLOT_SUBCLASS.Length; i++)
					{
						if (invItemData.itemInfo.itemSubClass == CharAttrib.EQUIP_SLOT_SUBCLASS[i])
						{
							_equipItemTexture[i] = invItemData.itemInfo.iconTexture;
							_iconTexture[i] = true;
							break;
						}
					}
				}
			}
			else if (_selectedItemCharSupporterInfo._isSupporter)
			{
				foreach (InvItemData invItemData in _selectedItemCharSupporterInfo.SupporterAttrib.equipment)
				{
					if (invItemData == null)
						continue;
					
					// Battle char all equipment's icon.
					for (int i = 0; i < SupporterAttrib.EQUIP_SLOT_SUBCLASS.Length; i++)
					{
						if (invItemData.itemInfo.itemSubClass == SupporterAttrib.EQUIP_SLOT_SUBCLASS[i])
						{
							_equipItemTexture[i] = invItemData.itemInfo.iconTexture;
							_iconTexture[i] = true;
							break;
						}
					}
				}
			}
		}
	}
	
	/// <summary>
	/// On success the current mode is rebuilt from the updated inventory; on failure the screen is
	/// left as it was.
	/// </summary>
	void charEquipItemResult(bool result)
	{
		if (result)
		{
			changeMode(_selectedMode);
		}
	}
	
	void supporterEquipItemResult(bool result)
	{
		if (result)
		{
			changeMode(_selectedMode);
		}
	}
	
	/// <summary>
	/// The server returns the three team unique ids. If the pending character is among them, it
	/// becomes the selection and the pending value is cleared. Otherwise, for example after an
	/// unequip, a selected character that is no longer in the team is deselected.
	/// </summary>
	void equipCharResult(bool result, string charUID1, string charUID2, string charUID3)
	{
		if (result)
		{
			#region Find the equiped character's slot index.
			if (_pendingEquipCharAttrib._isChar)
			{
				int index = -1;
				if (_pendingEquipCharAttrib.CharAttrib.charUniqueId == charUID1) {
					index = 0;
				} else if (_pendingEquipCharAttrib.CharAttrib.charUniqueId == charUID2) {
					index = 1;
				} else if (_pendingEquipCharAttrib.CharAttrib.charUniqueId == charUID3) {
					index = 2;
				}
				
				if (index >= 0)
				{
					if (_selectedItemCharSupporterInfo == null)
					{
						_selectedItemCharSupporterInfo = new ItemCharSupporterInfo();
					}
					_selectedItemCharSupporterInfo.reset();
					_selectedItemCharSupporterInfo.CharAttrib = _pendingEquipCharAttrib.CharAttrib;
					_pendingEquipCharAttrib.reset();
				}
			}
			else
			{
				// Deselect the character if it is no longer in the battle team.
				if (_selectedItemCharSupporterInfo != null && _selectedItemCharSupporterInfo._isChar &&
					(_selectedItemCharSupporterInfo.CharAttrib.charUniqueId != charUID1 &&
					_selectedItemCharSupporterInfo.CharAttrib.charUniqueId != charUID2 &&
					_selectedItemCharSupporterInfo.CharAttrib.charUniqueId != charUID3))
				{
					_selectedItemCharSupporterInfo.reset();
				}
			}
			#endregion
			changeMode(_selectedMode);
		}
	}
	
	/// <summary>
	/// An empty or "0" supporter id means the supporter was removed, so the selected supporter is
	/// stripped and cleared. Any other id becomes the new selection, looked up from the inventory.
	/// </summary>
	void equipSupporterResult(bool result, string supporterUID)
	{
		if (result)
		{
			if (string.IsNullOrEmpty(supporterUID) || supporterUID == "0")
			{
				if (_selectedItemCharSupporterInfo != null && _selectedItemCharSupporterInfo._isSupporter)
				{
					_selectedItemCharSupporterInfo.SupporterAttrib.unequipAllItem();
					_selectedItemCharSupporterInfo.reset();
				}
			}
			else
			{
				if (_selectedItemCharSupporterInfo == null)
				{
					_selectedItemCharSupporterInfo = new ItemCharSupporterInfo();
				}
				
				_selectedItemCharSupporterInfo.reset();
				_selectedItemCharSupporterInfo.SupporterAttrib = Inventory.mainInstance.getSupporterAttrib(supporterUID);
			}
			changeMode(_selectedMode);
		}
	}
	
	void setBattleItemResult(bool result)
	{
		if (result)
		{		
			changeMode(_selectedMode);
		}
	}
	
	/// <summary>
	/// Called by the sort popup with its reordered list; null keeps the current list. The entries
	/// are copied into `_displayList` and the scroll position returns to the top. The next
	/// `changeMode` sorts by rare again and drops this order.
	/// </summary>
	public void sortDelegate(List<ItemCharSupporterInfo> sortedItemCharSupporterInfoList)
	{
		if (sortedItemCharSupporterInfoList == null)
		{
			return;
		}
		
		_displayList.Clear();
		
		foreach (ItemCharSupporterInfo itemCharSupporterInfo in sortedItemCharSupporterInfoList)
		{
			_displayList.Add(itemCharSupporterInfo);
		}
		
		_scrollList._listItemDetail._curItemCount = _displayList.Count;
		GUIMain.Instance.fixScrollPos(_scrollList, true);
	}
}
