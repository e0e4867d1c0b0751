/*
 * Holds the card lineup for the upcoming battle and draws parts of it on request. enterState
 * rebuilds two lists from Inventory: `_charCardInfoList` keeps three character slots followed by a
 * supporter slot, and `_battleItemInfoList` keeps three battle item slots. Empty slots are stored
 * as null. The drawing helpers take a slot index, range-check it, and draw a head icon, card
 * graphic, name, name image, item icon or a full card through the shared CardMenu. init must run
 * before any refresh or draw, because it creates the lists and caches the menu and language
 * strings.
 */
using UnityEngine;
using System.Collections;
using static GUIMain;
using System.Collections.Generic;

public class GUICharIconHandler : GUIStateHandler
{
	private List<ItemCharSupporterInfo> _charCardInfoList;
	private List<InvItemInfo> _battleItemInfoList;
	private CardMenu _carMenu;
	private LanguageString _languageString;

	/// <summary>
	/// Counts tutorial refreshes. After the first tutorial refresh it stays at 1, so every later
	/// refresh shows the two-character tutorial lineup.
	/// </summary>
	int tutorStep;
	
	public GUICharIconHandler()
	{
	}
	
	public override void init()
	{
		// Created once and reused. Each refresh clears them instead of replacing them.
		_charCardInfoList = new List<ItemCharSupporterInfo>();
		_battleItemInfoList = new List<InvItemInfo>();
		_carMenu = GUIMainEventHandler.Instance._carMenu;
		_languageString = TextResLang.textResInstance;
	}
	
	/// <summary>
	/// Rebuilds both lists every time the state is entered, so they follow the inventory as it is
	/// at that moment.
	/// </summary>
	public override void enterState(EnterStateParam param)
	{
		refreshBattleCharSupporter();
		refreshBattleItemInfo();
	}
	
	/// <summary>
	/// Layout after a refresh: indices 0 to 2 hold battle characters, with null for any empty slot.
	/// The supporter follows, and a trailing null keeps the count at four or more. The supporter
	/// sits at index 3 only when no more than three battle entries were added.
	/// </summary>
	public void refreshBattleCharSupporter()
	{
		_charCardInfoList.Clear();

		// Offline tutorial mode, used while tutor flag 15 is unset, shows the fixed characters
		// 1001 and then 1001 plus 1006 at level 0. It does not use the player's own characters.
		if(!GameConfig.OnlineMode && !Inventory.mainInstance.tutorFlags[15] && GUITutorStateHandler.Instance.enableTutor()) {
			if(tutorStep == 0) {
				CharInfo charInfo = Inventory.mainInstance.charInfoRes.getCharInfo(1001);
				CharAttrib charAttrib = CharAttrib.createCharAttrib(charInfo, 0);
				ItemCharSupporterInfo tempItemCharSupporterInfo = new ItemCharSupporterInfo();
				tempItemCharSupporterInfo.CharAttrib = charAttrib;
				_charCardInfoList.Add(tempItemCharSupporterInfo);
				tutorStep++;
			} else {
				int[] charIds = new int[]{1001, 1006};
				for(int i = 0; i < charIds.Length; i++) {
					CharInfo charInfo = Inventory.mainInstance.charInfoRes.getCharInfo(charIds[i]);
					CharAttrib charAttrib = CharAttrib.createCharAttrib(charInfo, 0);
					ItemCharSupporterInfo tempItemCharSupporterInfo = new ItemCharSupporterInfo();
					tempItemCharSupporterInfo.CharAttrib = charAttrib;
					_charCardInfoList.Add(tempItemCharSupporterInfo);
				}
			}
		} else {

			// Each battle unique id keeps its position. An id with no matching CharAttrib becomes
			// a null slot, so later slots do not shift.
			for(int i = 0; i < Inventory.mainInstance.battleCharUniqueIds.Count; ++i)
			{
				bool foundMatchingUniqueId = false;
				foreach(CharAttrib charAttrib in Inventory.mainInstance.charAttribArray)
				{
					if(!charAttrib.charUniqueId.Equals(Inventory.mainInstance.battleCharUniqueIds[i]))
						continue;
					
					ItemCharSupporterInfo tempItemCharSupporterInfo = new ItemCharSupporterInfo();
					tempItemCharSupporterInfo.CharAttrib = charAttrib;
					_charCardInfoList.Add(tempItemCharSupporterInfo);
					foundMatchingUniqueId = true;
					break;
				}
				if(!foundMatchingUniqueId)
					_charCardInfoList.Add(null);
			}
		}
		
		// Pads to three character slots, e.g. one battle character gives [char, null, null].
		for(int i = _charCardInfoList.Count; i < 3; ++i)
			_charCardInfoList.Add(null);
		
		if(!string.IsNullOrEmpty(Inventory.mainInstance.battleSupporterUniqueId))
		{
			// Every supporter whose id matches is appended. With no match nothing is added here,
			// and the trailing null below fills the supporter slot.
			foreach(SupporterAttrib supporterAttrib in Inventory.mainInstance.supporterAttribArray)
			{
				if(!supporterAttrib.charUniqueId.Equals(Inventory.mainInstance.battleSupporterUniqueId))
					continue;
				
				ItemCharSupporterInfo tempItemCharSupporterInfo = new ItemCharSupporterInfo();
				tempItemCharSupporterInfo.SupporterAttrib = supporterAttrib;
				_charCardInfoList.Add(tempItemCharSupporterInfo);
			}
		}

		// Guarantees index 3 exists, so the supporter slot can be drawn as empty.
		if(_charCardInfoList.Count < 4)
			_charCardInfoList.Add(null);
	}
	
