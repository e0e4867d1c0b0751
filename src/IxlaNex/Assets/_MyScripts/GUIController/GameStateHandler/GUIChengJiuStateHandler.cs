/*
 * Drives the achievement screen, which has two modes: a sorted list of achievement quests with
 * progress and claimable rewards, and a grid of every character and supporter in which the ones
 * not yet owned are drawn with an overlay. enterState subscribes to the connection events and
 * requests the data. The data comes back either through those events or, offline, through a direct
 * callback. loadAchievementResult rebuilds both source lists and then calls changeMode. changeMode
 * sorts the quests or calls changeKingdom, which filters and sorts the grid list. The dummy-draw
 * callback paints both modes every frame. Reward clicks go through onButtonPressed, and their
 * results come back in getAchievementQuestRewardResult.
 */
using System.Collections.Generic;
using UnityEngine;

public class GUIChengJiuStateHandler : GUIStateHandler
{
	/// <summary>
	/// Grid entry that adds an ownership flag to the shared item, character and supporter display
	/// info, so unowned entries can be drawn greyed and ignore clicks.
	/// </summary>
	public class ListItemCharSupporterInfo : ItemCharSupporterInfo
	{
		public bool _owned;
	}

	/// <summary>
	/// Pairs one quest record with the display info of its reward item, character or supporter.
	/// That info stays null when the quest has no such reward or its info can't be found.
	/// </summary>
	public class ListAchievementQuestData
	{
		public GameAchievementQuestData.Data _questData;

		public ItemCharSupporterInfo _itemCharSupporterInfo;
	}

	public enum SortMethod
	{
		DEFAULT,
		QUALITY,
		RARE
	}

	public enum Mode
	{
		QUEST,
		OWN_CHAR
	}

	public enum Kingdom
	{
		ALL,
		SHU,
		WEI,
		NG,
		NONE
	}

	public class DefaultSortComparer : IComparer<ListItemCharSupporterInfo>
	{
		/// <summary>
		/// Orders by type, then name id, then rarity (only when both sides can show rarity), then
		/// quality (likewise), and finally id, each ascending. When one side can't show rarity or
		/// quality, that step is skipped instead of failing.
		/// </summary>
		public int Compare(ListItemCharSupporterInfo v1, ListItemCharSupporterInfo v2)
		{
			int value1 = 0;
			int value2 = 0;
			value1 = v1.getType();
			value2 = v2.getType();
			if (value1 != value2)
			{
				return value1 - value2;
			}
			value1 = v1.getNameId();
			value2 = v2.getNameId();
			if (value1 != value2)
			{
				return value1 - value2;
			}
			if (v1.canDisplayRare() && v2.canDisplayRare())
			{
				value1 = v1.getRare();
				value2 = v2.getRare();
				if (value1 != value2)
				{
					return value1 - value2;
				}
			}
			if (v1.canDisplayQuality() && v2.canDisplayQuality())
			{
				value1 = v1.getQuality();
				value2 = v2.getQuality();
				if (value1 != value2)
				{
					return value1 - value2;
				}
			}
			value1 = v1.getId();
			value2 = v2.getId();
			return value1 - value2;
		}
	}

	public class QualitySortComparer : IComparer<ListItemCharSupporterInfo>
	{
		/// <summary>
		/// Ascending quality when both sides can show it; otherwise, or on a tie, ascending name
		/// id.
		/// </summary>
		public int Compare(ListItemCharSupporterInfo v1, ListItemCharSupporterInfo v2)
		{
			int value1 = 0;
			int value2 = 0;
			if (v1.canDisplayQuality() && v2.canDisplayQuality())
			{
				value1 = v1.getQuality();
				value2 = v2.getQuality();
				if (value1 != value2)
				{
					return value1 - value2;
				}
			}
			value1 = v1.getNameId();
			value2 = v2.getNameId();
			return value1 - value2;
		}
	}

	public class RareSortComparer : IComparer<ListItemCharSupporterInfo>
	{
		/// <summary>
		/// Ascending rarity when both sides can show it; otherwise, or on a tie, ascending name id.
		/// </summary>
		public int Compare(ListItemCharSupporterInfo v1, ListItemCharSupporterInfo v2)
		{
			int value1 = 0;
			int value2 = 0;
			if (v1.canDisplayRare() && v2.canDisplayRare())
			{
				value1 = v1.getRare();
				value2 = v2.getRare();
				if (value1 != value2)
				{
					return value1 - value2;
				}
			}
			value1 = v1.getNameId();
			value2 = v2.getNameId();
			return value1 - value2;
		}
	}

