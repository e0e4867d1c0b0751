// Stand-in for the game's servers (game server, login pages, game center) on the loopback address given on the command
// line: dotnet run --project stubs/GameServer -- 127.0.0.1:PORT [--min-version N] (the lowest client version code
// the login accepts, 24 by default; an older client is answered "-2"). Routes, by the last part of the path:
//   cmd/<Name>                                      GameConnection's commands (wire format: src/_GameScripts/GameConnection.cs)
//   login.php, bypassList.php                       the sign-in dialog stand-in (stubs/Plugins/LoginDialog.cs)
//   loginMGame.php, loginGame.php, createGameUser.php   DaldarioUI's pages
//   reportAchievement.php ... getGamePoint.php      GameCenter's pages (the URL_* fields of GameCenter)
// State lives in memory only. Game data are read from the game's own files (StageInfo, CharInfo, SupporterInfo and
// InvItemInfo objects in src/Data/*.json; shop and achievement tables in src/Resources/offline); BuiltIn holds what
// the game has none of. Real-money orders and validations always answer not paid; an unknown keycode is refused.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.Json;
using System.Web;
using EncryptStringSample;

class Unit { public string Id; public int Info, Kingdom, Quality, Level = 1, Exp; public List<string> Equip = new List<string>(); }
class Item { public string Id; public int Info, Qty, Quality, ModLevel, ModExp; }
class Progress { public int Play, Win, BestTime, BestKo, BestChain, Quick; public DateTime ResetAt; }

class Player
{
	public string Id, Nickname;
	public int KingLevel = 1, Exp, Cash = 3500, Goldcoin = 30, Fame, Rank, BattleEnergy = 50, VersusEnergy = 3, SalaryTaken, InvSize = 60;
	public int DayGifts, PayDayGifts, Wins, Kos, MaxChain;
	public DateTime SalaryAt = DateTime.Now, BattleEnergyAt = DateTime.Now, VersusEnergyAt = DateTime.Now, DayGiftAt, PayDayGiftAt;
	public uint Tutor;
	public string[] BattleChars = { "0", "0", "0" };
	public string BattleSupporter = "0";
	public string[] BattleItems = { "0", "0", "0" };
	public List<Item> Items = new List<Item>();
	public List<Unit> Chars = new List<Unit>(), Supporters = new List<Unit>();
	public SortedDictionary<int, Progress> Stages = new SortedDictionary<int, Progress>();
	public Dictionary<long, int> Records = new Dictionary<long, int>();
	public HashSet<int> Quests = new HashSet<int>();
	public HashSet<string> Keycodes = new HashSet<string>();
	public int EnergyMax { get { return 48 + KingLevel * 2; } }
	public int VersusMax { get { return 3 + KingLevel / 5; } }
}

static class Program
{
	const int TokenLifeTime = 86400, PayDayGiftGoldcoin = 15;
	static readonly int[] FameTable = { 150, 700, 1700, 3400, 5850, 9300, 13800, 19600, 26750, 35500, 45900, 58200, 72450, 88900, 107600, 128800, 152550, 179100, 208500, 241000, 276650, 315700, 358200, 404400, 454350 };
	static readonly int[] SalaryTable = { 1150, 1225, 1300, 1375, 1450, 1525, 1600, 1675, 1750, 1825, 2415, 2510, 2600, 2700, 2850, 3000, 3300, 3750, 4750, 5260, 5780, 6310, 6850, 8500, 10000, 12000 };
	static readonly int[] ExpTable = { 0, 100, 200, 350, 550, 800, 1100, 1450, 1850, 2300, 2800, 3350, 3950, 4600, 5300, 6050, 6850, 7700, 8600, 9550, 10550, 11600, 12700, 13850, 15050, 16300, 17600, 18950, 20350, 21800, 23300, 24850, 26450, 28100, 29800, 31550 };
	// exp of each modLevel of an item (InvItemInfo.modExpTable)
	static readonly int[] ModExpTable = { 100, 150, 200, 260, 330, 410, 500, 600, 710, 830, 960, 1100, 1250, 1410, 1580, 1760, 1950, 2150, 2360, 2580, 2810, 3050, 3300, 3560, 3830, 4110, 4400, 4700, 5010, 5330, 5660, 6000, 6350, 6710, 7080 };
	static readonly Dictionary<string, int> Keycodes = new Dictionary<string, int> { { "WELCOME", 500 } };

