/*
 * Shows the ranking screen: the player's own row in a fixed panel and a scrolling list of other
 * players for five ranking kinds. Each kind is requested from the server once per handler, via a
 * command sent by loadRanking(string). Results come back through GameConnection.loadRankingEvent,
 * which is subscribed only between enterState and leaveState. They are cached in one field per
 * kind. displayRanking copies the selected cache into the display fields and works out the
 * player's own rank. onDummyDrawComponent then reads those fields on every draw.
 */
using UnityEngine;
using System.Collections.Generic;

public class GUIPaiHangStateHandler : GUIStateHandler
{
	/// <summary>
	/// Data for the currently selected expedition list. It is null unless index 4 is selected and
	/// its data has arrived.
	/// </summary>
	GameLoadRankingTaoFaInfoData _displayRankingTaoFaData;
	
	/// <summary>
	/// Data for the currently selected non-expedition list; it is null while the expedition list is
	/// shown.
	/// </summary>
	GameLoadRankingInfoData _displayRankingData;
	
	GUIMain.GUIComponentGroup _scrollGroup;
	
	// 0:等级 1:军阶 2:战力 3:成就 4:讨伐
	int _selectedIndex;
	
	Color _oldColor;
	
	/// <summary>
	/// The player's own entry in the displayed list. Its presence decides whether the panel shows a
	/// rank number or the fallback text.
	/// </summary>
	GameLoadRankingInfoData.Data _myRankingData;
	GameLoadRankingTaoFaInfoData.Data _myRankingTaoFaData;
	
	/// <summary>
	/// The player's rank as displayed. It is taken either from the _id of list entry 0 or from the
	/// player's position in the list.
	/// </summary>
	int _rankingNum = 0;
	
	/// <summary>
	/// Per-kind caches filled by the server callback. A non-null value means that kind is not
	/// requested again.
	/// </summary>
	GameLoadRankingInfoData _loadRankingLevelData;
	GameLoadRankingInfoData _loadRankingJunJieData;
	GameLoadRankingInfoData _loadRankingZhanLiData;
	GameLoadRankingInfoData _loadRankingChengJiuData;
	GameLoadRankingTaoFaInfoData _loadRankingTaoFaData;
	
	public GUIPaiHangStateHandler ()
	{
	}
	
	/// <summary>
	/// Requests the combat power ranking and selects it as the default tab. The list stays empty
	/// until the callback delivers data.
	/// </summary>
	public override void init ()
	{
		_scrollGroup = GUIMain.Instance.getGUIComponentGroup ("paiHangScroll");
		loadRanking ("zhanLi");
		displayRanking (2);
	}
	
	public override void enterState (EnterStateParam param)
	{
		// Subscribes the four-argument loadRanking overload, so server replies only update this
		// screen while the state is active.
		GameConnection.loadRankingEvent += loadRanking;
	}
	
	public override void leaveState ()
	{
		GameConnection.loadRankingEvent -= loadRanking;
	}
	
	public override string getName ()
	{
        return "PaiHang";
	}
	
	public override bool onButtonPressed (GUIMain.GUIComponentGroup componentGroup, int listItemIndex, GUIMain.GUIComponent component)
	{
		string toComponentName = component._name;
		
		// Each tab requests its data only when its cache is empty, then switches the display at
		// once. The callback redraws the list with that data when it arrives.
		if (toComponentName == "radLevel") {
			if (_loadRankingLevelData == null) {
				loadRanking ("level");
			}
			displayRanking (0);
		} else if (toComponentName == "radJunJie") {
			if (_loadRankingJunJieData == null) {
				loadRanking ("junJie");
			}
			displayRanking (1);
		} else if (toComponentName == "radZhanLi") {
			if (_loadRankingZhanLiData == null) {
				loadRanking ("zhanLi");
			}
			displayRanking (2);
		} else if (toComponentName == "radChengJiu") {
			if (_loadRankingChengJiuData == null) {
				loadRanking ("chengJiu");
			}
			displayRanking (3);
		} else if (toComponentName == "radTaoFa") {
			if (_loadRankingTaoFaData == null) {
				loadRanking ("taoFa");
			}
			displayRanking (4);
		}
		// Every path returns false, including the handled tab buttons.
		return false;
	}
	