	public class QuestSortComparer : IComparer<ListAchievementQuestData>
	{
		/// <summary>
		/// Sorts quests in four tiers: completed but unclaimed quests first, then in-progress
		/// quests, then untouched quests, then claimed quests at the end. Within a tier, order is
		/// by _sortOrder and then id. For example, if A has counter 5 of 5 and is unclaimed while B
		/// has counter 2 of 5, value1 is 1 and value2 is 0, so the method returns 0 - 1 = -1 and A
		/// comes first.
		/// </summary>
		public int Compare(ListAchievementQuestData v1, ListAchievementQuestData v2)
		{
			GameAchievementQuestData.Data questData = v1._questData;
			GameAchievementQuestData.Data questData2 = v2._questData;
			int value1 = (questData._counter >= questData._reqCounter && questData._gotReward == 0) ? 1 : 0;
			int value2 = (questData2._counter >= questData2._reqCounter && questData2._gotReward == 0) ? 1 : 0;
			if (value1 != value2)
			{
				// Reversed subtraction so that a 1, meaning claimable, sorts before a 0.
				return value2 - value1;
			}
			value1 = ((questData._counter >= questData._reqCounter && questData._gotReward == 1) ? 1 : 0);
			value2 = ((questData2._counter >= questData2._reqCounter && questData2._gotReward == 1) ? 1 : 0);
			if (value1 != value2)
			{
				// Normal subtraction so that a 1, meaning already claimed, sorts after the rest.
				return value1 - value2;
			}
			value1 = ((questData._counter > 0) ? 1 : 0);
			value2 = ((questData2._counter > 0) ? 1 : 0);
			if (value1 != value2)
			{
				// Reversed again: quests with any progress come before quests at zero.
				return value2 - value1;
			}
			value1 = questData._sortOrder;
			value2 = questData2._sortOrder;
			if (value1 != value2)
			{
				return value1 - value2;
			}
			value1 = questData._id;
			value2 = questData2._id;
			return value1 - value2;
		}
	}

	/// <summary>
	/// Only DEFAULT is ever assigned in this class, so the grid always uses DefaultSortComparer
	/// unless sort is given another method.
	/// </summary>
	private SortMethod _sortMethod;

	private Mode _selectedMode;

	private Kingdom _selectedKingdom;

	/// <summary>
	/// Despite its name, this list holds every non-null character and supporter from the info
	/// resources, each flagged owned or not. It is the unfiltered source that changeKingdom copies
	/// from.
	/// </summary>
	private List<ListItemCharSupporterInfo> _ownedItemCharSupporterInfoList;

	/// <summary>
	/// Filtered and sorted subset that the grid draws. Grid cell index i * 10 + j maps directly to
	/// this list.
	/// </summary>
	private List<ListItemCharSupporterInfo> _displayItemCharSupporterInfoList;

	/// <summary>
	/// Quest rows in display order. listItemIndex from the scroll group indexes into this list for
	/// both drawing and button presses.
	/// </summary>
	private List<ListAchievementQuestData> _achievementQuestDataList;

	private GUIMain.GUIComponentGroup _chengJiuA;

	private GUIMain.GUIComponentGroup _chengJiuB;

	private GUIMain.GUIComponentGroup _chengJiuBScrollView;

	private GUIMain.GUIComponentGroup _chengJiuScroll;

	private GUIMain.GUIComponent _btnHelp;

	/// <summary>
	/// Scroll range in pixels, written while the grid is drawn and read by the thumb drawing. The
	/// thumb therefore uses the value from the most recent grid pass.
	/// </summary>
	private float _maxScrollY;

	private Vector3 _scrollPos = Vector3.zero;

	/// <summary>
	/// Compared by reference. The lists are rebuilt with new objects on each load, so a stale
	/// selection simply stops matching any cell.
	/// </summary>
	private ListItemCharSupporterInfo _selectedListItemCharSupporterInfo;

	private GUIMain.GUIComponentGroup _charCashGold;

	public override string getName()
	{
		return "ChengJiu";
	}

	/// <summary>
	/// Caches the component groups and creates the lists. Mode, kingdom and sort method are set
	/// only here, so they carry over between visits to the screen.
	/// </summary>
	public override void init()
	{
		_ownedItemCharSupporterInfoList = new List<ListItemCharSupporterInfo>();
		_displayItemCharSupporterInfoList = new List<ListItemCharSupporterInfo>();
		_achievementQuestDataList = new List<ListAchievementQuestData>();
		_chengJiuA = GUIMain.Instance.getGUIComponentGroup("chengJiuA");
		_chengJiuB = GUIMain.Instance.getGUIComponentGroup("chengJiuB");
		_chengJiuBScrollView = GUIMain.Instance.getGUIComponentGroup("chengJiuBScrollView");
		_chengJiuScroll = GUIMain.Instance.getGUIComponentGroup("chengJiuScroll");
		_btnHelp = GUIMain.Instance.getGUIComponent(_chengJiuA, "btnHelp");
		_selectedMode = Mode.QUEST;
		_selectedKingdom = Kingdom.ALL;
		_sortMethod = SortMethod.DEFAULT;
		_charCashGold = GUIMain.Instance.getGUIComponentGroup("charCashGold");
	}

	public override void enterState(EnterStateParam param)
	{
		// Handlers must be in place before the load request, or an online reply could arrive with
		// nothing listening.
		setGameConnectionEventHandler(true);
		loadAchievement();
		// Shows the current mode right away with whatever the lists hold. They are refreshed again
		// when the load result arrives.
		changeMode(_selectedMode);
	}

