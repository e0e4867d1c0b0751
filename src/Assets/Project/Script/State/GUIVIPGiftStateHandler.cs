/*
 * Shows the VIP daily-gift screen in the "giftVIP" group. It lays out a seven-day strip of rewards
 * for the player's VIP level, lets a VIP player claim one gift per day, and offers payment to a
 * player without VIP. init caches the components and the date range. loadGiftListResult refreshes
 * which button is visible and refills the gift table from the resource loader. Drawing needs that
 * table to hold at least as many entries as the VIP level. Button presses drawn here are passed to
 * GUIMain. The bag-full popup is answered in onPopupButtonPressed.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class GUIVIPGiftStateHandler : GUIStateHandler, PopupHandler
{
	public GUIMain.GUIComponentGroup _vipGroup;
	public GUIMain.GUIComponent _btnGetGift;
	public GUIMain.GUIComponent _btnPayVip;
	
	/// <summary>
	/// Gift table indexed by VIP level minus one; each entry's GiftList holds one reward per day
	/// cell, drawn left to right.
	/// </summary>
	private List<OfflineResourceLoader.VIPGiftObj> _vipGiftObjList;
	private List<GUIGiftStateHandler.ListItemCharSupporterResourceInfo> _giftList;
	
	private OfflineResourceLoader _resourceLoader;
	private GuiTextureFont _guiTextureFont;
	
	private string _formatedDayLoginDate;
	private DateTime _startDate;
	private DateTime _endDate;
	
	//**************************************************
	//* Override Function
	//**************************************************
	
	public override string getName()
	{
		return "VIPGift";
	}
	
	public override void init()
	{
		// Texture font used to draw the quantity number on gift cells.
		_guiTextureFont = GUIMainEventHandler.Instance.getGUITextureFont("fontCardNum");
		
		_vipGroup = GUIMain.Instance.getGUIComponentGroup("giftVIP");
		_btnGetGift = GUIMain.Instance.getGUIComponent(_vipGroup, "btnGetGift");
		_btnPayVip = GUIMain.Instance.getGUIComponent(_vipGroup, "btnPayVip");
		
		_vipGiftObjList		= new List<OfflineResourceLoader.VIPGiftObj>();
		_giftList	  		= new List<GUIGiftStateHandler.ListItemCharSupporterResourceInfo>();
		
		// The range runs from the inventory's VIP time to seven days later, formatted once here,
		// so later changes to that time show only after init runs again.
		_startDate			= Inventory.mainInstance.vipDateTime;
		_endDate			= _startDate.AddDays(7);
		_formatedDayLoginDate				= string.Format("{0} - {1}", _startDate.ToString("yyyy/MM/dd HH:mm:ss"), _endDate.ToString("yyyy/MM/dd HH:mm:ss"));
	}
	
	public override bool onButtonPressed(GUIMain.GUIComponentGroup componentGroup, int listItemIndex, GUIMain.GUIComponent component)
	{
		string groupName = componentGroup._groupName;
		string componentName = component._name;
		
		if(groupName == "giftVIP")
		{
			Inventory inventory = Inventory.mainInstance;
			// Zero-based row for the gift table, e.g. VIP level 2 gives row 1.
			int vipIndex = inventory.getVIP() - 1;
			
			if(componentName == "btnBack")
			{
				GUIStateHandler nextState = GUIStateHandler.attachComponentTo<GUIMainStateHandler>(this.gameObject);
				GUIMainEventHandler.Instance.updateState(nextState);
				
				return true;
			}
			else if(componentName == "btnGetGift")
			{
				// At most seven claims; from the seventh on, the popup with text 152 is shown
				// instead.
				if(inventory.vipGiftCount < 7)
				{
					if(inventory.canGetVIPGift())
					{
						// Checks for room for one more item; if there is none, the "invSizeFull"
						// popup offers OK and CANCEL, and OK is handled in onPopupButtonPressed.
						if(Inventory.mainInstance.isInvBagSizeFull(1))
						{
							PopupInfo popupInfo = PopupInfo.Create(this, "invSizeFull",
									TextResLang.get(GameConfig.TextResGroupEnum.Popup, 62) + "\n" + TextResLang.get(GameConfig.TextResGroupEnum.Popup, 93),
									PopupType.MANUAL_CANCEL, PopupButtonType.OK, PopupButtonType.CANCEL);
							
							GUIPopupStateHandler.Instance.addPopup(popupInfo);
						}
						else
						{
							// The count of gifts already claimed doubles as the day index, so the
							// first claim asks for day 0.
							OfflineManager.Instance.addVIPGift(vipIndex, inventory.vipGiftCount);	
						}
					}
					else
					{
						// Time left until local midnight, e.g. at 21:30:15 this is 2:29:45; the
						// parts are not zero-padded, so five minutes prints as "5".
						TimeSpan timeSpan = DateTime.Today.AddDays(1) - DateTime.Now;
						
						PopupInfo popupInfo = PopupInfo.Create(this, "fail",
							string.Format(TextResLang.get(GameConfig.TextResGroupEnum.Popup, 153), string.Format("{0}:{1}:{2}", timeSpan.Hours, timeSpan.Minutes, timeSpan.Seconds)),
							PopupType.MANUAL_CANCEL, PopupButtonType.OK, PopupButtonType.NONE);
						
						GUIPopupStateHandler.Instance.addPopup(popupInfo);
					}
				}
				else
				{
					PopupInfo popupInfo = PopupInfo.Create(this, "fail",
						TextResLang.get(GameConfig.TextResGroupEnum.Popup, 152),
						PopupType.MANUAL_CANCEL, PopupButtonType.OK, PopupButtonType.NONE);
					
					GUIPopupStateHandler.Instance.addPopup(popupInfo);
				}
				
				return true;
			}
			else if(componentName == "btnPayVip")
			{
				// Payment is offered only while the VIP level is 0.
				if(Inventory.mainInstance.getVIP() == 0)
				{
					GameObject.Find("LanriLioObject").GetComponent<LanriLio>().CallPaymentWithType("OnPayedVIP");	
				}
				
				return true;
				
			}
			
			// Any other component of this group is still reported as handled.
			return true;
		}
		
		return false;
	}
	
	public override bool onDummyDrawComponent(GUIMain.GUIComponentGroup componentGroup, int listItemIndex, GUIMain.GUIComponent component)
	{
		string groupName = componentGroup._groupName;
		string componentName = component._name;
		Rect rect = component._rect;
		
		if(groupName == "giftVIP")
		{
			Inventory inventory = Inventory.mainInstance;
			int vipLevel = inventory.vip;
			int vipGiftCount = inventory.vipGiftCount;
			
			// Without a VIP level, or before the table is loaded far enough, only the banner and
			// pay button are drawn.
			if(vipLevel > 0 && _vipGiftObjList.Count >= vipLevel)
			{
				if(componentName == "startDate")
				{
					GUI.Label(rect, _formatedDayLoginDate, GUIMain._middleCenterLabel);
					return true;
				}
				else if(componentName == "day")
				{
					
					Rect tempRect = rect;
					// Seven day labels spaced 106 pixels apart, e.g. day 3 sits 212 pixels right
					// of the first.
					for(int i = 0; i < 7; i++)
					{
						GUI.Label(tempRect, string.Format(TextResLang.get(GameConfig.TextResGroupEnum.Extra, 59), i + 1), GUIMain._middleCenterLabel);
						tempRect.x += 106;	
					}
				}
				else if(componentName == "arrow")
				{
					OfflineResourceLoader.VIPGiftObj tempVIPGiftObj = _vipGiftObjList[vipLevel - 1];
					Rect tempRect = rect;
					for(int i = 0 ; i < tempVIPGiftObj.GiftList.Count; i++)
					{
						int index = i + 1;
						
						// Arrows mark links after claimed days but never after the last cell: with
						// seven gifts and three claims arrows go on cells 0 to 2; with seven
						// claims, on cells 0 to 5.
						if(vipGiftCount >= index && i < tempVIPGiftObj.GiftList.Count - 1)
						{
							GUI.DrawTexture(tempRect, component._texture2DList[1]);
						}
						else
						{
							break;	
						}
						
						tempRect.x += 106;
					}
				}
				else if(componentName == "tick")
				{
					OfflineResourceLoader.VIPGiftObj tempVIPGiftObj = _vipGiftObjList[vipLevel - 1];
					Rect tempRect = rect;
					for(int i = 0 ; i < tempVIPGiftObj.GiftList.Count; i++)
					{
						int index = i + 1;
						
						// One tick per claimed day, stopping at the first unclaimed one.
						if(vipGiftCount >= index)
						{
							GUI.DrawTexture(tempRect, component._texture2DList[1]);
						}
						else
						{
							break;	
						}
						
						tempRect.x += 106;
					}
				}
				else if(componentName == "icon")
				{
					OfflineResourceLoader.VIPGiftObj tempVIPGiftObj = _vipGiftObjList[vipLevel - 1];
					Rect tempRect = rect;
					for(int i = 0 ; i < tempVIPGiftObj.GiftList.Count; i++)
					{
						int index = i + 1;
						
						// Pressing a cell that holds an item or character opens its card popup;
						// cash-style rewards open nothing.
						if(GUIMain.Instance.drawDummyButton(tempRect))
						{
							if(tempVIPGiftObj.GiftList.Count >= index && tempVIPGiftObj.GiftList[index - 1]._itemCharSupporterInfo != null)
							{
								GUIPopupCardStateHandler.Instance.display(tempVIPGiftObj.GiftList[index - 1]._itemCharSupporterInfo);
							}
						}	
						
						GUI.DrawTexture(tempRect, component._texture2DList[0]);
						
						if(tempVIPGiftObj.GiftList.Count >= index)
						{
							// The group makes the following rectangles relative to the cell, so x
							// 2 and y 2 are offsets inside it.
							GUI.BeginGroup(tempRect);
							
							Rect tempRect1 = tempRect;
							tempRect1.x = 2f;
							tempRect1.y = 2f;
							tempRect1.width = 62f;
							tempRect1.height = 62f;
							
							GUIGiftStateHandler.ListItemCharSupporterResourceInfo tempGiftInfo = tempVIPGiftObj.GiftList[i];
							if(tempGiftInfo._itemCharSupporterInfo != null)
							{
								GUI.DrawTexture(tempRect1, tempGiftInfo._itemCharSupporterInfo.getDisplayIcon());
								
								Rect rareRect = tempRect1;
								
								// Draws quality plus one pips 11 pixels apart, e.g. quality 2
								// gives pips at x 0, 11 and 22.
								if(tempGiftInfo._itemCharSupporterInfo.canDisplayQuality())
								{
									rareRect.x = 0f;
									rareRect.y = 47f;
									rareRect.width = 27f;
									rareRect.height = 24f;
									
									for(int j = 0; j <= tempGiftInfo._itemCharSupporterInfo.getQuality(); j++)
									{
										rareRect.x = j * 11;
										GUI.DrawTexture(rareRect, component._texture2DList[6]);
									}
								}
								
								if(tempGiftInfo._itemCharSupporterInfo.canDisplayRare())
								{
									rareRect.x = 25f;
									rareRect.y = 0f;
									rareRect.width = 48f;
									rareRect.height = 28f;
									
									int rare = tempGiftInfo._itemCharSupporterInfo.getRare();
									// Rarity badges start at texture 7, so rarity 0 uses texture 7
									// and rarity 2 uses texture 9.
									GUI.DrawTexture(rareRect, component._texture2DList[(7 + rare)]);
								}
							}
							else if(tempGiftInfo._cash > 0 )
							{
								tempRect1.x = 22f;
								tempRect1.y = 14f;
								tempRect1.width = 24f;
								tempRect1.height = 24f;
								
								GUI.DrawTexture(tempRect1, component._texture2DList[3]);
							}
							else if(tempGiftInfo._fame > 0)
							{
								tempRect1.x = 8f;
								tempRect1.y = 11f;
								tempRect1.width = 52f;
								tempRect1.height = 30f;
								
								GUI.DrawTexture(tempRect1, component._texture2DList[5]);
							}
							else if(tempGiftInfo._goldcoin > 0)
							{
								tempRect1.x = 19f;
								tempRect1.y = 15f;
								tempRect1.width = 31f;
								tempRect1.height = 22f;
								
								GUI.DrawTexture(tempRect1, component._texture2DList[2]);
							}
							else if(tempGiftInfo._exp > 0)
							{
								tempRect1.x = 8f;
								tempRect1.y = 11f;
								tempRect1.width = 52f;
								tempRect1.height = 35f;
								
								GUI.DrawTexture(tempRect1, component._texture2DList[4]);
							}
							
							// A quantity of 1 is left unlabelled.
							if(tempGiftInfo._qty > 1)
							{									
								tempRect1.x = 0f;
								tempRect1.y = 44f;
								tempRect1.width = 65f;
								tempRect1.height = 26f;	
								
								_guiTextureFont.drawString(tempRect1, tempGiftInfo._qty.ToString(), 1f, 1f, TextAnchor.MiddleCenter);
							}
							
							GUI.EndGroup();
						}
						
						tempRect.x += 106;	
					}
				}
				else if(componentName == "btnGetGift")
				{
					// The style from GUIMain gets this component's normal and pressed textures
					// before the button is drawn.
					GUIStyle skinStyle = GUIMain.Instance.getGUIStyle();
					skinStyle.normal.background = component._texture2DList[0];
					skinStyle.active.background = component._texture2DList[1];
					
					if(GUI.Button(rect, string.Empty, skinStyle))
					{
						GUIMain.Instance.onButtonPressed(componentGroup, listItemIndex, component);
					}
				}
			}
			else if(componentName == "vipbanner")
			{
				GUI.DrawTexture(rect, component._texture2DList[0]);
			}
			else if(componentName == "btnPayVip")
			{
				// Reached only when the gift strip is not drawn, i.e. for players without VIP or
				// before the table loads.
				GUIStyle skinStyle = GUIMain.Instance.getGUIStyle();
				skinStyle.normal.background = component._texture2DList[0];
				skinStyle.active.background = component._texture2DList[1];
				
				if(GUI.Button(rect, string.Empty, skinStyle))
				{
					GUIMain.Instance.onButtonPressed(componentGroup, listItemIndex, component);
				}
			}
			
			return true;
		}
		
		return false;
	}
	
	public bool onPopupButtonPressed(string popupId, PopupButtonType buttonType)
	{
		// Only the bag-full popup does anything: OK opens the shop screen with the "chargeEnergy"
		// parameter, and CANCEL just closes it. Every popup is reported as handled.
		if(popupId == "invSizeFull")
		{
			if(buttonType == PopupButtonType.OK)
			{
				GUIStateHandler nextState = GUIStateHandler.attachComponentTo<GUIShangChengStateHandler>(this.gameObject);
				if(nextState != null)
				{
					EnterStateStringParam enterStateStringParam = new EnterStateStringParam();
					enterStateStringParam._stringParam = "chargeEnergy";
			        GUIMainEventHandler.Instance.updateState(nextState, enterStateStringParam);
				}
			}
			
			return true;
		}
		return true;
	}

	/// <summary>
	/// Button visibility is refreshed first; the lists are then emptied so the loader refills the
	/// table rather than appending to old entries.
	/// </summary>
	public void loadGiftListResult()
	{
		changeState();
		_vipGiftObjList.Clear();
		_giftList.Clear();
		
		OfflineManager.Instance.ResourceLoader.loadResourceVIPGift(_vipGiftObjList);
	}
	
	/// <summary>
	/// A VIP player sees the claim button, and any other player sees the pay button.
	/// </summary>
	public void changeState()
	{
		if(Inventory.mainInstance.vip > 0)
		{
			_btnGetGift._visible = true;
			_btnPayVip._visible = false;	
		}
		else
		{
			_btnGetGift._visible = false;
			_btnPayVip._visible = true;	
		}
	}
}