	public override bool onListItemPressed (GUIMain.GUIComponentGroup componentGroup, int listItemIndex, GUIMain.GUIComponent component)
	{
		return false;
	}
	
	public override bool onDummyDrawComponent (GUIMain.GUIComponentGroup componentGroup, int listItemIndex, GUIMain.GUIComponent component)
	{
		string toGroupName = componentGroup._groupName;
		string toComponentName = component._name;
		Rect componentRect = component._rect;
		
		// The current color is saved so each branch that switches to black text can restore it.
		_oldColor = GUI.color;
		if (toGroupName == "paiHangA") {
			if (toComponentName == "upBg") {
				// Texture index 1 is the expedition variant of the background and index 0 is used
				// for the other four tabs.
				Texture2D texture = _selectedIndex == 4 ? component._texture2DList [1] : component._texture2DList [0];
				GUI.DrawTexture (componentRect, texture);
				return true;
			} else if (toComponentName == "downBg") {
				Texture2D texture = _selectedIndex == 4 ? component._texture2DList [1] : component._texture2DList [0];
				GUI.DrawTexture (componentRect, texture);
				return true;
			}
			
			GUI.color = Color.black;
			Inventory inventory = Inventory.mainInstance;
			// The expedition panel shows win rate, match count and power instead of level, rank
			// title and achievement points.
			if (_selectedIndex == 4) { // 讨伐榜
				if (toComponentName == "num") {
					// With no matching entry, Extra text 49 is shown in place of a rank number.
					GUI.Label (componentRect, _myRankingTaoFaData != null ? _rankingNum.ToString () : TextResLang.get (GameConfig.TextResGroupEnum.Extra, 49));
				} else if (toComponentName == "charName") {
					componentRect.x += 30;
					GUI.Label (componentRect, inventory.playerName);
				} else if (toComponentName == "winPercent") {
					int sumVersusCount = inventory.totalVersusCount + inventory.totalVersusByCount;
					// Integer percentage over both match counters: 7 wins out of 9 matches gives
					// 700/9 = 77%. With zero matches, it shows 0 instead of dividing.
					int winPercent = sumVersusCount > 0 ? (inventory.totalVersusWinCount + inventory.totalVersusByWinCount) * 100 / sumVersusCount : 0;
					GUI.Label (componentRect, winPercent.ToString () + "%");
				} else if (toComponentName == "sumVersusCount") {
					int sumVersusCount = inventory.totalVersusCount + inventory.totalVersusByCount;
					GUI.Label (componentRect, sumVersusCount.ToString ());
				} else if (toComponentName == "zhanLi") {
					componentRect.x -= 10;
					GUI.Label (componentRect, inventory.totalZhanLi.ToString ());
				}
			} else {
				if (toComponentName == "num") {
					GUI.Label (componentRect, _myRankingData != null ? _rankingNum.ToString () : TextResLang.get (GameConfig.TextResGroupEnum.Extra, 49));
				} else if (toComponentName == "charName") {
					GUI.Label (componentRect, inventory.playerName);
				} else if (toComponentName == "level") {
					GUI.Label (componentRect, inventory.kingLevel.ToString ());
				} else if (toComponentName == "junJie") {
					GUI.Label (componentRect, TextResLang.get (GameConfig.TextResGroupEnum.Rank, inventory.rank));
				} else if (toComponentName == "chengJiu") {
					GUI.Label (componentRect, inventory.totalAchievementPoint.ToString ());
				} else if (toComponentName == "zhanLi") {
					GUI.Label (componentRect, inventory.totalZhanLi.ToString ());
				}
			}
			GUI.color = _oldColor;
			return true;
		} else { // 排行榜项
			if (_selectedIndex == 4) {
				// Entry 0 is not a list row, so a list with one entry or fewer has nothing to
				// draw. Returning false leaves the component to the caller.
				if (_displayRankingTaoFaData == null || _displayRankingTaoFaData._dataList.Count <= 1) {
					return false;
				}
				List<GameLoadRankingTaoFaInfoData.Data> dataList = _displayRankingTaoFaData._dataList;
				// The visible row count is reset on each draw to the number of entries minus the
				// leading one.
				_scrollGroup._listItemDetail._curItemCount = dataList.Count - 1;
				// Row listItemIndex shows entry listItemIndex + 1, skipping entry 0.
				GameLoadRankingTaoFaInfoData.Data itemData = dataList [listItemIndex + 1];
				
				if (toGroupName == "paiHangScroll") {
					componentRect.x += listItemIndex * componentGroup._listItemDetail._nextItemDeltaX;
					componentRect.y += listItemIndex * componentGroup._listItemDetail._nextItemDeltaY;
				
					// With 4 entries there are rows 0 to 2. Rows 0 and 1 get the "has next"
					// background, and row 2 (Count - 2) gets the final-item background.
					if (toComponentName == "bgHasNextItem") {
						if (listItemIndex < dataList.Count - 2) {
							GUIMain.Instance.drawScaleTexture (componentRect, component._texture2DList [1]);
						}
						return true;
					} else if (toComponentName == "bgFinalItem") {
						if (listItemIndex == dataList.Count - 2) {
							GUIMain.Instance.drawScaleTexture (componentRect, component._texture2DList [1]);
						}
						return true;
					}
					
					GUI.color = Color.black;
					if (toComponentName == "num") {
						// The displayed position is the row index plus one, matching the rank
						// stored by displayRanking.
						GUI.Label (componentRect, (listItemIndex + 1).ToString ());
					} else if (toComponentName == "charName") {
						componentRect.x += 30;
						GUI.Label (componentRect, itemData._nickname);
					} else if (toComponentName == "winPercent") {
						int winPercent = itemData._sumVersusCount > 0 ? (itemData._totalVersusWinCount + itemData._totalVersusByWinCount) * 100 / itemData._sumVersusCount : 0;
						GUI.Label (componentRect, winPercent.ToString () + "%");
					} else if (toComponentName == "sumVersusCount") {
						GUI.Label (componentRect, itemData._sumVersusCount.ToString ());
					} else if (toComponentName == "zhanLi") {
						componentRect.x -= 10;
						GUI.Label (componentRect, itemData._totalZhanLi.ToString ());
					}	
					GUI.color = _oldColor;
					return true;
				}
				
			} else {
				if (_displayRankingData == null || _displayRankingData._dataList.Count <= 1) {
					return false;
				}
				List<GameLoadRankingInfoData.Data> dataList = _displayRankingData._dataList;
				_scrollGroup._listItemDetail._curItemCount = dataList.Count - 1;
				GameLoadRankingInfoData.Data itemData = dataList [listItemIndex + 1];
				if (toGroupName == "paiHangScroll") {
					componentRect.x += listItemIndex * componentGroup._listItemDetail._nextItemDeltaX;
					componentRect.y += listItemIndex * componentGroup._listItemDetail._nextItemDeltaY;
				
					if (toComponentName == "bgHasNextItem") {
						if (listItemIndex < dataList.Count - 2) {
							GUIMain.Instance.drawScaleTexture (componentRect, component._texture2DList [1]);
						}
						return true;
					} else if (toComponentName == "bgFinalItem") {
						if (listItemIndex == dataList.Count - 2) {
							GUIMain.Instance.drawScaleTexture (componentRect, component._texture2DList [1]);
						}
						return true;
					}
					
					GUI.color = Color.black;
					if (toComponentName == "num") {
						GUI.Label (componentRect, (listItemIndex + 1).ToString ());
					} else if (toComponentName == "charName") {
						GUI.Label (componentRect, itemData._nickname);
					} else if (toComponentName == "level") {
						GUI.Label (componentRect, itemData._kingLevel.ToString ());
					} else if (toComponentName == "junJie") {
						GUI.Label (componentRect, TextResLang.get (GameConfig.TextResGroupEnum.Rank, itemData._rank));
					} else if (toComponentName == "chengJiu") {
						GUI.Label (componentRect, itemData._totalAchievementPoint.ToString ());
					} else if (toComponentName == "zhanLi") {
						GUI.Label (componentRect, itemData._totalZhanLi.ToString ());
					}
					GUI.color = _oldColor;
					return true;
				}
			}
		}
		return false;
	}
	