	public override void leaveState()
	{
		setGameConnectionEventHandler(false);
		// Lists are emptied, but the selected mode and kingdom are kept for the next enterState.
		_ownedItemCharSupporterInfoList.Clear();
		_displayItemCharSupporterInfoList.Clear();
		_achievementQuestDataList.Clear();
	}

	private void setGameConnectionEventHandler(bool flag)
	{
		// Offline, results arrive through callbacks passed directly to the offline manager, so no
		// event subscriptions are needed.
		if (GameConfig.OnlineMode)
		{
			if (flag)
			{
				GameConnection.loadAchievementEvent += loadAchievementResult;
				// The reward event is only attached or detached when the event instance exists.
				// The load event is static and always handled.
				if (GameConnectionEvent.Instance != null)
				{
					GameConnectionEvent.Instance.getAchievementQuestRewardEvent += getAchievementQuestRewardResult;
				}
			}
			else
			{
				GameConnection.loadAchievementEvent -= loadAchievementResult;
				if (GameConnectionEvent.Instance != null)
				{
					GameConnectionEvent.Instance.getAchievementQuestRewardEvent -= getAchievementQuestRewardResult;
				}
			}
		}
	}

	/// <summary>
	/// Returns true when the press was handled here. Mode radio buttons switch views, kingdom
	/// radios refilter the grid, and a quest's gain button claims its reward.
	/// </summary>
	public override bool onButtonPressed(GUIMain.GUIComponentGroup componentGroup, int listItemIndex, GUIMain.GUIComponent component)
	{
		string groupName = componentGroup._groupName;
		string name = component._name;
		if (groupName == "chengJiuA")
		{
			if (name == "radChengJiu")
			{
				changeMode(Mode.QUEST);
				return true;
			}
			if (name == "radCardAll")
			{
				changeMode(Mode.OWN_CHAR);
				return true;
			}
			if (name == "btnHelp")
			{
				// The help button opens an external page only for one specific Android pay method;
				// otherwise the press is consumed with no effect.
				if (GameConfig.androidPayMethod == ItemMallManager.AndroidPayMethod.PAY_360)
				{
					Application.OpenURL("http://bbs.360safe.com/thread-1629415-1-1.html");
				}
				return true;
			}
		}
		else if (groupName == "chengJiuB")
		{
			if (name == "radAll")
			{
				changeKingdom(Kingdom.ALL);
				return true;
			}
			if (name == "radShu")
			{
				changeKingdom(Kingdom.SHU);
				return true;
			}
			if (name == "radWei")
			{
				changeKingdom(Kingdom.WEI);
				return true;
			}
			if (name == "radNg")
			{
				changeKingdom(Kingdom.NG);
				return true;
			}
			if (name == "radFree")
			{
				changeKingdom(Kingdom.NONE);
				return true;
			}
		}
		else if (groupName == "chengJiuScroll" && name == "btnGainItem")
		{
			// Guards against a row index beyond the current list, for example just after a reload.
			// The press still counts as handled.
			if (_achievementQuestDataList.Count > listItemIndex)
			{
				ListAchievementQuestData listAchievementQuestData = _achievementQuestDataList[listItemIndex];
				if (GameConfig.OnlineMode)
				{
					// Online, the claim is sent as a command and the outcome comes back through
					// getAchievementQuestRewardEvent.
					GameGetAchievementQuestRewardCmd gameCmd = new GameGetAchievementQuestRewardCmd
					{
						_achievementId = listAchievementQuestData._questData._id
					};
					GameConnectionEvent.Instance.excuteCmd(gameCmd);
				}
				else
				{
					// Offline, the reward handler is passed as the callback, and the inventory's
					// achievement data is reloaded afterwards.
					OfflineManager.Instance.getAchievementQuestReward(listAchievementQuestData, getAchievementQuestRewardResult);
					Inventory.mainInstance.loadAchievement();
				}
			}
			return true;
		}
		return false;
	}