	// The game holds no daily-login gift tables the server could read (the offline one is signed by the maker), nor the
	// starting roster of a new player: the server's own. A new player holds what the online lessons check for before they
	// start (GUITutorStateHandler.startTutorMode): the offline game's tutorial gifts (OfflineManager.getTutorGift), 1032,
	// 4003, 4004, 4005 and 4018 for BU_ZHENG (which also wants 4010, the offline new game's battle item) and a second 4001
	// for UP_LEVEL, and 3500 cash (Player.Cash) for BUY_ITEMMALL, whose 4001 is the item mall's first row.
	const string BuiltIn = @"{
		""startChars"": [1001, 1032], ""startItems"": [[4001, 2], [4010, 3], [4003, 1], [4004, 1], [4005, 1], [4018, 1]],
		""itemmall"": [[""9"", ""threekingdom.item4001"", ""item"", ""4001"", ""0"", ""1"", ""2000"", ""0"", ""0"", ""1""]],
		""dayLoginGiftList"": [[""day"", ""resourceType"", ""itemOrCharInfoId"", ""quantity"", ""quality""], [""1"", ""cash"", ""0"", ""500"", ""0""],
			[""2"", ""goldcoin"", ""0"", ""5"", ""0""], [""3"", ""item"", ""4001"", ""2"", ""0""], [""4"", ""cash"", ""0"", ""1000"", ""0""],
			[""5"", ""fame"", ""0"", ""100"", ""0""], [""6"", ""exp"", ""0"", ""200"", ""0""], [""7"", ""goldcoin"", ""0"", ""20"", ""0""]],
		""payDayLoginGiftList"": [[""day"", ""resourceType"", ""itemOrCharInfoId"", ""quantity"", ""quality""], [""1"", ""cash"", ""0"", ""3000"", ""0""],
			[""2"", ""item"", ""4001"", ""5"", ""0""], [""3"", ""goldcoin"", ""0"", ""20"", ""0""]]
	}";

	static readonly Dictionary<string, string> Accounts = new Dictionary<string, string>();
	static readonly Dictionary<string, (string User, long Expiry)> Tokens = new Dictionary<string, (string User, long Expiry)>();
	static readonly Dictionary<string, Player> Players = new Dictionary<string, Player>();
	static readonly Dictionary<string, Dictionary<string, string>> GcAchievements = new Dictionary<string, Dictionary<string, string>>();
	static readonly Dictionary<string, Dictionary<string, long>> GcLeaderboards = new Dictionary<string, Dictionary<string, long>>();
	static readonly Dictionary<string, int> GcPlayPoints = new Dictionary<string, int>();
	static long _nextId = 1;
	static int _minVersionCode = 24;

	static readonly string[] ResourceTypes = { "", "cash", "goldcoin", "fame", "battleEnergy", "versusEnergy", "exp" };
	static JsonElement _builtIn;
	static readonly Dictionary<int, JsonElement> StageInfos = new Dictionary<int, JsonElement>();
	// "char", "supporter", "item" -> id -> CharInfo / SupporterInfo / InvItemInfo of the game's data
	static readonly Dictionary<string, Dictionary<int, JsonElement>> Infos = new Dictionary<string, Dictionary<int, JsonElement>> {
		["char"] = new Dictionary<int, JsonElement>(), ["supporter"] = new Dictionary<int, JsonElement>(), ["item"] = new Dictionary<int, JsonElement>() };
	static readonly Dictionary<string, JsonElement> Tables = new Dictionary<string, JsonElement>();

	static void Main(string[] args)
	{
		bool minVersion = args.Length == 3 && args[1] == "--min-version" && int.TryParse(args[2], out _minVersionCode);
		if (!(args.Length == 1 || minVersion) || !args[0].StartsWith("127.0.0.1:"))
		{
			Console.Error.WriteLine("usage: GameServer 127.0.0.1:PORT [--min-version N]");
			Environment.Exit(2);
		}
		LoadGameData();
		HttpListener listener = new HttpListener();
		listener.Prefixes.Add("http://" + args[0] + "/");
		listener.Start();
		Console.WriteLine("game server stand-in on http://" + args[0] + "/");
		while (true)
		{
			HttpListenerContext context = listener.GetContext();
			string body = new StreamReader(context.Request.InputStream).ReadToEnd();
			string path = context.Request.Url.AbsolutePath;
			object reply;
			try
			{
				reply = Route(path, HttpUtility.ParseQueryString(body));
			}
			catch (Exception e)
			{
				Console.WriteLine(e);
				context.Response.StatusCode = 500;
				reply = e.Message;
			}
			string text = reply as string ?? JsonSerializer.Serialize(reply);
			Console.WriteLine(path + " " + body + " -> " + (text.Length > 300 ? text.Substring(0, 300) + "..." : text));
			byte[] bytes = Encoding.UTF8.GetBytes(text);
			context.Response.ContentType = reply is string ? "text/plain; charset=utf-8" : "application/json; charset=utf-8";
			try
			{
				context.Response.OutputStream.Write(bytes, 0, bytes.Length);
				context.Response.Close();
			}
			catch (Exception e) when (e is HttpListenerException || e is IOException)
			{
				Console.WriteLine("client went away: " + e.Message);
			}
		}
	}

	// ---- game data

	static void LoadGameData()
	{
		_builtIn = JsonDocument.Parse(BuiltIn).RootElement;
		string src = null;
		foreach (string start in new[] { Directory.GetCurrentDirectory(), AppContext.BaseDirectory })
			for (string dir = Path.GetFullPath(start); src == null && dir != null; dir = Path.GetDirectoryName(dir))
				if (Directory.Exists(Path.Combine(dir, "src", "Data")))
					src = Path.Combine(dir, "src");
		if (src != null)
		{
			foreach (string file in Directory.GetFiles(Path.Combine(src, "Data"), "*.json", SearchOption.AllDirectories))
				Walk(JsonDocument.Parse(File.ReadAllText(file), new JsonDocumentOptions { CommentHandling = JsonCommentHandling.Skip, AllowTrailingCommas = true }).RootElement);
			ReadResource(src, "itemmall2014", true, "itemmallData");
			ReadResource(src, "itemmalleggpool2014", true, "itemmallEggPoolData");
			ReadResource(src, "itemmallboxgroup2014", true, "itemmallBoxGroupData");
			ReadResource(src, "achievement", false, "achievementQuest");
			if (Tables.TryGetValue("itemmallData", out JsonElement mall))
			{
				// A real-money row (costPay) also carries its billing code, paycode (here its id), which the China Mobile and
				// Unicom VAC payments send to their billing (GUIShangChengStateHandler.requestOrderProduct, orderProductResult).
				List<string[]> rows = mall.EnumerateArray().Take(1).Concat(_builtIn.GetProperty("itemmall").EnumerateArray()).Concat(mall.EnumerateArray().Skip(1))
					.Select(r => r.EnumerateArray().Select(v => v.ToString()).ToArray()).ToList();
				int costPay = Array.IndexOf(rows[0], "costPay");
				Tables["itemmallData"] = JsonSerializer.SerializeToElement(rows.Select((r, i) => i == 0 ? r.Append("paycode").ToArray()
					: r.Length > costPay && float.Parse(r[costPay], CultureInfo.InvariantCulture) > 0 ? r.Append(r[0]).ToArray() : r));
			}
		}
		foreach (string key in new[] { "dayLoginGiftList", "payDayLoginGiftList" })
			Tables[key] = _builtIn.GetProperty(key);
		Console.WriteLine("game data: " + StageInfos.Count + " stages, " + Infos["char"].Count + " chars, " + Infos["supporter"].Count + " supporters, "
			+ Infos["item"].Count + " items" + (src == null ? " (no src/Data found)" : " from " + src));
	}

	// Collects the StageInfo, CharInfo, SupporterInfo and InvItemInfo components of the game's scene data.
	static void Walk(JsonElement e, string component = null)
	{
		if (e.ValueKind == JsonValueKind.Array)
			foreach (JsonElement item in e.EnumerateArray())
				Walk(item);
		if (e.ValueKind != JsonValueKind.Object)
			return;
		if (component == "StageInfo")
			StageInfos[Int(e, "stageId")] = e;
		else if (component == "CharInfo" || component == "SupporterInfo")
			Infos[component == "CharInfo" ? "char" : "supporter"][Int(e, "charInfoId")] = e;
		else if (component == "InvItemInfo")
			Infos["item"][Int(e, "itemId")] = e;
		foreach (JsonProperty p in e.EnumerateObject())
			Walk(p.Value, p.Name);
	}

	// An offline resource holds "|signature|json" (encrypted with the "OFFLINE" pass phrase when the game encrypts it).
	static void ReadResource(string src, string name, bool encrypted, string key)
	{
		string file = Path.Combine(src, "Resources", "offline", name + ".txt");
		if (!File.Exists(file))
			return;
		try
		{
			string text = File.ReadAllText(file).Trim('\uFEFF', ' ', '\r', '\n');
			if (encrypted)
				text = StringCipher.Decrypt(text, "OFFLINE");
			text = text.Substring(text.IndexOf('|', 1) + 1);
			Tables[key] = JsonDocument.Parse(text).RootElement.GetProperty(key);
		}
		catch (Exception e)
		{
			Console.WriteLine("offline/" + name + " not read: " + e.Message);
		}
	}

	static bool Has(JsonElement e, string name)
	{
		return e.ValueKind == JsonValueKind.Object && e.TryGetProperty(name, out _);
	}

	static int Int(JsonElement e, string name)
	{
		JsonElement v;
		if (e.ValueKind != JsonValueKind.Object || !e.TryGetProperty(name, out v))
			return 0;
		if (v.ValueKind == JsonValueKind.True || v.ValueKind == JsonValueKind.False)
			return v.GetBoolean() ? 1 : 0;
		return v.ValueKind == JsonValueKind.Number ? (int)v.GetDouble() : int.TryParse(v.ToString(), out int i) ? i : 0;
	}

	static JsonElement Stage(int id)
	{
		StageInfos.TryGetValue(id, out JsonElement stage);
		return stage;
	}

	static List<Dictionary<string, string>> Rows(string table)
	{
		List<Dictionary<string, string>> rows = new List<Dictionary<string, string>>();
		JsonElement t = Tables[table];
		string[] names = t[0].EnumerateArray().Select(n => n.GetString()).ToArray();
		foreach (JsonElement row in t.EnumerateArray().Skip(1))
		{
			Dictionary<string, string> r = new Dictionary<string, string>();
			int i = 0;
			foreach (JsonElement v in row.EnumerateArray())
				r[names[i++]] = v.ToString();
			rows.Add(r);
		}
		return rows;
	}

	static int N(Dictionary<string, string> row, string name)
	{
		return row != null && row.TryGetValue(name, out string v) && int.TryParse(v, NumberStyles.Any, CultureInfo.InvariantCulture, out int i) ? i : 0;
	}

	static string V(Dictionary<string, string> row, string name)
	{
		return row.TryGetValue(name, out string v) ? v : "";
	}

	// ---- routing

	static object Route(string path, NameValueCollection f)
	{
		string name = path.Substring(path.LastIndexOf('/') + 1);
		long now = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
		string user = f["username"] ?? "";
		// A token is good until it expires, for its user and the user's game users on each server ("user*NN").
		bool tokenOk = f["token"] != null && Tokens.TryGetValue(f["token"], out var token) && token.Expiry > now && (user == token.User || user.StartsWith(token.User + "*"));
		switch (name)
		{
		case "bypassList.php":
			return new Dictionary<string, object> { ["status"] = "ok", ["bypassCount"] = "1", ["bypassName"] = new[] { "Stand-in server" }, ["bypassId"] = new[] { "1" }, ["bypassStatus"] = new[] { "0" } };
		case "login.php":
			if (user == "")
				return Fail("-1");
			if (!Accounts.ContainsKey(user))
				Accounts[user] = user;
			return new Dictionary<string, object> { ["status"] = "ok", ["token"] = NewToken(user, now), ["tokenLifeTime"] = TokenLifeTime.ToString() };
		case "loginMGame.php":
			return string.IsNullOrEmpty(f["uin"]) ? "-1,NO_USER" : "1," + f["uin"] + "," + NewToken(f["uin"], now) + "," + (now + TokenLifeTime) + "," + TokenLifeTime;
		case "loginGame.php":
			return Accounts.ContainsKey(GameUser(user, f["bypassId"])) ? "1" : "0";
		case "createGameUser.php":
			string gameUser = GameUser(user, f["bypassId"]);
			if (!tokenOk)
				return "-1";
			if (string.IsNullOrEmpty(f["nickname"]) || Accounts.ContainsKey(gameUser) || Accounts.ContainsValue(f["nickname"]))
				return "-2";
			Accounts[gameUser] = f["nickname"];
			return "1," + f["nickname"] + "," + gameUser;
		}
		if (name.EndsWith(".php"))
			return tokenOk ? GameCenter(name, user, f) : Fail("-1");
		if (!path.Contains("/cmd/"))
			return Fail("-1");
		if (!tokenOk)
			return name == "Login" ? Fail("-1") : new Dictionary<string, object> { ["status"] = "login" };
		Player p;
		if (name == "Login")
		{
			if (int.Parse(f["versionCode"] ?? "0") < _minVersionCode)
				return Fail("-2");
			if (!Players.TryGetValue(user, out p))
				Players[user] = p = NewPlayer(Accounts.TryGetValue(user, out string nickname) ? nickname : user);
		}
		else if (!Players.TryGetValue(user, out p))
			return new Dictionary<string, object> { ["status"] = "login" };
		Regenerate(p);
		return Command(name, p, f);
	}

	static string NewToken(string user, long now)
	{
		string token = Guid.NewGuid().ToString("N");
		Tokens[token] = (user, now + TokenLifeTime);
		return token;
	}

	// The game user of a DaldarioUI account on a server, as DaldarioUI.GetUserIDWithPass(true, bypassId) names it.
	static string GameUser(string user, string bypassId)
	{
		int id = int.Parse(bypassId ?? "0");
		return id > 0 ? user + "*" + id.ToString("00") : user;
	}

	static Player NewPlayer(string nickname)
	{
		Player p = new Player { Id = NextId(), Nickname = nickname, DayGiftAt = DateTime.Today.AddDays(-1), PayDayGiftAt = DateTime.Today.AddDays(-1) };
		foreach (JsonElement c in _builtIn.GetProperty("startChars").EnumerateArray())
			Grant(p, "char", c.GetInt32(), -1, 1, null);
		if (p.Chars.Count == 0 && Infos["char"].Count > 0)
			Grant(p, "char", Infos["char"].Keys.Min(), -1, 1, null);
		foreach (JsonElement i in _builtIn.GetProperty("startItems").EnumerateArray())
			Grant(p, "item", i[0].GetInt32(), 0, i[1].GetInt32(), null);
		return p;
	}

	static string NextId()
	{
		return (_nextId++).ToString();
	}

	static void Regenerate(Player p)
	{
		DateTime now = DateTime.Now;
		int add = (int)Math.Floor((now - p.BattleEnergyAt).TotalHours * 5);
		if (p.BattleEnergy >= p.EnergyMax || p.BattleEnergy + add >= p.EnergyMax)
		{
			p.BattleEnergy = Math.Max(p.BattleEnergy, p.EnergyMax);
			p.BattleEnergyAt = now;
		}
		else if (add >= 1)
		{
			p.BattleEnergy += add;
			p.BattleEnergyAt = p.BattleEnergyAt.AddHours(add / 5.0);
		}
		add = (int)Math.Floor((now - p.VersusEnergyAt).TotalHours);
		if (p.VersusEnergy + add >= p.VersusMax)
		{
			p.VersusEnergy = Math.Max(p.VersusEnergy, p.VersusMax);
			p.VersusEnergyAt = now;
		}
		else if (add >= 1)
		{
			p.VersusEnergy += add;
			p.VersusEnergyAt = p.VersusEnergyAt.AddHours(add);
		}
		if (p.SalaryTaken >= 3 && now >= p.SalaryAt)
			p.SalaryTaken = 0;
	}

	// ---- replies

	static Dictionary<string, object> Ok()
	{
		return new Dictionary<string, object> { ["status"] = "ok", ["statusCode"] = "" };
	}

	static Dictionary<string, object> Fail(string statusCode)
	{
		return new Dictionary<string, object> { ["status"] = "fail", ["statusCode"] = statusCode };
	}

	static List<object[]> Table(string columns, IEnumerable<object[]> rows)
	{
		List<object[]> table = new List<object[]> { columns.Split(',') };
		table.AddRange(rows);
		return table;
	}

	static object[] Row(params object[] values)
	{
		return values.Select(v => v is string || v is string[] ? v : Convert.ToString(v, CultureInfo.InvariantCulture)).ToArray();
	}

	static long Secs(DateTime time)
	{
		return (long)(time - DateTime.Now).TotalSeconds;
	}

	static string[] Padded(List<string> ids, int count)
	{
		return ids.Concat(Enumerable.Repeat("0", count)).Take(count).ToArray();
	}

	static List<object[]> QuantityResource(Player p)
	{
		return Table("kingLevel,exp,cash,goldcoin,fame,battleEnergy,versusEnergy,lastGenBattleEnergyTime,lastGenVersusEnergyTime,totalZhanLi,msgFlag,invSize,allyPoint",
			new[] { Row(p.KingLevel, p.Exp, p.Cash, p.Goldcoin, p.Fame, p.BattleEnergy, p.VersusEnergy, Secs(p.BattleEnergyAt), Secs(p.VersusEnergyAt), 0, 0, p.InvSize, 0) });
	}

	static List<object[]> ItemTable(IEnumerable<Item> items)
	{
		return Table("id,itemInfoId,itemQty,quality,modExp,modLevel", items.Select(i => Row(i.Id, i.Info, i.Qty, i.Quality, i.ModExp, i.ModLevel)));
	}

	static List<object[]> CharTable(IEnumerable<Unit> chars)
	{
		return Table("id,charInfoId,kingdomNameId,quality,level,exp,equipItemUIDs", chars.Select(c => Row(c.Id, c.Info, c.Kingdom, c.Quality, c.Level, c.Exp, Padded(c.Equip, 5))));
	}

	static List<object[]> SupporterTable(IEnumerable<Unit> supporters)
	{
		return Table("id,charInfoId,kingdomNameId,quality,equipItemUIDs", supporters.Select(s => Row(s.Id, s.Info, s.Kingdom, s.Quality, Padded(s.Equip, 2))));
	}

	static List<object[]> ProgressTable(Player p, IEnumerable<int> stageIds)
	{
		return Table("stageInfoId,playCount,winCount,bestClearTime,bestKoCount,bestChainCount,quickPlayCount,resetStageAvailableTime",
			stageIds.Select(id => { Progress s = p.Stages[id]; return Row(id, s.Play, s.Win, s.BestTime, s.BestKo, s.BestChain, s.Quick, Math.Max(0, Secs(s.ResetAt))); }));
	}

	static List<object[]> LevelExpTable(Player p)
	{
		return Table("id,level,exp", p.Chars.Where(c => p.BattleChars.Contains(c.Id)).Select(c => Row(c.Id, c.Level, c.Exp)));
	}

	// Adds the rows of what a grant created or changed, and the player's resources.
	static Dictionary<string, object> WithChanges(Dictionary<string, object> reply, Player p, Changes changes)
	{
		reply["quantityResource"] = QuantityResource(p);
		if (changes.Items.Count > 0) reply["playerItem"] = ItemTable(changes.Items);
		if (changes.Chars.Count > 0) reply["playerChar"] = CharTable(changes.Chars);
		if (changes.Supporters.Count > 0) reply["playerCharSupport"] = SupporterTable(changes.Supporters);
		return reply;
	}

	class Changes
	{
		public List<Item> Items = new List<Item>();
		public List<Unit> Chars = new List<Unit>(), Supporters = new List<Unit>();
		public string ItemId = "0", CharId = "0", SupporterId = "0";
	}

	// ---- rules

	static bool BagFull(Player p, int slots = 1)
	{
		return p.Items.Count + p.Chars.Count + p.Supporters.Count + slots > p.InvSize;
	}

	static void GainExp(ref int level, ref int exp, int add)
	{
		exp += Math.Max(0, add);
		while (level + 1 < ExpTable.Length && exp >= ExpTable[level])
			exp -= ExpTable[level++];
	}

	static void AddFame(Player p, int fame)
	{
		p.Fame = Math.Min(p.Fame + Math.Max(0, fame), FameTable[Math.Min(p.Rank, FameTable.Length - 1)]);
	}

	// An item, char or supporter id the game's data know (any id when the data are missing), or a resource kind.
	static bool Known(string type, int id)
	{
		return Infos.ContainsKey(type) ? Infos[type].Count == 0 || Infos[type].ContainsKey(id) : Array.IndexOf(ResourceTypes, type) > 0;
	}

	// Gives a resource (ResourceTypes) or an item, char or supporter (quality -1: the kind's default); false when the
	// bag is full or the kind is unknown.
	static bool Grant(Player p, string type, int infoId, int quality, int qty, Changes changes)
	{
		changes = changes ?? new Changes();
		if (!Known(type, infoId))
			return false;
		switch (type)
		{
		case "cash": p.Cash += qty; return true;
		case "goldcoin": p.Goldcoin += qty; return true;
		case "fame": AddFame(p, qty); return true;
		case "exp": GainExp(ref p.KingLevel, ref p.Exp, qty); return true;
		case "battleEnergy": p.BattleEnergy = Math.Min(p.BattleEnergy + qty, Math.Max(p.BattleEnergy, p.EnergyMax)); return true;
		case "versusEnergy": p.VersusEnergy = Math.Min(p.VersusEnergy + qty, Math.Max(p.VersusEnergy, p.VersusMax)); return true;
		}
		JsonElement info = Infos[type].TryGetValue(infoId, out JsonElement found) ? found : default;
		quality = quality < 0 ? Int(info, "defaultQuality") : quality;
		if (type == "item")
		{
			string itemClass = info.ValueKind == JsonValueKind.Object ? info.GetProperty("itemClass").ToString() : "1";
			if ((itemClass == "0" || itemClass == "EQUIP") && qty > 1) // equipment is never stacked: each piece is its own item
				return !BagFull(p, qty) && Enumerable.Range(0, qty).All(n => Grant(p, type, infoId, quality, 1, changes));
			Item stack = itemClass != "0" && itemClass != "EQUIP" ? p.Items.FirstOrDefault(i => i.Info == infoId && i.Quality == quality) : null;
			if (stack == null && BagFull(p))
				return false;
			if (stack == null)
				p.Items.Add(stack = new Item { Id = NextId(), Info = infoId, Quality = quality });
			stack.Qty += qty;
			changes.Items.Add(stack);
			changes.ItemId = stack.Id;
			return true;
		}
		if (BagFull(p, Math.Max(1, qty)))
			return false;
		for (int n = 0; n < Math.Max(1, qty); n++)
		{
			Unit unit = new Unit { Id = NextId(), Info = infoId, Kingdom = Int(info, "kingdomNameId"), Quality = quality };
			if (type == "char")
			{
				p.Chars.Add(unit);
				changes.Chars.Add(unit);
				changes.CharId = unit.Id;
			}
			else
			{
				p.Supporters.Add(unit);
				changes.Supporters.Add(unit);
				changes.SupporterId = unit.Id;
			}
		}
		return true;
	}

	// Draws one entry of a stage's reward table (RewardItemRec: resourceType, itemInfo or charBaseInfo, qtyMin, qtyMax,
	// weight) and gives it; the reply's endStageReward tells what was drawn.
	static List<object[]> StageReward(Player p, JsonElement stage, string table, Changes changes)
	{
		if (!Has(stage, table) || stage.GetProperty(table).ValueKind != JsonValueKind.Array)
			return null;
		List<JsonElement> recs = stage.GetProperty(table).EnumerateArray().ToList();
		int roll = Random.Shared.Next(Math.Max(1, recs.Sum(rec => Math.Max(0, Has(rec, "weight") ? Int(rec, "weight") : 1))));
		int index = recs.FindIndex(rec => (roll -= Math.Max(0, Has(rec, "weight") ? Int(rec, "weight") : 1)) < 0);
		if (index < 0)
			return null;
		JsonElement picked = recs[index];
		string resource = picked.GetProperty("resourceType").ToString();
		int resourceType = int.TryParse(resource, out int r) ? r : Array.IndexOf(new[] { "NONE", "CASH", "GOLDCOIN", "FAME", "BATTLE_ENERGY", "VERSUS_ENERGY", "EXP" }, resource);
		int qty = Random.Shared.Next(Int(picked, "qtyMin"), Math.Max(Int(picked, "qtyMin"), Int(picked, "qtyMax")) + 1);
		string type = resourceType > 0 ? ResourceTypes[resourceType] : Has(picked, "itemInfo") && picked.GetProperty("itemInfo").ValueKind != JsonValueKind.Null ? "item" : null;
		int id = type == "item" ? InfoId("item", picked.GetProperty("itemInfo"), "itemId") : 0;
		if (type == null && Has(picked, "charBaseInfo"))
		{
			id = InfoId("char", picked.GetProperty("charBaseInfo"), "charInfoId");
			type = Infos["supporter"].ContainsKey(id) && !Infos["char"].ContainsKey(id) ? "supporter" : "char";
		}
		bool qtyItem = type == "item" && Infos["item"].TryGetValue(id, out JsonElement itemInfo) && itemInfo.GetProperty("itemClass").ToString() is string c && c != "0" && c != "EQUIP";
		if (resourceType < 0 || id < 0 || !Grant(p, type, id, resourceType > 0 || qtyItem ? 0 : qty, resourceType > 0 || qtyItem ? qty : 1, changes))
			return null;
		return Table("rewardIndex,resourceType,itemOrCharInfoId,randQty,newItemUID,newCharUID,newSupporterUID",
			new[] { Row(index + 1, Math.Max(0, resourceType), id, qty, changes.ItemId, changes.CharId, changes.SupporterId) });
	}

	// The id of an info referenced by a reward entry: an object holding the id, the id itself or the info's name.
	static int InfoId(string kind, JsonElement reference, string idName)
	{
		if (reference.ValueKind == JsonValueKind.Object)
			return Int(reference, idName);
		if (reference.ValueKind == JsonValueKind.Number)
			return reference.GetInt32();
		string name = reference.ToString();
		foreach (var infos in kind == "char" ? new[] { Infos["char"], Infos["supporter"] } : new[] { Infos[kind] })
			foreach (KeyValuePair<int, JsonElement> info in infos)
				if (Has(info.Value, "name") && info.Value.GetProperty("name").ToString() == name)
					return info.Key;
		return -1;
	}

	static Dictionary<string, string> Pick(List<Dictionary<string, string>> rows)
	{
		int total = rows.Sum(r => Math.Max(0, N(r, "probability")));
		int roll = Random.Shared.Next(Math.Max(1, total));
		foreach (Dictionary<string, string> r in rows)
			if ((roll -= Math.Max(0, N(r, "probability"))) < 0)
				return r;
		return rows.FirstOrDefault();
	}

	static int QuestCounter(Player p, Dictionary<string, string> quest)
	{
		int counter;
		switch (V(quest, "type"))
		{
		case "KING_LEVEL_GE": counter = p.KingLevel; break;
		case "RANK_GE": counter = p.Rank; break;
		case "QUALITY_CHAR_GE": counter = p.Chars.Count(c => c.Quality >= N(quest, "reqValue")); break;
		case "FINISH_STAGE": counter = p.Stages.TryGetValue(N(quest, "reqValue"), out Progress s) ? s.Win : 0; break;
		default: counter = 0; break;
		}
		return Math.Min(counter, N(quest, "reqCounter"));
	}

	static bool Pay(Player p, int cash, int goldcoin, int energy)
	{
		if (p.Cash < cash || p.Goldcoin < goldcoin || p.BattleEnergy < energy)
			return false;
		p.Cash -= cash;
		p.Goldcoin -= goldcoin;
		p.BattleEnergy -= energy;
		return true;
	}

	static Progress StageProgress(Player p, int stageId)
	{
		if (!p.Stages.TryGetValue(stageId, out Progress s))
			p.Stages[stageId] = s = new Progress();
		return s;
	}

	static void TeamExp(Player p, int exp)
	{
		foreach (Unit c in p.Chars.Where(c => p.BattleChars.Contains(c.Id)))
			GainExp(ref c.Level, ref c.Exp, exp);
	}

	// ---- game connection commands

	static Dictionary<string, object> Command(string name, Player p, NameValueCollection f)
	{
		int Arg(string key) => int.TryParse(f[key], out int v) ? v : 0;
		Dictionary<string, object> r;
		switch (name)
		{
		case "Login":
			r = Ok();
			r["config"] = Table("key,intValue,strValue", new[] { Row("maxRank", FameTable.Length - 1, ""), Row("maxKingLevel", ExpTable.Length - 1, ""),
				Row("battleEnergyPerHour", 5, ""), Row("versusEnergyPerHour", 1, "") });
			bool dayGift = p.DayGiftAt < DateTime.Today && p.DayGifts < Rows("dayLoginGiftList").Count;
			bool payDayGift = p.PayDayGiftAt < DateTime.Today && p.PayDayGifts < Rows("payDayLoginGiftList").Count;
			r["playerInfo"] = Table("id,nickname,kingdomNameId,fame,rank,kingLevel,exp,cash,goldCoin,battleEnergy,versusEnergy,salaryTaken,takeSalaryAvailableTime,"
				+ "lastGenBattleEnergyTime,lastGenVersusEnergyTime,tutorBitFlag,msgFlag,charGetCount,maxCharLevel,battleWinCount,totalKoCount,maxChainCount,"
				+ "battleCharUID1,battleCharUID2,battleCharUID3,battleSupportCharUID1,battleItemID1,battleItemID2,battleItemID3,versusCharUID1,versusCharUID2,"
				+ "versusCharUID3,versusSupportCharUID1,invSize,dayLoginStartDate,canGotDayLoginGiftFlag,gotDayLoginGiftCount,canGotPayDayLoginGiftFlag,"
				+ "gotPayDayLoginGiftCount,totalAchievementPoint",
				new[] { Row(p.Id, p.Nickname, 0, p.Fame, p.Rank, p.KingLevel, p.Exp, p.Cash, p.Goldcoin, p.BattleEnergy, p.VersusEnergy, p.SalaryTaken,
					Math.Max(0, Secs(p.SalaryAt)), Secs(p.BattleEnergyAt), Secs(p.VersusEnergyAt), p.Tutor, 0, p.Chars.Count, p.Chars.Select(c => c.Level).DefaultIfEmpty(0).Max(),
					p.Wins, p.Kos, p.MaxChain, p.BattleChars[0], p.BattleChars[1], p.BattleChars[2], p.BattleSupporter, p.BattleItems[0], p.BattleItems[1],
					p.BattleItems[2], "0", "0", "0", "0", p.InvSize, DateTime.Today.ToShortDateString(), dayGift ? 1 : 0, p.DayGifts, payDayGift ? 1 : 0,
					p.PayDayGifts, AchievementPoints(p)) });
			r["playerItem"] = ItemTable(p.Items);
			r["playerChar"] = CharTable(p.Chars);
			r["playerCharSupport"] = SupporterTable(p.Supporters);
			r["playerStageProgress"] = ProgressTable(p, p.Stages.Keys);
			r["systemMessage"] = Table("msg", new object[0][]);
			return r;
		case "SetTutorFlag":
			p.Tutor |= 1u << Arg("tutorLesson");
			return Ok();
		case "EquipChar":
			string[] team = (f["charUID"] ?? "0,0,0").Split(',');
			if (team.Length != 3 || team.Any(id => id != "0" && p.Chars.All(c => c.Id != id)))
				return Fail("-1");
			p.BattleChars = team;
			foreach (Unit c in p.Chars.Where(c => !team.Contains(c.Id)))
				c.Equip.Clear();
			return WithChanges(Ok(), p, new Changes());
		case "EquipSupporter":
			string supporterId = f["supporterUID"] ?? "0";
			if (supporterId != "0" && p.Supporters.All(s => s.Id != supporterId))
				return Fail("-1");
			p.BattleSupporter = supporterId;
			foreach (Unit s in p.Supporters.Where(s => s.Id != supporterId))
				s.Equip.Clear();
			return WithChanges(Ok(), p, new Changes());
		case "EuipItem":
			Unit unit = f["charUID"] != null ? p.Chars.FirstOrDefault(c => c.Id == f["charUID"]) : p.Supporters.FirstOrDefault(s => s.Id == f["supporterUID"]);
			string itemId = f["itemUID"];
			if (unit == null || p.Items.All(i => i.Id != itemId))
				return Fail("-1");
			foreach (Unit u in p.Chars.Concat(p.Supporters))
				u.Equip.Remove(itemId);
			if (f["equipFlag"] == "1")
			{
				if (unit.Equip.Count >= (f["charUID"] != null ? 5 : 2))
					unit.Equip.RemoveAt(0);
				unit.Equip.Add(itemId);
			}
			return WithChanges(Ok(), p, new Changes());
		case "SetBattleItem":
			string[] battleItems = (f["itemId"] ?? "0,0,0").Split(',');
			if (battleItems.Length != 3)
				return Fail("-1");
			p.BattleItems = battleItems;
			return Ok();
		case "UpRank":
			r = p.Rank + 1 < FameTable.Length && p.Fame >= FameTable[p.Rank] ? Ok() : Fail("-1");
			if ((string)r["status"] == "ok")
			{
				p.Fame -= FameTable[p.Rank];
				p.Rank++;
			}
			r["rank"] = p.Rank.ToString();
			r["fame"] = p.Fame.ToString();
			return r;
		case "TakeSalary":
			r = DateTime.Now >= p.SalaryAt ? Ok() : Fail("-1");
			if ((string)r["status"] == "ok")
			{
				p.SalaryTaken++;
				p.SalaryAt = p.SalaryTaken < 3 ? DateTime.Now.AddMinutes((2 * p.SalaryTaken - 1) * 5) : DateTime.Today.AddDays(1);
				p.Cash += SalaryTable[Math.Min(p.Rank, SalaryTable.Length - 1)];
			}
			r["salaryTaken"] = p.SalaryTaken.ToString();
			r["salaryAvailableTime"] = Math.Max(0, Secs(p.SalaryAt)).ToString();
			r["cash"] = p.Cash.ToString();
			return r;
		case "ResetQuickPlay":
			List<Progress> chapter = p.Stages.Where(s => Int(Stage(s.Key), "chapterNameId") == Arg("chapterNameId")).Select(s => s.Value).ToList();
			if (!chapter.Any(s => s.Quick > 0))
				return Fail("-4");
			DateTime resetAt = chapter.Max(s => s.ResetAt);
			if (resetAt > DateTime.Now)
			{
				r = Fail("-3");
				r["statusCodeDesc"] = Secs(resetAt).ToString();
				return r;
			}
			foreach (Progress s in chapter)
			{
				s.Quick = 0;
				s.ResetAt = DateTime.Now.AddDays(7);
			}
			return Ok();
		case "StartStageQuickPlay":
		{
			JsonElement stage = Stage(Arg("stageInfoId"));
			Progress s = StageProgress(p, Arg("stageInfoId"));
			if (stage.ValueKind != JsonValueKind.Object || s.Win <= 0 || Int(stage, "oneTimeStage") != 0 || s.Quick >= Int(stage, "reqQuickPlayLimit")
				|| !Pay(p, Int(stage, "payCash"), Int(stage, "payGoldCoin"), Int(stage, "payBattleEnergy")))
				return Fail("-1");
			s.Quick++;
			AddFame(p, Int(stage, "quickPlayRewardFame"));
			GainExp(ref p.KingLevel, ref p.Exp, Int(stage, "quickPlayRewardExp"));
			p.Cash += Int(stage, "quickPlayRewardCash");
			p.Goldcoin += Int(stage, "quickPlayRewardGoldcoin");
			Grant(p, "battleEnergy", 0, 0, Int(stage, "quickPlayRewardBattleEnergy"), null);
			Grant(p, "versusEnergy", 0, 0, Int(stage, "quickPlayRewardVersusEnergy"), null);
			TeamExp(p, Int(stage, "quickPlayRewardExp"));
			r = WithChanges(Ok(), p, new Changes());
			r["charLevelExpData"] = LevelExpTable(p);
			return r;
		}
		case "StartStage":
		{
			JsonElement stage = Stage(Arg("stageInfoId"));
			if (stage.ValueKind != JsonValueKind.Object || p.KingLevel < Int(stage, "reqKingLevel")
				|| !Pay(p, Int(stage, "payCash"), Int(stage, "payGoldCoin"), Int(stage, "payBattleEnergy")))
				return Fail("-1");
			long record = long.Parse(NextId());
			p.Records[record] = Arg("stageInfoId");
			StageProgress(p, Arg("stageInfoId")).Play++;
			r = WithChanges(Ok(), p, new Changes());
			r["stageRecordId"] = record.ToString();
			return r;
		}
		case "EndStage":
		{
			long record = long.Parse(f["stageRecordId"] ?? "0");
			int stageId = Arg("stageInfoId");
			if (!p.Records.TryGetValue(record, out int recordStage) || recordStage != stageId)
				return Fail("-1");
			p.Records[record] = -stageId;
			JsonElement stage = Stage(stageId);
			Progress s = StageProgress(p, stageId);
			Changes changes = new Changes();
			int exp = Math.Max(0, Arg("killMobExpAdd"));
			p.Cash += Math.Max(0, Arg("killMobCashAdd"));
			AddFame(p, Arg("killMobFameAdd"));
			p.Kos += Math.Max(0, Arg("killCount"));
			p.MaxChain = Math.Max(p.MaxChain, Arg("maxChainCount"));
			s.BestKo = Math.Max(s.BestKo, Arg("killCount"));
			s.BestChain = Math.Max(s.BestChain, Arg("maxChainCount"));
			r = Ok();
			if (Arg("isWin") == 1)
			{
				string prefix = s.Win == 0 ? "reward" : "replayReward";
				exp += Int(stage, prefix + "Exp");
				AddFame(p, Int(stage, prefix + "Fame"));
				p.Cash += Int(stage, prefix + "Cash");
				p.Goldcoin += Int(stage, prefix + "Goldcoin");
				Grant(p, "battleEnergy", 0, 0, Int(stage, prefix + "BattleEnergy"), null);
				Grant(p, "versusEnergy", 0, 0, Int(stage, prefix + "VersusEnergy"), null);
				if (s.Win == 0)
					p.Rank = Math.Max(p.Rank, Int(stage, "rewardPromoteRank"));
				s.Win++;
				p.Wins++;
				s.BestTime = s.BestTime == 0 ? Arg("clearTime") : Math.Min(s.BestTime, Arg("clearTime"));
				List<object[]> reward = StageReward(p, stage, prefix + "RandomItems", changes);
				if (reward != null)
					r["endStageReward"] = reward;
			}
			GainExp(ref p.KingLevel, ref p.Exp, exp);
			TeamExp(p, exp);
			r = WithChanges(r, p, changes);
			r["charLevelExpData"] = LevelExpTable(p);
			r["playerStageProgress"] = ProgressTable(p, new[] { stageId });
			r["backingPlayerId"] = "0";
			r["isAlly"] = "0";
			return r;
		}
		case "EndStagePaidBox":
		{
			long record = long.Parse(f["stageRecordId"] ?? "0");
			JsonElement stage = Stage(Arg("stageInfoId"));
			if (!p.Records.TryGetValue(record, out int ended) || ended != -Arg("stageInfoId") || !Has(stage, "paidBoxRandomItems")
				|| stage.GetProperty("paidBoxRandomItems").GetArrayLength() == 0 || BagFull(p) || !Pay(p, Int(stage, "paidBoxCash"), Int(stage, "paidBoxGoldCoin"), 0))
				return Fail("-1");
			p.Records.Remove(record);
			Changes changes = new Changes();
			r = Ok();
			r["endStageReward"] = StageReward(p, stage, "paidBoxRandomItems", changes);
			r = WithChanges(r, p, changes);
			r["charLevelExpData"] = LevelExpTable(p);
			return r;
		}
		case "SetUseBattleItem":
			Item used = p.Items.FirstOrDefault(i => i.Info == Arg("itemId") && i.Qty > 0);
			if (used == null)
				return Fail("-1");
			if (--used.Qty == 0)
				p.Items.Remove(used);
			r = Ok();
			r["itemUniqueId"] = used.Id;
			return r;
		case "CheckGameStatus":
			return Ok();
		case "CheckMessageFlag":
			r = Ok();
			r["msgFlag"] = "0";
			return r;
		case "LoadItemmall":
		case "LoadItemmallEggPool":
		case "LoadItemmallBoxGroup":
			string table = name == "LoadItemmall" ? "itemmallData" : name == "LoadItemmallEggPool" ? "itemmallEggPoolData" : "itemmallBoxGroupData";
			r = Ok();
			r[table] = Tables[table];
			return r;
		case "BuyItemmall":
			return BuyItemmall(p, f["itemmallId"], Arg("promotePrice") == 1);
		case "UseKeycodeProduct":
		{
			string code = (f["keycode"] ?? "").ToUpperInvariant();
			if (!Keycodes.TryGetValue(code, out int cash))
				return Fail("WRONG_KEYCODE");
			if (!p.Keycodes.Add(code))
				return Fail("-33");
			p.Cash += cash;
			r = WithChanges(Ok(), p, new Changes());
			r["keycodeProduct"] = Table("resourceType,qty,itemOrCharInfoId,quality", new[] { Row("cash", cash, 0, 0) });
			return r;
		}
		case "GetDayLoginGiftList":
			r = Ok();
			r["dayLoginGiftList"] = Tables["dayLoginGiftList"];
			return r;
		case "GetPayDayLoginGiftList":
			r = Ok();
			r["dayLoginGiftList"] = Tables["payDayLoginGiftList"];
			return r;
		case "GetDayLoginGift":
		case "GetPayDayLoginGift":
			return DayLoginGift(p, name == "GetPayDayLoginGift", Arg("day"));
		case "LoadAchievement":
			r = Ok();
			r["ownCharSupporter"] = Table("charInfoId,type", p.Chars.Select(c => c.Info).Distinct().Select(id => Row(id, 1))
				.Concat(p.Supporters.Select(s => s.Info).Distinct().Select(id => Row(id, 2))));
			List<object[]> quests = new List<object[]> { Tables["achievementQuest"][0].EnumerateArray().Select(n => (object)n.GetString()).Concat(new[] { "counter", "gotReward" }).ToArray() };
			foreach (Dictionary<string, string> q in Rows("achievementQuest"))
				quests.Add(Row(q.Values.Concat(new object[] { QuestCounter(p, q), p.Quests.Contains(N(q, "id")) ? 1 : 0 }).ToArray()));
			r["achievementQuest"] = quests;
			return r;
		case "GetAchievementQuestReward":
			return QuestReward(p, Arg("achievementId"));
		case "LoadRanking":
			bool taoFa = f["rankingType"] == "taoFa";
			Func<Player, long> key = f["rankingType"] == "junJie" ? q => q.Rank : f["rankingType"] == "chengJiu" ? q => AchievementPoints(q) : q => q.KingLevel * 1000000L + q.Exp;
			// Row 0 is the player's own, its id the player's place among all players; the ranking follows.
			List<Player> ranked = Players.Values.OrderByDescending(key).ToList();
			int place = ranked.IndexOf(p) + 1;
			r = Ok();
			if (taoFa)
				r["rankingTaoFaInfo"] = Table("id,nickname,sumVersusCount,totalVersusWinCount,totalVersusByWinCount,totalZhanLi", ranked.Prepend(p).Select((q, i) => Row(i == 0 ? place.ToString() : q.Id, q.Nickname, 0, 0, 0, 0)));
			else
				r["rankingInfo"] = Table("id,nickname,kingLevel,rank,totalAchievementPoint,totalZhanLi", ranked.Prepend(p).Select((q, i) => Row(i == 0 ? place.ToString() : q.Id, q.Nickname, q.KingLevel, q.Rank, AchievementPoints(q), 0)));
			return r;
		case "OrderProduct":
		case "Order360Product":
		case "Order360PayDayLoginGift":
		case "ValidateItemmall":
		case "ValidateOrderProduct":
		case "ValidateOrderGoogleProduct":
		case "ValidateOrder360PayDayLoginGift":
			return Fail("-1");
		case "QiangFaUpLevel":
		{
			// An item's up-level (type 1), by the client's rule (GUIQiangFaStateHandler): each material, an equipment
			// neither the item nor worn, gives 100 x rarity x (modLevel + 1) exp, paid in cash; expAdd twice that is
			// high refining, one gold coin a material.
			Item item = p.Items.FirstOrDefault(i => i.Id == f["uniqueId"] && IsEquipment(i));
			string[] jisi = (f["jisiList"] ?? "").Split(',');
			List<Item> materials = p.Items.Where(i => jisi.Contains(i.Id) && i != item && IsEquipment(i) && !p.Chars.Concat(p.Supporters).Any(u => u.Equip.Contains(i.Id))).ToList();
			int exp = materials.Sum(i => 100 * Int(Infos["item"].GetValueOrDefault(i.Info), "rare") * (i.ModLevel + 1));
			bool high = Arg("expAdd") == 2 * exp;
			if (Arg("type") != 1 || item == null || materials.Count == 0 || materials.Count != jisi.Distinct().Count() || !high && Arg("expAdd") != exp
				|| !Pay(p, high ? 0 : exp, high ? materials.Count : 0, 0))
				return Fail("-1");
			p.Items.RemoveAll(materials.Contains);
			item.ModExp += Arg("expAdd");
			while (item.ModLevel < ModExpTable.Length && item.ModExp >= ModExpTable[item.ModLevel])
				item.ModExp -= ModExpTable[item.ModLevel++];
			r = WithChanges(Ok(), p, new Changes());
			r["level"] = item.ModLevel.ToString();
			r["exp"] = item.ModExp.ToString();
			return r;
		}
		case "QiangFaUpQuality":
		case "XiangQian":
			return Fail("-1");
		}
		return Fail("-1");
	}

	static bool IsEquipment(Item i)
	{
		return Infos["item"].TryGetValue(i.Info, out JsonElement info) && info.GetProperty("itemClass").ToString() is "0" or "EQUIP";
	}

	static int AchievementPoints(Player p)
	{
		return Rows("achievementQuest").Where(q => p.Quests.Contains(N(q, "id"))).Sum(q => N(q, "rewardPoint"));
	}

	static Dictionary<string, object> BuyItemmall(Player p, string itemmallId, bool promote)
	{
		Dictionary<string, string> row = Rows("itemmallData").FirstOrDefault(m => V(m, "id") == itemmallId);
		if (row == null || V(row, "type") == "shop" || double.TryParse(V(row, "costPay"), NumberStyles.Any, CultureInfo.InvariantCulture, out double pay) && pay > 0)
			return Fail("-1");
		bool promoted = promote && N(row, "promoteCostCash") + N(row, "promoteCostGoldcoin") > 0;
		int cash = N(row, promoted ? "promoteCostCash" : "costCash"), goldcoin = N(row, promoted ? "promoteCostGoldcoin" : "costGoldcoin");
		if (p.Cash < cash || p.Goldcoin < goldcoin)
			return Fail("-1");
		List<Dictionary<string, string>> grants = new List<Dictionary<string, string>> { row };
		if (N(row, "eggPoolGroupId") > 0)
			grants = new List<Dictionary<string, string>> { Pick(Rows("itemmallEggPoolData").Where(e => N(e, "groupId") == N(row, "eggPoolGroupId")).ToList()) };
		else if (N(row, "boxGroupId") > 0)
			grants = Rows("itemmallBoxGroupData").Where(e => N(e, "groupId") == N(row, "boxGroupId")).ToList();
		grants = grants.Where(g => g != null && N(g, "itemOrCharInfoId") > 0).ToList();
		if (grants.Any(g => !Known(V(g, "type"), N(g, "itemOrCharInfoId"))) || (N(row, "eggPoolGroupId") + N(row, "boxGroupId") > 0 && grants.Count == 0))
			return Fail("-1");
		if (BagFull(p, grants.Sum(g => V(g, "type") == "item" ? 1 : Math.Max(1, N(g, "qty")))))
			return Fail("-7");
		p.Cash -= cash;
		p.Goldcoin -= goldcoin;
		Changes changes = new Changes();
		foreach (Dictionary<string, string> g in grants)
			Grant(p, V(g, "type"), N(g, "itemOrCharInfoId"), N(g, "quality"), Math.Max(1, N(g, "qty")), changes);
		p.Cash += N(row, "addCash");
		p.Goldcoin += N(row, "addGoldcoin");
		p.InvSize += N(row, "addInvSize");
		if (N(row, "addBattleEnergy") > 0) p.BattleEnergy = Math.Max(p.BattleEnergy, p.EnergyMax);
		if (N(row, "addVersusEnergy") > 0) p.VersusEnergy = Math.Max(p.VersusEnergy, p.VersusMax);
		Dictionary<string, object> r = WithChanges(Ok(), p, changes);
		r["buyItemmallData"] = Table("id,newItemUID,newCharUID,newSupporterUID,newQty",
			new[] { Row(itemmallId, changes.ItemId, changes.CharId, changes.SupporterId, grants.Count > 0 ? Math.Max(1, N(grants[0], "qty")) : N(row, "qty")) });
		return r;
	}

	static Dictionary<string, object> DayLoginGift(Player p, bool paid, int day)
	{
		Dictionary<string, string> gift = Rows(paid ? "payDayLoginGiftList" : "dayLoginGiftList").FirstOrDefault(g => N(g, "day") == day);
		if (gift == null || day != (paid ? p.PayDayGifts : p.DayGifts) + 1 || (paid ? p.PayDayGiftAt : p.DayGiftAt) >= DateTime.Today)
			return Fail("-5");
		if (paid && p.Goldcoin < PayDayGiftGoldcoin)
			return Fail("-1");
		Changes changes = new Changes();
		if (!Grant(p, V(gift, "resourceType"), N(gift, "itemOrCharInfoId"), N(gift, "quality"), N(gift, "quantity"), changes))
			return Fail("-6");
		if (paid)
		{
			p.Goldcoin -= PayDayGiftGoldcoin;
			p.PayDayGifts++;
			p.PayDayGiftAt = DateTime.Today;
		}
		else
		{
			p.DayGifts++;
			p.DayGiftAt = DateTime.Today;
		}
		Dictionary<string, object> r = WithChanges(Ok(), p, changes);
		r[paid ? "payDayLoginGiftData" : "dayLoginGiftData"] = Table("day,newItemUID,newCharUID,newSupporterUID", new[] { Row(day, changes.ItemId, changes.CharId, changes.SupporterId) });
		return r;
	}

	static Dictionary<string, object> QuestReward(Player p, int id)
	{
		Dictionary<string, string> quest = Rows("achievementQuest").FirstOrDefault(q => N(q, "id") == id);
		if (quest == null)
			return Fail("-1");
		if (p.Quests.Contains(id) || QuestCounter(p, quest) < N(quest, "reqCounter"))
			return Fail("-4");
		Changes changes = new Changes();
		string type = V(quest, "rewardItemCharSupporterType");
		if (type != "" && type != "none" && !Grant(p, type, N(quest, "rewardItemCharSupporterId"), N(quest, "quality"), Math.Max(1, N(quest, "qty")), changes))
			return Fail("-5");
		p.Quests.Add(id);
		p.Goldcoin += N(quest, "rewardGoldcoin");
		p.Cash += N(quest, "rewardCash");
		AddFame(p, N(quest, "rewardFame"));
		GainExp(ref p.KingLevel, ref p.Exp, N(quest, "rewardExp"));
		p.InvSize += N(quest, "rewardBagSize");
		Dictionary<string, object> r = WithChanges(Ok(), p, changes);
		r["achievementQuestRewardData"] = Table("achievementId,addedInvSize,newItemUID,newCharUID,newSupporterUID",
			new[] { Row(id, N(quest, "rewardBagSize"), changes.ItemId, changes.CharId, changes.SupporterId) });
		return r;
	}

	// ---- game center

	static Dictionary<string, object> GameCenter(string name, string user, NameValueCollection f)
	{
		Dictionary<string, object> r = new Dictionary<string, object> { ["status"] = "ok" };
		if (!GcAchievements.ContainsKey(user))
			GcAchievements[user] = new Dictionary<string, string>();
		switch (name)
		{
		case "reportAchievement.php":
			float old = GcAchievements[user].TryGetValue(f["achIdentifier"] ?? "", out string o) ? float.Parse(o, CultureInfo.InvariantCulture) : 0f;
			float percentage = Math.Max(old, float.Parse(f["percentage"] ?? "0", CultureInfo.InvariantCulture));
			GcAchievements[user][f["achIdentifier"] ?? ""] = percentage.ToString(CultureInfo.InvariantCulture);
			r["statusCode"] = percentage.ToString(CultureInfo.InvariantCulture);
			break;
		case "reportLeaderboard.php":
			string board = f["leaderboardIdentifier"] ?? "";
			if (!GcLeaderboards.ContainsKey(board))
				GcLeaderboards[board] = new Dictionary<string, long>();
			long best = Math.Max(GcLeaderboards[board].TryGetValue(user, out long b) ? b : long.MinValue, long.Parse(f["value"] ?? "0"));
			GcLeaderboards[board][user] = best;
			r["statusCode"] = best.ToString();
			break;
		case "reportPlayPoint.php":
			GcPlayPoints[user] = (GcPlayPoints.TryGetValue(user, out int points) ? points : 0) + int.Parse(f["point"] ?? "0");
			r["statusCode"] = GcPlayPoints[user].ToString();
			break;
		case "getGamePoint.php":
			r["purchasePoint"] = "0";
			r["playPoint"] = (GcPlayPoints.TryGetValue(user, out int played) ? played : 0).ToString();
			break;
		case "loadAchievementList.php":
			r["achList"] = GcAchievements.Values.SelectMany(a => a.Keys).Distinct().Select(id => new Dictionary<string, string> { ["identifier"] = id, ["name"] = id, ["desc"] = "" });
			break;
		case "loadPlayerAchievementList.php":
			r["achList"] = GcAchievements[user].Select(a => new Dictionary<string, string> { ["identifier"] = a.Key, ["percentage"] = a.Value });
			break;
		case "loadLeaderboardList.php":
			r["leaderboardList"] = GcLeaderboards.Keys.Select(id => new Dictionary<string, string> { ["identifier"] = id, ["name"] = id, ["desc"] = "" });
			break;
		case "loadPlayerLeaderboardList.php":
			r["leaderboardList"] = (GcLeaderboards.TryGetValue(f["leaderboardIdentifier"] ?? "", out Dictionary<string, long> values) ? values : new Dictionary<string, long>())
				.OrderByDescending(v => v.Value).Select(v => new Dictionary<string, string> { ["username"] = v.Key, ["value"] = v.Value.ToString() });
			break;
		default:
			return Fail("-1");
		}
		return r;
	}
}
