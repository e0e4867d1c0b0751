/*
 * Compared by _id so Inventory can keep a sorted list; saved as _id, _counter and _gotReward, in
 * that order.
 */
using System;

// The player's progress on one achievement quest; Inventory keeps them sorted by _id.
public class AchievementQuest : IComparable<AchievementQuest>, ISaveSerializable
{
	public int _id;
	public int _counter;
	public int _gotReward;

	public int CompareTo(AchievementQuest other)
	{
		return _id.CompareTo(other._id);
	}

	public void AppendSaveString(SaveSerializer serializer)
	{
		serializer.writeInt(_id);
		serializer.writeInt(_counter);
		serializer.writeInt(_gotReward);
	}

	public static AchievementQuest LoadSaveStringA(SaveDeserializer deserializer)
	{
		// Returns null when readClassObjectStart reports false; the fields are read in the order
		// AppendSaveString writes them, so changing one order without the other misreads saves.
		if (!deserializer.readClassObjectStart())
			return null;
		AchievementQuest q = new AchievementQuest();
		q._id = deserializer.readInt();
		q._counter = deserializer.readInt();
		q._gotReward = deserializer.readInt();
		deserializer.readClassObjectEnd();
		return q;
	}
}