	// 使用服务器排行榜
	private void loadRanking (string rankingType)
	{
		// Offline, no request is sent, so every cache stays null and the lists stay empty.
		if (!GameConfig.OnlineMode) {
			return;
		}
		GameLoadRankingCmd cmd = new GameLoadRankingCmd ();
		cmd._rankingType = rankingType;
		GameConnectionEvent.Instance.excuteCmd (cmd);
	}
	
	/// <summary>
	/// Event callback: stores the reply in the cache matching rankingType. The expedition kind uses
	/// the separate data argument. Unknown types store nothing.
	/// </summary>
	private void loadRanking (bool result, string rankingType, GameLoadRankingInfoData rankingData, GameLoadRankingTaoFaInfoData rankingTaoFaData)
	{
		if (rankingType == "level") {
			_loadRankingLevelData = rankingData;
		} else if (rankingType == "junJie") {
			_loadRankingJunJieData = rankingData;
		} else if (rankingType == "zhanLi") {
			_loadRankingZhanLiData = rankingData;
		} else if (rankingType == "chengJiu") {
			_loadRankingChengJiuData = rankingData;
		} else if (rankingType == "taoFa") {
			_loadRankingTaoFaData = rankingTaoFaData;
		}

		// Redraws the current tab. A reply for a different tab is therefore cached without
		// changing what is shown.
		displayRanking (_selectedIndex);
	}
	
