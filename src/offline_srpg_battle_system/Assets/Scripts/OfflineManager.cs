/*
 * Runs the single-player shop, lottery, login-gift, achievement and VIP reward logic against the
 * local Inventory.mainInstance and persists each change with saveGame. Awake sets up one surviving
 * instance; it also takes the resource loader and version components from the same GameObject.
 * Purchase and draw methods pick entries from the item-mall and egg-pool tables, grant them
 * through addItemCharSupporter, fill a result object with the new unique ids and hand it to a
 * callback. Achievement progress is updated in a coroutine that lazily loads the quest table
 * through the resource loader before changing any counters.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

public class OfflineManager : MonoBehaviour {
	/// <summary>
	/// Set only by the first Awake that gets past the online-mode check; OnDestroy clears it only
	/// when the destroyed object is this one.
	/// </summary>
	private static OfflineManager _instance;
	public static OfflineManager Instance { get { return _instance; } }
	//---------------------------------------------------------------
	OfflineResourceLoader _resourceLoader;
	/// <summary>
	/// Found by GetComponent in Awake, so it is null unless an OfflineResourceLoader is on the same
	/// GameObject; the achievement, login-gift, level-gift and VIP-gift paths all read it.
	/// </summary>
	public OfflineResourceLoader ResourceLoader { get { return _resourceLoader; } }
	//---------------------------------------------------------------
	GameAchievementQuestData _achievementQuestData;
	/// <summary>
	/// Cached quest table; stays null until loadResourceAchievementResult receives a successful
	/// load, and requestUpdateAchievementQuest retries the load while it is null.
	/// </summary>
	OfflineVersion _offlineVersion;
	public OfflineVersion Version { get { return _offlineVersion; } }
	//---------------------------------------------------------------
	public List<OfflineResourceLoader.LevelGiftObj> _levelGiftObjList;
	/// <summary>
	/// Rebuilt from the resource loader on every addVIPGift call, in the same way as the level gift
	/// list.
	/// </summary>
	public List<OfflineResourceLoader.VIPGiftObj> _vipGiftObjList;
	//---------------------------------------------------------------
	// Use this for initialization
	void Awake () {
		// In online mode this whole object is removed, so Instance stays null and callers must not
		// rely on it there.
		if (GameConfig.OnlineMode) {
			Destroy(this.gameObject);
			return;
		}
		// A second copy, for example from reloading a scene that contains this object, destroys
		// itself so the first instance keeps its state.
		if (_instance != null) {
			Destroy(this.gameObject);
			return;
		} else {
			_instance = this;
			gameObject.name = GetType().ToString();
			// Keeps the manager alive across scene loads; the component lookups below run only for
			// the instance that was kept.
			DontDestroyOnLoad(this);
		}
		_resourceLoader = GetComponent<OfflineResourceLoader>();
		_offlineVersion = GetComponent<OfflineVersion>();
	}

	void OnDestroy () {
		if (_instance == this) {
			_instance = null;
		}
	}

	//Start:show lottery effect
	public delegate void DrawItemmallBoxGroupResultDelegate(bool result, List<ItemCharSupporterInfo> buyItemmallData);
	/// <summary>
	/// Picks one group id by weight across all entries, then grants every entry that has that group
	/// id. It returns the granted objects through the callback and saves afterwards. The callback
	/// gets false and null when the list is empty or the weights sum to zero or less.
	/// </summary>
	public void drawItemmallBoxGroup(List<GameItemmallEggPoolData.Data> itemmallBoxGroupDataList, DrawItemmallBoxGroupResultDelegate callback) {
		int totalProbability = 0;
		List<GameItemmallEggPoolData.Data> tempItemmallEggPoolDataList = new List<GameItemmallEggPoolData.Data>();
		foreach (GameItemmallEggPoolData.Data itemmallBoxGroupData in itemmallBoxGroupDataList) {
			totalProbability += itemmallBoxGroupData._probability;
			tempItemmallEggPoolDataList.Add(itemmallBoxGroupData);
		}
		if (totalProbability > 0 && tempItemmallEggPoolDataList.Count > 0) {
			// A uniform random group is chosen first as a fallback; it is used only if the
			// weighted loop below ends without a hit.
			int randomGroup = tempItemmallEggPoolDataList[UnityEngine.Random.Range(0, tempItemmallEggPoolDataList.Count)]._groupId;
			int rand = UnityEngine.Random.Range(0, totalProbability);
			// Weighted pick walking from the last entry: with weights 10, 20, 30 (total 60) and
			// rand 25, the first step gives 25-30=-5, so the last entry wins. A rand of 0 always
			// selects the last entry.
			for (int i=tempItemmallEggPoolDataList.Count-1;i>=0;--i) {
				rand -= tempItemmallEggPoolDataList[i]._probability;
				if (rand <= 0) {
					randomGroup = tempItemmallEggPoolDataList[i]._groupId;
					break;
				}
			}
			Inventory inventory = Inventory.mainInstance;
			List<ItemCharSupporterInfo> buyItemmallDataList = new List<ItemCharSupporterInfo>();
			// Every entry sharing the chosen group id is granted, walking in reverse order;
			// entries whose grant fails are left out of the result list.
			for (int i=tempItemmallEggPoolDataList.Count-1;i>=0;--i) {
				if (randomGroup == tempItemmallEggPoolDataList[i]._groupId) {
					GameItemmallEggPoolData.Data eggItem = tempItemmallEggPoolDataList[i];
					ItemCharSupporterInfo itemCharSupporterInfo = new ItemCharSupporterInfo();
					if (addItemCharSupporter(eggItem._type, eggItem._itemOrCharInfoId, eggItem._quality, eggItem._qty)) {
						if (eggItem._type == "item") {
							InvItemInfo itemInfo = inventory.invItemInfoRes.getItemInfo(eggItem._itemOrCharInfoId);
							if (itemInfo != null) {
								string uid = string.Empty;
								// Stackable items merge into an existing stack, so the first
								// matching stack's id is reported. Other items are read back as
								// nextUniqueId minus one after the add.
								if (InvItemInfo.isQtyItem(itemInfo.itemClass)) {
									foreach (InvItemData itemData in inventory.findItemData(itemInfo)) {
										uid = itemData.itemUniqueId.ToString();
										break;
									}
								} else {
									// The id lookup depends on the add just above running first;
									// reordering these steps would report a different object.
									uid = (InvItemData.nextUniqueId-1L).ToString();
								}
								itemCharSupporterInfo.ItemData = Inventory.mainInstance.getItemData(uid);
							}
						} else if (eggItem._type == "char") {
							string uid = (CharAttrib.nextUniqueId - 1L).ToString();
							itemCharSupporterInfo.CharAttrib = Inventory.mainInstance.getCharAttrib(uid);
						} else if (eggItem._type == "supporter") {
							string uid = (SupporterAttrib.nextUniqueId - 1L).ToString();
							itemCharSupporterInfo.SupporterAttrib = Inventory.mainInstance.getSupporterAttrib(uid);
						}
						buyItemmallDataList.Add(itemCharSupporterInfo);
					}
				}
			}
			// The callback runs before saveGame, so a handler that reads the saved file sees the
			// state from before this draw.
			callback(true, buyItemmallDataList);
			Inventory.mainInstance.saveGame();
		} else {
			callback(false, null);
		}
	}
	//Stop:show lottery effect

	public delegate void BuyItemmallResultDelegate(bool result, string statusCode, GameBuyItemmallData buyItemmallData);
	/// <summary>
	/// Looks up the mall entry by id, checks and takes the price unless ignorePay is set, then
	/// grants in one of three ways. It grants directly when both group ids are 0, draws one
	/// weighted egg-pool entry when an egg pool group is set, or grants every entry of the box
	/// group. Each success path calls the callback, saves and may report the gold-coin cost to
	/// analytics; anything else ends in the failure callback.
	/// </summary>
	public void buyItemmall(string itemmallId, List<GameItemmallData.Data> itemmallDataList, List<GameItemmallEggPoolData.Data> itemmallEggPoolDataList, List<GameItemmallEggPoolData.Data> itemmallBoxGroupDataList, BuyItemmallResultDelegate callback, bool ignorePay = false) {
		GameItemmallData.Data itemmall = null;
		foreach (GameItemmallData.Data tempItemmall in itemmallDataList) {
			if (tempItemmall._id == itemmallId) {
				itemmall = tempItemmall;
				break;
			}
		}
		if (itemmall == null) {
			Debug.LogError("itemmall data null");
			callback(false, null, null);
			return;
		}
		Inventory inventory = Inventory.mainInstance;
		// True when the entry is sold only during a promotion and today falls inside that window;
		// it selects the promote prices instead of the normal ones.
		bool print = false;
		int tempCostGoldcoin = 0;
		if (itemmall._sellOnlyPromote == 1) {
			// The format "M0dd" puts the month, a literal 0 and a two-digit day into one number:
			// the 5th of month 3 gives 3005 and the 25th of month 12 gives 12025. Numeric order
			// therefore follows the calendar order within one year, and the year is ignored.
			int ToDay = int.Parse(DateTime.Now.ToString("M"+"0dd"));
			int DateBegin  = int.Parse(itemmall._promoteDateBegin.ToString("M" + "0dd"));
			int DateEnd  = int.Parse(itemmall._promoteDateEnd.ToString("M" + "0dd"));
			print = ToDay >= DateBegin && ToDay <= DateEnd;
			if(print){
				Debug.Log("Promote");
			}
		}
		// With ignorePay the checks and deductions are skipped, tempCostGoldcoin stays 0 and no
		// analytics purchase event is sent.
		if (!ignorePay) {
			if(print){
				// A price of 0 or less skips its check. Either shortfall fails the purchase before
				// anything is removed, because both checks run ahead of the deductions.
				if (itemmall._promoteCostCash > 0 && itemmall._promoteCostCash > inventory.getQuantityResource(Inventory.QuantityResourceEnum.CASH)) {
					Debug.LogError("QuantityResource not enough");
					callback(false, null, null);
					return;
				} if (itemmall._promoteCostGoldcoin > 0 && itemmall._promoteCostGoldcoin > inventory.getQuantityResource(Inventory.QuantityResourceEnum.GOLDCOIN)) {
					Debug.LogError("QuantityResource not enough");
					callback(false, null, null);
					return;
				}
			}else{
				if (itemmall._costCash > 0 && itemmall._costCash > inventory.getQuantityResource(Inventory.QuantityResourceEnum.CASH)) {
					Debug.LogError("QuantityResource not enough");
					callback(false, null, null);
					return;
				} if (itemmall._costGoldcoin > 0 && itemmall._costGoldcoin > inventory.getQuantityResource(Inventory.QuantityResourceEnum.GOLDCOIN)) {
					Debug.LogError("QuantityResource not enough");
					callback(false, null, null);
					return;
				}
			}
			if(print){
				inventory.removeQuantityResource(Inventory.QuantityResourceEnum.CASH, itemmall._promoteCostCash);
				// The assignment inside the call records the gold-coin price actually charged,
				// which is later used for the analytics event.
				inventory.removeQuantityResource(Inventory.QuantityResourceEnum.GOLDCOIN, tempCostGoldcoin = itemmall._promoteCostGoldcoin);
			}else{
				inventory.removeQuantityResource(Inventory.QuantityResourceEnum.CASH, itemmall._costCash);
				inventory.removeQuantityResource(Inventory.QuantityResourceEnum.GOLDCOIN, tempCostGoldcoin = itemmall._costGoldcoin);
			}
		}
		// Unique id fields start as "0" and are replaced only when the granted object is an item,
		// character or supporter.
		GameBuyItemmallData tempBuyItemmallData = (GameBuyItemmallData)GameBuyItemmallData.CreateNew();
		tempBuyItemmallData._data = new GameBuyItemmallData.Data();
		tempBuyItemmallData._data._id = itemmallId;
		tempBuyItemmallData._data._newQty = itemmall._qty;
		tempBuyItemmallData._data._newItemUID = "0";
		tempBuyItemmallData._data._newCharUID = "0";
		tempBuyItemmallData._data._newSupporterUID = "0";
		// A direct purchase grants every positive add field of the entry; an entry can both add
		// resources and give an object.
		if (itemmall._eggPoolGroupId == 0 && itemmall._boxGroupId == 0) {
			if (itemmall._addBattleEnergy > 0) inventory.addQuantityResource(Inventory.QuantityResourceEnum.BATTLE_ENERGY, 9999);
			if (itemmall._addVersusEnergy > 0) inventory.addQuantityResource(Inventory.QuantityResourceEnum.VERSUS_ENERGY, 9999);
			if (itemmall._addCash > 0) inventory.addQuantityResource(Inventory.QuantityResourceEnum.CASH, itemmall._addCash);
			if (itemmall._addGoldcoin > 0) inventory.addQuantityResource(Inventory.QuantityResourceEnum.GOLDCOIN, itemmall._addGoldcoin);
			if (itemmall._addInvSize > 0) inventory.invBagSize += itemmall._addInvSize;
			// The object grant is attempted only for a positive info id; a failed grant still
			// reaches the success callback with the uid fields left at "0".
			if (itemmall._itemOrCharInfoId > 0 && addItemCharSupporter(itemmall._type, itemmall._itemOrCharInfoId, itemmall._quality, itemmall._qty)) {
				if (itemmall._type == "item") {
					InvItemInfo itemInfo = inventory.invItemInfoRes.getItemInfo(itemmall._itemOrCharInfoId);
					if (itemInfo != null) {
						if (InvItemInfo.isQtyItem(itemInfo.itemClass)) {//_590m_lucky_items_always_qty1
							foreach (InvItemData itemData in inventory.findItemData(itemInfo)) {
								tempBuyItemmallData._data._newItemUID = itemData.itemUniqueId.ToString();
								break;
							}
						} else {
							tempBuyItemmallData._data._newItemUID = (InvItemData.nextUniqueId-1L).ToString();
						}
					}
				} else if (itemmall._type == "char") {
					tempBuyItemmallData._data._newCharUID = (CharAttrib.nextUniqueId - 1L).ToString();
				} else if (itemmall._type == "supporter") {
					tempBuyItemmallData._data._newSupporterUID = (SupporterAttrib.nextUniqueId - 1L).ToString();
				}
			}
			callback(true, null, tempBuyItemmallData);
			Inventory.mainInstance.saveGame();
			if(tempCostGoldcoin != 0 && GameConfig.ENABLE_UMENG) {
				Umeng.GA.Buy(itemmallId , 1, tempCostGoldcoin );
			}
			return;
		}
		// Only entries whose group id matches this entry's egg pool group are drawn from. If the
		// draw's grant fails, control falls through to the box-group check and then the failure
		// path.
		if (itemmall._eggPoolGroupId > 0) {
			int totalProbability = 0;
			List<GameItemmallEggPoolData.Data> tempItemmallEggPoolDataList = new List<GameItemmallEggPoolData.Data>();
			foreach (GameItemmallEggPoolData.Data itemmallEggPoolData in itemmallEggPoolDataList) {
				if (itemmallEggPoolData._groupId == itemmall._eggPoolGroupId) {
					totalProbability += itemmallEggPoolData._probability;
					tempItemmallEggPoolDataList.Add(itemmallEggPoolData);
				}
			}
			if (tempItemmallEggPoolDataList.Count > 0) {
				// Same weighted reverse walk as drawItemmallBoxGroup, but it selects an index
				// rather than a group; the uniform index is kept only if the loop finds no hit.
				int selected = UnityEngine.Random.Range(0, tempItemmallEggPoolDataList.Count);
				int rand = UnityEngine.Random.Range(0, totalProbability);
				for (int i=tempItemmallEggPoolDataList.Count-1;i>=0;--i) {
					rand -= tempItemmallEggPoolDataList[i]._probability;
					if (rand <= 0) {
						selected = i;
						break;
					}
				}
				GameItemmallEggPoolData.Data eggItem = tempItemmallEggPoolDataList[selected];
				if (addItemCharSupporter(eggItem._type, eggItem._itemOrCharInfoId, eggItem._quality, eggItem._qty)) {
					if (eggItem._type == "item") {
						InvItemInfo itemInfo = inventory.invItemInfoRes.getItemInfo(eggItem._itemOrCharInfoId);
						if (itemInfo != null) {
							if (InvItemInfo.isQtyItem(itemInfo.itemClass)) {
								foreach (InvItemData itemData in inventory.findItemData(itemInfo)) {
									tempBuyItemmallData._data._newItemUID = itemData.itemUniqueId.ToString();
									break;
								}
							} else {
								tempBuyItemmallData._data._newItemUID = (InvItemData.nextUniqueId-1L).ToString();
							}
						}
					} else if (eggItem._type == "char") {
						tempBuyItemmallData._data._newCharUID = (CharAttrib.nextUniqueId - 1L).ToString();
					} else if (eggItem._type == "supporter") {
						tempBuyItemmallData._data._newSupporterUID = (SupporterAttrib.nextUniqueId - 1L).ToString();
					}
					callback(true, null, tempBuyItemmallData);
					Inventory.mainInstance.saveGame();
					if(tempCostGoldcoin != 0 && GameConfig.ENABLE_UMENG) {
						Umeng.GA.Buy(itemmallId , 1, tempCostGoldcoin);
					}
					return;
				}
			}
		}
		// Grants every entry of the box group. The unique id fields come from the first entry
		// whose grant succeeds.
		if (itemmall._boxGroupId > 0) {
			bool find = false;
			foreach (GameItemmallEggPoolData.Data itemmallBoxGroupData in itemmallBoxGroupDataList) {
				if (itemmallBoxGroupData._groupId == itemmall._boxGroupId) {
					// addItemCharSupporter is evaluated before !find, so later entries are still
					// granted after the first success; only the reporting of uids is limited to
					// the first.
					if (addItemCharSupporter(itemmallBoxGroupData._type, itemmallBoxGroupData._itemOrCharInfoId, itemmallBoxGroupData._quality, itemmallBoxGroupData._qty) && !find) {
						find = true;
						if (itemmallBoxGroupData._type == "item") {
							InvItemInfo itemInfo = inventory.invItemInfoRes.getItemInfo(itemmallBoxGroupData._itemOrCharInfoId);
							if (itemInfo != null) {
								if (InvItemInfo.isQtyItem(itemInfo.itemClass)) {
									foreach (InvItemData itemData in inventory.findItemData(itemInfo)) {
										tempBuyItemmallData._data._newItemUID = itemData.itemUniqueId.ToString();
										break;
									}
								} else {
									tempBuyItemmallData._data._newItemUID = (InvItemData.nextUniqueId-1L).ToString();
								}
							}
						} else if (itemmallBoxGroupData._type == "char") {
							tempBuyItemmallData._data._newCharUID = (CharAttrib.nextUniqueId - 1L).ToString();
						} else if (itemmallBoxGroupData._type == "supporter") {
							tempBuyItemmallData._data._newSupporterUID = (SupporterAttrib.nextUniqueId - 1L).ToString();
						}
					}
				}
			}
			if (find) {
				callback(true, null, tempBuyItemmallData);
				Inventory.mainInstance.saveGame();
				if(tempCostGoldcoin != 0 && GameConfig.ENABLE_UMENG) {
					Umeng.GA.Buy(itemmallId , 1, tempCostGoldcoin );
				}
				return;
			}
		}
		Debug.LogError("buy itemmall failed: " + itemmall._id + " " + itemmall._name);
		callback(false, null, null);
	}
	/// <summary>
	/// Adds one object type to the inventory and returns true when the info id was found. Unknown
	/// types or ids log "not found" and return false. Stackable items are added as one stack of
	/// qty. Other items, characters and supporters are added one at a time, so a qty of 0 adds
	/// nothing yet still returns true.
	/// </summary>
	public bool addItemCharSupporter(string type, int itemOrCharInfoId, int quality, int qty) {
		Inventory inventory = Inventory.mainInstance;
		if (type == "item") {
			InvItemInfo itemInfo = inventory.invItemInfoRes.getItemInfo(itemOrCharInfoId);
			if (itemInfo != null) {
				if (InvItemInfo.isQtyItem(itemInfo.itemClass)) {
					inventory.addInvItemQty(itemInfo, qty, quality, true);
				} else {
					for (int i=0;i<qty;++i) {
						inventory.addInvItemQty(itemInfo, 1, quality, true);
					}
				}
				return true;
			}
		} else if (type == "char") {
			CharInfo charInfo = inventory.charInfoRes.getCharInfo(itemOrCharInfoId);
			if (charInfo != null) {
				for (int i=0;i<qty;++i) {
					inventory.addCharAttrib(charInfo, quality, 1, true);
				}
				return true;
			}
		} else if (type == "supporter") {
			SupporterInfo supporterInfo = inventory.supporterInfoRes.getSupporterInfo(itemOrCharInfoId);
			if (supporterInfo != null) {
				for (int i = 0; i < qty; ++i) {
					inventory.addSupporterAttrib(supporterInfo, quality, true);
				}
				return true;
			}
		}
		Debug.LogError("not found");
		return false;
	}

	/// <summary>
	/// Callback for the achievement load; the dictionary must contain the "achievementQuest" key,
	/// and on failure the cached table stays as it was.
	/// </summary>
	void loadResourceAchievementResult(bool result, Dictionary<string, GameConnectionData> loadAchievementDataList) {
		if (result) {
			_achievementQuestData = (GameAchievementQuestData)loadAchievementDataList["achievementQuest"];
		}
	}
	/// <summary>
	/// The type strings here are upper case, unlike the lower-case ones used by
	/// addItemCharSupporter. CHAR maps to kind 1 and SUPPORTER to kind 2; any other type only
	/// saves.
	/// </summary>
	public void updateAchievementOwnCharSupporter(string type, int charInfoId, int qty) {
		if (type == "CHAR") {
			AchievementOwnCharSupporter achievementOwnCharSupporter = Inventory.mainInstance.getAchievementOwnCharSupporter(1, charInfoId);
			achievementOwnCharSupporter._counter += qty;
		} else if (type == "SUPPORTER") {
			AchievementOwnCharSupporter achievementOwnCharSupporter = Inventory.mainInstance.getAchievementOwnCharSupporter(2, charInfoId);
			achievementOwnCharSupporter._counter += qty;
		}
		Inventory.mainInstance.saveGame();
	}
	//Achievement type value_1 value_2
	//KING_LEVEL_GE,RANK_GE -> king rank 这些类型，只会更新一次，而不是增加counter
	//QUALITY_CHAR_GE -> char quality, qty 每次开卡的角色更新
	//FINISH_STAGE -> battle first /5 times
	public void updateAchievementQuest(string type, int value1, int value2) {
		// Runs as a coroutine because the quest table may first have to be loaded, so counters
		// change only after that load completes.
		StartCoroutine(requestUpdateAchievementQuest(type, value1, value2));
	}
	IEnumerator requestUpdateAchievementQuest(string type, int value1, int value2) {
		if (_achievementQuestData == null) {
			// The load runs only when the table is still missing; the null check after it catches
			// a failed load and stops without saving.
			yield return StartCoroutine(ResourceLoader.loadResourceAchievement(loadResourceAchievementResult));
		}
		if (_achievementQuestData == null) {
			Debug.Log("Error requestUpdateAchievementQuest");
			yield break;
		}
		List<GameAchievementQuestData.Data> questList = new List<GameAchievementQuestData.Data>();
		// These types overwrite rather than add: every quest of the type gets min(value1,
		// reqCounter), so value1 35 with reqCounter 30 stores 30.
		if (type == "KING_LEVEL_GE" || type == "RANK_GE") {
			foreach (GameAchievementQuestData.Data data in _achievementQuestData._dataList) {
				if (data._type == type) {
					questList.Add(data);
				}
			}
			foreach (GameAchievementQuestData.Data data in questList) {
				AchievementQuest achievementQuest = Inventory.mainInstance.getAchievementQuest(data._id);
				achievementQuest._counter = Mathf.Min(value1, data._reqCounter);
			}
		} else if (type == "QUALITY_CHAR_GE") {
			foreach (GameAchievementQuestData.Data data in _achievementQuestData._dataList) {
				if (data._type == type && value1 >= data._reqValue) {
					questList.Add(data);
				}
			}
			foreach (GameAchievementQuestData.Data data in questList) {
				AchievementQuest achievementQuest = Inventory.mainInstance.getAchievementQuest(data._id);
				achievementQuest._counter = Mathf.Min(achievementQuest._counter + value2, data._reqCounter);
			}
		} else if (type == "FINISH_STAGE") {
			foreach (GameAchievementQuestData.Data data in _achievementQuestData._dataList) {
				if (data._type == type && value1 == data._reqValue) {
					questList.Add(data);
				}
			}
			foreach (GameAchievementQuestData.Data data in questList) {
				AchievementQuest achievementQuest = Inventory.mainInstance.getAchievementQuest(data._id);
				achievementQuest._counter = Mathf.Min(achievementQuest._counter + value2, data._reqCounter);
			}
		}
		Inventory.mainInstance.saveGame();
	}
	/// <summary>
	/// Keeps the daily login window at 14 days from dayLoginStartDate. Once today is past the last
	/// day, the start moves forward by whole 14-day steps, the claim counts reset and a new pay
	/// gift list is built. It then sets both can-claim flags to 1 when today is later than the last
	/// claim date.
	/// </summary>
	public void resetDayLoginStartDate() { //14 del setting reset
		Debug.Log("call startData!!!!!!!!");
		DateTime startDate = System.Convert.ToDateTime(Inventory.mainInstance.dayLoginStartDate);
		DateTime endDate = startDate.AddDays(13);
		Debug.Log(startDate.ToShortDateString()+"-"+endDate.ToShortDateString()+" "+DateTime.Today.ToShortDateString());
		if (DateTime.Today.Date > endDate.Date) {
			TimeSpan delDate = DateTime.Today.Date - startDate;
			// Rounds the elapsed days down to a multiple of 14: 30 days after the start gives
			// 30/14*14 = 28, so the new window begins 28 days after the old start and today is day
			// 2 of it.
			Inventory.mainInstance.dayLoginStartDate = startDate.AddDays(delDate.Days/14*14).ToShortDateString();
			Inventory.mainInstance.gotDayLoginGiftCount = 0;
			Inventory.mainInstance.gotPayDayLoginGiftCount = 0;
			// The recomputed startDate and endDate are local only and are not read after this
			// block.
			startDate = System.Convert.ToDateTime(Inventory.mainInstance.dayLoginStartDate);
			endDate = startDate.AddDays(13);
			Inventory.mainInstance.dayLogGiftList =  _resourceLoader.createAPayLoginGiftList();
			Inventory.mainInstance.saveGame();
			Debug.Log("new daylogin list !!!!!!!!!!"); 
		}
		Inventory.mainInstance.canGotDayLoginGiftFlag = (DateTime.Today.Date > Inventory.mainInstance.lastGotDayLoginGiftDate.Date) ? 1 : 0;
		Inventory.mainInstance.canGotPayDayLoginGiftFlag = (DateTime.Today.Date > Inventory.mainInstance.lastGotPayDayLoginGiftDate.Date) ? 1 : 0;
	}
	public delegate void GetDayLoginGiftResultDelegate(bool result, string statusCode, GameDayLoginGiftData dayLoginGiftData);
	/// <summary>
	/// Grants one gift per eligible day, up to 14 per window. It clears the flag first, so a second
	/// call on the same day does nothing. When the conditions fail the callback is never called.
	/// </summary>
	public void getDayLoginGift(int day, List<GUIGiftStateHandler.ListItemCharSupporterResourceInfo> giftList, GetDayLoginGiftResultDelegate callback) {
		if (Inventory.mainInstance.canGotDayLoginGiftFlag > 0 && Inventory.mainInstance.gotDayLoginGiftCount < 14) {
			Inventory.mainInstance.gotDayLoginGiftCount++;
			Inventory.mainInstance.lastGotDayLoginGiftDate = DateTime.Today;
			Inventory.mainInstance.canGotDayLoginGiftFlag = 0;
			// addGiftListPrice returns null when day exceeds the list length, and the callback
			// then still gets true with null data.
			GameDayLoginGiftData tempDayLoginGiftData = addGiftListPrice(day, giftList);
			callback(true, "ok", tempDayLoginGiftData);
			Inventory.mainInstance.saveGame();
		}
	}
	public delegate void GetPayDayLoginGiftResultDelegate(bool result, string statusCode, GameDayLoginGiftData dayLoginGiftData);
	/// <summary>
	/// Same rules as getDayLoginGift but with its own flag, counter and date. The 15 gold-coin
	/// charge applies only when GameConfig.OnlineMode is set.
	/// </summary>
	public void getPayDayLoginGift(int day, List<GUIGiftStateHandler.ListItemCharSupporterResourceInfo> giftList, GetPayDayLoginGiftResultDelegate callback) {
		if (Inventory.mainInstance.canGotPayDayLoginGiftFlag > 0 && Inventory.mainInstance.gotPayDayLoginGiftCount < 14) {
			Inventory.mainInstance.gotPayDayLoginGiftCount++;
			Inventory.mainInstance.lastGotPayDayLoginGiftDate = DateTime.Today;
			Inventory.mainInstance.canGotPayDayLoginGiftFlag = 0;
			if (GameConfig.OnlineMode) {
				Inventory.mainInstance.removeQuantityResource(Inventory.QuantityResourceEnum.GOLDCOIN, 15);
			}
			GameDayLoginGiftData tempDayLoginGiftData = addGiftListPrice(day, giftList);
			callback(true, "ok", tempDayLoginGiftData);
			Inventory.mainInstance.saveGame();
		}
	}
	/// <summary>
	/// day is 1-based and must be at least 1, because it indexes giftList at day-1. Only the first
	/// positive field is granted, checked in the order cash, fame, gold coin, exp, then the
	/// attached item, character or supporter.
	/// </summary>
	public GameDayLoginGiftData addGiftListPrice(int day, List<GUIGiftStateHandler.ListItemCharSupporterResourceInfo> giftList) {
		if (giftList.Count < day) return null;
		GameDayLoginGiftData tempDayLoginGiftData = (GameDayLoginGiftData)GameDayLoginGiftData.CreateNew();
		tempDayLoginGiftData._data = new GameDayLoginGiftData.Data();
		tempDayLoginGiftData._data._day = day;
		GUIGiftStateHandler.ListItemCharSupporterResourceInfo itemCharSupporterResourceInfo = giftList[day - 1];
		Inventory inventory = Inventory.mainInstance;
		if (itemCharSupporterResourceInfo._cash > 0) {
			inventory.addQuantityResource(Inventory.QuantityResourceEnum.CASH, itemCharSupporterResourceInfo._cash);
		} else if (itemCharSupporterResourceInfo._fame > 0) {
			inventory.addQuantityResource(Inventory.QuantityResourceEnum.FAME, itemCharSupporterResourceInfo._fame);
		} else if (itemCharSupporterResourceInfo._goldcoin > 0) {
			inventory.addQuantityResource(Inventory.QuantityResourceEnum.GOLDCOIN, itemCharSupporterResourceInfo._goldcoin);
		} else if (itemCharSupporterResourceInfo._exp > 0) {
			inventory.addQuantityResource(Inventory.QuantityResourceEnum.EXP, itemCharSupporterResourceInfo._exp);
		} else if (itemCharSupporterResourceInfo._itemCharSupporterInfo != null) {
			if (itemCharSupporterResourceInfo._itemCharSupporterInfo._isItem) {
				// Items are added from the stored ItemData object; characters and supporters are
				// rebuilt from their info and quality with a count of 1.
				inventory.addInvItem(itemCharSupporterResourceInfo._itemCharSupporterInfo.ItemData, true);
				InvItemInfo itemInfo = itemCharSupporterResourceInfo._itemCharSupporterInfo.ItemData.itemInfo;
				if (InvItemInfo.isQtyItem(itemInfo.itemClass)) {//_590m_lucky_items_always_qty1
					foreach (InvItemData itemData in inventory.findItemData(itemInfo)) {
						tempDayLoginGiftData._data._newItemUID = itemData.itemUniqueId.ToString();
						break;
					}
				} else {
					tempDayLoginGiftData._data._newItemUID = (InvItemData.nextUniqueId-1L).ToString();
				}
			} else if (itemCharSupporterResourceInfo._itemCharSupporterInfo._isChar) {
				inventory.addCharAttrib(itemCharSupporterResourceInfo._itemCharSupporterInfo.CharAttrib.charInfo, itemCharSupporterResourceInfo._itemCharSupporterInfo.CharAttrib.quality, 1, true);
				tempDayLoginGiftData._data._newCharUID = (CharAttrib.nextUniqueId - 1L).ToString();
			} else if (itemCharSupporterResourceInfo._itemCharSupporterInfo._isSupporter) {
				inventory.addSupporterAttrib(itemCharSupporterResourceInfo._itemCharSupporterInfo.SupporterAttrib.supporterInfo, itemCharSupporterResourceInfo._itemCharSupporterInfo.SupporterAttrib.quality, true);
				tempDayLoginGiftData._data._newSupporterUID = (SupporterAttrib.nextUniqueId - 1L).ToString();
			}
		}
		return tempDayLoginGiftData;
	}

	public delegate void GetAchievementQuestRewardResultDelegate(bool result, string statusCode, int achievementId, GameAchievementQuestRewardData achievementQuestRewardData);
	/// <summary>
	/// Unlike the gift methods, each positive reward field is granted on its own, so one quest can
	/// give bag size, several currencies and an object together. The quest is then marked as
	/// rewarded and the result is passed to the callback before saving.
	/// </summary>
	public void getAchievementQuestReward(GUIChengJiuStateHandler.ListAchievementQuestData data, GetAchievementQuestRewardResultDelegate callback) {
		GameAchievementQuestRewardData tempData = (GameAchievementQuestRewardData)GameAchievementQuestRewardData.CreateNew();
		tempData._data = new GameAchievementQuestRewardData.Data();
		tempData._data._achievementId = data._questData._id;
		Inventory inventory = Inventory.mainInstance;
		GameAchievementQuestData.Data questData =  data._questData;
		if (questData._rewardBagSize > 0) {
			tempData._data._addedInvSize = questData._rewardBagSize;
			inventory.invBagSize += questData._rewardBagSize;
		} 
		if (questData._rewardGoldcoin > 0) {
			inventory.addQuantityResource(Inventory.QuantityResourceEnum.GOLDCOIN, questData._rewardGoldcoin);
		} if (questData._rewardCash > 0) {
			inventory.addQuantityResource(Inventory.QuantityResourceEnum.CASH, questData._rewardCash);
		} if (questData._rewardFame > 0) {
			inventory.addQuantityResource(Inventory.QuantityResourceEnum.FAME, questData._rewardFame);
		} if (questData._rewardExp > 0) {
			inventory.addQuantityResource(Inventory.QuantityResourceEnum.EXP, questData._rewardExp);
		} if (data._itemCharSupporterInfo != null) {
			if (data._itemCharSupporterInfo._isItem) {
				inventory.addInvItem(data._itemCharSupporterInfo.ItemData, true);
				InvItemInfo itemInfo = data._itemCharSupporterInfo.ItemData.itemInfo;
				if (InvItemInfo.isQtyItem(itemInfo.itemClass)) {
					foreach (InvItemData itemData in inventory.findItemData(itemInfo)) {
						tempData._data._newItemUID = itemData.itemUniqueId.ToString();
						break;
					}
				} else {
					tempData._data._newItemUID = (InvItemData.nextUniqueId-1L).ToString();
				}
			} else if (data._itemCharSupporterInfo._isChar) {
				inventory.addCharAttrib(data._itemCharSupporterInfo.CharAttrib.charInfo, data._itemCharSupporterInfo.CharAttrib.quality, 1, true);
				tempData._data._newCharUID = (CharAttrib.nextUniqueId - 1L).ToString();
			} else if (data._itemCharSupporterInfo._isSupporter) {
				inventory.addSupporterAttrib(data._itemCharSupporterInfo.SupporterAttrib.supporterInfo, data._itemCharSupporterInfo.SupporterAttrib.quality, true);
				tempData._data._newSupporterUID = (SupporterAttrib.nextUniqueId - 1L).ToString();
			}
		}
		// _gotReward is set here without checking its previous value, so callers decide whether a
		// quest may be claimed again.
		AchievementQuest achievementQuest = Inventory.mainInstance.getAchievementQuest(tempData._data._achievementId);
		achievementQuest._gotReward = 1;
		callback(true, "ok", tempData._data._achievementId, tempData);
		Inventory.mainInstance.saveGame();
	}

	public delegate void validateItemmallResultDelegate(bool result, string productIdentifier, int doubleGain);
	/// <summary>
	/// Handles a finished store purchase by matching the product identifier to a mall entry. It
	/// adds cash and gold coins, doubled on the first purchase of entries that allow it, and tells
	/// the callback with 1 when the gain was doubled and 0 otherwise.
	/// </summary>
	public void purchaseResult(string productIdentifier, List<GameItemmallData.Data> itemmallDataList, validateItemmallResultDelegate callback) {
		GameItemmallData.Data itemmallData = null;
		foreach (GameItemmallData.Data tempItemmall in itemmallDataList) {
			if (tempItemmall._productIdentifier == productIdentifier) {
				itemmallData = tempItemmall;
				break;
			}
		}
		if (itemmallData == null) {
			Debug.Log("null");
			callback(false, productIdentifier, 0);
			return;
		}

		Inventory inventory = Inventory.mainInstance;

		// Stays 1 unless doubling is enabled and this entry's numeric id is not yet in
		// purchasedItemmallArray; _id must parse as an int or int.Parse throws.
		int doubleGain = 1;
		if (itemmallData._enableDoubleGain > 0) {
			doubleGain = 2;
			foreach (int purchasedItemmallId in inventory.purchasedItemmallArray) {
				if (purchasedItemmallId == int.Parse(itemmallData._id)) {
					doubleGain = 1;
					break;
				}
			}
		}

		// Recording the id here makes only the first purchase of each entry doubled. Mall id 15
		// also grants character info id 1005 at quality 3 on that first doubled purchase.
		if (doubleGain == 2) {
			inventory.purchasedItemmallArray.Add(int.Parse(itemmallData._id));
			if (int.Parse(itemmallData._id) == 15) {
				addItemCharSupporter("char", 1005, 3, 1);
			}
		}

		if (itemmallData._addCash > 0) {
			inventory.addQuantityResource(Inventory.QuantityResourceEnum.CASH, itemmallData._addCash * doubleGain);
		} if (itemmallData._addGoldcoin > 0) {
			inventory.addQuantityResource(Inventory.QuantityResourceEnum.GOLDCOIN, itemmallData._addGoldcoin * doubleGain);
		}
		// Here the save happens before the callback, the reverse of the other purchase paths.
		Inventory.mainInstance.saveGame();
		callback(true, productIdentifier, doubleGain == 2? 1: 0);
	}

	/// <summary>
	/// ContextMenu exposes this as a menu entry on the component in the Unity editor, granting the
	/// first level gift.
	/// </summary>
	[ContextMenu("Test_addLevelGift")]
	public void TestAddLevelGift() {
		addLevelGift(0);
	}
	/// <summary>
	/// Reloads the level gift table and grants every entry of gift _index, each entry giving only
	/// its first positive resource or else its object. It then marks slot _index in levelGiftCount
	/// with '1', saves and shows a popup. An out-of-range index does nothing.
	/// </summary>
	public void addLevelGift(int _index) {
		Inventory inventory = Inventory.mainInstance;
		_levelGiftObjList = new List<OfflineResourceLoader.LevelGiftObj>();
		_resourceLoader.loadResourceLevelGift(_levelGiftObjList);

		if (_levelGiftObjList.Count > _index) {
			List<GUIGiftStateHandler.ListItemCharSupporterResourceInfo> tempGiftList = _levelGiftObjList[_index].GiftList;
			for (int i = 0; i < tempGiftList.Count; i++) {
				if (tempGiftList[i]._cash > 0) {
					inventory.addQuantityResource(Inventory.QuantityResourceEnum.CASH, tempGiftList[i]._cash);
				} else if (tempGiftList[i]._fame > 0) {
					inventory.addQuantityResource(Inventory.QuantityResourceEnum.FAME, tempGiftList[i]._fame);
				} else if (tempGiftList[i]._exp > 0) {
					inventory.addQuantityResource(Inventory.QuantityResourceEnum.EXP, tempGiftList[i]._exp);
				} else if (tempGiftList[i]._goldcoin > 0) {
					inventory.addQuantityResource(Inventory.QuantityResourceEnum.GOLDCOIN, tempGiftList[i]._goldcoin);
				} else if (tempGiftList[i]._itemCharSupporterInfo._isItem) {
					addItemCharSupporter("item", tempGiftList[i]._itemCharSupporterInfo.ItemData.itemInfo.itemId, tempGiftList[i]._itemCharSupporterInfo.ItemData.quality, tempGiftList[i]._itemCharSupporterInfo.ItemData.qty);
				} else if (tempGiftList[i]._itemCharSupporterInfo._isChar) {
					addItemCharSupporter("char", tempGiftList[i]._itemCharSupporterInfo.CharAttrib.charInfo.charInfoId, tempGiftList[i]._itemCharSupporterInfo.CharAttrib.quality, 1);
				} else if (tempGiftList[i]._itemCharSupporterInfo._isSupporter) {
					addItemCharSupporter("supporter", tempGiftList[i]._itemCharSupporterInfo.SupporterAttrib.supporterInfo.charInfoId, tempGiftList[i]._itemCharSupporterInfo.SupporterAttrib.quality, 1);
				}
			}
			string tempLevelGiftCount = inventory.levelGiftCount;
			char[] characters = tempLevelGiftCount.ToCharArray();
			// levelGiftCount is treated as one character per gift; it must be longer than _index
			// or the array write throws.
			characters[_index] = '1';
			tempLevelGiftCount = new string(characters);
			inventory.levelGiftCount = tempLevelGiftCount;

			inventory.saveGame();
			PopupInfo popupInfo = PopupInfo.Create(null, "ok", TextResLang.get(GameConfig.TextResGroupEnum.Extra, 94), PopupType.MANUAL_CANCEL, PopupButtonType.OK, PopupButtonType.NONE, 1.0f);
			GUIPopupStateHandler.Instance.addPopup(popupInfo);
		}
	}

	[ContextMenu("Test_addVIPGift")]
	public void TestAddVIPGift() {
		addVIPGift(0,0);
	}
	/// <summary>
	/// Loads the VIP gift table and grants one entry, the one at _index in tier _vip, using the
	/// same first-positive-field rule as addLevelGift. Once the tier exists, the count, date, save
	/// and popup all happen even if _index is out of range.
	/// </summary>
	public void addVIPGift(int _vip, int _index) {
		Inventory inventory = Inventory.mainInstance;
		_vipGiftObjList = new List<OfflineResourceLoader.VIPGiftObj>();
		_resourceLoader.loadResourceVIPGift(_vipGiftObjList);
		if (_vipGiftObjList.Count > _vip) {
			List<GUIGiftStateHandler.ListItemCharSupporterResourceInfo> tempGiftList = _vipGiftObjList[_vip].GiftList;

			if (tempGiftList.Count > _index) {
				if (tempGiftList[_index]._cash > 0) {
					inventory.addQuantityResource(Inventory.QuantityResourceEnum.CASH, tempGiftList[_index]._cash);
				} else if (tempGiftList[_index]._fame > 0) {
					inventory.addQuantityResource(Inventory.QuantityResourceEnum.FAME, tempGiftList[_index]._fame);
				} else if (tempGiftList[_index]._exp > 0) {
					inventory.addQuantityResource(Inventory.QuantityResourceEnum.EXP, tempGiftList[_index]._exp);
				} else if (tempGiftList[_index]._goldcoin > 0) {
					inventory.addQuantityResource(Inventory.QuantityResourceEnum.GOLDCOIN, tempGiftList[_index]._goldcoin);
				} else if (tempGiftList[_index]._itemCharSupporterInfo._isItem) {
					addItemCharSupporter("item", tempGiftList[_index]._itemCharSupporterInfo.ItemData.itemInfo.itemId, tempGiftList[_index]._itemCharSupporterInfo.ItemData.quality, tempGiftList[_index]._itemCharSupporterInfo.ItemData.qty);
				} else if (tempGiftList[_index]._itemCharSupporterInfo._isChar) {
					addItemCharSupporter("char", tempGiftList[_index]._itemCharSupporterInfo.CharAttrib.charInfo.charInfoId, tempGiftList[_index]._itemCharSupporterInfo.CharAttrib.quality, 1);
				} else if (tempGiftList[_index]._itemCharSupporterInfo._isSupporter) {
					addItemCharSupporter("supporter", tempGiftList[_index]._itemCharSupporterInfo.SupporterAttrib.supporterInfo.charInfoId, tempGiftList[_index]._itemCharSupporterInfo.SupporterAttrib.quality, 1);
				}
			}

			inventory.vipGiftCount = inventory.vipGiftCount + 1;
			inventory.lastGotVipGiftDate = System.DateTime.Now;
			inventory.saveGame();
			PopupInfo popupInfo = PopupInfo.Create(null, "ok", TextResLang.get(GameConfig.TextResGroupEnum.Extra, 94), PopupType.MANUAL_CANCEL, PopupButtonType.OK, PopupButtonType.NONE, 1.0f);
			GUIPopupStateHandler.Instance.addPopup(popupInfo);
		}
	}

	/// <summary>
	/// Turns VIP on only when getVIP() returns 0. It resets the gift count and sets both VIP dates
	/// to now, and returns true only when this call switched VIP on.
	/// </summary>
	public bool payVIP() {
		bool flag=false;
		Inventory inventory = Inventory.mainInstance;
		if (inventory.getVIP() == 0) {
			inventory.vip = 1;
			inventory.vipGiftCount = 0;
			inventory.vipDateTime = System.DateTime.Now;
			inventory.lastGotVipGiftDate = inventory.vipDateTime;
			inventory.saveGame();
			flag=true;//show

		}
		return flag;
	}
	/// <summary>
	/// Grants fixed tutorial rewards by info id for the two handled tutorial flags; any other flag
	/// only saves.
	/// </summary>
	public void getTutorGift(GUITutorStateHandler.TutorFlag _flag) {
		Inventory inventory = Inventory.mainInstance;
		if (_flag == GUITutorStateHandler.TutorFlag.UP_LEVEL) {
			addItemCharSupporter("item", 4001, 0, 1);
		} else if (_flag == GUITutorStateHandler.TutorFlag.BU_ZHENG) {
			addItemCharSupporter("char", 1032, 0, 1);
			addItemCharSupporter("item", 4003, 0, 1);
			addItemCharSupporter("item", 4004, 0, 1);
			addItemCharSupporter("item", 4005, 0, 1);
			addItemCharSupporter("item", 4018, 0, 1);
		}
		inventory.saveGame();
	}

	/// <summary>
	/// Editor menu entry that adds one quality-0 copy of each listed character info id and then
	/// saves once.
	/// </summary>
	[ContextMenu("Test_addChar")]
	public void TestAddChar() {
		Inventory inventory = Inventory.mainInstance;
		ushort[] tempCharId = new ushort[]{ 1001,1002, 1003, 1004, 1005, 1006, 1007, 1008, 1009, 1013, 1014, 1015, 1010, 1011, 1012};
		for (int i = 0; i < tempCharId.Length; i++) {
			addItemCharSupporter("char", tempCharId[i], 0, 1);
		}
		inventory.saveGame();
	}
}