	/// <summary>
	/// Custom drawing hook. Returning true means this method painted the component itself. In
	/// OWN_CHAR mode it draws the scroll thumb and the 10-column icon grid; in QUEST mode it draws
	/// each row's icon, progress, text, reward summary and claim button.
	/// </summary>
	public override bool onDummyDrawComponent(GUIMain.GUIComponentGroup componentGroup, int listItemIndex, GUIMain.GUIComponent component)
	{
		string groupName = componentGroup._groupName;
		string name = component._name;
		Rect position = component._rect;
		if (_selectedMode == Mode.OWN_CHAR)
		{
			if (groupName == "chengJiuB")
			{
				if (name == "thumb")
				{
					if (_maxScrollY > 0.001f)
					{
						// Moves the thumb in proportion to the scroll position, minus its own
						// height and never above zero. For example, with _maxScrollY 200, a scroll
						// of 100 and a thumb texture 40 high, the offset is 100/200*360 - 40 =
						// 140. The guard skips the move when there is nothing to scroll, which
						// also avoids dividing by zero.
						position.y += (int)Mathf.Max(0f, _scrollPos.y / _maxScrollY * 360f - component._texture2DList[0].height);
					}
					GUI.DrawTexture(position, component._texture2DList[0]);
					return true;
				}
			}
			else if (groupName == "chengJiuBScrollView" && name == "icon")
			{
				int columns = 10;
				int minRows = 4;
				int cellWidth = 80;
				int cellHeight = 80;
				// The grid always shows at least 4 rows of 10 cells. With 23 entries, ceil(2.3)
				// gives 3, raised to 4; with 45 entries it is 5 rows, or 400 px. The view is then
				// 400 px minus the group height taller than the visible area.
				int itemRows = Mathf.CeilToInt(_displayItemCharSupporterInfoList.Count * 1f / columns);
				int rows = Mathf.Max(minRows, itemRows);
				Rect viewRect = position;
				viewRect.height = rows * cellHeight;
				_maxScrollY = viewRect.height - componentGroup._groupRect.height;
				// The drag offset kept by the list group is clamped to the new range before it
				// seeds the scroll view, so a shrinking list can't leave the view scrolled past
				// its end.
				componentGroup._listItemDetail._scrolledY = Mathf.Clamp(componentGroup._listItemDetail._scrolledY, 0f, _maxScrollY);
				_scrollPos.x = 0f;
				_scrollPos.y = componentGroup._listItemDetail._scrolledY;
				_scrollPos = GUI.BeginScrollView(position, _scrollPos, viewRect, true, true);
				Rect cellRect = position;
				cellRect.width = 72f;
				cellRect.height = 70f;
				Rect iconRect = cellRect;
				iconRect.x += 3f;
				iconRect.y += 3f;
				iconRect.width = 62f;
				iconRect.height = 62f;
				for (int i = 0; i < rows; i++)
				{
					for (int j = 0; j < columns; j++)
					{
						// Empty cell frames are drawn even past the end of the list, which fills
						// out the minimum 4 rows.
						GUI.DrawTexture(cellRect, component._texture2DList[1]);
						int index = i * columns + j;
						if (_displayItemCharSupporterInfoList.Count > index)
						{
							ListItemCharSupporterInfo listItemCharSupporterInfo = _displayItemCharSupporterInfoList[index];
							GUI.DrawTexture(iconRect, _displayItemCharSupporterInfoList[index].getDisplayIcon());
							if (!listItemCharSupporterInfo._owned)
							{
								// Overlay texture marks entries the player doesn't own yet.
								GUI.DrawTexture(iconRect, component._texture2DList[3]);
							}
							if (_selectedListItemCharSupporterInfo == listItemCharSupporterInfo)
							{
								GUI.DrawTexture(cellRect, component._texture2DList[4]);
							}
							// Only owned entries react to clicks, and not while the group is being
							// dragged, so a scroll gesture isn't read as a tap. The first tap
							// selects a cell, and a second tap on the same cell opens its card
							// popup.
							if (listItemCharSupporterInfo._owned && !GUIMain.Instance.isDraging(componentGroup) && GUIMain.Instance.drawDummyButton(cellRect))
							{
								if (_selectedListItemCharSupporterInfo != listItemCharSupporterInfo)
								{
									_selectedListItemCharSupporterInfo = listItemCharSupporterInfo;
								}
								else
								{
									GUIPopupCardStateHandler.Instance.display(listItemCharSupporterInfo, false);
								}
							}
						}
						cellRect.x += cellWidth;
						iconRect.x += cellWidth;
					}
					cellRect.x = position.x;
					cellRect.y += cellHeight;
					iconRect.x = cellRect.x + 2f;
					iconRect.y += cellHeight;
				}
				GUI.EndScrollView();
				return true;
			}
		}
		if (_selectedMode == Mode.QUEST && groupName == "chengJiuScroll")
		{
			// Quest rows share one component layout, shifted by the row index times the group's
			// per-item offsets.
			position.x += listItemIndex * componentGroup._listItemDetail._nextItemDeltaX;
			position.y += listItemIndex * componentGroup._listItemDetail._nextItemDeltaY;
			ListAchievementQuestData listAchievementQuestData = _achievementQuestDataList[listItemIndex];
			if (name == "item")
			{
				// Frame first, then either the 62x62 reward icon inset by 3 px or a placeholder
				// texture when the quest gives no item, character or supporter.
				GUI.DrawTexture(position, component._texture2DList[0]);
				position.x += 3f;
				position.y += 3f;
				position.width = 62f;
				position.height = 62f;
				if (listAchievementQuestData._itemCharSupporterInfo != null)
				{
					GUI.DrawTexture(position, listAchievementQuestData._itemCharSupporterInfo.getDisplayIcon());
					// Tapping the icon opens the card popup only when the reward type allows it.
					if (ItemCharSupporterInfo.canDisplayPopupCard(listAchievementQuestData._itemCharSupporterInfo) && GUIMain.Instance.drawDummyButton(position))
					{
						GUIPopupCardStateHandler.Instance.display(listAchievementQuestData._itemCharSupporterInfo, false);
					}
				}
				else
				{
					GUI.DrawTexture(position, component._texture2DList[1]);
				}
				return true;
			}
			if (name == "progressBar")
			{
				Rect barRect = position;
				// The bar width is the completion ratio of the full width. Drawing inside a group
				// sized to that width crops the full-size texture instead of squashing it.
				// Position is reset to 0,0 because coordinates inside the group are relative to
				// it.
				float progress = GuiProgressBar.safeDiv(listAchievementQuestData._questData._counter, listAchievementQuestData._questData._reqCounter);
				barRect.width = progress * position.width;
				GUI.BeginGroup(barRect);
				position.x = (position.y = 0f);
				GUI.DrawTexture(position, component._texture2DList[0]);
				GUI.EndGroup();
				return true;
			}
			if (name == "progressNum")
			{
				// The percentage is truncated, not rounded; for example, 7 of 9 gives 77.7, shown
				// as 77%.
				int percent = (int)(GuiProgressBar.safeDiv(listAchievementQuestData._questData._counter, listAchievementQuestData._questData._reqCounter) * 100f);
				GUI.Label(position, percent + "%");
				return true;
			}
			if (name == "desc")
			{
				GUI.Label(position, listAchievementQuestData._questData._name, GUIMain._middleLeftLabel);
				return true;
			}
			if (name == "reward")
			{
				string format = "{0}:{1} ";
				int[] rewards = new int[6]
				{
					listAchievementQuestData._questData._rewardPoint,
					listAchievementQuestData._questData._rewardGoldcoin,
					listAchievementQuestData._questData._rewardCash,
					listAchievementQuestData._questData._rewardFame,
					listAchievementQuestData._questData._rewardExp,
					listAchievementQuestData._questData._rewardBagSize
				};
				// Label text ids matched by position to the rewards array above. The
				// getAchievementQuestRewardResult method lists the same rewards in a different
				// order but with the same reward-to-id pairs, so any change must keep both
				// pairings aligned.
				int[] rewardAttributeIds = new int[6] { 13, 9, 8, 4, 7, 12 };
				string rewardText = string.Empty;
				for (int i = 0; i < rewards.Length; i++)
				{
					// Rewards of zero or less are left out of the summary, so a quest with none of
					// them shows only its item line, or an empty label.
					if (rewards[i] > 0)
					{
						rewardText += string.Format(format, TextResLang.get(GameConfig.TextResGroupEnum.Attribute, rewardAttributeIds[i]), rewards[i]);
					}
				}
				if (listAchievementQuestData._itemCharSupporterInfo != null)
				{
					// The reward's type picks the label. Type 0 uses the class name of its
					// ItemData, while types 1 and 2 use fixed attribute texts. Any other type adds
					// nothing.
					switch (listAchievementQuestData._itemCharSupporterInfo.getType())
					{
					case 0:
						rewardText += string.Format(format, TextResLang.get(GameConfig.TextResGroupEnum.ItemClass, (int)listAchievementQuestData._itemCharSupporterInfo.ItemData.itemInfo.itemClass), listAchievementQuestData._itemCharSupporterInfo.getDisplayName(TextResLang.textResInstance));
						break;
					case 1:
						rewardText += string.Format(format, TextResLang.get(GameConfig.TextResGroupEnum.Attribute, 20), listAchievementQuestData._itemCharSupporterInfo.getDisplayName(TextResLang.textResInstance));
						break;
					case 2:
						rewardText += string.Format(format, TextResLang.get(GameConfig.TextResGroupEnum.Attribute, 70), listAchievementQuestData._itemCharSupporterInfo.getDisplayName(TextResLang.textResInstance));
						break;
					}
				}
				GUI.Label(position, rewardText, GUIMain._middleLeftLabel);
				return true;
			}
			if (name == "btnGainItem")
			{
				// The claim button is drawn only while the quest is complete and unclaimed.
				// Otherwise nothing is drawn, but the component still counts as handled.
				if (listAchievementQuestData._questData._counter >= listAchievementQuestData._questData._reqCounter && listAchievementQuestData._questData._gotReward == 0)
				{
					GUIStyle skinStyle = GUIMain.Instance.getGUIStyle();
					skinStyle.normal.background = component._texture2DList[0];
					skinStyle.active.background = component._texture2DList[1];
					if (GUI.Button(position, string.Empty, skinStyle))
					{
						// The click is routed through GUIMain rather than handled inline, so it
						// reaches onButtonPressed with the same group, index and component.
						GUIMain.Instance.onButtonPressed(componentGroup, listItemIndex, component);
					}
				}
				return true;
			}
		}
		return false;
	}

