/*
 * Inspector data for one stage, set in blocks: what it shows and plays, what the player needs to
 * enter, what it costs, and the rewards for play, replay and quick play, plus a paid box. Arrays
 * start empty rather than null, so readers can loop over them before the inspector fills them.
 */
using UnityEngine;

// A stage, a component in the begin scenes that StageInfoRes lists; its transform is where the team starts.
public class StageInfo : MonoBehaviour
{
	public int stageId;
	public int stageNameId;
	public int chapterNameId;
	public int mapNameId;
	public int hardMode;
	public bool oneTimeStage;
	public int timeLimit;
	public int winKoCount;
	public int[] winBossNameIds = new int[0];
	public string levelName;
	public string battleWaveName;
	public string spawnProgrammeGameObjectName;

	/// <summary>
	/// Entry requirements, checked against the player by their field names.
	/// </summary>
	public int reqStageId;
	public int reqKingLevel;
	public int reqFame;
	public int reqRank;
	public int reqQuickPlayLimit;

	/// <summary>
	/// The price of playing the stage, one field for each currency.
	/// </summary>
	public int payCash;
	public int payGoldCoin;
	public int payBattleEnergy;
	public int payVersusEnergy;

	public int rewardFame;
	public int rewardExp;
	public int rewardCash;
	public int rewardGoldcoin;
	public int rewardBattleEnergy;
	public int rewardVersusEnergy;
	public int rewardPromoteRank;
	public RewardItemRec[] rewardRandomItems = new RewardItemRec[0];

	public int replayRewardFame;
	public int replayRewardExp;
	public int replayRewardCash;
	public int replayRewardGoldcoin;
	public int replayRewardBattleEnergy;
	public int replayRewardVersusEnergy;
	public RewardItemRec[] replayRewardRandomItems = new RewardItemRec[0];

	public int quickPlayRewardFame;
	public int quickPlayRewardExp;
	public int quickPlayRewardCash;
	public int quickPlayRewardGoldcoin;
	public int quickPlayRewardBattleEnergy;
	public int quickPlayRewardVersusEnergy;

	public RewardItemRec[] paidBoxRandomItems = new RewardItemRec[0];
	public int paidBoxCash;
	public int paidBoxGoldCoin;
}
