/*
 * Holds the single player profile for the game and saves it to a local file: currencies, energy,
 * rank and level, characters, supporters, inventory items, stage progress, tutorial flags, battle
 * and versus selections and achievement records. Awake keeps one main instance and passes resource
 * tables from later copies to it. Once all four resource tables are present, finishedResourceLoad
 * either loads the save or builds a new game, then relinks equipment references and advances the
 * static unique-id counters. The save path writes fields through SaveSerializer in a fixed order
 * that LoadSaveString reads back in the same order, and an HMAC-MD5 line guards the data. The
 * remaining methods add, remove and query resources, items and units, regenerate energy over time,
 * and check and record stage requirements, rewards and progress.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Runtime.Serialization;
using UnityEngine;

[AddComponentMenu("inventory/Inventory")]
public class Inventory : MonoBehaviour, ISaveSerializable
{
    /// <summary>
    /// Name of the save file. saveGame and loadGame both place it directly under
    /// Application.persistentDataPath.
    /// </summary>
    public const string saveFilename = "ThreeKingdomSOK.sav";
    /// <summary>
    /// Expected first line of the save file. loadGame rejects any file whose first line differs
    /// from it.
    /// </summary>
    const string SAVE_HEADER = "ZenvaLia-Threekingdom-Sok";
    /// <summary>
    /// Written as the second line of the save file. loadGame refuses files with a higher version
    /// but accepts lower positive ones, hashing them with the key built for their own version and
    /// passing that version to the deserializer.
    /// </summary>
    const int SAVE_VERSION = 1;
    const int MAX_INV_ITEM_DATA = 500; //500件道具
    public CharInfoRes charInfoRes;
    public SupporterInfoRes supporterInfoRes;
    public InvItemInfoRes invItemInfoRes;
    public StageInfoRes stageInfoRes;
    public SlotItemCompoundInfoRes slotItemCompoundInfoRes;

    /// <summary>
    /// When false, finishedResourceLoad skips loadGame entirely and builds a fresh new game.
    /// </summary>
    public bool initLoadGame = false;
    /// <summary>
    /// When set, the main instance is kept across scene loads with DontDestroyOnLoad.
    /// </summary>
    public bool persistentInstance = false;

    /// <summary>
    /// Stays zero until a game is loaded or created. GameDataLoaded and saveGame both treat zero as
    /// "no game data", so saving does nothing before that point.
    /// </summary>
    private int gameLocalUid = 0;
    public string playerName;
    public string playerUniqueId;
    public int kingdomNameId;
    public int fame;
    public int rank;
    public int kingLevel;
    public int exp;
    public int cash;
    public int goldcoin;
    public int battleEnergy;
    public int versusEnergy;
    public int salaryTaken;

    /// <summary>
    /// The energy timestamps mark how far regeneration has already been credited. generateEnergy
    /// moves them forward by whole units only, so partial progress toward the next unit carries
    /// over between calls.
    /// </summary>
    private DateTime lastGenBattleEnergyTime;
    private DateTime lastGenVersusEnergyTime;
    private DateTime lastResetSalaryTakenDay;
    /// <summary>
    /// Time from which the next salary may be taken. takeSalary and canTakeSalary compare against
    /// it, and generateEnergy uses it to reset the daily count.
    /// </summary>
    private DateTime takeSalaryAvailableTime;

    /// <summary>
    /// Regeneration rates in units per hour. They are used both for crediting energy and for the
    /// remaining-time calculations.
    /// </summary>
    public float BATTLE_ENERGY_PER_HOUR = 5.0f;
    public float VERSUS_ENERGY_PER_HOUR = 1.0f;
    /// <summary>
    /// Battle energy cap grows by two per king level. Example: at kingLevel 10 the cap is 48 + 20 =
    /// 68.
    /// </summary>
    public int BattleEnergyMax
    {
        get { return 48 + kingLevel * 2; }
    }   //体力
    /// <summary>
    /// Integer division adds one charge per five king levels. Level 9 gives 3 + 1 = 4, and level 10
    /// gives 3 + 2 = 5.
    /// </summary>
    public int VersusEnergyMax
    {
        get { return 3 + (kingLevel / 5) * 1; }
    }    //斗剑(神臂弓)次数
    public int SalaryTaken
    {
        get { return salaryTaken; }
    }
    public const int SALARY_TAKEN_MAX = 3;
    /// <summary>
    /// Fame required to leave each rank, indexed by the current rank. canLevelUpRank, levelUpRank
    /// and MaxFame read it, and newGameItem trims it to RANK_NAME_GROUP_ID entries.
    /// </summary>
    static public int[] fameTable = new int[] { 150, 700, 1700, 3400, 5850, 9300, 13800, 19600, 26750, 35500, 45900, 58200, 72450, 88900, 107600, 128800, 152550, 179100, 208500, 241000, 276650, 315700, 358200, 404400, 454350 };
    /// <summary>
    /// Salary cash per rank. SalaryCash falls back to the last entry when rank is beyond the table.
    /// </summary>
    static public int[] salaryTable = new int[] { 1150, 1225, 1300, 1375, 1450, 1525, 1600, 1675, 1750, 1825, 2415, 2510, 2600, 2700, 2850, 3000, 3300, 3750, 4750, 5260, 5780, 6310, 6850, 8500, 10000, 12000 };
    const int MAX_RANK = 12;
    const int MAX_CHAR_LEVEL = 35;
    const int MAX_MOD_LEVEL = 34;

    public const int ATTRIB_NAME_GROUP_ID = 0;
    public const int RANK_NAME_GROUP_ID = 13;
    
    public List<CharAttrib> charAttribArray;
    public List<SupporterAttrib> supporterAttribArray;

    public List<InvItemData> invItemDataArray;
    /// <summary>
    /// Total slot capacity shared by characters, supporters and item entries together, as counted
    /// by isInvBagSizeFull.
    /// </summary>
    public int invBagSize;

    /// <summary>
    /// Kept sorted by the StageProgress comparison so that BinarySearch works in getStageProcess,
    /// isStageCleared and updateStageProgress. New records go in at the bitwise complement of the
    /// search result, which preserves the order.
    /// </summary>
    public List<StageProgress> stageProgressArray;

    const int TUTOR_LESSON_COUNT = 20;
    /// <summary>
    /// Awake resizes this to TUTOR_LESSON_COUNT entries. TutorBitFlag reads and writes it one bit
    /// per lesson.
    /// </summary>
    public bool[] tutorFlags;
    public uint TutorBitFlag
    {
        get
        {
            // Packs flag i into bit i. The shift is masked to 31, so only the first 32 flags fit.
            // Example: flags 0 and 2 set give 5.
            uint bitFlag = 0;
            for (int i = 0; i < tutorFlags.Length; i++)
            {
                bitFlag |= (uint)((tutorFlags[i] ? 1 : 0) << (i & 31));
            }
            return bitFlag;
        }
        set
        {
            for (int i = 0; i < tutorFlags.Length; i++)
            {
                // Sets each flag from the matching bit of value. Example: 5 sets flags 0 and 2 and
                // clears all others.
                tutorFlags[i] = ((value & (1<<i)) != 0 ? true : false);
            }
        }
    }

    /// <summary>
    /// Parallel to newgameInvItemQty: in online mode, newGameItem grants entry i with quantity
    /// newgameInvItemQty[i].
    /// </summary>
    public InvItemInfo[] newgameInvItemInfo;
    public int[] newgameInvItemQty;
    /// <summary>
    /// When false, newGameItem gives the newgameEquipment set only to the first character in
    /// charAttribArray.
    /// </summary>
    public bool newgameEquipmentApplyAll;
    public InvItemInfo[] newgameEquipment;

//<<<統計数据Start 
    public int charGetCount;    //获得的武将总数
    public int maxCharLevel;    //所有武将最高等级
    public int battleWinCount;  //总关卡胜利数
    public int totalKoCount;    //总击杀数
    public int maxChainCount;   //最高连击数
    public int maxDamage;       //最高伤害
//统计数据End>>>

//Battle Input>>>
    public List<string> battleCharUniqueIds;
    public string battleSupporterUniqueId;
    public List<int> battleItemIds;

    public List<string> tutorBattleCharUniqueIds;
    public string tutorBattleSupporterUniqueId;
    public List<int> tutorBattleItemIds;

    public List<string> versusCharUniqueIds;
    public string versusSupporterUniqueId;

    public StageInfo battleStageInfo;
    public string battleEndLevelName;
    public long battleStageRecordId;
    public CharAttrib[] battleGuestCharArray;
    public string battleGuestPlayerId;
    public int battleGuestPlayerIsAlly;
//Battle Input<<<
    public int totalAchievementPoint; //战力值
    public int totalZhanLi;
    
    //兵法设置
    public int versusMySide;
    //右侧玩家名称
    public string versusRightPlayerName;
    //右侧玩家武将数据
    public CharAttrib[] versusRightChars;
    //右侧玩家武将数据
    public SupporterAttrib versusRightSupporter;
    //右侧玩家属性数据
    public SoldierAttrib[] versusRightAttribs;
    //右侧玩家属性附加
    public int[][] versusRightModifiers;
    //左侧玩家名称
    public string versusLeftPlayerName;
    //左侧玩家武将数据
    public CharAttrib[] versusLeftChars;
    //左侧玩家武将数据
    public SupporterAttrib versusLeftSupporter;
    //左侧玩家属性数据
    public SoldierAttrib[] versusLeftAttribs;
    //左侧玩家属性附加
    public int[][] versusLeftModifiers;

    //右侧玩家经验
    public int versusRightExpToAdd;
    //右侧玩家金钱
    public int versusRightCashToAdd;
    //右侧玩家奇遇
    public int versusRightFameToAdd;
    //左侧玩家经验
    public int versusLeftExpToAdd;
    //左侧玩家金钱
    public int versusLeftCashToAdd;
    //左侧玩家奇遇
    public int versusLeftFameToAdd;
    //对战录像
    public long versusPVPRecordId;
    //msg flag
    public uint serverMsgFlag;
    public enum MessageFlag
    {
        VERSUS_MESSAGE = 0, //小喇叭消息(0x01)
        UPDATE_PENDING_RESOURCE = 1,    //是否有未领取资源和奖励(0x02)
        NEW_ACHIEVEMENT = 2,    //是否有新成就(0x04)
        BACKING_MESSAGE = 3,    //遣返(0x08)
    }
    public bool MessageFlagXiaoXi
    {
        // True when bit 0 or bit 1 of serverMsgFlag is set, which are the VERSUS_MESSAGE and
        // UPDATE_PENDING_RESOURCE positions of MessageFlag.
        get { return (serverMsgFlag & 0x01u | serverMsgFlag & 0x02u) != 0u; }
    }
    public void ClearMessageFlagXiaoXi()
    {
        // Clears only those two bits and leaves every other flag bit as it was.
        serverMsgFlag = serverMsgFlag & ~0x01u;
        serverMsgFlag = serverMsgFlag & ~0x02u;
    }
    public int canGotDayLoginGiftFlag;
    public int canGotPayDayLoginGiftFlag;
    public bool canGetDayLoginGift()
    {
        // Reads only canGotPayDayLoginGiftFlag; a positive value means the gift can be claimed.
        return canGotPayDayLoginGiftFlag > 0;
    }
    public string dayLoginStartDate;
    public int gotDayLoginGiftCount;
    public int gotPayDayLoginGiftCount;
    public string payDayLoginGiftProductIdentifier;
    public int totalVersusCount;
    public int totalVersusWinCount;
    public int totalVersusWinCash;
    public int totalVersusWinFame;
    public int totalVersusByCount;
    public int totalVersusByWinCount;
    public int totalVersusByLoseCash;
    public int totalVersusByLoseFame;
    public int allyPoint;
    public int lastBackingAllyCount;
    public int lastBackingNonAllyCount;
    public int lastBackingAllyPoint;
    public List<AchievementOwnCharSupporter> achievementOwnCharSupporterArray;
    public List<AchievementQuest> achievementQuestArray;
    public DateTime lastGotDayLoginGiftDate;
    public DateTime lastGotPayDayLoginGiftDate;
    public List<int> purchasedItemmallArray;
    /// <summary>
    /// Gift state strings hold one character per gift. LevelGiftFlag treats '0' at index i of
    /// levelGiftCount as "level gift i not yet claimed", and newGameItem starts both counters as
    /// ten '0' characters.
    /// </summary>
    public string orderGiftCount;
    public string levelGiftCount;
    /// <summary>
    /// Entry i is the king level that unlocks level gift i. It is matched with character i of
    /// levelGiftCount.
    /// </summary>
    public static int[] levelGiftTable = new int[] { 10, 20, 30 };
    public string dayLogGiftList;
    public int vip;
    public int vipGiftCount;
    public DateTime vipDateTime;
    public DateTime lastGotVipGiftDate;
    public DateTime saveDataTime;
    public bool GameDataLoaded
    {
        get { return gameLocalUid != 0; }
    }

    /// <summary>
    /// Set by the first Inventory to run Awake. Later copies feed their resource tables into it and
    /// then destroy themselves.
    /// </summary>
    public static Inventory mainInstance;

    #region ISaveSerializable Members

    /// <summary>
    /// Writes every persisted field in a fixed order. LoadSaveString must read exactly the same
    /// sequence with matching types, so any added field has to go at the same position in both.
    /// Unique-id strings are stored as longs through long.Parse, with an empty id written as 0.
    /// </summary>
    void ISaveSerializable.AppendSaveString(SaveSerializer serializer)
    {
        serializer.writeInt(gameLocalUid);
        serializer.writeString(playerName);
        // playerUniqueId must be empty or a numeric string, otherwise long.Parse throws and the
        // save is not written.
        serializer.writeLong(!string.IsNullOrEmpty(playerUniqueId) ? long.Parse(playerUniqueId) : 0L);
        serializer.writeInt(kingdomNameId);
        serializer.writeInt(fame);
        serializer.writeInt(rank);
        serializer.writeInt(kingLevel);
        serializer.writeInt(exp);
        serializer.writeInt(cash);
        serializer.writeInt(goldcoin);
        serializer.writeInt(battleEnergy);
        serializer.writeInt(versusEnergy);
        serializer.writeInt(salaryTaken);
        serializer.writeDateTimeSec(lastGenBattleEnergyTime);
        serializer.writeDateTimeSec(lastGenVersusEnergyTime);
        serializer.writeDateTimeSec(lastResetSalaryTakenDay);
        serializer.writeDateTimeSec(takeSalaryAvailableTime);

        // The three unit and item lists are written before invBagSize. finishedResourceLoad relies
        // on the loaded item list to relink equipment by unique id.
        serializer.writeClassObjectArray(charAttribArray);
        serializer.writeClassObjectArray(supporterAttribArray);
        serializer.writeClassObjectArray(invItemDataArray);
        serializer.writeInt(invBagSize);
        serializer.writeClassObjectArray(stageProgressArray);
        // Tutorial progress is saved as a single packed uint rather than as the bool array.
        serializer.writeUInt(TutorBitFlag);

        serializer.writeInt(charGetCount);
        serializer.writeInt(maxCharLevel);
        serializer.writeInt(battleWinCount);
        serializer.writeInt(totalKoCount);
        serializer.writeInt(maxChainCount);
        serializer.writeInt(maxDamage);

        // Each entry of the battle and versus character id lists is converted with long.Parse, so
        // every entry has to be a numeric string.
        serializer.writeNumArray<long>(battleCharUniqueIds.ConvertAll<long>(long.Parse));
        serializer.writeLong(!string.IsNullOrEmpty(battleSupporterUniqueId) ? long.Parse(battleSupporterUniqueId) : 0L);
        serializer.writeNumArray<int>(battleItemIds);
        serializer.writeNumArray<long>(versusCharUniqueIds.ConvertAll<long>(long.Parse));
        serializer.writeLong(!string.IsNullOrEmpty(versusSupporterUniqueId) ? long.Parse(versusSupporterUniqueId) : 0L);

        serializer.writeInt(totalAchievementPoint);
        serializer.writeString(dayLoginStartDate);
        serializer.writeInt(gotDayLoginGiftCount);
        serializer.writeInt(gotPayDayLoginGiftCount);

        serializer.writeClassObjectArray<AchievementOwnCharSupporter>(achievementOwnCharSupporterArray);
        serializer.writeClassObjectArray<AchievementQuest>(achievementQuestArray);

        serializer.writeDateTimeSec(lastGotDayLoginGiftDate);
        serializer.writeDateTimeSec(lastGotPayDayLoginGiftDate);
        serializer.writeNumArray<int>(purchasedItemmallArray);

        serializer.writeString(orderGiftCount);
        serializer.writeString(levelGiftCount);
        serializer.writeString(dayLogGiftList);
        serializer.writeInt(vip);
        serializer.writeInt(vipGiftCount);
        if (vip > 0 && vipDateTime > DateTime.Now)
        {
            double secondsToAdd = (DateTime.Now - vipDateTime).TotalSeconds;
            vipDateTime.AddSeconds(secondsToAdd);
            lastGotVipGiftDate.AddSeconds(secondsToAdd);
        }
        serializer.writeDateTimeSec(vipDateTime);
        serializer.writeDateTimeSec(lastGotVipGiftDate);
        // The current time is stored as the last field. LoadSaveString reads it back into
        // saveDataTime.
        serializer.writeDateTimeSec(DateTime.Now);
    }

    /// <summary>
    /// Reads all fields into locals first and assigns them to the instance only after
    /// readClassObjectEnd succeeds. As a result, an exception during reading leaves the current
    /// state unchanged. A missing object start throws SerializationException, which loadGame
    /// catches.
    /// </summary>
    private void LoadSaveString(SaveDeserializer deserializer)
    {
        // Replaced by the stored bag size before it is assigned to invBagSize.
        int num = 100;
        if (deserializer.readClassObjectStart())
        {
            int gameLocalUid_ = deserializer.readInt();
            string playerName_ = deserializer.readString();
            // A stored 0 becomes the string "0" here. This differs from the supporter ids below,
            // where 0 is turned back into an empty string.
            string playerUniqueId_ = deserializer.readLong().ToString();
            int kingdomNameId_ = deserializer.readInt();
            int fame_ = deserializer.readInt();
            int rank_ = deserializer.readInt();
            int kingLevel_ = deserializer.readInt();
            int exp_ = deserializer.readInt();
            int cash_ = deserializer.readInt();
            int goldcoin_ = deserializer.readInt();
            int battleEnergy_ = deserializer.readInt();
            int versusEnergy_ = deserializer.readInt();
            int salaryTaken_ = deserializer.readInt();

            DateTime lastGenBattleEnergyTime_ = deserializer.readDateTimeSec();
            DateTime lastGenVersusEnergyTime_ = deserializer.readDateTimeSec();
            DateTime lastResetSalaryTakenDay_ = deserializer.readDateTimeSec();
            DateTime takeSalaryAvailableTime_ = deserializer.readDateTimeSec();

            List<CharAttrib> charAttribArray_ = deserializer.readClassObjectList<CharAttrib>(CharAttrib.LoadSaveStringA);
            List<SupporterAttrib> supporterAttribArray_ = deserializer.readClassObjectList<SupporterAttrib>(SupporterAttrib.LoadSaveStringA);
            List<InvItemData> invItemDataArray_ = deserializer.readClassObjectList<InvItemData>(InvItemData.LoadSaveStringA);
            // Bag size sits between the item list and the stage list, matching its write position
            // in AppendSaveString.
            num = deserializer.readInt();
            List<StageProgress> stageProgressArray_ = deserializer.readClassObjectList<StageProgress>(StageProgress.LoadSaveStringA);
            uint tutorBitFlag = deserializer.readUInt();

            int charGetCount_ = deserializer.readInt();
            int maxCharLevel_ = deserializer.readInt();
            int battleWinCount_ = deserializer.readInt();
            int totalKoCount_ = deserializer.readInt();
            int maxChainCount_ = deserializer.readInt();
            int maxDamage_ = deserializer.readInt();

            List<string> battleCharUniqueIds_ = deserializer.readNumList<long>().ConvertAll<string>(Convert.ToString);
            long battleSupporterUniqueIdValue = deserializer.readLong();
            // Zero was written for an empty supporter id, so it is mapped back to an empty string
            // rather than to "0".
            string battleSupporterUniqueId_ = battleSupporterUniqueIdValue != 0L ? battleSupporterUniqueIdValue.ToString() : string.Empty;
            List<int> battleItemIds_ = deserializer.readIntList();
            List<string> versusCharUniqueIds_ = deserializer.readNumList<long>().ConvertAll<string>(Convert.ToString);
            long versusSupporterUniqueIdValue = deserializer.readLong();
            string versusSupporterUniqueId_ = versusSupporterUniqueIdValue != 0L ? versusSupporterUniqueIdValue.ToString() : string.Empty;

            int totalAchievementPoint_ = deserializer.readInt();
            string dayLoginStartDate_ = deserializer.readString();
            int gotDayLoginGiftCount_ = deserializer.readInt();
            int gotPayDayLoginGiftCount_ = deserializer.readInt();
            List<AchievementOwnCharSupporter> achievementOwnCharSupporterArray_ = deserializer.readClassObjectList<AchievementOwnCharSupporter>(AchievementOwnCharSupporter.LoadSaveStringA);
            List<AchievementQuest> achievementQuestArray_ = deserializer.readClassObjectList<AchievementQuest>(AchievementQuest.LoadSaveStringA);
            DateTime lastGotDayLoginGiftDate_ = deserializer.readDateTimeSec();
            DateTime lastGotPayDayLoginGiftDate_ = deserializer.readDateTimeSec();
            List<int> purchasedItemmallArray_ = deserializer.readIntList();

            string orderGiftCount_ = deserializer.readString();
            string levelGiftCount_ = deserializer.readString();
            string dayLogGiftList_ = deserializer.readString();
            int vip_ = deserializer.readInt();
            int vipGiftCount_ = deserializer.readInt();
            DateTime vipDateTime_ = deserializer.readDateTimeSec();
            DateTime lastGotVipGiftDate_ = deserializer.readDateTimeSec();
            DateTime saveDateTime_ = deserializer.readDateTimeSec();
            deserializer.readClassObjectEnd();

            gameLocalUid = gameLocalUid_;
            playerName = playerName_;
            playerUniqueId = playerUniqueId_;
            kingdomNameId = kingdomNameId_;
            fame = fame_;
            rank = rank_;
            kingLevel = kingLevel_;
            exp = exp_;
            cash = cash_;
            goldcoin = goldcoin_;
            battleEnergy = battleEnergy_;
            versusEnergy = versusEnergy_;
            salaryTaken = salaryTaken_;
            lastGenBattleEnergyTime = lastGenBattleEnergyTime_;
            lastGenVersusEnergyTime = lastGenVersusEnergyTime_;
            lastResetSalaryTakenDay = lastResetSalaryTakenDay_;
            takeSalaryAvailableTime = takeSalaryAvailableTime_;

            charAttribArray = charAttribArray_;
            supporterAttribArray = supporterAttribArray_;
            invItemDataArray = invItemDataArray_;
            invBagSize = num;
            stageProgressArray = stageProgressArray_;
            // The TutorBitFlag setter writes into tutorFlags, which Awake has already resized to
            // TUTOR_LESSON_COUNT entries.
            TutorBitFlag = tutorBitFlag;
            charGetCount = charGetCount_;
            maxCharLevel = maxCharLevel_;
            battleWinCount = battleWinCount_;
            totalKoCount = totalKoCount_;
            maxChainCount = maxChainCount_;
            maxDamage = maxDamage_;

            battleCharUniqueIds = battleCharUniqueIds_;
            battleSupporterUniqueId = battleSupporterUniqueId_;
            battleItemIds = battleItemIds_;
            versusCharUniqueIds = versusCharUniqueIds_;
            versusSupporterUniqueId = versusSupporterUniqueId_;

            totalAchievementPoint = totalAchievementPoint_;
            dayLoginStartDate = dayLoginStartDate_;
            gotDayLoginGiftCount = gotDayLoginGiftCount_;
            gotPayDayLoginGiftCount = gotPayDayLoginGiftCount_;
            achievementOwnCharSupporterArray = achievementOwnCharSupporterArray_;
            achievementQuestArray = achievementQuestArray_;
            lastGotDayLoginGiftDate = lastGotDayLoginGiftDate_;
            lastGotPayDayLoginGiftDate = lastGotPayDayLoginGiftDate_;
            purchasedItemmallArray = purchasedItemmallArray_;

            orderGiftCount = orderGiftCount_;
            levelGiftCount = levelGiftCount_;
            dayLogGiftList = dayLogGiftList_;
            vip = vip_;
            vipGiftCount = vipGiftCount_;
            vipDateTime = vipDateTime_;
            lastGotVipGiftDate = lastGotVipGiftDate_;
            saveDataTime = saveDateTime_;
        }
        else
        {
            throw new SerializationException("Inventory cannot null");
        }
    }
	#endregion

    /// <summary>
    /// Keeps a single main instance. A later copy hands over any resource table the main instance
    /// lacks, runs finishedResourceLoad if that completes the set, and then destroys its own game
    /// object.
    /// </summary>
    void Awake()
    {
        if (mainInstance != null)
        {
            // Only one inventory can exist.
            bool resLoadFinishTest = false;
            if (mainInstance.charInfoRes == null && charInfoRes != null)
            {
                mainInstance.charInfoRes = charInfoRes;
                resLoadFinishTest = true;
            }
            if (mainInstance.supporterInfoRes == null && supporterInfoRes != null)
            {
                mainInstance.supporterInfoRes = supporterInfoRes;
                resLoadFinishTest = true;
            }
            if (mainInstance.invItemInfoRes == null && invItemInfoRes != null)
            {
                mainInstance.invItemInfoRes = invItemInfoRes;
                resLoadFinishTest = true;
            }
            if (mainInstance.stageInfoRes == null && stageInfoRes != null)
            {
                mainInstance.stageInfoRes = stageInfoRes;
                resLoadFinishTest = true;
            }
            // finishedResourceLoad runs here only when this copy supplied a table and all four
            // tables are now present. This way the game starts once, when the last table arrives.
            if (resLoadFinishTest && testResourceLoadFinished())
            {
                mainInstance.finishedResourceLoad();
            }
            Destroy(gameObject);
        }
        else
        {
            mainInstance = this;
            // Makes tutorFlags exactly TUTOR_LESSON_COUNT long, padding with false or truncating,
            // before TutorBitFlag is read or written.
            Array.Resize(ref tutorFlags, TUTOR_LESSON_COUNT);
            if (testResourceLoadFinished())
            {
                mainInstance.finishedResourceLoad();
            }
            // Only the main instance is kept across scenes. Copies are destroyed above, regardless
            // of their own persistentInstance value.
            if (persistentInstance)
            {
                DontDestroyOnLoad(gameObject);
            }
        }
    }

    /// <summary>
    /// Checks the main instance's tables, not this object's. slotItemCompoundInfoRes is not part of
    /// the test.
    /// </summary>
    bool testResourceLoadFinished()
    {
        if (mainInstance != null
            && mainInstance.charInfoRes != null
            && mainInstance.supporterInfoRes != null
            && mainInstance.invItemInfoRes != null
            && mainInstance.stageInfoRes != null)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Builds a new game when initLoadGame is false, or when running offline and loadGame fails.
    /// Online with initLoadGame set, nothing is loaded or created here. Afterwards it raises the
    /// static next-id counters above every id in the lists, and replaces each equipped item with
    /// the inventory entry of the same unique id, so equipment and inventory refer to the same
    /// objects.
    /// </summary>
    void finishedResourceLoad()
    {
        if (!initLoadGame ||
           (!GameConfig.OnlineMode && !loadGame()))
        {
            newGameItem();
        }
        long uniqueId;
        foreach (CharAttrib charAttrib in charAttribArray)
        {
            // Character ids must be numeric strings. Example: ids 5 and 12 leave
            // CharAttrib.nextUniqueId at 13 or higher, so the next new character cannot reuse an
            // id.
            uniqueId = long.Parse(charAttrib.charUniqueId);
            if (uniqueId >= CharAttrib.nextUniqueId)
            {
                CharAttrib.nextUniqueId = uniqueId + 1;
            }
            for (int j = 0; j < (int)EquipmentIndexEnum.EQUIPMENT_COUNT; j++)
            {
                InvItemData equipmentItem = charAttrib.equipment[j];
                if (equipmentItem != null)
                {
                    // getItemData returns null when the id is not in invItemDataArray, which
                    // leaves that equipment slot empty.
                    charAttrib.equipment[j] = getItemData(equipmentItem.itemUniqueId);
                }
            }
        }
        foreach (SupporterAttrib supporterAttrib in supporterAttribArray)
        {
            uniqueId = long.Parse(supporterAttrib.charUniqueId);
            if (uniqueId >= SupporterAttrib.nextUniqueId)
            {
                SupporterAttrib.nextUniqueId = uniqueId + 1;
            }
            for (int j = 0; j < (int)SupporterEquipmentIndexEnum.EQUIPMENT_COUNT; j++)
            {
                InvItemData equipmentItem = supporterAttrib.equipment[j];
                if (equipmentItem != null)
                {
                    supporterAttrib.equipment[j] = getItemData(equipmentItem.itemUniqueId);
                }
            }
        }
        foreach (InvItemData invItemData in invItemDataArray)
        {
            // Raises InvItemData.nextUniqueId past the largest stored item id, for the same reason
            // as the character counter above.
            uniqueId = long.Parse(invItemData.itemUniqueId);
            if (uniqueId >= InvItemData.nextUniqueId)
            {
                InvItemData.nextUniqueId = uniqueId + 1;
            }
        }
    }

    /// <summary>
    /// Sets up a fresh profile on top of whatever the inspector supplied. It trims shared static
    /// tables, creates a nonzero local id, starts all timers and gift dates, then grants the
    /// starting items and equips the starting equipment.
    /// </summary>
    void newGameItem()
    {
        // Trims the rank tables to RANK_NAME_GROUP_ID entries, the experience table to
        // MAX_CHAR_LEVEL + 1 and the item mod table to MAX_CHAR_LEVEL. gainExp and canLevelUpRank
        // use these lengths as their upper limits.
        Array.Resize(ref fameTable, Inventory.RANK_NAME_GROUP_ID);
        Array.Resize(ref salaryTable, Inventory.RANK_NAME_GROUP_ID);
        Array.Resize(ref CharAttrib.expTable, MAX_CHAR_LEVEL + 1);
        Array.Resize(ref InvItemInfo.modExpTable, MAX_CHAR_LEVEL);
        // Hash of a fixed prefix plus the current tick count in hex. Non-positive results are
        // mapped to positive ones: 0 becomes 1 and -10 becomes 1 + 5 = 6. This keeps gameLocalUid
        // nonzero, so GameDataLoaded becomes true.
        gameLocalUid = ("P7u;" + DateTime.Now.Ticks.ToString("x")).GetHashCode();
        if (gameLocalUid <= 0)
        {
            gameLocalUid = 1 - (gameLocalUid / 2);
        }
        // In the editor, ids of 10,000,000 or more are divided by 1000, giving shorter values.
        if (Application.isEditor && gameLocalUid >= 10000000)
        {
            gameLocalUid /= 1000;
        }
        // All regeneration and salary timers start now, so no energy is credited for time before
        // the game existed.
        takeSalaryAvailableTime = lastGenVersusEnergyTime = lastGenBattleEnergyTime = DateTime.Now;
        lastResetSalaryTakenDay = DateTime.Today;
        dayLoginStartDate = DateTime.Today.ToShortDateString();
        // Both day-login gift dates are set one day before today, so today's gift counts as
        // unclaimed.
        lastGotDayLoginGiftDate = DateTime.Today.AddDays(-1);
        lastGotPayDayLoginGiftDate = DateTime.Today.AddDays(-1);

        // Ten '0' characters, one per gift index; LevelGiftFlag reads the first
        // levelGiftTable.Length of them.
        orderGiftCount = "0000000000";
        levelGiftCount = "0000000000";
        dayLogGiftList = string.Empty;

        vip = 0;
        vipGiftCount = 0;
        vipDateTime = DateTime.Now;
        lastGotVipGiftDate = DateTime.Today.AddDays(-1);
        saveDataTime = DateTime.Now;

        // Offline debug builds start with 1000 cash and 1000 gold coins.
        if (!GameConfig.OnlineMode && GameConfig.DebugMode)
        {
            cash = 1000;
            goldcoin = 1000;
        }


        if (GameConfig.OnlineMode)
        {
            for (int i = 0; i < newgameInvItemInfo.Length; i++)
            {
                // Online, each starting item is granted with allowFewer set, so the grant does not
                // depend on free bag space.
                addInvItemQty(newgameInvItemInfo[i], newgameInvItemQty[i], 0, true);
            }
        }
        else
        {
            // Offline, a starting list of exactly two characters is cut down to the first one.
            if (charAttribArray.Count == 2)
                charAttribArray.RemoveAt(1);
        }
        if (OfflineManager.Instance != null)
        {
            // Records each starting character's quality and identity in the achievement trackers,
            // as addCharAttrib does for characters gained later.
            foreach (CharAttrib charAttrib in charAttribArray)
            {
                OfflineManager.Instance.updateAchievementQuest("QUALITY_CHAR_GE", charAttrib.quality, 1);
                OfflineManager.Instance.updateAchievementOwnCharSupporter("CHAR", charAttrib.charInfo.charInfoId, 1);
            }
        }
        foreach (CharAttrib charAttrib in charAttribArray)
        {
            foreach (InvItemInfo itemInfo in newgameEquipment)
            {
                // Each newgameEquipment entry is created with quantity 1, added as its own
                // inventory slot, and passed to equipItem with -1 as the slot argument. The return
                // value and the replaced item are not used.
                InvItemData data = InvItemData.createItemData(itemInfo, 1);
                addInvItemNewSlot(data);
                InvItemData replacedItemData;
                if (charAttrib.equipItem(data, -1, out replacedItemData) >= 0)
                {
                }
            }
            // Without newgameEquipmentApplyAll, the loop stops after the first character.
            if (!newgameEquipmentApplyAll)
                break;
        }

    }

    /// <summary>
    /// Does nothing when no game exists. Otherwise it serializes this object, computes HMAC-MD5
    /// over the UTF-8 bytes of the text with the key for SAVE_VERSION, and writes four lines:
    /// header, version, data and Base64 hash. Write failures are logged, not thrown.
    /// </summary>
    public void saveGame()
    {        
        if (gameLocalUid == 0)
        {
            Debug.Log("saveGame skipped");
            return;
        }
        string filepath = Application.persistentDataPath + "/" + saveFilename;

        // The same encoding is used in loadGame, so the bytes hashed there match the bytes hashed
        // here.
        Encoding encoder = new UTF8Encoding(false);
        SaveSerializer serializer = new SaveSerializer();
        serializer.writeClassObject(this);
        string savedata = serializer.ToString();

        byte[] hmackey = generateHmackey(SAVE_VERSION);
        HMACMD5 hmac = new HMACMD5(hmackey);
        byte[] hash = hmac.ComputeHash(encoder.GetBytes(savedata));

        string[] savedatas = new string[] { SAVE_HEADER, SAVE_VERSION.ToString(), savedata, Convert.ToBase64String(hash) };
        try
        {
            File.WriteAllLines(filepath, savedatas, encoder);
            Debug.Log("saveGame to " + filepath + " success");
        }
        catch (IOException e)
        {
            Debug.Log("saveGame fail " + e.ToString());
        }
        catch (SystemException e)
        {
            Debug.Log("saveGame fail " + e.ToString());
        }

    }

    /// <summary>
    /// Returns false at the first failing check: wrong header, bad or non-positive version, version
    /// newer than SAVE_VERSION, missing data or hash line, or hash mismatch. Any exception from
    /// reading or deserializing is logged and also returns false. On success it credits energy
    /// accrued since the last save.
    /// </summary>
    bool loadGame()
    {
        string filepath = Application.persistentDataPath + "/" + saveFilename;
        Debug.Log("loadGame from " + filepath);

        try
        {
            Encoding encoder = new UTF8Encoding(false);
            string[] savedatas = File.ReadAllLines(filepath, encoder);
            if (savedatas.Length < 1 || !savedatas[0].Equals(SAVE_HEADER))
            {
                Debug.Log("loadGame fail, inappropriate game header");
                return false;
            }
            int saveVersion;
            // The version line must parse as a positive integer. For example, "0" and "abc" are
            // both rejected.
            if (savedatas.Length < 2 || !int.TryParse(savedatas[1], out saveVersion) || saveVersion <= 0)
            {
                Debug.Log("loadGame fail, unrecognized save version");
                return false;
            }
            // Newer saves are refused. Older positive versions pass through and are hashed with
            // the key built for their own version.
            if (saveVersion > SAVE_VERSION)
            {
                Debug.Log("loadGame fail, incorrect save game version");
                return false;
            }
            if (savedatas.Length < 3)
            {
                Debug.Log("loadGame fail, missing data");
                return false;
            }
            string savedata = savedatas[2];
            if (savedatas.Length < 4)
            {
                Debug.Log("loadGame fail, missing hash");
                return false;
            }
            string hash = savedatas[3];

            byte[] hmackey = generateHmackey(saveVersion);
            HMACMD5 hmac = new HMACMD5(hmackey);
            byte[] computeHash = hmac.ComputeHash(encoder.GetBytes(savedata));
            // Compares the Base64 strings, so any change to the data line or the hash line rejects
            // the whole file.
            if (!Convert.ToBase64String(computeHash).Equals(hash))
            {
                Debug.Log("loadGame fail, hash incorrect");
                return false;
            }

            SaveDeserializer deserializer = new SaveDeserializer(savedata);
            // The deserializer receives the version read from the file, not SAVE_VERSION.
            deserializer.saveVersion = saveVersion;
            LoadSaveString(deserializer);

            Debug.Log("load game finish");
            // Credits energy for the time since the saved timestamps and resets the salary count
            // if its lockout has ended.
            generateEnergy();
            return true;
        }
        catch (IOException e)
        {
            Debug.Log("loadGame fail " + e.ToString());
        }
        catch (ApplicationException e)
        {
            Debug.Log("loadGame fail " + e.ToString());
        }
        catch (SerializationException e)
        {
            Debug.Log("loadGame fail " + e.ToString());
        }
        catch (Exception e)
        {
            Debug.Log("loadGame fail " + e.ToString());
        }
        return false;
    }

    /// <summary>
    /// Builds a 64-byte key from fixed seed bytes. Bytes 1 to 6 are XORed with 100. Each byte from
    /// index 8 on is the byte eight places earlier plus 54, wrapping at 256, then XORed with the
    /// byte seven places earlier and with 26. Finally the low bit of the first and last byte is
    /// set.
    /// </summary>
    static byte[] generateHmackey(int saveVersion)
    {
        byte[] key = new byte[64];
        key[0] = 0x00; // placeholder
        key[1] = 0x00; // placeholder
        key[2] = 0x00; // placeholder
        key[3] = 0x00; // placeholder
        key[4] = 0x00; // placeholder
        key[5] = 0x00; // placeholder
        key[6] = 0x00; // placeholder
        key[7] = 0x00; // placeholder
        for (int i = 1; i < 7; i++)
        {
            key[i] = (byte)(key[i] ^ 100);
        }
        for (int i = 8; i < 64; i++)
        {
            key[i] = (byte)(key[i - 8] + 54);
            key[i] = (byte)(key[i] ^ key[i - 7] ^ 26);
        }
        key[0] |= 1;
        key[63] |= 1;
        return key;
    }

    /// <summary>
    /// Sets the battle regeneration timestamp relative to now. A negative value places it in the
    /// past, so the next generateEnergy credits that elapsed time.
    /// </summary>
    public void syncLastGenBattleEnergyTime(long seconds)
    {
        lastGenBattleEnergyTime = DateTime.Now.AddSeconds(seconds);
    }

    public void syncLastGenVersusEnergyTime(long seconds)
    {
        lastGenVersusEnergyTime = DateTime.Now.AddSeconds(seconds);
    }

    /// <summary>
    /// Time until battle energy is full: missing units divided by the rate, minus hours already
    /// accrued since the last credit. Example: cap 68, energy 58, rate 5 and 0.5 hours since the
    /// last credit give 10 / 5 - 0.5 = 1.5 hours. Returns zero when full or when the result is not
    /// positive.
    /// </summary>
    public TimeSpan fullBattleEnergyTime()
    {
        int battleEnergyMax = this.BattleEnergyMax;
        if (this.battleEnergy < battleEnergyMax)
        {
            DateTime now = DateTime.Now;
            double totalHours = (double)(battleEnergyMax - this.battleEnergy) * 1f / (double)BATTLE_ENERGY_PER_HOUR -
                (now - this.lastGenBattleEnergyTime).TotalHours;
            if (totalHours > 0)
            {
                return TimeSpan.FromHours(totalHours);
            }
        }
        return new TimeSpan(0);
    }

    /// <summary>
    /// Same calculation for versus energy. Example: cap 4, energy 1, rate 1 and 0.25 hours since
    /// the last credit give 2.75 hours.
    /// </summary>
    public TimeSpan fullVersusEnergyTime()
    {
        int versusEnergyMax = this.VersusEnergyMax;
        if (versusEnergy < versusEnergyMax)
        {
            DateTime now = DateTime.Now;
            double totalHours = (double)(versusEnergyMax - versusEnergy) * 1f / (double)VERSUS_ENERGY_PER_HOUR -
                (now - this.lastGenVersusEnergyTime).TotalHours;
            if (totalHours > 0)
            {
                return TimeSpan.FromHours(totalHours);
            }
        }
        return new TimeSpan(0);
    }

    /// <summary>
    /// Time until the next single unit of battle energy: 1 / rate hours minus the time since the
    /// last credit. At 5 per hour that is 12 minutes after lastGenBattleEnergyTime, or zero when
    /// energy is already at the cap.
    /// </summary>
    public TimeSpan nextAvailableGenBattleEnergyTime()
    {
        int battleEnergyMax = this.BattleEnergyMax;
        if (battleEnergy < battleEnergyMax)
        {
            DateTime now = DateTime.Now;
            double totalHours = 1.0 / BATTLE_ENERGY_PER_HOUR -
                (now - lastGenBattleEnergyTime).TotalHours;
            if (totalHours > 0)
            {
                return TimeSpan.FromHours(totalHours);
            }
        }
        return new TimeSpan(0);
    }

    public TimeSpan nextAvailableGenVersusEnergyTime()
    {
        int versusEnergyMax = this.VersusEnergyMax;
        if (versusEnergy < versusEnergyMax)
        {
            DateTime now = DateTime.Now;
            double totalHours = 1.0 / VERSUS_ENERGY_PER_HOUR -
                (now - lastGenVersusEnergyTime).TotalHours;
            if (totalHours > 0)
            {
                return TimeSpan.FromHours(totalHours);
            }
        }
        return new TimeSpan(0);
    }

    /// <summary>
    /// Credits whole units earned since each timestamp; elapsed units are clamped to 0..10000
    /// before flooring. Below the cap, the timestamp moves forward by exactly the credited units'
    /// time, keeping the fractional remainder. Reaching the cap sets the timestamp to now and
    /// discards the surplus. Example: 0.5 hours at 5 per hour floors 2.5 to 2 units and advances
    /// the timestamp by 0.4 hours.
    /// </summary>
    public bool generateEnergy()
    {
        bool generated = false;
        DateTime now = DateTime.Now;

        // gen battle energy
        int amount = Mathf.FloorToInt(Mathf.Clamp((float)((now - lastGenBattleEnergyTime).TotalHours * BATTLE_ENERGY_PER_HOUR), 0f, 10000f));
        int battleEnergyMax = this.BattleEnergyMax;
        if (amount >= 1)
        {
            if (this.battleEnergy + amount >= battleEnergyMax)
            {
                // Energy already above the cap, from rewards or direct changes, is left as it is
                // rather than lowered.
                if (this.battleEnergy < battleEnergyMax)
                    this.battleEnergy = battleEnergyMax;
                this.lastGenBattleEnergyTime = now;
            }
            else
            {
                this.battleEnergy += amount;
                // Advancing by amount / rate hours, not to now, keeps the unused part of the
                // elapsed time for the next call.
                this.lastGenBattleEnergyTime = this.lastGenBattleEnergyTime.AddHours((double)amount / (double)this.BATTLE_ENERGY_PER_HOUR);
            }
            generated = true;
        }

        // gen versus energy
        amount = Mathf.FloorToInt(Mathf.Clamp((float)((now - lastGenVersusEnergyTime).TotalHours * VERSUS_ENERGY_PER_HOUR), 0f, 10000f));
        battleEnergyMax = this.VersusEnergyMax;
        if (amount >= 1)
        {
            if (versusEnergy + amount >= this.VersusEnergyMax)
            {
                if (this.versusEnergy < battleEnergyMax)
                    this.versusEnergy = battleEnergyMax;
                this.lastGenVersusEnergyTime = now;
            }
            else
            {
                this.versusEnergy += amount;
                this.lastGenVersusEnergyTime = this.lastGenVersusEnergyTime.AddHours((double)amount / (double)this.VERSUS_ENERGY_PER_HOUR);
            }
            generated = true;
        }

        // Clears the daily salary count once the next-day lockout set by takeSalary has passed.
        if (salaryTaken >= 3 && DateTime.Now >= takeSalaryAvailableTime)
            salaryTaken = 0;
        return generated;
    }

    /// <summary>
    /// ITEM shares the value 0 with NONE, which reward records use to mean "not a plain resource";
    /// the named resources are numbered from 1 to 6.
    /// </summary>
    public enum QuantityResourceEnum
    {
        NONE = 0,
        ITEM = NONE,
        CASH = 1,
        GOLDCOIN,
        FAME,
        BATTLE_ENERGY,
        VERSUS_ENERGY,
        EXP
    }
    public enum TutorLesson
    {
        PROLOGUE,
        BASIC_CONTROL,
        CHAR_SKILL,
        START_BATTLE,
        TEAM_MEMBER_1,
        TEAM_MEMBER_2,
        EQUIP_WEAPON,
        EQUIP_ARMOR,
        TEAM_SUPPORTER,
        SUPPORTER_SKILL,
        EQUIP_SUPPORTER,
        EQUIP_WEAPON_SP,
        USE_BATTLE_ITEM,
        GUI_MAIN,
        GUI_KING,
        GUI_BU_ZHENG,
        GUI_BUY_ITEMMALL,
        GUI_UP_LEVEL,
        GUI_UP_QUALITY,
        GUI_TAO_FA,
        COUNT,
    }
    /// <summary>
    /// True when some level gift is unclaimed, meaning '0' at its index in levelGiftCount, and
    /// kingLevel has reached its level in levelGiftTable. levelGiftCount needs at least
    /// levelGiftTable.Length characters.
    /// </summary>
    public bool LevelGiftFlag()
    {
        for (int i = 0; i < levelGiftTable.Length; i++)
        {
            if (levelGiftCount[i] == '0' && kingLevel >= levelGiftTable[i])
                return true;
        }
        return false;
    }

    /// <summary>
    /// NONE and ITEM fall to the default branch and report 0.
    /// </summary>
    public int getQuantityResource(QuantityResourceEnum quantityResourceType)
    {
        switch (quantityResourceType)
        {
            case QuantityResourceEnum.CASH:
                return cash;
            case QuantityResourceEnum.GOLDCOIN:
                return goldcoin;
            case QuantityResourceEnum.FAME:
                return fame;
            case QuantityResourceEnum.BATTLE_ENERGY:
                return battleEnergy;
            case QuantityResourceEnum.VERSUS_ENERGY:
                return versusEnergy;
            case QuantityResourceEnum.EXP:
                return exp;
            default:
                return 0;
        }
    }
    /// <summary>
    /// Fame is capped at MaxFame and energies at their current caps. Experience goes through
    /// gainExp so king levels advance. Cash and gold coins have no cap. A negative changeValue is
    /// applied as given.
    /// </summary>
    public void addQuantityResource(QuantityResourceEnum quantityResourceType, int changeValue)
    {
        switch (quantityResourceType)
        {
            case QuantityResourceEnum.CASH:
                cash += changeValue;
                break;
            case QuantityResourceEnum.GOLDCOIN:
                goldcoin += changeValue;
                break;
            case QuantityResourceEnum.FAME:
                fame += changeValue;
                if (fame > MaxFame)
                    fame = MaxFame;
                break;
            case QuantityResourceEnum.BATTLE_ENERGY:
                battleEnergy += changeValue;
                if (battleEnergy > this.BattleEnergyMax)
                    battleEnergy = this.BattleEnergyMax;
                break;
            case QuantityResourceEnum.VERSUS_ENERGY:
                versusEnergy += changeValue;
                if (versusEnergy > VersusEnergyMax)
                    versusEnergy = VersusEnergyMax;
                break;
            case QuantityResourceEnum.EXP:
                gainExp(changeValue);
                break;
        }
    }
    /// <summary>
    /// Cash, gold coins and energies are clamped at zero. FAME and EXP requests are ignored.
    /// </summary>
    public void removeQuantityResource(QuantityResourceEnum quantityResourceType, int changeValue)
    {
        switch (quantityResourceType)
        {
            case QuantityResourceEnum.CASH:
                cash -= changeValue;
                if (cash < 0)
                    cash = 0;
                break;
            case QuantityResourceEnum.GOLDCOIN:
                goldcoin -= changeValue;
                if (goldcoin < 0)
                    goldcoin = 0;
                break;
            case QuantityResourceEnum.FAME:
                break;
            case QuantityResourceEnum.BATTLE_ENERGY:
                battleEnergy -= changeValue;
                if (battleEnergy < 0)
                    battleEnergy = 0;
                break;
            case QuantityResourceEnum.VERSUS_ENERGY:
                versusEnergy -= changeValue;
                if (versusEnergy < 0)
                    versusEnergy = 0;
                break;
            case QuantityResourceEnum.EXP:
                break;
        }
    }

    /// <summary>
    /// Returns null for rank 0 or below. Otherwise it returns two modifiers: physical attack of 10
    /// plus 15 per rank above 1, and physical defence of 10 per rank above 1. Example: rank 3 gives
    /// attack 40 and defence 20.
    /// </summary>
    static public UnitAttribModifierInfo[] kingAttribModifierAtRank(int kingRank)
    {
        if (kingRank <= 0)
            return null;
        UnitAttribModifierInfo[] kingModifiers = new UnitAttribModifierInfo[2];
        kingModifiers[0] = new UnitAttribModifierInfo();
        kingModifiers[0].modifierType = UnitAttribModifierEnum.PHY_ATK_ADD;
        kingModifiers[0].modifierValue = 10 + (kingRank - 1) * 15;
        kingModifiers[1] = new UnitAttribModifierInfo();
        kingModifiers[1].modifierType = UnitAttribModifierEnum.PHY_DEF_ADD;
        kingModifiers[1].modifierValue = (kingRank - 1) * 10;
        return kingModifiers;
    }

    public void syncSalaryAvailableTime(long second)
    {
        // A negative value makes the salary available immediately.
        takeSalaryAvailableTime = DateTime.Now.AddSeconds(second);
    }

    /// <summary>
    /// Remaining wait before the next salary, or zero when it is already available.
    /// </summary>
    public TimeSpan nextSalaryAvailabelTime()
    {
        if (takeSalaryAvailableTime >= DateTime.Now)
            return takeSalaryAvailableTime - DateTime.Now;
        return new TimeSpan(0);
    }

    /// <summary>
    /// Returns 1 when the wait has passed, -1 while waiting with takes still left today, and -2
    /// while waiting after the daily limit has been reached.
    /// </summary>
    public int canTakeSalary()
    {
        if (DateTime.Now < takeSalaryAvailableTime)
        {
            if (salaryTaken < SALARY_TAKEN_MAX)
                return -1;
            else
                return -2;
        }
        return 1;
    }

    /// <summary>
    /// Every take below the limit sets a wait of (2n - 1) * 5 minutes, where n is the new count: 5
    /// minutes after the first take, 15 after the second. The take that reaches SALARY_TAKEN_MAX
    /// locks until the start of the next day, after which generateEnergy resets the count. Cash
    /// grows by SalaryCash for the current rank.
    /// </summary>
    public bool takeSalary()
    {
        if (DateTime.Now < takeSalaryAvailableTime)
        {
            return false; // Not available to take salary.
        }

        if (salaryTaken + 1 < SALARY_TAKEN_MAX)
        {
            ++salaryTaken;
            takeSalaryAvailableTime = DateTime.Now.AddMinutes(((2 * salaryTaken) - 1) * 5);
        }
        else
        {
            ++salaryTaken;
            takeSalaryAvailableTime = DateTime.Today.AddDays(1.0);
        }
        cash += SalaryCash;
        return true;
    }

    /// <summary>
    /// Assigns the next item unique id when the entry has none, marks it new, and appends it. It
    /// does not check bag space; callers do that.
    /// </summary>
    private bool addInvItemNewSlot(InvItemData newInvItemData, bool newFlag = true)
    {
        if (string.IsNullOrEmpty(newInvItemData.itemUniqueId))
        {
            newInvItemData.itemUniqueId = (InvItemData.nextUniqueId++).ToString();
        }
        newInvItemData.newFlag = newFlag;
        invItemDataArray.Add(newInvItemData);
        return true;
    }

    /// <summary>
    /// Non-stackable items take a new slot when space allows or allowFewer is set. Stackable
    /// quantity is merged into the first existing entry with the same itemInfo, since the loop
    /// returns on its first match. Only when there is none does a new slot open, subject to the
    /// same space rule.
    /// </summary>
    public bool addInvItem(InvItemData newInvItemData, bool allowFewer)
    {
        // Only qty item can stack.
        if (!newInvItemData.isQtyItem)
        {
            if (allowFewer || !isInvBagSizeFull())
            {
                return addInvItemNewSlot(newInvItemData);
            }
            return false;
        }
        int qty = newInvItemData.qty;
        IEnumerator<InvItemData> ie = findItemData(newInvItemData.itemInfo).GetEnumerator();
        while (ie.MoveNext())
        {
            InvItemData foundItemData = ie.Current;
            foundItemData.qty += qty;
            return true;
        }
        if (qty > 0 && (allowFewer || !isInvBagSizeFull()))
        {
            qty = 0;
            return addInvItemNewSlot(newInvItemData);
        }
        return false;
    }

    /// <summary>
    /// Returns the number of units added. Single items are created one per slot and stop when the
    /// bag fills, unless allowFewer is set. Stackable quantity goes into existing entries with the
    /// same itemInfo, or into one new slot if there are none.
    /// </summary>
    public int addInvItemQty(InvItemInfo itemInfo, int itemQty, int itemQuality, bool allowFewer)
    {
        if (itemQty <= 0)
        {
            return 0;
        }

        // Is Single Item
        if (!InvItemInfo.isQtyItem(itemInfo.itemClass))
        {
            if (!allowFewer && isInvBagSizeFull())
            {
                return 0;
            }
            int addedItemQty = 0;
            for (int i = 0; i < itemQty && (allowFewer || !isInvBagSizeFull()); ++i)
            {
                InvItemData newInvItemData = InvItemData.createItemData(itemInfo, 1, itemQuality);
                addInvItemNewSlot(newInvItemData);
                addedItemQty += 1;
            }
            return addedItemQty;
        }
        // Is Qty Item. New item create if bag is not full.
        int remainingQty = itemQty;
        IEnumerator<InvItemData> ie = findItemData(itemInfo).GetEnumerator();
        while (ie.MoveNext())
        {
            InvItemData foundItemData = ie.Current;
            // The remaining quantity drops to zero after the first match, so only the first
            // matching entry grows and later matches get 0.
            foundItemData.qty += remainingQty;
            remainingQty = 0;
        }
        if (remainingQty > 0 && (allowFewer || !isInvBagSizeFull()))
        {
            // itemQty equals the remaining quantity here, because this is reached only when no
            // existing entry matched.
            InvItemData newInvItemData = InvItemData.createItemData(itemInfo, itemQty, itemQuality);
            addInvItemNewSlot(newInvItemData);
            remainingQty = 0;
        }
        return itemQty - remainingQty;
    }

    public bool isItemExist(int itemId)
    {
        foreach (InvItemData foundItemData in invItemDataArray)
        {
            if (foundItemData.itemInfo.itemId == itemId)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Sums the quantity of every entry with this item id, so split stacks of the same item are
    /// added together.
    /// </summary>
    public int getItemQtyX(int itemId)
    {
        int qty = 0;
        foreach (InvItemData foundItemData in invItemDataArray)
        {
            if (foundItemData.itemInfo.itemId == itemId)
            {
                qty += foundItemData.qty;
            }
        }
        return qty;
    }
    /// <summary>
    /// Lazy filter over invItemDataArray. The list must not be changed while a caller is still
    /// enumerating the result.
    /// </summary>
    public IEnumerable<InvItemData> findItemData(int itemId)
    {
        foreach (InvItemData itemData in invItemDataArray)
        {
            if (itemData.itemInfo.itemId == itemId)
                yield return itemData;
        }
    }
    public IEnumerable<InvItemData> findItemData(InvItemInfo itemInfo)
    {
        foreach (InvItemData itemData in invItemDataArray)
        {
            if (itemData.itemInfo == itemInfo)
                yield return itemData;
        }
    }

    /// <summary>
    /// Linear search by unique id. An empty or null id returns null without scanning.
    /// </summary>
    public InvItemData getItemData(string itemUniqueId)
    {
        if (string.IsNullOrEmpty(itemUniqueId))
        {
            return null;
        }
        foreach (InvItemData itemData in invItemDataArray)
        {
            if (itemData.itemUniqueId == itemUniqueId)
                return itemData;
        }
        return null;
    }

    /// <summary>
    /// Destroys the item only when it was actually in the list, and returns false otherwise.
    /// </summary>
    public bool removeInvItemSlot(InvItemData invItemData)
    {
        if (!invItemDataArray.Remove(invItemData))
        {
            return false;
        }
        Destroy(invItemData);
        return true;
    }

    /// <summary>
    /// Applies only to stackable entries. Without allowFewer the full quantity must be present,
    /// otherwise nothing is removed; with it, up to the available amount is taken. An entry that
    /// reaches zero is dropped and destroyed. Example: qty 3 and a request of 5 with allowFewer
    /// remove 3.
    /// </summary>
    public int removeInvItemQtyAtSlot(InvItemData itemData, int itemQty, bool allowFewer)
    {
        if (itemQty <= 0)
        {
            return 0;
        }
        if (!itemData.isQtyItem)
        {
            return 0;
        }
        if (!allowFewer && itemData.qty < itemQty)
        {
            return 0;
        }
        int removedQty = Mathf.Min(itemQty, itemData.qty);
        itemData.qty -= removedQty;
        if (itemData.qty <= 0)
        {
            invItemDataArray.Remove(itemData);
            Destroy(itemData);
        }
        return removedQty;
    }

    /// <summary>
    /// Without allowFewer, a first pass adds up matching quantities from the end of the list
    /// without changing anything, and returns 0 if they are short. The second pass then takes units
    /// from the last matching entry backwards, removing and destroying emptied entries. Going
    /// backwards keeps RemoveAt from shifting indices not yet visited.
    /// </summary>
    public int removeInvItemQty(InvItemInfo itemInfo, int itemQty, bool allowFewer)
    {
        if (itemQty <= 0)
        {
            return 0;
        }
        if (!InvItemInfo.isQtyItem(itemInfo.itemClass))
        {
            return 0;
        }

        int remainingQty;
        if (!allowFewer)
        {
            remainingQty = itemQty;
            for (int invItemDataIdx = invItemDataArray.Count - 1; invItemDataIdx >= 0; --invItemDataIdx)
            {
                InvItemData invItemData = invItemDataArray[invItemDataIdx];
                if (invItemData.itemInfo != itemInfo)
                {
                    continue;
                }
                int qty = Mathf.Min(remainingQty, invItemData.qty);
                remainingQty -= qty;
                if (remainingQty <= 0)
                {
                    break;
                }
            }
            if (remainingQty > 0)
            {
                // The quantity is not enougth, nothing is removed.
                return 0;
            }
        }
        remainingQty = itemQty;
        for (int invItemDataIdx = invItemDataArray.Count - 1; invItemDataIdx >= 0; --invItemDataIdx)
        {
            InvItemData invItemData = invItemDataArray[invItemDataIdx];
            if (invItemData.itemInfo != itemInfo)
            {
                continue;
            }
            int qty = Mathf.Min(remainingQty, invItemData.qty);
            invItemData.qty -= qty;
            remainingQty -= qty;
            if (invItemData.qty <= 0)
            {
                invItemDataArray.RemoveAt(invItemDataIdx);
                Destroy(invItemData);
            }
            if (remainingQty <= 0)
            {
                break;
            }
        }

        return itemQty - remainingQty;
    }

    public void clearBattleInput()
    {
        this.battleStageInfo = null;
        this.battleEndLevelName = string.Empty;
    }

    /// <summary>
    /// Returns null when the bag is full and allowFewer is false. A negative quality or level takes
    /// the default from charInfo. The new character gets the next CharAttrib unique id and an empty
    /// equipment array of EQUIPMENT_COUNT slots.
    /// </summary>
    public CharAttrib addCharAttrib(CharInfo charInfo, int quality, int level, bool allowFewer)
    {
        if (!allowFewer && isInvBagSizeFull())
        {
            return null;
        }
        if (OfflineManager.Instance != null)
        {
            OfflineManager.Instance.updateAchievementQuest("QUALITY_CHAR_GE", quality, 1);
            OfflineManager.Instance.updateAchievementOwnCharSupporter("CHAR", charInfo.charInfoId, 1);
        }
        CharAttrib newChar = new CharAttrib();
        newChar.charInfo = charInfo;
        newChar.charUniqueId = (CharAttrib.nextUniqueId++).ToString();
        newChar.kingdomNameId = charInfo.kingdomNameId;
        newChar.quality = (quality < 0) ? charInfo.defaultQuality : quality;
        newChar.level = (level < 0) ? charInfo.initLevel : level;
        newChar.exp = 0;
        newChar.addCharPrimaryAttrib = new CharPrimaryAttrib();
        newChar.addUnitAttrib = new UnitAttrib();
        newChar.equipment = new InvItemData[(int)EquipmentIndexEnum.EQUIPMENT_COUNT];
        charAttribArray.Add(newChar);
        return newChar;
    }

    /// <summary>
    /// Same rules as addCharAttrib: space check, default quality when negative, next
    /// SupporterAttrib unique id, and an empty equipment array of the supporter slot count.
    /// </summary>
    public SupporterAttrib addSupporterAttrib(SupporterInfo supporterInfo, int quality, bool allowFewer)
    {
        if (!allowFewer && isInvBagSizeFull())
        {
            return null;
        }
        if (OfflineManager.Instance != null)
        {
            OfflineManager.Instance.updateAchievementOwnCharSupporter("SUPPORTER", supporterInfo.charInfoId, 1);
        }

        SupporterAttrib newSupporter = new SupporterAttrib();
        newSupporter.supporterInfo = supporterInfo;
        newSupporter.charUniqueId = (SupporterAttrib.nextUniqueId++).ToString();
        newSupporter.kingdomNameId = supporterInfo.kingdomNameId;
        newSupporter.quality = (quality < 0) ? supporterInfo.defaultQuality : quality;
        newSupporter.equipment = new InvItemData[(int)SupporterEquipmentIndexEnum.EQUIPMENT_COUNT];
        supporterAttribArray.Add(newSupporter);
        return newSupporter;
    }

    /// <summary>
    /// Returns -1 when battle energy is short, -2 when king level is too low, -3 when another
    /// resource or requirement is short, -4 when the prerequisite stage has not been won, -5 when a
    /// one-time stage is already won, and 1 when all checks pass.
    /// </summary>
    public int isStageRequirementPass(StageInfo stageInfo)
    {
        if (battleEnergy < stageInfo.payBattleEnergy)
        {
            return -1;
        }
        if (kingLevel < stageInfo.reqKingLevel)
        {
            return -2;
        }
        if (fame < stageInfo.reqFame
            || rank < stageInfo.reqRank
            || cash < stageInfo.payCash
            || goldcoin < stageInfo.payGoldCoin
            || versusEnergy < stageInfo.payVersusEnergy
            )
        {
            return -3;
        }
        if (stageInfo.reqStageId != 0)
        {
            StageProgress pStageProgress = getStageProcess(stageInfo.reqStageId);
            if (pStageProgress == null || pStageProgress.winCount <= 0)
            {
                return -4;
            }
        }
        if (stageInfo.oneTimeStage)
        {
            StageProgress pStageProgress = getStageProcess(stageInfo.stageId);
            if (pStageProgress != null && pStageProgress.winCount > 0)
            {
                return -5;
            }
        }
        return 1;
    }

    /// <summary>
    /// Quick play uses the same first three codes, then returns -6 for any one-time stage before
    /// checking prerequisites. -4 means the prerequisite stage's quick play count is below that
    /// stage's reqQuickPlayLimit, and -5 means this stage has reached its own limit.
    /// </summary>
    public int isStageRequirementPassQuickPlay(StageInfo stageInfo)
    {
        if (battleEnergy < stageInfo.payBattleEnergy)
        {
            return -1;
        }
        if (kingLevel < stageInfo.reqKingLevel)
        {
            return -2;
        }
        if (fame < stageInfo.reqFame
            || rank < stageInfo.reqRank
            || kingLevel < stageInfo.reqKingLevel
            || cash < stageInfo.payCash
            || goldcoin < stageInfo.payGoldCoin
            || battleEnergy < stageInfo.payBattleEnergy
            || versusEnergy < stageInfo.payVersusEnergy
            )
        {
            return -3;
        }
        if (stageInfo.oneTimeStage)
        {
            return -6;
        }
        if (stageInfo.reqStageId != 0)
        {
            StageProgress pStageProgress = getStageProcess(stageInfo.reqStageId);
            StageInfo pStageInfo = stageInfoRes.getStage(stageInfo.reqStageId);
            if (pStageProgress == null || pStageInfo == null || pStageProgress.quickPlayCount < pStageInfo.reqQuickPlayLimit)
            {
                return -4;
            }
        }
        {
            StageProgress pStageProgress = getStageProcess(stageInfo.stageId);
            if (pStageProgress != null && pStageProgress.quickPlayCount >= stageInfo.reqQuickPlayLimit)
            {
                return -5;
            }
        }
        return 1;
    }

    /// <summary>
    /// Shown when the stage is forced visible, has been played, or its prerequisite stage has been
    /// won at least once.
    /// </summary>
    public bool isShowStage(StageInfo stageInfo)
    {
        StageProgress pStageProgress = getStageProcess(stageInfo.stageId);
        if (pStageProgress != null)
        {
            if (pStageProgress.forceShow || pStageProgress.playCount > 0)
                return true;
        }
        if (stageInfo.reqStageId != 0)
        {
            StageProgress pStageProgress2 = getStageProcess(stageInfo.reqStageId);
            if (pStageProgress2 != null && pStageProgress2.winCount > 0)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Subtracts costs without clamping, so isStageRequirementPass should pass first or balances
    /// can go negative.
    /// </summary>
    public void payStageRequirement(StageInfo stageInfo)
    {
        cash -= stageInfo.payCash;
        goldcoin -= stageInfo.payGoldCoin;
        battleEnergy -= stageInfo.payBattleEnergy;
        versusEnergy -= stageInfo.payVersusEnergy;
    }

    /// <summary>
    /// First-clear rewards apply while no win is recorded for the stage, replay rewards afterwards.
    /// Called after updateStageProgress has recorded the first win, it would therefore give replay
    /// rewards. The reward record is then granted separately and reported in the returned object.
    /// </summary>
    public RewardItemReceived gainStageReward(StageInfo stageInfo, RewardItemRec rewardRec, int rewardItemQty)
    {
        RewardItemReceived ret = null;

        if (stageInfo != null)
        {
            StageProgress pStageProgress = getStageProcess(stageInfo.stageId);
            if (pStageProgress == null || pStageProgress.winCount <= 0)
            {
                addQuantityResource(QuantityResourceEnum.FAME, stageInfo.rewardFame);
                // Rank can only be raised here, never lowered.
                rank = Mathf.Max(rank, stageInfo.rewardPromoteRank);
                gainExp(stageInfo.rewardExp);
                cash += stageInfo.rewardCash;
                goldcoin += stageInfo.rewardGoldcoin;
                // Energy rewards are skipped when already at or above the cap, and otherwise stop
                // at the cap.
                if (battleEnergy < this.BattleEnergyMax)
                    battleEnergy = Mathf.Min(battleEnergy + stageInfo.rewardBattleEnergy, this.BattleEnergyMax);
                if (versusEnergy < VersusEnergyMax)
                    versusEnergy = Mathf.Min(versusEnergy + stageInfo.rewardVersusEnergy, VersusEnergyMax);
            }
            else
            {
                addQuantityResource(QuantityResourceEnum.FAME, stageInfo.replayRewardFame);
                gainExp(stageInfo.replayRewardExp);
                cash += stageInfo.replayRewardCash;
                goldcoin += stageInfo.replayRewardGoldcoin;
                if (battleEnergy < this.BattleEnergyMax)
                    battleEnergy = Mathf.Min(battleEnergy + stageInfo.replayRewardBattleEnergy, this.BattleEnergyMax);
                if (versusEnergy < VersusEnergyMax)
                    versusEnergy = Mathf.Min(versusEnergy + stageInfo.replayRewardVersusEnergy, VersusEnergyMax);
            }
        }
        if (rewardRec != null)
        {
            ret = new RewardItemReceived();
            ret.sourceRec = rewardRec;
            ret.rewardItemQty = rewardItemQty;
            // The reward record is routed in this order: a plain resource, a stackable item added
            // with allowFewer, a single item in a new slot, then a character or supporter.
            if (rewardRec.resourceType != QuantityResourceEnum.NONE)
            {
                addQuantityResource(rewardRec.resourceType, rewardItemQty);
            }
            else if (rewardRec.itemInfo != null)
            {
                if (InvItemInfo.isQtyItem(rewardRec.itemInfo.itemClass))
                {
                    addInvItemQty(rewardRec.itemInfo, rewardItemQty, 0, true);
                }
                else
                {
                    // For single items, rewardItemQty is passed as the third argument of
                    // createItemData, the position addInvItemQty uses for item quality.
                    InvItemData invItemData = InvItemData.createItemData(rewardRec.itemInfo, 1, rewardItemQty);
                    if (!addInvItemNewSlot(invItemData))
                    {
                        Destroy(invItemData);
                    }
                    else
                    {
                        ret.itemData = invItemData;
                    }
                }
            }
            else if (rewardRec.charBaseInfo != null)
            {
                if (rewardRec.charBaseInfo is CharInfo)
                {
                    // rewardItemQty serves as the quality and the level is 1. allowFewer is false,
                    // so charData is null when the bag is full.
                    ret.charData = addCharAttrib((CharInfo)rewardRec.charBaseInfo, rewardItemQty, 1, false);
                }
                else if (rewardRec.charBaseInfo is SupporterInfo)
                {
                    ret.supporterData = addSupporterAttrib((SupporterInfo)rewardRec.charBaseInfo, rewardItemQty, false);
                }
            }
        }

        return ret;
    }

    public void gainStageRewardQuickPlay(StageInfo stageInfo)
    {
        addQuantityResource(QuantityResourceEnum.FAME, stageInfo.quickPlayRewardFame);
        gainExp(stageInfo.quickPlayRewardExp);
        cash += stageInfo.quickPlayRewardCash;
        goldcoin += stageInfo.quickPlayRewardGoldcoin;
        if (battleEnergy < this.BattleEnergyMax)
            battleEnergy = Mathf.Min(battleEnergy + stageInfo.quickPlayRewardBattleEnergy, this.BattleEnergyMax);
        if (versusEnergy < VersusEnergyMax)
            versusEnergy = Mathf.Min(versusEnergy + stageInfo.quickPlayRewardVersusEnergy, VersusEnergyMax);
    }

    /// <summary>
    /// Returns the remaining wait of the first stage in the chapter whose reset time is still in
    /// the future, or zero when none is.
    /// </summary>
    public TimeSpan nextResetStageAvailableTime(int chapterNameId)
    {
        foreach (StageInfo stageInfo in stageInfoRes.stageInfoArray)
        {
            if (stageInfo == null || stageInfo.chapterNameId != chapterNameId)
                continue;
            StageProgress stageProgress = getStageProcess(stageInfo.stageId);
            if (stageProgress != null)
            {
                if (stageProgress.resetStageAvailableTime > DateTime.Now)
                    return (stageProgress.resetStageAvailableTime - DateTime.Now);
            }
        }
        return new TimeSpan(0);
    }

    public void syncResetStageAvailableTime(int chapterNameId, long seconds)
    {
        foreach (StageInfo stageInfo in stageInfoRes.stageInfoArray)
        {
            if (stageInfo == null || stageInfo.chapterNameId != chapterNameId)
                continue;
            StageProgress stageProgress = getStageProcess(stageInfo.stageId);
            if (stageProgress != null)
            {
                stageProgress.syncResetStageAvailableTime(seconds);
            }
        }
    }

    /// <summary>
    /// Pass 0 checks every stage of the chapter that has progress: all reset times must have
    /// passed, and at least one stage must have quick play use. Pass 1, skipped when testCanReset
    /// is set, zeroes quickPlayCount and sets the next reset 7 days ahead for each stage. Returns
    /// -4 without any quick play, -3 when a reset is still pending, and 1 otherwise.
    /// </summary>
    public int resetStageQuickPlayCount(int chapterNameId, bool testCanReset)
    {
        bool reset = false;
        bool didQuickPlay = false;
        bool resetAvailabelForAll = true;
        for (int pass = 0; pass < (testCanReset ? 1 : 2); ++pass)
        {
            foreach (StageInfo stageInfo in stageInfoRes.stageInfoArray)
            {
                if (stageInfo == null || stageInfo.chapterNameId != chapterNameId)
                    continue;
                StageProgress stageProgress = getStageProcess(stageInfo.stageId);
                if (stageProgress == null)
                    continue;
                // check
                if (pass == 0)
                {
                    resetAvailabelForAll &= stageProgress.resetStageAvailableTime <= DateTime.Now;
                    didQuickPlay |= stageProgress.quickPlayCount > 0;
                    reset = (resetAvailabelForAll && didQuickPlay);
                }
                else if (pass == 1 && reset) // do
                {
                    stageProgress.resetStageAvailableTime = DateTime.Now.AddDays(7.0);
                    stageProgress.quickPlayCount = 0;
                }
            }
        }
        if (!didQuickPlay)
        {
            return -4;
        }
        if (!resetAvailabelForAll)
        {
            return -3;
        }
        if (!reset)
        {
            return -1;
        }
        return 1;
    }

    /// <summary>
    /// Raises kingLevel to at least 1, then levels up while exp covers expTable[kingLevel],
    /// subtracting each cost. It stops at level expTable.Length - 1, where exp is capped at 999999.
    /// Example: level 1, exp 0, gain 150 with costs 100 and 200 ends at level 2 with 50 exp.
    /// </summary>
    public bool gainExp(int expAdd)
    {
        bool levelChanged = false;
        this.exp += expAdd;
        if (kingLevel < 1) kingLevel = 1;
        while (true)
        {
            if (kingLevel + 1 >= CharAttrib.expTable.Length)
            {
                if (this.exp > 999999)
                    this.exp = 999999;
                break;
            }
            if (this.exp >= CharAttrib.expTable[this.kingLevel])
            {
                this.exp -= CharAttrib.expTable[this.kingLevel];
                ++this.kingLevel;
                if (OfflineManager.Instance != null)
                {
                    OfflineManager.Instance.updateAchievementQuest("KING_LEVEL_GE", kingLevel, 0);
                }
                levelChanged = true;
            }
            else
            {
                break;
            }
        }
        return levelChanged;
    }

    /// <summary>
    /// battleWinCount counts every finished win. The record is looked up with a probe holding only
    /// stageId; a new one is filled in before being inserted at its sorted position. bestClearTime
    /// takes the new time on the first win and the minimum afterwards.
    /// </summary>
    public void updateStageProgress(int stageId, bool isFinish, bool isWin, int clearTime, int killCount, int maxChainCount, bool isQuickPlay = false)
    {
        if (isFinish&&isWin)
        {
            ++battleWinCount;
        }
        StageProgress stageProgress = new StageProgress();
        stageProgress.stageId = stageId;
        int existIdx = stageProgressArray.BinarySearch(stageProgress);
        if (existIdx >= 0)
        {
            stageProgress = stageProgressArray[existIdx];
        }
        if( isFinish )
        {
            ++stageProgress.playCount;
            if (isWin)
            {
                stageProgress.bestClearTime = (stageProgress.winCount>0)? Mathf.Min( stageProgress.bestClearTime, clearTime ) : clearTime;
                ++stageProgress.winCount;
                if (OfflineManager.Instance != null)
                {
                    OfflineManager.Instance.updateAchievementQuest("FINISH_STAGE", stageId, 1);
                }
            }
            stageProgress.bestKoCount = Mathf.Max( stageProgress.bestKoCount, killCount);
            stageProgress.bestChainCount = Mathf.Max(stageProgress.bestChainCount, maxChainCount);
        }
        if (isQuickPlay)
        {
            ++stageProgress.quickPlayCount;
        }
        if (existIdx < 0)
        {
            stageProgressArray.Insert(~existIdx, stageProgress);
        }
    }

    /// <summary>
    /// Replaces the record with the same key or inserts it at its sorted position, keeping the list
    /// ordered for BinarySearch.
    /// </summary>
    public StageProgress updateStageProgress(StageProgress stageProcess)
    {
        int existIdx = stageProgressArray.BinarySearch(stageProcess);
        if (existIdx >= 0)
        {
            stageProgressArray[existIdx] = stageProcess;
        }
        else if (existIdx < 0)
        {
            stageProgressArray.Insert(~existIdx, stageProcess);
        }
        return stageProcess;
    }

    /// <summary>
    /// Looks up by stageId through BinarySearch on a probe object; returns null when the stage has
    /// no record.
    /// </summary>
    public StageProgress getStageProcess(int stageId)
    {
        StageProgress stageProgress = new StageProgress();
        stageProgress.stageId = stageId;
        int existIdx = stageProgressArray.BinarySearch(stageProgress);
        if  (existIdx >= 0)
        {
            return stageProgressArray[existIdx];
        }
        return null;
    }

    public bool isStageCleared(int stageId)
    {
        StageProgress stageProgress = new StageProgress();
        stageProgress.stageId = stageId;
        int existIdx = stageProgressArray.BinarySearch(stageProgress);
        if (existIdx >= 0)
        {
            return (stageProgressArray[existIdx].winCount > 0);
        }
        return false;
    }

    /// <summary>
    /// Resolves the battle supporter and characters by unique id, skipping empty or unknown ids.
    /// Each character's current attributes are computed into one shared UnitAttrib, then scored as
    /// 0.15 hpMax + 1.25 phyAtk / atkSpeed + 1.25 phyDef + 0.2 spMax + 0.87 moveSpeed, truncated
    /// per character and summed. Offline, the total is also stored in totalZhanLi.
    /// </summary>
    public void calcTeamTotalPower(out int power)
    {
        power = 0;
        float heroPowerCoefficient = 1;

        SupporterAttrib supporter = null;
        if (!string.IsNullOrEmpty(this.battleSupporterUniqueId))
        {
            foreach (SupporterAttrib supporterAttrib in this.supporterAttribArray)
            {
                if (this.battleSupporterUniqueId == supporterAttrib.charUniqueId)
                {
                    supporter = supporterAttrib;
                    break;
                }
            }
        }

        List<CharAttrib> battleChars = new List<CharAttrib>();
        foreach (string battleCharUniqueId in this.battleCharUniqueIds)
        {
            if (!string.IsNullOrEmpty(battleCharUniqueId))
            {
                foreach (CharAttrib charAttrib in this.charAttribArray)
                {
                    if (battleCharUniqueId == charAttrib.charUniqueId)
                    {
                        battleChars.Add(charAttrib);
                        break;
                    }
                }
            }
        }
        UnitAttrib unitAttrib = new UnitAttrib();
        UnitAttribModifierInfo[] defaultModifiers = kingAttribModifierAtRank(this.rank);

        foreach (CharAttrib battleChar in battleChars)
        {
            bool isAlly = false;
            // Rank modifiers apply only to characters from the player's own kingdom; kingdom id 0
            // never counts as a match.
            if (battleChar.kingdomNameId != 0 && battleChar.kingdomNameId == kingdomNameId)
                isAlly = true;
            battleChar.calcCurAttrib(unitAttrib, supporter, isAlly ? defaultModifiers : null, battleChars);
            power = power + (int)(heroPowerCoefficient * (0.15f * unitAttrib.hpMax +
                1.25f * unitAttrib.phyAtk * (1f / unitAttrib.atkSpeed) + 1.25f * unitAttrib.phyDef + 0.2f * unitAttrib.spMax + 0.87f * unitAttrib.moveSpeed));
        }
        if (!GameConfig.OnlineMode)
            this.totalZhanLi = power;
    }

    /// <summary>
    /// Resolves the team the same way as calcTeamTotalPower and sums each character's physical
    /// attack and defence after modifiers.
    /// </summary>
    public void calcTeamTotalAtkDef(out int totalAtk, out int totalDef)
    {
        totalAtk = 0;
        totalDef = 0;

        SupporterAttrib supporter = null;
        if (!string.IsNullOrEmpty(this.battleSupporterUniqueId))
        {
            foreach (SupporterAttrib supporterAttrib in this.supporterAttribArray)
            {
                if (this.battleSupporterUniqueId == supporterAttrib.charUniqueId)
                {
                    supporter = supporterAttrib;
                    break;
                }
            }
        }

        List<CharAttrib> battleChars = new List<CharAttrib>();
        foreach (string battleCharUniqueId in this.battleCharUniqueIds)
        {
            if (!string.IsNullOrEmpty(battleCharUniqueId))
            {
                foreach (CharAttrib charAttrib in this.charAttribArray)
                {
                    if (battleCharUniqueId == charAttrib.charUniqueId)
                    {
                        battleChars.Add(charAttrib);
                        break;
                    }
                }
            }
        }
        UnitAttrib unitAttrib = new UnitAttrib();
        UnitAttribModifierInfo[] defaultModifiers = kingAttribModifierAtRank(this.rank);
        foreach (CharAttrib battleChar in battleChars)
        {
            bool isAlly = false;
            if (battleChar.kingdomNameId != 0 && battleChar.kingdomNameId == kingdomNameId)
                isAlly = true;
            battleChar.calcCurAttrib(unitAttrib, supporter, isAlly ? defaultModifiers : null, battleChars);
            totalAtk += unitAttrib.phyAtk;
            totalDef += unitAttrib.phyDef;
        }
    }

    /// <summary>
    /// Checks only the current battle characters, then the battle supporter. It returns the
    /// charUniqueNameId of the first one holding the item, or -1.
    /// </summary>
    public int getItemEquipedToUniqueNameId(InvItemData invItemData)
    {
        foreach (string battleCharUniqueId in this.battleCharUniqueIds)
        {
            if (!string.IsNullOrEmpty(battleCharUniqueId))
            {
                foreach (CharAttrib charAttrib in this.charAttribArray)
                {
                    if (charAttrib.charUniqueId == battleCharUniqueId && charAttrib.isItemEquiped(invItemData))
                    {
                        return charAttrib.charInfo.charUniqueNameId;
                    }
                }
            }
        }
        if (!string.IsNullOrEmpty(this.battleSupporterUniqueId))
        {
            foreach (SupporterAttrib supporterAttrib in this.supporterAttribArray)
            {
                if (supporterAttrib.charUniqueId == battleSupporterUniqueId && supporterAttrib.isItemEquiped(invItemData))
                {
                    return supporterAttrib.supporterInfo.charUniqueNameId;
                }
            }
        }
        return -1;
    }

    /// <summary>
    /// Same search as getItemEquipedToUniqueNameId, but returns only whether a battle unit holds
    /// the item.
    /// </summary>
    public bool isItemEquiped(InvItemData invItemData)
    {
        foreach (string battleCharUniqueId in this.battleCharUniqueIds)
        {
            if (!string.IsNullOrEmpty(battleCharUniqueId))
            {
                foreach (CharAttrib charAttrib in this.charAttribArray)
                {
                    if (charAttrib.charUniqueId == battleCharUniqueId && charAttrib.isItemEquiped(invItemData))
                    {
                        return true;
                    }
                }
            }
        }
        if (!string.IsNullOrEmpty(this.battleSupporterUniqueId))
        {
            foreach (SupporterAttrib supporterAttrib in this.supporterAttribArray)
            {
                if (supporterAttrib.charUniqueId == battleSupporterUniqueId && supporterAttrib.isItemEquiped(invItemData))
                {
                    return true;
                }
            }
        }
        return false;
    }

    public bool isBattleCharUniqueId(string charUniqueId)
    {
        foreach (string battleCharUniqueId in this.battleCharUniqueIds)
        {
            if (battleCharUniqueId == charUniqueId)
            {
                return true;
            }
        }
        return false;
    }

    public bool isBattleSupporterUniqueId(string charUniqueId)
    {
        if (!string.IsNullOrEmpty(this.battleSupporterUniqueId) && charUniqueId == battleSupporterUniqueId)
        {
            return true;
        }
        return false;
    }

    public bool isBattleItemId(int itemId)
    {
        foreach (int battleItemId in this.battleItemIds)
        {
            if (battleItemId == itemId)
            {
                return true;
            }
        }
        return false;
    }

    public CharAttrib getCharAttrib(string charUniqueId)
    {
        foreach (CharAttrib charAttrib in charAttribArray)
        {
            if (charAttrib.charUniqueId == charUniqueId)
                return charAttrib;
        }
        return null;
    }

    /// <summary>
    /// Refuses to remove a character that is part of the battle team, and returns false when it is
    /// not in the list.
    /// </summary>
    public bool removeCharAttrib(CharAttrib charAttrib)
    {
        if (this.isBattleCharUniqueId(charAttrib.charUniqueId))
        {
            return false;
        }
        if (!charAttribArray.Remove(charAttrib))
        {
            return false;
        }
        return true;
    }

    public SupporterAttrib getSupporterAttrib(string charUniqueId)
    {
        foreach (SupporterAttrib supporterAttrib in supporterAttribArray)
        {
            if (supporterAttrib.charUniqueId == charUniqueId)
                return supporterAttrib;
        }
        return null;
    }

    /// <summary>
    /// Refuses to remove the current battle supporter, and returns false when it is not in the
    /// list.
    /// </summary>
    public bool removeSupporterAttrib(SupporterAttrib supporterAttrib)
    {
        if (this.isBattleSupporterUniqueId(supporterAttrib.charUniqueId))
        {
            return false;
        }
        if (!supporterAttribArray.Remove(supporterAttrib))
        {
            return false;
        }
        return true;
    }

    /// <summary>
    /// Fame is checked before the top-rank limit. Returns -1 when fame is below fameTable[rank],
    /// and -2 when rank + 1 would reach the table length. Example: with 13 entries, rank 12 returns
    /// -2 once fame suffices.
    /// </summary>
    public int canLevelUpRank()
    {
        if (fame < fameTable[rank])
        {
            return -1;
        }
        if (rank + 1 >= fameTable.Length)
        {
            return -2;
        }
        return 1;
    }

    /// <summary>
    /// Spends the fame cost of the current rank, then advances the rank and updates the rank
    /// achievement.
    /// </summary>
    public bool levelUpRank()
    {
        if (canLevelUpRank() < 0)
        {
            return false;
        }
        fame -= fameTable[rank];
        ++rank;
        if (OfflineManager.Instance != null)
        {
            OfflineManager.Instance.updateAchievementQuest("RANK_GE", rank, 0);
        }
        return true;
    }

    public int SalaryCash
    {
        get { return (rank < salaryTable.Length) ? (salaryTable[rank]) : (salaryTable[salaryTable.Length - 1]); }
    }

    /// <summary>
    /// The fame cap equals the cost of leaving the current rank, so fame added through
    /// addQuantityResource cannot exceed what levelUpRank needs. Beyond the table, the last entry
    /// is used.
    /// </summary>
    public int MaxFame
    {
        get
        {
            if (rank < fameTable.Length)
            {
                return fameTable[rank];
            }
            return fameTable[fameTable.Length - 1];
        }
    }

    /// <summary>
    /// True when fewer than slotCount slots remain. Example: size 100 with 98 used: one slot gives
    /// 98 &gt;= 100 false, two gives 98 &gt;= 99 false, three gives 98 &gt;= 98 true.
    /// </summary>
    public bool isInvBagSizeFull(int slotCount = 1)
    {
        return charAttribArray.Count + supporterAttribArray.Count + invItemDataArray.Count >= invBagSize - slotCount + 1;
    }

    /// <summary>
    /// Copies the resource type. For NONE it picks item, character or supporter info depending on
    /// which new unique id is non-empty and not "0", checked in that order.
    /// </summary>
    public RewardItemRec convertToRewardItemRec(GameEndStageRewardData.Data rewardData)
    {
        RewardItemRec ret = new RewardItemRec();
        ret.resourceType = (QuantityResourceEnum)rewardData._resourceType;
        if (rewardData._resourceType == (int)QuantityResourceEnum.NONE)
        {
            if (!string.IsNullOrEmpty(rewardData._newItemUID) && !rewardData._newItemUID.Equals("0"))
            {
                ret.itemInfo = invItemInfoRes.getItemInfo(rewardData._itemOrCharInfoId);
            }
            else if (!string.IsNullOrEmpty(rewardData._newCharUID) && !rewardData._newCharUID.Equals("0"))
            {
                ret.charBaseInfo = charInfoRes.getCharInfo(rewardData._itemOrCharInfoId);
            }
            else if (!string.IsNullOrEmpty(rewardData._newSupporterUID) && !rewardData._newSupporterUID.Equals("0"))
            {
                ret.charBaseInfo = supporterInfoRes.getSupporterInfo(rewardData._itemOrCharInfoId);
            }
        }
        return ret;
    }

    /// <summary>
    /// Reuses sourceRec when given and otherwise builds one. For NONE it looks up the
    /// already-created inventory object by the same unique-id order as convertToRewardItemRec.
    /// </summary>
    public RewardItemReceived convertToRewardItemReceived(GameEndStageRewardData.Data rewardData, RewardItemRec sourceRec = null)
    {
        RewardItemReceived ret = new RewardItemReceived();
        ret.sourceRec = (sourceRec != null) ? sourceRec : convertToRewardItemRec(rewardData);
        ret.rewardItemQty = rewardData._randQty;
        if (rewardData._resourceType == (int)QuantityResourceEnum.NONE)
        {
            if (!string.IsNullOrEmpty(rewardData._newItemUID) && !rewardData._newItemUID.Equals("0"))
            {
                ret.itemData = getItemData(rewardData._newItemUID);
            }
            else if (!string.IsNullOrEmpty(rewardData._newCharUID) && !rewardData._newCharUID.Equals("0"))
            {
                ret.charData = getCharAttrib(rewardData._newCharUID);
            }
            else if (!string.IsNullOrEmpty(rewardData._newSupporterUID) && !rewardData._newSupporterUID.Equals("0"))
            {
                ret.supporterData = getSupporterAttrib(rewardData._newSupporterUID);
            }
        }
        return ret;
    }

    /// <summary>
    /// Get-or-create: the key is (type &lt;&lt; 16) + charInfoId, so type 1 with id 5 gives 65541.
    /// A missing record is inserted at its sorted position, with type and id filled in, and
    /// returned.
    /// </summary>
    public AchievementOwnCharSupporter getAchievementOwnCharSupporter(int type, int charInfoId)
    {
        AchievementOwnCharSupporter searchForKey = new AchievementOwnCharSupporter();
        searchForKey._id = (type << 16) + charInfoId;
        int idx = achievementOwnCharSupporterArray.BinarySearch(searchForKey);
        if (idx >= 0)
        {
            return achievementOwnCharSupporterArray[idx];
        }
        searchForKey._type = type;
        searchForKey._charInfoId = charInfoId;
        achievementOwnCharSupporterArray.Insert(~idx, searchForKey);
        return searchForKey;
    }

    /// <summary>
    /// Get-or-create by quest id. A missing quest is inserted at its sorted position with default
    /// values and returned.
    /// </summary>
    public AchievementQuest getAchievementQuest(int id)
    {
        AchievementQuest searchForKey = new AchievementQuest();
        searchForKey._id = id;
        int idx = achievementQuestArray.BinarySearch(searchForKey);
        if (idx >= 0)
        {
            return achievementQuestArray[idx];
        }
        achievementQuestArray.Insert(~idx, searchForKey);
        return searchForKey;
    }

    private List<GUIChengJiuStateHandler.ListAchievementQuestData> _achievementQuestDataList;

    public int getVIP()
    {
        return vip;
    }
    public bool canGetVIPGift()
    {
        // Needs VIP status, and either the VIP time equal to the last gift time or a last gift
        // date before today.
        return (getVIP() > 0 && (vipDateTime == lastGotVipGiftDate || DateTime.Today.Date > lastGotVipGiftDate.Date));
    }
    /// <summary>
    /// True when any loaded quest has reached its required counter without its reward taken. It
    /// returns false until loadAchievementResult has run.
    /// </summary>
    public bool showAchievementTips()
    {
        if (_achievementQuestDataList != null)
        {
            for (int i = 0; i < _achievementQuestDataList.Count; ++i)
            {
                GUIChengJiuStateHandler.ListAchievementQuestData tmpData = _achievementQuestDataList[i];
                if (tmpData._questData._counter >= tmpData._questData._reqCounter && tmpData._questData._gotReward == 0)
                    return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Asks OfflineManager's resource loader for achievement data; the result arrives through
    /// loadAchievementResult.
    /// </summary>
    public void loadAchievement()
    {
        OfflineManager.Instance.ResourceLoader.loadAchievement(new OfflineResourceLoader.LoadAchievementResultDelegate(this.loadAchievementResult));
    }

    /// <summary>
    /// Rebuilds the quest list from the loaded data. Offline, it first copies counter and reward
    /// state from the local records, and getAchievementQuest creates a local record for any quest
    /// id not seen before.
    /// </summary>
    private void loadAchievementResult(bool result, Dictionary<string, GameConnectionData> loadAchievementDataList)
    {
        if (_achievementQuestDataList != null)
        {
            _achievementQuestDataList.Clear();
        }
        _achievementQuestDataList = new List<GUIChengJiuStateHandler.ListAchievementQuestData>();
        GameAchievementQuestData questData = loadAchievementDataList.ContainsKey("achievementQuest") ? (GameAchievementQuestData)loadAchievementDataList["achievementQuest"] : null;
        if (questData != null)
        {
            foreach (GameAchievementQuestData.Data data in questData._dataList)
            {
                if (!GameConfig.OnlineMode)
                {
                    AchievementQuest tmpAchievementQuest = mainInstance.getAchievementQuest(data._id);
                    data._counter = tmpAchievementQuest._counter;
                    data._gotReward = tmpAchievementQuest._gotReward;
                }
                GUIChengJiuStateHandler.ListAchievementQuestData listAchievementQuestData = new GUIChengJiuStateHandler.ListAchievementQuestData();
                listAchievementQuestData._questData = data;
                _achievementQuestDataList.Add(listAchievementQuestData);
            }
        }
    }
}