	private void loadAchievement()
	{
		// Online, the result arrives through GameConnection.loadAchievementEvent; offline,
		// loadAchievementResult is passed as the callback.
		if (GameConfig.OnlineMode)
		{
			GameLoadAchievementCmd gameCmd = new GameLoadAchievementCmd();
			GameConnectionEvent.Instance.excuteCmd(gameCmd);
		}
		else
		{
			OfflineManager.Instance.ResourceLoader.loadAchievement(loadAchievementResult);
		}
	}

	/// <summary>
	/// Rebuilds both lists from a load result and then refreshes the current mode. On failure it
	/// returns at once, leaving the previous lists and display untouched.
	/// </summary>
	private void loadAchievementResult(bool result, Dictionary<string, GameConnectionData> loadAchievementDataList)
	{
		if (!result)
		{
			return;
		}
		// Clears only the bit with value 4 in the server message flags and keeps every other bit.
		Inventory.mainInstance.serverMsgFlag &= 4294967291u;
		_ownedItemCharSupporterInfoList.Clear();
		GameAchievementOwnCharSupporterData gameAchievementOwnCharSupporterData = (loadAchievementDataList.ContainsKey("ownCharSupporter") ? ((GameAchievementOwnCharSupporterData)loadAchievementDataList["ownCharSupporter"]) : null);
		// Without the "ownCharSupporter" entry, the grid source stays empty; the quest list is
		// still rebuilt below.
		if (gameAchievementOwnCharSupporterData != null)
		{
			CharInfo[] charInfoArray = Inventory.mainInstance.charInfoRes.charInfoArray;
			foreach (CharInfo charInfo in charInfoArray)
			{
				if (charInfo == null)
				{
					continue;
				}
				bool owned = false;
				// Offline, ownership comes from the local inventory counter, with type 1 for
				// characters and 2 for supporters, and counts as owned when above zero. Online, it
				// means a matching record is present in the reply.
				if (!GameConfig.OnlineMode)
				{
					AchievementOwnCharSupporter achievementOwnCharSupporter = Inventory.mainInstance.getAchievementOwnCharSupporter(1, charInfo.charInfoId);
					owned = achievementOwnCharSupporter._counter > 0;
				}
				else
				{
					GameAchievementOwnCharSupporterData.Data ownedData = getOwnedData(gameAchievementOwnCharSupporterData, true, charInfo.charInfoId);
					owned = ownedData != null;
				}
				// Grid entries are built at each info's default quality, not at the quality the
				// player owns.
				CharAttrib charAttrib = CharAttrib.createCharAttrib(charInfo, charInfo.defaultQuality);
				ListItemCharSupporterInfo listItemCharSupporterInfo = new ListItemCharSupporterInfo
				{
					CharAttrib = charAttrib,
					_owned = owned
				};
				_ownedItemCharSupporterInfoList.Add(listItemCharSupporterInfo);
			}
			SupporterInfo[] supporterInfoArray = Inventory.mainInstance.supporterInfoRes.supporterInfoArray;
			foreach (SupporterInfo supporterInfo in supporterInfoArray)
			{
				if (supporterInfo == null)
				{
					continue;
				}
				bool owned = false;
				if (!GameConfig.OnlineMode)
				{
					AchievementOwnCharSupporter achievementOwnCharSupporter = Inventory.mainInstance.getAchievementOwnCharSupporter(2, supporterInfo.charInfoId);
					owned = achievementOwnCharSupporter._counter > 0;
				}
				else
				{
					GameAchievementOwnCharSupporterData.Data ownedData = getOwnedData(gameAchievementOwnCharSupporterData, false, supporterInfo.charInfoId);
					owned = ownedData != null;
				}
				SupporterAttrib supporterAttrib = SupporterAttrib.createSupporterAttrib(supporterInfo, supporterInfo.defaultQuality);
				ListItemCharSupporterInfo listItemCharSupporterInfo = new ListItemCharSupporterInfo
				{
					SupporterAttrib = supporterAttrib,
					_owned = owned
				};
				_ownedItemCharSupporterInfoList.Add(listItemCharSupporterInfo);
			}
		}
		_achievementQuestDataList.Clear();
		GameAchievementQuestData gameAchievementQuestData = (loadAchievementDataList.ContainsKey("achievementQuest") ? ((GameAchievementQuestData)loadAchievementDataList["achievementQuest"]) : null);
		if (gameAchievementQuestData != null)
		{
			foreach (GameAchievementQuestData.Data datum in gameAchievementQuestData._dataList)
			{
				// Offline, the quest's progress and claim state are overwritten from the local
				// inventory before the row is built.
				if (!GameConfig.OnlineMode)
				{
					AchievementQuest achievementQuest = Inventory.mainInstance.getAchievementQuest(datum._id);
					datum._counter = achievementQuest._counter;
					datum._gotReward = achievementQuest._gotReward;
				}
				ListAchievementQuestData listAchievementQuestData = new ListAchievementQuestData
				{
					_questData = datum
				};
				// The row is added before its reward is resolved, so a quest appears even when its
				// reward info is missing or its type string is unrecognised; its reward info then
				// stays null.
				_achievementQuestDataList.Add(listAchievementQuestData);
				if (datum._rewardItemCharSupporterType == "none")
				{
					continue;
				}
				if (datum._rewardItemCharSupporterType == "item")
				{
					InvItemInfo itemInfo = Inventory.mainInstance.invItemInfoRes.getItemInfo(datum._rewardItemCharSupporterId);
					if (!(itemInfo == null))
					{
						InvItemData itemData = InvItemData.createItemData(itemInfo, datum._qty, datum._quality);
						listAchievementQuestData._itemCharSupporterInfo = new ItemCharSupporterInfo();
						listAchievementQuestData._itemCharSupporterInfo.ItemData = itemData;
					}
				}
				else if (datum._rewardItemCharSupporterType == "char")
				{
					CharInfo charInfo2 = Inventory.mainInstance.charInfoRes.getCharInfo(datum._rewardItemCharSupporterId);
					if (!(charInfo2 == null))
					{
						CharAttrib charAttrib2 = CharAttrib.createCharAttrib(charInfo2, datum._quality);
						listAchievementQuestData._itemCharSupporterInfo = new ItemCharSupporterInfo();
						listAchievementQuestData._itemCharSupporterInfo.CharAttrib = charAttrib2;
					}
				}
				else
				{
					if (!(datum._rewardItemCharSupporterType == "supporter"))
					{
						continue;
					}
					SupporterInfo supporterInfo2 = Inventory.mainInstance.supporterInfoRes.getSupporterInfo(datum._rewardItemCharSupporterId);
					if (!(supporterInfo2 == null))
					{
						SupporterAttrib supporterAttrib2 = SupporterAttrib.createSupporterAttrib(supporterInfo2, datum._quality);
						listAchievementQuestData._itemCharSupporterInfo = new ItemCharSupporterInfo();
						listAchievementQuestData._itemCharSupporterInfo.SupporterAttrib = supporterAttrib2;
					}
				}
			}
		}
		// Re-sorts the quests and refilters the grid so the freshly built lists are shown.
		changeMode(_selectedMode);
	}

