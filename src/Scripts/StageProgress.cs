/*
 * Tracks one stage's play counts, best results and a reset time, sorts by stageId, and writes or
 * reads those fields in one fixed order through the save line. The reset time is a local clock
 * time derived from a delay passed in, and it is stored only to the whole second.
 */
using System;

// The player's record of one stage; Inventory keeps them sorted by stageId.
public class StageProgress : IComparable<StageProgress>, ISaveSerializable
{
	public int stageId;
	public int playCount;
	public int winCount;
	public int quickPlayCount;
	public int bestClearTime;
	public int bestKoCount;
	public int bestChainCount;
	public bool forceShow;
	public DateTime resetStageAvailableTime;

	public void syncResetStageAvailableTime(long seconds)
	{
		// The argument is a delay from now, e.g. 3600 sets the time one hour after the current
		// local time.
		resetStageAvailableTime = DateTime.Now.AddSeconds(seconds);
	}

	public int CompareTo(StageProgress other)
	{
		// Orders by stageId alone, and a null other throws.
		return stageId.CompareTo(other.stageId);
	}

	public void AppendSaveString(SaveSerializer serializer)
	{
		serializer.writeInt(stageId);
		serializer.writeInt(playCount);
		serializer.writeInt(winCount);
		serializer.writeInt(quickPlayCount);
		serializer.writeInt(bestClearTime);
		serializer.writeInt(bestKoCount);
		serializer.writeInt(bestChainCount);
		serializer.writeInt(forceShow ? 1 : 0);
		serializer.writeDateTimeSec(resetStageAvailableTime);
	}

	public static StageProgress LoadSaveStringA(SaveDeserializer deserializer)
	{
		if (!deserializer.readClassObjectStart())
			return null;
		StageProgress p = new StageProgress();
		p.stageId = deserializer.readInt();
		p.playCount = deserializer.readInt();
		p.winCount = deserializer.readInt();
		p.quickPlayCount = deserializer.readInt();
		p.bestClearTime = deserializer.readInt();
		p.bestKoCount = deserializer.readInt();
		p.bestChainCount = deserializer.readInt();
		p.forceShow = deserializer.readInt() != 0;
		p.resetStageAvailableTime = deserializer.readDateTimeSec();
		deserializer.readClassObjectEnd();
		return p;
	}
}