	/// <summary>
	/// One slot per configured battle item id, in inventory order, padded with null up to three
	/// slots.
	/// </summary>
	public void refreshBattleItemInfo()
	{
		_battleItemInfoList.Clear();
		for(int i = 0; i < Inventory.mainInstance.battleItemIds.Count; ++i)
		{
			InvItemInfo itemInfo = Inventory.mainInstance.invItemInfoRes.getItemInfo(Inventory.mainInstance.battleItemIds[i]);
			_battleItemInfoList.Add(itemInfo);
		}
		
		for(int i = Inventory.mainInstance.battleItemIds.Count; i < 3; ++i)
			_battleItemInfoList.Add(null);
	}
	
	/// <summary>
	/// Any entry that is not a character is drawn as a supporter. Item entries are not handled by
	/// this overload.
	/// </summary>
	public bool drawCard(GUIComponentGroup componentGroup, GUIComponent component, int index, bool drawFront, bool drawProtrait = true)
	{
		if(index < 0 || index >= _charCardInfoList.Count || _charCardInfoList[index] == null)
			return false;
		
		if(_charCardInfoList[index]._isChar)
		{
			drawCharCard(component._rect, _charCardInfoList[index].CharAttrib, drawFront, drawProtrait);
		}
		else
		{
			drawSupporterCharCard(component._rect, _charCardInfoList[index].SupporterAttrib, drawFront);
		}
		return true;
	}
	
	public bool drawCard(Rect drawRect, ItemCharSupporterInfo itemCharSupporterInfo, bool drawFront, bool drawProtrait = true)
	{
		if(itemCharSupporterInfo == null)
			return false;
		 
		// Items are checked first. An entry with none of the three flags draws nothing but still
		// returns true.
		if(itemCharSupporterInfo._isItem)
		{
			drawItemCard(drawRect, itemCharSupporterInfo.ItemData, drawFront);
		}
		else if(itemCharSupporterInfo._isChar)
		{
			drawCharCard(drawRect, itemCharSupporterInfo.CharAttrib, drawFront, drawProtrait);
		}
		else if(itemCharSupporterInfo._isSupporter)
		{
			drawSupporterCharCard(drawRect, itemCharSupporterInfo.SupporterAttrib, drawFront);
		}
		return true;
	}
	
	/// <summary>
	/// CardMenu places cards by their top-left corner only. The rect's size is ignored by all three
	/// card helpers.
	/// </summary>
	public void drawItemCard(Rect rect, InvItemData invItemData, bool drawFront)
	{
		Vector2 position = Vector2.zero;
		position.x = rect.x;
		position.y = rect.y;
		if(drawFront)
		{
			_carMenu.drawItemCard(position, invItemData, _languageString);
		}
		else
		{
			_carMenu.drawItemBackCard(position, invItemData, _languageString);
		}
	}
	
	public void drawCharCard(Rect rect, CharAttrib charAttrib, bool drawFront, bool drawProtrait = true)
	{
		Vector2 position = Vector2.zero;
		position.x = rect.x;
		position.y = rect.y;
		if(drawFront)
		{
			_carMenu.drawCharCard(position, charAttrib, drawProtrait);
		}
		else
		{
			// The card back receives lazy enumerations of the current lineup. These read
			// `_charCardInfoList` when CardMenu iterates them, not when this call is made.
			_carMenu.drawCharCardBack(position, charAttrib, _languageString, enumCharCardInfo(), enumSupporterCardInfo());
		}
	}
	
	public void drawSupporterCharCard(Rect rect, SupporterAttrib supporterAttrib, bool drawFront)
	{
		Vector2 position = Vector2.zero;
		position.x = rect.x;
		position.y = rect.y;
		if(drawFront)
		{
			_carMenu.drawSupporterCard(position, supporterAttrib, _languageString);
		}
		else
		{
			_carMenu.drawSupporterCardBack(position, supporterAttrib, _languageString);
		}
	}
	