	/// <summary>
	/// Linear search for the first record whose id matches and whose type fits, 1 for a character
	/// or 2 for a supporter. A record with a matching id but the other type is skipped. Returns
	/// null when nothing fits.
	/// </summary>
	private GameAchievementOwnCharSupporterData.Data getOwnedData(GameAchievementOwnCharSupporterData ownCharSupporterData, bool isChar, int charInfoId)
	{
		foreach (GameAchievementOwnCharSupporterData.Data data in ownCharSupporterData._dataList)
		{
			if (data._charInfoId == charInfoId)
			{
				if (isChar && data._type == 1)
				{
					return data;
				}
				if (!isChar && data._type == 2)
				{
					return data;
				}
			}
		}
		return null;
	}

	/// <summary>
	/// Switches visibility between the quest scroll and the grid groups and always hides the cash
	/// and gold group. QUEST mode sets the row count and sorts the quests; OWN_CHAR mode rebuilds
	/// the grid through changeKingdom.
	/// </summary>
	private void changeMode(Mode mode)
	{
		_charCashGold._visible = false;
		_selectedMode = mode;
		_chengJiuScroll._visible = _selectedMode == Mode.QUEST;
		_chengJiuB._visible = _selectedMode == Mode.OWN_CHAR;
		_chengJiuBScrollView._visible = _chengJiuB._visible;
		_btnHelp._visible = false;
		switch (_selectedMode)
		{
		case Mode.QUEST:
			// The row count is set before sorting. Sorting doesn't change the count, so the order
			// of these two steps doesn't matter.
			_chengJiuScroll._listItemDetail._curItemCount = _achievementQuestDataList.Count;
			_achievementQuestDataList.Sort(new QuestSortComparer());
			break;
		case Mode.OWN_CHAR:
			if (GameConfig.androidPayMethod == ItemMallManager.AndroidPayMethod.PAY_360)
			{
				_btnHelp._visible = true;
			}
			changeKingdom(_selectedKingdom);
			break;
		}
	}