	private void displayRanking (int index)
	{
		// The scroll position is reset on every switch, so a new list starts at its top.
		GUIMain.Instance.resetScrollPos (_scrollGroup);
		_displayRankingData = null;
		_displayRankingTaoFaData = null;
		switch (index) {
		case 0:
			_displayRankingData = _loadRankingLevelData;
			break;
		case 1:
			_displayRankingData = _loadRankingJunJieData;
			break;
		case 2:
			_displayRankingData = _loadRankingZhanLiData;
			break;
		case 3:
			_displayRankingData = _loadRankingChengJiuData;
			break;
		case 4:
			_displayRankingTaoFaData = _loadRankingTaoFaData;
			break;
		default:
			_displayRankingData = null;
			_displayRankingTaoFaData = null;
			break;
		}
		
		// 调整排行榜显示前先更新默认属性
		_scrollGroup._listItemDetail._curItemCount = 0;
		// Own-rank values are cleared before the search, so a list without the player shows the
		// fallback text.
		_myRankingData = null;
		_rankingNum = 0;
		if (_displayRankingData != null) {
			List<GameLoadRankingInfoData.Data> dataList = _displayRankingData._dataList;
			_scrollGroup._listItemDetail._curItemCount = dataList.Count - 1;
			for (int i = 0; i < dataList.Count; i++) {
				// A nonzero _id in entry 0 is used directly as the player's rank, and the search
				// goes on through the rest of the list.
				if (i == 0) {
					if (dataList [i]._id != 0) {
						_myRankingData = dataList [i];
						_rankingNum = dataList [i]._id;
					}
				} else if (dataList [i]._id.ToString () == Inventory.mainInstance.playerUniqueId) {
					_myRankingData = dataList [i];
					_rankingNum = i;
					break;
				}
			}
		} else if (_displayRankingTaoFaData != null) {
			List<GameLoadRankingTaoFaInfoData.Data> dataList = _displayRankingTaoFaData._dataList;
			_scrollGroup._listItemDetail._curItemCount = dataList.Count - 1;
			for (int i = 0; i < dataList.Count; i++) {
				if (i == 0) {
					if (dataList [i]._id != 0) {
						_myRankingTaoFaData = dataList [i];
						_rankingNum = dataList [i]._id;
					}
				} else if (dataList [i]._id.ToString () == Inventory.mainInstance.playerUniqueId) {
					_myRankingTaoFaData = dataList [i];
					_rankingNum = i;
					break;
				}
			}
		}
		
		// The index is stored last. The server callback then redisplays whichever tab is currently
		// selected.
		_selectedIndex = index;
	}
}