	/// <summary>
	/// Filled slots draw the head icon inset 3 pixels at a fixed 62x62. Empty character slots (0 to
	/// 2) and the empty supporter slot use different text entries.
	/// </summary>
	public bool drawHeadIcon(GUIComponent component, int index)
	{
		if(index >= 0 && index < _charCardInfoList.Count)
		{
			Rect drawRect = component._rect;
			if(_charCardInfoList[index] != null)
			{
				drawRect.x += 3f;
				drawRect.y += 3f;
				drawRect.width = 62f;
				drawRect.height = 62f;
				if(_charCardInfoList[index]._isChar)
					GUI.DrawTexture(drawRect, _charCardInfoList[index].CharAttrib.charInfo.headIcon);
				else
					GUI.DrawTexture(drawRect, _charCardInfoList[index].SupporterAttrib.supporterInfo.headIcon);
			}
			else
			{
				if(index < 3)
					GUI.Label(drawRect, TextResLang.get(GameConfig.TextResGroupEnum.Attribute, 20));
				else
					GUI.Label(drawRect, TextResLang.get(GameConfig.TextResGroupEnum.Attribute, 70));
			}
			return true;
		}
		return false;
	}
	
	public bool drawCardGraphic(Rect drawRect, int index)
	{
		if(index >= 0 && index < _charCardInfoList.Count && _charCardInfoList[index] != null)
		{
			if(_charCardInfoList[index]._isChar)
				GUI.DrawTexture(drawRect, _charCardInfoList[index].CharAttrib.charInfo.cardGraphic);
			else
				GUI.DrawTexture(drawRect, _charCardInfoList[index].SupporterAttrib.supporterInfo.cardGraphic);
			return true;
		}
		return false;
	}
	
	public bool drawName(Rect drawRect, int index)
	{
		if(index >= 0 && index < _charCardInfoList.Count && _charCardInfoList[index] != null)
		{
			if(_charCardInfoList[index]._isChar)
				GUI.Label(drawRect, 
					TextResLang.get(GameConfig.TextResGroupEnum.Char, _charCardInfoList[index].CharAttrib.charInfo.charUniqueNameId));
			else
				GUI.Label(drawRect, 
					TextResLang.get(GameConfig.TextResGroupEnum.Char, _charCardInfoList[index].SupporterAttrib.supporterInfo.charUniqueNameId));
			return true;
		}
		return false;
	}
	
	/// <summary>
	/// The rect is resized to the texture's own pixel size, so only the rect's position is taken
	/// from the layout.
	/// </summary>
	public bool drawNameVGraph(Rect drawRect, int index)
	{
		if(index >= 0 && index < _charCardInfoList.Count && _charCardInfoList[index] != null)
		{
			Texture2D nameVGraph = null;
			if(_charCardInfoList[index]._isChar)
				nameVGraph = _charCardInfoList[index].CharAttrib.charInfo.nameVGraph;
			else
				nameVGraph = _charCardInfoList[index].SupporterAttrib.supporterInfo.nameVGraph;

			if(nameVGraph != null)
			{
				drawRect.width = nameVGraph.width;
				drawRect.height = nameVGraph.height;
				GUI.DrawTexture(drawRect, nameVGraph);
			}
			return true;
		}
		return false;
	}
	
	/// <summary>
	/// The icon is drawn 3 pixels in and 10 pixels smaller, e.g. a 60x60 slot at (0,0) draws 50x50
	/// at (3,3).
	/// </summary>
	public bool drawBattleItemIcon(Rect drawRect, int index)
	{
		if(index >= 0 && index < _battleItemInfoList.Count && _battleItemInfoList[index] != null)
		{
			if(_battleItemInfoList[index].iconTexture != null)
			{
				Rect rect2 = drawRect;
				rect2.x += 3;
				rect2.y += 3;
				rect2.width -= 10;
				rect2.height -= 10;
				GUI.DrawTexture(rect2, _battleItemInfoList[index].iconTexture);
			}
			return true;
		}
		return false;
	}
	
	/// <summary>
	/// The displayed quantity is capped at 99. Empty or out-of-range slots give 0.
	/// </summary>
	public int getBattleItemQty(int index)
	{
		if(index >= 0 && index < _battleItemInfoList.Count && _battleItemInfoList[index] != null)
		{
			return Mathf.Min(99, Inventory.mainInstance.getItemQtyX(_battleItemInfoList[index].itemId));
		}
		return 0;
	}
	
	public ItemCharSupporterInfo getCharCardInfoList(int index)
	{
		// Indices at or past the end give null, the same value as an empty slot.
		if(index < _charCardInfoList.Count)
		{
			return _charCardInfoList[index];
		}
		return null;
	}
	
	/// <summary>
	/// Skips null slots and supporter entries, and yields only the characters in lineup order.
	/// </summary>
	private IEnumerable<CharAttrib> enumCharCardInfo()
	{
		foreach(ItemCharSupporterInfo tempItemCharSupporterInfo in _charCardInfoList)
		{
			if(tempItemCharSupporterInfo != null && tempItemCharSupporterInfo.CharAttrib != null)
				yield return tempItemCharSupporterInfo.CharAttrib;
		}
	}
	
	private IEnumerable<SupporterAttrib> enumSupporterCardInfo()
	{
		foreach(ItemCharSupporterInfo tempItemCharSupporterInfo in _charCardInfoList)
		{
			if(tempItemCharSupporterInfo != null && tempItemCharSupporterInfo.SupporterAttrib != null)
				yield return tempItemCharSupporterInfo.SupporterAttrib;
		}
	}
}