	/// <summary>
	/// Rebuilds the grid from the full source list each time rather than filtering in place,
	/// keeping entries whose kingdom name id matches: 1 for SHU, 2 for WEI, 3 for NG, 0 for NONE,
	/// any for ALL. Entries hidden by GameConfig.isHideAsset are left out in every case.
	/// </summary>
	private void changeKingdom(Kingdom kingdom)
	{
		_displayItemCharSupporterInfoList.Clear();
		_selectedKingdom = kingdom;
		switch (_selectedKingdom)
		{
		case Kingdom.ALL:
			foreach (ListItemCharSupporterInfo ownedItemCharSupporterInfo in _ownedItemCharSupporterInfoList)
			{
				if (!GameConfig.isHideAsset(ownedItemCharSupporterInfo.getHideAssetRule()))
				{
					_displayItemCharSupporterInfoList.Add(ownedItemCharSupporterInfo);
				}
			}
			break;
		case Kingdom.SHU:
			foreach (ListItemCharSupporterInfo ownedItemCharSupporterInfo2 in _ownedItemCharSupporterInfoList)
			{
				if (ownedItemCharSupporterInfo2.getKingdomNameId() == 1 && !GameConfig.isHideAsset(ownedItemCharSupporterInfo2.getHideAssetRule()))
				{
					_displayItemCharSupporterInfoList.Add(ownedItemCharSupporterInfo2);
				}
			}
			break;
		case Kingdom.WEI:
			foreach (ListItemCharSupporterInfo ownedItemCharSupporterInfo3 in _ownedItemCharSupporterInfoList)
			{
				if (ownedItemCharSupporterInfo3.getKingdomNameId() == 2 && !GameConfig.isHideAsset(ownedItemCharSupporterInfo3.getHideAssetRule()))
				{
					_displayItemCharSupporterInfoList.Add(ownedItemCharSupporterInfo3);
				}
			}
			break;
		case Kingdom.NG:
			foreach (ListItemCharSupporterInfo ownedItemCharSupporterInfo4 in _ownedItemCharSupporterInfoList)
			{
				if (ownedItemCharSupporterInfo4.getKingdomNameId() == 3 && !GameConfig.isHideAsset(ownedItemCharSupporterInfo4.getHideAssetRule()))
				{
					_displayItemCharSupporterInfoList.Add(ownedItemCharSupporterInfo4);
				}
			}
			break;
		case Kingdom.NONE:
			foreach (ListItemCharSupporterInfo ownedItemCharSupporterInfo5 in _ownedItemCharSupporterInfoList)
			{
				if (ownedItemCharSupporterInfo5.getKingdomNameId() == 0 && !GameConfig.isHideAsset(ownedItemCharSupporterInfo5.getHideAssetRule()))
				{
					_displayItemCharSupporterInfoList.Add(ownedItemCharSupporterInfo5);
				}
			}
			break;
		}
		// Reapplies the remembered sort method so every filter result is ordered the same way.
		sort(_displayItemCharSupporterInfoList, _sortMethod);
	}

