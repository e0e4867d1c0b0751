/*
 * Orders entries by _id and saves them as type, char info id and counter. _id is not saved but
 * rebuilt on load, so sorting still works after a load.
 */
using System;

// How many of one character (_type 1) or supporter (_type 2) the player has got; _id is (_type << 16) + _charInfoId.
public class AchievementOwnCharSupporter : IComparable<AchievementOwnCharSupporter>, ISaveSerializable
{
	public int _id;
	public int _type;
	public int _charInfoId;
	public int _counter;

	public int CompareTo(AchievementOwnCharSupporter other)
	{
		return _id.CompareTo(other._id);
	}

	public void AppendSaveString(SaveSerializer serializer)
	{
		serializer.writeInt(_type);
		serializer.writeInt(_charInfoId);
		serializer.writeInt(_counter);
	}

	public static AchievementOwnCharSupporter LoadSaveStringA(SaveDeserializer deserializer)
	{
		if (!deserializer.readClassObjectStart())
			return null;
		AchievementOwnCharSupporter a = new AchievementOwnCharSupporter();
		a._type = deserializer.readInt();
		a._charInfoId = deserializer.readInt();
		a._counter = deserializer.readInt();
		// Example: _type 2 and _charInfoId 5 give 2 * 65536 + 5 = 131077; info ids below 65536
		// keep the types apart.
		a._id = (a._type << 16) + a._charInfoId;
		deserializer.readClassObjectEnd();
		return a;
	}
}
