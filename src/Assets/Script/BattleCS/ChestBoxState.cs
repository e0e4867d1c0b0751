/*
 * The fields without NonSerialized hold the chest's saved state. The received item, the dialog
 * handle and the close callback exist only at runtime, so after loading they are null, and the
 * derived properties give null, 0 and false until they are set again.
 */
using System;

[Serializable]
public class ChestBoxState {
	public bool enabled;
	public bool rouletteOn;
	public RewardItemRec[] rouletteItemList;
	public float rouletteStartTime;
	public int rouletteRandomSeed;
	public bool hasRewardItem;
	public bool showOpenButton;
	public int costCash;
	public int costGoldCoin;
	[NonSerialized] public RewardItemReceived itemReceived;
	[NonSerialized] public EndStageMenu.DialogHandle dialogHandle;
	[NonSerialized] public EndStageMenu.OnButtonDelegate closeDialogCallback;

	public RewardItemRec rewardItem { get { return itemReceived != null ? itemReceived.sourceRec : null; } }
	public int rewardItemQty { get { return itemReceived != null ? itemReceived.rewardItemQty : 0; } }
	public bool dialogOn { get { return dialogHandle != null && !dialogHandle.dialogClosed; } }

	public void onRouletteDialogOk()
	{
		if (closeDialogCallback != null) {
			closeDialogCallback();
		}
	}
}