	/// <summary>
	/// Stores the method so later refilters reuse it. An unknown value leaves the list unsorted.
	/// </summary>
	private void sort(List<ListItemCharSupporterInfo> list, SortMethod sortMethod)
	{
		_sortMethod = sortMethod;
		switch (sortMethod)
		{
		case SortMethod.DEFAULT:
			list.Sort(new DefaultSortComparer());
			break;
		case SortMethod.QUALITY:
			list.Sort(new QualitySortComparer());
			break;
		case SortMethod.RARE:
			list.Sort(new RareSortComparer());
			break;
		}
	}

	private void getAchievementQuestRewardResult(bool result, string statusCode, int achievementId, GameAchievementQuestRewardData achievementQuestRewardData)
	{
		// On failure, a status code of "-4" or "-5" selects its own popup text, and any other code
		// falls back to a general text. The popup dismisses itself.
		if (!result)
		{
			int iD = 121;
			if (statusCode == "-4")
			{
				iD = 122;
			}
			else if (statusCode == "-5")
			{
				iD = 61;
			}
			PopupInfo popupInfo = PopupInfo.Create(null, "error", TextResLang.get(GameConfig.TextResGroupEnum.Popup, iD), PopupType.AUTO_DISMISS, PopupButtonType.NONE, PopupButtonType.NONE, 1f);
			GUIPopupStateHandler.Instance.addPopup(popupInfo);
			return;
		}
		// Only the first quest whose id matches is updated. If none matches, nothing is shown.
		foreach (ListAchievementQuestData achievementQuestData in _achievementQuestDataList)
		{
			if (achievementQuestData._questData._id != achievementId)
			{
				continue;
			}
			string message = TextResLang.get(GameConfig.TextResGroupEnum.Popup, 123) + "\n";
			string lineFormat = TextResLang.get(GameConfig.TextResGroupEnum.Popup, 124) + "\n";
			GameAchievementQuestData.Data questData = achievementQuestData._questData;
			if (questData._rewardPoint > 0)
			{
				// Achievement points are added to the running total on the client here, in both
				// online and offline mode.
				Inventory.mainInstance.totalAchievementPoint += questData._rewardPoint;
			}
			if (achievementQuestData._itemCharSupporterInfo != null)
			{
				message += string.Format(lineFormat, achievementQuestData._itemCharSupporterInfo.getDisplayName(TextResLang.textResInstance), questData._qty);
			}
			int[] rewards = new int[6] { questData._rewardPoint, questData._rewardBagSize, questData._rewardGoldcoin, questData._rewardCash, questData._rewardFame, questData._rewardExp };
			int[] rewardAttributeIds = new int[6] { 13, 12, 9, 8, 4, 7 };
			for (int i = 0; i < rewards.Length; i++)
			{
				if (rewards[i] > 0)
				{
					message += string.Format(lineFormat, TextResLang.get(GameConfig.TextResGroupEnum.Attribute, rewardAttributeIds[i]), rewards[i]);
				}
			}
			// Marks the quest as claimed so its button stops drawing. The list is not re-sorted
			// here, so the row keeps its place until the next changeMode.
			questData._gotReward = 1;
			PopupInfo popupInfo2 = PopupInfo.Create(null, "achievementReward", message, PopupType.MANUAL_CANCEL, PopupButtonType.OK, PopupButtonType.NONE, 1f);
			GUIPopupStateHandler.Instance.addPopup(popupInfo2);
			break;
		}
	}
}
