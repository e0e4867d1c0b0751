/*
 * Everything is static. The constants and enums are fixed, while the static fields are defaults
 * that code elsewhere may overwrite at run time, and isHideAsset reads two of them, OnlineMode and
 * OfflineVersionCode.
 */
using System;

// Settings of the build: defaults for the offline Android build. The player's --online option sets OnlineMode,
// GameServerID and GameServerURL.
public class GameConfig
{
	public enum ServerID
	{
		SERVER_OFFLINE,
		DEMO,
		SERVER_CM,
		SERVER_DALDARIO,
		SERVER_ZALROVIK,
		SERVER_ZALROVIK_APPSTORE,
		SERVER_CHS_GOOGLE_PLAY,
		SERVER_CHT_GOOGLE_PLAY,
		SERVER_GAMEVIEW_GOOGLE_PLAY,
		APPLE_STORE_CHT,
		IOS_91PAY
	}

	public enum ELVIVEXPayMethod
	{
		MYCARD,
		MMBILLING,
		EGAMEPAY,
		UNIPAY,
		XIAO_MI
	}

	/// <summary>
	/// The numbers are explicit and have gaps (no 10, 12 or 14), and a group's value is used as an
	/// index into the text tables, so existing members must keep their numbers.
	/// </summary>
	public enum TextResGroupEnum
	{
		Attribute = 0,
		Kingdom = 1,
		ItemClass = 2,
		Stage = 3,
		Chapter = 4,
		BossMessage = 5,
		LoadingTips = 6,
		Char = 7,
		GuiTutor = 8,
		LogMessage = 9,
		Item = 11,
		Rank = 13,
		Extra = 15,
		Popup = 16,
		Story = 17
	}

	public const string GameIdentifier = "threekingdom";
	public const string ITEMMALL_ID_EGG_CHAR = "2004";
	public const string ITEMMALL_ID_EGG_CHAR_5_STAR = "2005";

	public static bool OnlineMode = false;
	public static ServerID GameServerID = ServerID.SERVER_OFFLINE;
	public static string GameServerURL = string.Empty;
	/// <summary>
	/// Has one slot per ServerID value, sized from the enum, so adding a server grows the array;
	/// every slot starts null.
	/// </summary>
	public static string[] DownloadLink = new string[Enum.GetValues(typeof(ServerID)).Length];
	public static int OfflineVersionCode = 0;

	public static ItemMallManager.AndroidPayMethod androidPayMethod = ItemMallManager.AndroidPayMethod.PAY_168;
	public static ELVIVEXPayMethod elvivexPayMethod = ELVIVEXPayMethod.MYCARD;
	public static bool ValidateInSandBox = false;
	public static bool EnableChargeGoldcoin = true;
	public static bool DALDARIO_LOGIN_DOOR = false;
	public static bool JALBERIX_LOGIN_DOOR = false;

	public static bool EnableSoundEffect = true;
	public static bool EnableBackgroundMusic = true;
	public static bool DisplaySoundPage = false;
	public static bool EnableZenvaliaLogoPage = true;
	public static bool EnableLoadingScene = true;
	public static bool EnableAllyBacking = false;
	public static bool GuestCharControlable = false;

	public static bool ENABLE_UMENG = false;
	public static string UMENG_APP_KEY = string.Empty;
	public static string UMENG_CHANNEL = string.Empty;
	public static bool DebugMode = false;

	// An asset whose rule is a later offline content version than the one unlocked stays hidden offline.
	public static bool isHideAsset(int hideAssetRule)
	{
		// Online, nothing is hidden; offline with OfflineVersionCode 0, a rule of 1 hides the
		// asset and a rule of 0 does not.
		return !OnlineMode && hideAssetRule > OfflineVersionCode;
	}
}
