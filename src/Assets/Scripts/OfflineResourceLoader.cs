/*
 * Reads offline game data from text assets under Resources/offline and turns it into game data
 * objects. Most loaders are coroutines that wait one frame, unpack the asset, parse the JSON and
 * hand the result to a callback. Assets are unpacked in one of two ways: validDataFromServer
 * decrypts with StringCipher and the passphrase "OFFLINE" and drops a leading |signature| part,
 * while validDataSignatureFromServer checks that signature with Hash.rsaVerifyHash instead. The
 * paid daily-login list is built once with random picks and cached in Inventory. The ContextMenu
 * methods are editor tools that log encrypted and parsed forms of the assets.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using EncryptStringSample;

public class OfflineResourceLoader : MonoBehaviour 
{
	/// <summary>
	/// Every callback in the shown code is called with true. When an asset is missing or empty,
	/// only a log line is written and the callback is not called.
	/// </summary>
	public delegate void LoadItemmallResultDelegate(bool result, GameItemmallData itemmallData);
	public delegate void LoadItemmallEggpoolResultDelegate(bool result, GameItemmallEggPoolData itemmallEggPoolData);
	public delegate void LoadItemmallBoxGroupResultDelegate(bool result, GameItemmallBoxGroupData itemmallBoxGroupData);
	public delegate void LoadAchievementResultDelegate(bool result, Dictionary<string, GameConnectionData> loadAchievementDataList);
	public delegate void GetDayLoginGiftListResultDelegate(bool result, GameDayLoginGiftListData dayLoginGiftListData);
	public delegate void GetPayDayLoginGiftListResultDelegate(bool result, GameDayLoginGiftListData dayLoginGiftListData);

	/// <summary>
	/// Logs the second offsets between fixed dates, then checks that AddSeconds on those offsets
	/// lands back on the start and end dates.
	/// </summary>
	[ContextMenu("TimestampDiff")]
	public void TimestampDiff()
	{
		DateTime now = new DateTime(2014, 4, 5, 0, 0, 1);
		DateTime start = new DateTime(2013, 1, 1, 0, 0, 1);
		DateTime end = new DateTime(2013, 12, 31, 0, 0, 1);
		Debug.Log( (start - now).TotalSeconds+" "+(end - now).TotalSeconds );
		
		Debug.Log( now.AddSeconds( (start - now).TotalSeconds ) );
		Debug.Log( now.AddSeconds( (end - now).TotalSeconds ) );
	}
    
    /// <summary>
    /// Encrypts the asset text with the runtime passphrase, logs the result and its round-trip
    /// decryption, then feeds the ciphertext through validDataFromServer and readJson the same way
    /// loadResourceItemmall does. A parse failure therefore shows up here in the editor.
    /// </summary>
    [ContextMenu("EncodeOfflineItemmallDataList")]
	public void EncodeOfflineItemmallDataList()
	{
		TextAsset loadTextAsset = (TextAsset)Resources.Load("offline/itemmall2014", typeof(TextAsset));
		if(loadTextAsset != null && loadTextAsset.text.Length > 0)
		{
			string box = loadTextAsset.ToString();
			string encode = StringCipher.Encrypt(box, "OFFLINE");
			Debug.Log(encode);
			string decode = StringCipher.Decrypt(encode, "OFFLINE");
			Debug.Log(decode);
			
			JSONObject jsonObject = new JSONObject(validDataFromServer(encode));

			Debug.Log(jsonObject.ToString());
			
			JSONObject itemmallObject = jsonObject.GetField("itemmallData");
			GameItemmallData itemmallData = GameItemmallData.CreateNew() as GameItemmallData;
			itemmallData.readJson(itemmallObject);
		}
	}
	
	[ContextMenu("EncodeOfflineItemmallEggpoolDataList")]
	public void EncodeOfflineItemmallEggpoolDataList()
	{
		TextAsset loadTextAsset = (TextAsset)Resources.Load("offline/itemmalleggpool2014", typeof(TextAsset));
		if(loadTextAsset != null && loadTextAsset.text.Length > 0)
		{
			string box = loadTextAsset.ToString();
			string encode = StringCipher.Encrypt(box, "OFFLINE");
			Debug.Log(encode);
			string decode = StringCipher.Decrypt(encode, "OFFLINE");
			Debug.Log(decode);
			
			JSONObject jsonObject = new JSONObject(validDataFromServer(encode));

			Debug.Log(jsonObject.ToString());
			
			JSONObject itemmallEggPoolObject = jsonObject.GetField("itemmallEggPoolData");
			GameItemmallEggPoolData itemmallEggPoolData = GameItemmallEggPoolData.CreateNew() as GameItemmallEggPoolData;
			itemmallEggPoolData.readJson(itemmallEggPoolObject);
		}
	}
	
	[ContextMenu("EncodeOfflineItemmallBoxGroupList")]
	public void EncodeOfflineItemmallBoxGroupList()
	{
		TextAsset loadTextAsset = (TextAsset)Resources.Load("offline/itemmallboxgroup2014", typeof(TextAsset));
		if(loadTextAsset != null && loadTextAsset.text.Length > 0)
		{
			string box = loadTextAsset.ToString();
			string encode = StringCipher.Encrypt(box, "OFFLINE");
			Debug.Log(encode);
			string decode = StringCipher.Decrypt(encode, "OFFLINE");
			Debug.Log(decode);
			
			JSONObject jsonObject = new JSONObject(validDataFromServer(encode));

			Debug.Log(jsonObject.ToString());
			
			JSONObject itemmallBoxGroupObject = jsonObject.GetField("itemmallBoxGroupData");
			GameItemmallEggPoolData itemmallBoxGroupData = GameItemmallEggPoolData.CreateNew() as GameItemmallEggPoolData;
			itemmallBoxGroupData.readJson(itemmallBoxGroupObject);
		}
	}
	
	
	[ContextMenu("EncodeOfflineDataList")]
	public void EncodeOfflineDataList()
	{
	}
	
	[ContextMenu("DisplayOfflineDataList")]
	public void DisplayOfflineDataList()
	{
	}

	/// <summary>
	/// Needs this component active to run the coroutine; the callback arrives on a later frame.
	/// </summary>
	public void loadItemmall(LoadItemmallResultDelegate callback)
	{
		StartCoroutine(loadResourceItemmall(callback));
	}

	private System.Collections.IEnumerator loadResourceItemmall(LoadItemmallResultDelegate callback)
	{
		
		// Waiting one frame first means the callback never runs inside the caller's own call.
		yield return 0;
		TextAsset loadTextAsset = (TextAsset)Resources.Load("offline/itemmall2014", typeof(TextAsset));
		if(loadTextAsset != null && loadTextAsset.text.Length > 0)
		{
			JSONObject jsonObject = new JSONObject(validDataFromServer(loadTextAsset.text));
			JSONObject itemmallObject = jsonObject.GetField("itemmallData");
			GameItemmallData itemmallData = GameItemmallData.CreateNew() as GameItemmallData;
			itemmallData.readJson(itemmallObject);
			
			Inventory inv = Inventory.mainInstance;
			
			// Clears the double-gain flag on any item whose id appears in
			// Inventory.mainInstance.purchasedItemmallArray; an item with _id "12" and flag 1 ends
			// with flag 0 when 12 was purchased. _id must parse as an int, or int.Parse throws.
			foreach (GameItemmallData.Data data in itemmallData._dataList)
			{
				if(data._enableDoubleGain > 0)
				{
					foreach(int id in inv.purchasedItemmallArray)
					{
						if(id == int.Parse(data._id))
						{
							data._enableDoubleGain = 0;
							break;
						}
					}
				}
			}
			
			callback(true, itemmallData);
		}
		else
		{
			Debug.Log("Fail load resource");
		}
	}
	
	public void loadItemmallEggPool(LoadItemmallEggpoolResultDelegate callback)
	{
		StartCoroutine(loadResourceItemmallEggPool(callback));
	}
	
	private System.Collections.IEnumerator loadResourceItemmallEggPool(LoadItemmallEggpoolResultDelegate callback)
	{
		
		yield return 0;
		TextAsset loadTextAsset = (TextAsset)Resources.Load("offline/itemmalleggpool2014", typeof(TextAsset));
		if(loadTextAsset != null && loadTextAsset.text.Length > 0)
		{
			JSONObject jsonObject = new JSONObject(validDataFromServer(loadTextAsset.text));
			JSONObject itemmallEggPoolObject = jsonObject.GetField("itemmallEggPoolData");
			GameItemmallEggPoolData itemmallEggPoolData = GameItemmallEggPoolData.CreateNew() as GameItemmallEggPoolData;
			itemmallEggPoolData.readJson(itemmallEggPoolObject);
			
			callback(true, itemmallEggPoolData);
		}
		else
		{
			Debug.Log("Fail load resource");
		}
	}
	
	public void loadItemmallBoxGroup(LoadItemmallBoxGroupResultDelegate callback)
	{
		StartCoroutine(loadResourceItemmallBoxGroup(callback));
	}
	
	private System.Collections.IEnumerator loadResourceItemmallBoxGroup(LoadItemmallBoxGroupResultDelegate callback)
	{
		
		yield return 0;
		TextAsset loadTextAsset = (TextAsset)Resources.Load("offline/itemmallboxgroup2014", typeof(TextAsset));
		if(loadTextAsset != null && loadTextAsset.text.Length > 0)
		{
			JSONObject jsonObject = new JSONObject(validDataFromServer(loadTextAsset.text));
			JSONObject itemmallBoxGroupObject = jsonObject.GetField("itemmallBoxGroupData");
			GameItemmallBoxGroupData itemmallBoxGroupData = GameItemmallBoxGroupData.CreateNew() as GameItemmallBoxGroupData;
			itemmallBoxGroupData.readJson(itemmallBoxGroupObject);
			
			callback(true, itemmallBoxGroupData);
		}
		else
		{
			Debug.Log("Fail load resource");
		}
	}
	
	public void loadAchievement(LoadAchievementResultDelegate callback)
	{
		StartCoroutine(loadResourceAchievement(callback));
	}
	
	public System.Collections.IEnumerator loadResourceAchievement(LoadAchievementResultDelegate callback)
	{
		
		yield return 0;
		// This asset is not encrypted: it is plain "|signature|json" text, checked by
		// validDataSignatureFromServer.
		TextAsset loadTextAsset = (TextAsset)Resources.Load("offline/achievement", typeof(TextAsset));
		if(loadTextAsset != null && loadTextAsset.text.Length > 0)
		{
			JSONObject jsonObject = new JSONObject(validDataSignatureFromServer(loadTextAsset.text));
			
			JSONObject achievementOwnCharSupporterObject = jsonObject.GetField("ownCharSupporter");
			GameAchievementOwnCharSupporterData ownCharSupporterData = GameAchievementOwnCharSupporterData.CreateNew() as GameAchievementOwnCharSupporterData;
			ownCharSupporterData.readJson(achievementOwnCharSupporterObject);
			
			JSONObject achievementQuestObject = jsonObject.GetField("achievementQuest");
			GameAchievementQuestData achievementQuestData = GameAchievementQuestData.CreateNew() as GameAchievementQuestData;
			achievementQuestData.readJson(achievementQuestObject);
			
			//Clear 全貴族資料
			ownCharSupporterData._dataList.Clear();
			// 清理任務成就
			foreach(GameAchievementQuestData.Data data in achievementQuestData._dataList)
			{
				// Zeroing counters and reward flags, together with emptying the supporter list
				// above, gives the caller the quest definitions with no progress recorded.
				data._counter = 0;
				data._gotReward = 0;
			}
			
			// The keys match the JSON field names each object was read from.
			var loadAchievementDataList = new Dictionary<string, GameConnectionData>();
			loadAchievementDataList.Add("ownCharSupporter", ownCharSupporterData);
			loadAchievementDataList.Add("achievementQuest", achievementQuestData);
			
			callback(true, loadAchievementDataList);
		}
		else
		{
			Debug.Log("Fail load resource");
		}
	}
	
	public void getDayLoginGiftList(OfflineResourceLoader.GetDayLoginGiftListResultDelegate callback)
	{
		StartCoroutine(getResourceDayLoginGiftList(callback));
	}
	
	private System.Collections.IEnumerator getResourceDayLoginGiftList(OfflineResourceLoader.GetDayLoginGiftListResultDelegate callback)
	{
		
		yield return 0;
		// Uses the same plain signed format as the achievement asset.
		TextAsset loadTextAsset = (TextAsset)Resources.Load("offline/daylogin", typeof(TextAsset));
		if(loadTextAsset != null && loadTextAsset.text.Length > 0)
		{
			JSONObject jsonObject = new JSONObject(validDataSignatureFromServer(loadTextAsset.text));
			
			JSONObject dayLoginGiftListObject = jsonObject.GetField("dayLoginGiftList");
			GameDayLoginGiftListData dayLoginGiftListData = GameDayLoginGiftListData.CreateNew() as GameDayLoginGiftListData;
			dayLoginGiftListData.readJson(dayLoginGiftListObject);
			
			callback(true, dayLoginGiftListData);
		}
		else
		{
			Debug.Log("Fail load resource");
		}
	}
	
	public void getPayDayLoginGiftList(OfflineResourceLoader.GetPayDayLoginGiftListResultDelegate callback)
	{
		StartCoroutine(getResourcePayDayLoginGiftList(callback));
	}
	
	private System.Collections.IEnumerator getResourcePayDayLoginGiftList(OfflineResourceLoader.GetPayDayLoginGiftListResultDelegate callback)
	{
		yield return 0;
		Inventory inv = Inventory.mainInstance;
		// Any cached value other than an empty string is reused as is, so the random picks made by
		// createAPayLoginGiftList stay the same across loads. Only when the cache is empty is a
		// new list built, stored in Inventory and saved.
		string jsonDataList = inv.dayLogGiftList;
		Debug.Log (jsonDataList);
		if(jsonDataList == string.Empty)
		{
			jsonDataList = createAPayLoginGiftList();
			Debug.Log (jsonDataList);
			if(jsonDataList == string.Empty)
			{
				Debug.Log("Fail load resource");
				// When the asset is missing, the coroutine ends without calling the callback.
				yield break;
			}
			else
			{
				inv.dayLogGiftList = jsonDataList;
				inv.saveGame();
			}
		}
		
		JSONObject jsonObject = new JSONObject(jsonDataList);
		
		JSONObject dayLoginGiftListObject = jsonObject.GetField("dayLoginGiftList");
		GameDayLoginGiftListData dayLoginGiftListData = GameDayLoginGiftListData.CreateNew() as GameDayLoginGiftListData;
		dayLoginGiftListData.readJson(dayLoginGiftListObject);
		
		callback(true, dayLoginGiftListData);
	}

	/// <summary>
	/// Decrypts the asset and rebuilds it as a dayLoginGiftList JSON string, choosing one item id
	/// and one quantity at random for each day. Returns an empty string when the asset is missing
	/// or empty.
	/// </summary>
	public string createAPayLoginGiftList()
	{
		TextAsset loadTextAsset = (TextAsset)Resources.Load("offline/paydaylogin2014", typeof(TextAsset));
		if (loadTextAsset != null && loadTextAsset.text.Length > 0)
		{
			string box = loadTextAsset.ToString();
			
			string decode = StringCipher.Decrypt(box, "OFFLINE");
			
			// Chunk 0 is skipped, the chunks between the first and last are records, and the last
			// chunk is appended verbatim after them. That last chunk must close the array and
			// object opened in the header; for "x>r1>r2>tail" the loop sees r1 and r2.
			string[] dataStr = decode.Split('>');
			
			System.Text.StringBuilder sb = new System.Text.StringBuilder();
			sb.Append("{\"status\":\"ok\",\"dayLoginGiftList\":[");
			sb.Append("[\"day\",\"resourceType\",\"itemOrCharInfoId\",\"quantity\",\"quality\"]");
			for(int i = 1; i < dataStr.Length-1; ++i)
			{
				// The header row is already in sb, so a comma precedes every record.
				if(sb.Length > 0)
				{
					sb.Append(",");
				}
				// Each record needs at least five ';' fields: day, resource type, comma list of
				// candidate ids, comma list of quantities, quality. Random.Range(int,int) excludes
				// its max, so any list index can be picked; "3;item;101,102;5,10;2" becomes
				// ["3","item","101" or "102","5" or "10","2"].
				string[] dataElements = dataStr[i].Split(';');
				string[] dataItem = dataElements[2].Split(',');
				string[] dataQuantity = dataElements[3].Split(',');
				string str= string.Format("[\"{0}\",\"{1}\",\"{2}\",\"{3}\",\"{4}\"]", dataElements[0] , dataElements[1] , dataItem[UnityEngine.Random.Range(0,dataItem.Length)] , dataQuantity[UnityEngine.Random.Range(0,dataQuantity.Length)] , dataElements[4] );
				sb.Append(str);
			}
			sb.Append(dataStr[dataStr.Length-1]);
			string txt = sb.ToString();
			// Newlines, tabs and carriage returns are removed everywhere, including inside values.
			txt = txt.Replace("\n", string.Empty).Replace("\t", string.Empty).Replace("\r", string.Empty);
			
			return txt;
		}
		return string.Empty;
	}

	/// <summary>
	/// Builds plain text from the unencrypted msgEggPool asset, keeping only records whose first
	/// field equals the current local month as DateTime.Month prints it, 1 to 12 with no leading
	/// zero.
	/// </summary>
	public string createMSGEggPoolList()
	{
		TextAsset loadTextAsset = (TextAsset)Resources.Load("offline/msgEggPool2014", typeof(TextAsset));
		if (loadTextAsset != null && loadTextAsset.text.Length > 0)
		{
			string box = loadTextAsset.ToString();
			// Whitespace is stripped before splitting, so the only line breaks in the result are
			// the ones appended below.
			box = box.Replace("\n", string.Empty).Replace("\t", string.Empty).Replace("\r", string.Empty);
			string[] dataStr = box.Split('>');
			
			System.Text.StringBuilder sb = new System.Text.StringBuilder();
			string month = System.DateTime.Now.Month.ToString();
			for(int i = 0; i < dataStr.Length; ++i)
			{
				string[] dataElements = dataStr[i].Split(';');
				if(month == dataElements[0])
				{
					// Records with five or more fields give "f2(f4)", a newline, f3 and two
					// newlines; shorter records give f1 and a newline. In month 3,
					// "3;x;Name;Desc;5" yields Name(5), then Desc.
					if(dataElements.Length > 4)
					{
						sb.Append(dataElements[2]+"("+dataElements[4]+")");
						sb.Append("\n");
						sb.Append(dataElements[3]);
						sb.Append("\n\n");
					}
					else
					{
						sb.Append(dataElements[1]);
						sb.Append("\n");
					}
				}
			}
			return sb.ToString();
		}
		return string.Empty;
	}
	
	/// <summary>
	/// Expects "|signature|payload". Returns null when the text is empty, does not start with '|',
	/// has no second '|', or fails Hash.rsaVerifyHash against PublicKeyGenerator.GetPublicKey().
	/// For "|abc|{..}" the second '|' is at index 4, so the signature is "abc" and the payload
	/// starts at 5.
	/// </summary>
	private string validDataSignatureFromServer(string content)
	{
		int _sigPos = -1;

		// check "|" at 0, and "|" somewhere
		if ( content.Length == 0 || content[0] != '|' || (_sigPos = content.IndexOf("|", 1)) == -1 )
		{
			// error handle
			Debug.Log("Error format download from server");
			return null;
		}
		
		string signature = content.Substring(1, _sigPos-1);
		string connString = content.Substring(_sigPos+1);
		
		if ( !Hash.rsaVerifyHash(connString, signature, PublicKeyGenerator.GetPublicKey()) )
		{
			// error handle. incorrect...
			Debug.Log("Error format download from server");
			return null;

		}
		return connString;
	}
	
	/// <summary>
	/// Decrypts with the passphrase the editor tools use, then returns the text after the second
	/// '|' with newlines, tabs and carriage returns removed. Without a second '|', IndexOf returns
	/// -1 and Substring throws ArgumentOutOfRangeException.
	/// </summary>
	private string validDataFromServer(string content)
	{
		string tempString = StringCipher.Decrypt(content, "OFFLINE");
		int _sigPos = -1;
		
		_sigPos = tempString.IndexOf("|", 1);
		string signature = tempString.Substring(1, _sigPos-1);
		string connString = tempString.Substring(_sigPos+1);
		
		connString = connString.Replace("\n", string.Empty).Replace("\t", string.Empty).Replace("\r", string.Empty);
		
		return connString;
	}
	
	// Gift
	public class LevelGiftObj
	{
		/// <summary>
		/// Set from the last ';' piece of a record that has a single comma field.
		/// </summary>
		public int level;
		public List<GUIGiftStateHandler.ListItemCharSupporterResourceInfo> GiftList;

		/// <summary>
		/// A record is made of ';'-separated pieces, each split on ','. One value sets level, two
		/// values are "type,amount", four are "type,id,n,qty", and pieces with three or five or
		/// more parts are ignored. "10;cash,500;item,301,1,2" gives level 10, a cash gift of 500,
		/// and an item gift of quantity 2 if item 301 exists.
		/// </summary>
		public void init(string _data)
		{
			GiftList = new List<GUIGiftStateHandler.ListItemCharSupporterResourceInfo>();

			string[] _giftList = _data.Split(';');
			for(int i = 0 ; i < _giftList.Length ; i++)
			{
				string[] _info = _giftList[i].Split(',');
				if(_info.Length == 1)
				{
					// An empty piece also lands here and int.Parse throws, so records may not be
					// empty, as after a trailing '>'.
					level = int.Parse(_info[0]);
				}
				else if(_info.Length == 2 || _info.Length == 4)
				{
					GUIGiftStateHandler.ListItemCharSupporterResourceInfo _listItem = new GUIGiftStateHandler.ListItemCharSupporterResourceInfo();
					if(_info.Length == 2)
					{
						_listItem._qty = int.Parse(_info[1]);
					}
					else if(_info.Length == 4)
					{
						_listItem._qty = int.Parse(_info[3]);
					}

					// cash, fame, goldcoin and exp read their amount from the second value. Any
					// other type not listed below still adds an entry with only _qty set.
					if(_info[0] == "cash")
					{
						_listItem._cash = int.Parse(_info[1]);
					}
					else if(_info[0] == "fame")
					{
						_listItem._fame = int.Parse(_info[1]);
					}
					else if(_info[0] == "goldcoin")
					{
						_listItem._goldcoin = int.Parse(_info[1]);
					}
					else if(_info[0] == "exp")
					{
						_listItem._exp = int.Parse(_info[1]);
					}
					else if(_info[0] == "item")
					{
						InvItemInfo _inIfo = Inventory.mainInstance.invItemInfoRes.getItemInfo(int.Parse(_info[1]));
						// Ids that do not resolve through the Inventory lookups skip the piece, so
						// no entry is added; Inventory.mainInstance must already be loaded.
						if (_inIfo == null)	continue;
						InvItemData _invItemData = InvItemData.createItemData(_inIfo, int.Parse(_info[3]), int.Parse(_info[2]));
						
						_listItem._itemCharSupporterInfo = new ItemCharSupporterInfo();
						_listItem._itemCharSupporterInfo.ItemData = _invItemData;
					}
					else if(_info[0] == "char")
					{
						CharInfo _invChar = Inventory.mainInstance.charInfoRes.getCharInfo(int.Parse(_info[1]));
						if( _invChar == null ) continue;
						
						CharAttrib _invCharAttribData = CharAttrib.createCharAttrib(_invChar, int.Parse(_info[2]));
						
						_listItem._itemCharSupporterInfo = new ItemCharSupporterInfo();
						_listItem._itemCharSupporterInfo.CharAttrib = _invCharAttribData;
					}
					else if(_info[0] == "supporter")
					{
						SupporterInfo _invSupporter = Inventory.mainInstance.supporterInfoRes.getSupporterInfo(int.Parse(_info[1]));
						if(_invSupporter == null) continue;
						SupporterAttrib _invSupporterAttribData = SupporterAttrib.createSupporterAttrib(_invSupporter, int.Parse(_info[2]));	
						
						_listItem._itemCharSupporterInfo = new ItemCharSupporterInfo();
						_listItem._itemCharSupporterInfo.SupporterAttrib = _invSupporterAttribData;
					}
					
					GiftList.Add(_listItem);
				}
			}
		}
	}
	
	// Gift
	public class VIPGiftObj : LevelGiftObj
	{
		/// <summary>
		/// init is inherited unchanged and does not set vip, so a lone number in a VIP record goes
		/// to level.
		/// </summary>
		public int vip;
	}

	/// <summary>
	/// Runs synchronously and appends one LevelGiftObj per '&gt;' chunk to the caller's list
	/// without clearing it.
	/// </summary>
	public void loadResourceLevelGift(List<LevelGiftObj> _levelGiftObjList)
	{
		TextAsset loadTextAsset = (TextAsset)Resources.Load("offline/levelgift2014", typeof(TextAsset));
		if(loadTextAsset != null && loadTextAsset.text.Length > 0)
		{
			string decode = validDataFromServer(loadTextAsset.text);

			string[] _datas = decode.Split('>');
			for(int i = 0 ; i < _datas.Length ; i++)
			{
				LevelGiftObj _test = new LevelGiftObj();
				_test.init(_datas[i]);
				_levelGiftObjList.Add(_test);
			}
		}
		else 
		{
			Debug.Log("Fail load resource");
		}
	}
	
	/// <summary>
	/// Works like loadResourceLevelGift on the VIP asset; vip stays 0 on every object created here.
	/// </summary>
	public void loadResourceVIPGift(List<VIPGiftObj> _vipGiftObjList)
	{
		TextAsset loadTextAsset = (TextAsset)Resources.Load("offline/vipgift2014", typeof(TextAsset));
		if(loadTextAsset != null && loadTextAsset.text.Length > 0)
		{
			string decode = validDataFromServer(loadTextAsset.text);
			
			string[] _datas = decode.Split('>');
			for(int i = 0 ; i < _datas.Length ; i++)
			{
				VIPGiftObj _test = new VIPGiftObj();
				_test.init(_datas[i]);
				_vipGiftObjList.Add(_test);
			}
		}
		else 
		{
			Debug.Log("Fail load resource");
		}
	}
}
