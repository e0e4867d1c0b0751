/*
 * Reads a save line back with one cursor, so callers must ask for fields in the exact order
 * SaveSerializer wrote them. next cuts one comma-ended token and undoes string quoting. readNum
 * converts a token with the invariant culture, and the object and list readers check the markers
 * and counts around nested data. Malformed input ends in a SerializationException.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.Serialization;
using System.Text;

// Reads back what SaveSerializer writes, in the same order.
public class SaveDeserializer
{
	public int saveVersion;
	string _data;
	int _pos;

	public SaveDeserializer(string data)
	{
		_data = data ?? string.Empty;
	}

	string next()
	{
		// The cursor may sit at Length, after a trailing comma or on an empty line, and then
		// yields an empty token; reading fails only past that. For "5" the first call returns 5
		// and leaves _pos at 2, so the next call throws.
		if (_pos > _data.Length)
			throw new SerializationException("save data ends early");
		int start = _pos;
		StringBuilder sb = null;
		if (_pos < _data.Length && _data[_pos] == '"')
		{
			sb = new StringBuilder();
			for (++_pos; ; ++_pos)
			{
				if (_pos >= _data.Length)
					throw new SerializationException("unterminated string in save data");
				char c = _data[_pos];
				if (c == '"')
				{
					++_pos;
					break;
				}
				// Any escaped character other than n and r is kept as it is, which restores the
				// quote and backslash that writeString escaped.
				if (c == '\\' && _pos + 1 < _data.Length)
				{
					c = _data[++_pos];
					if (c == 'n') c = '\n';
					else if (c == 'r') c = '\r';
				}
				sb.Append(c);
			}
			if (_pos < _data.Length && _data[_pos] != ',')
				throw new SerializationException("bad string in save data");
		}
		else
		{
			while (_pos < _data.Length && _data[_pos] != ',')
				++_pos;
		}
		string token = sb != null ? sb.ToString() : _data.Substring(start, _pos - start);
		++_pos;
		return token;
	}

	T readNum<T>()
	{
		string token = next();
		try
		{
			return (T)Convert.ChangeType(token, typeof(T), CultureInfo.InvariantCulture);
		}
		catch (Exception e)
		{
			throw new SerializationException("bad number in save data: " + token, e);
		}
	}

	public int readInt() { return readNum<int>(); }
	public uint readUInt() { return readNum<uint>(); }
	public long readLong() { return readNum<long>(); }
	public string readString() { return next(); }

	public DateTime readDateTimeSec()
	{
		// Reverses writeDateTimeSec, turning whole seconds back into ticks and marking the result
		// as local time.
		return new DateTime(readLong() * TimeSpan.TicksPerSecond, DateTimeKind.Local);
	}

	public bool readClassObjectStart()
	{
		string token = next();
		if (token == "~")
			return false;
		if (token != "{")
			throw new SerializationException("class object expected in save data");
		return true;
	}

	public void readClassObjectEnd()
	{
		if (next() != "}")
			throw new SerializationException("end of class object expected in save data");
	}

	public List<T> readClassObjectList<T>(Func<SaveDeserializer, T> readObject)
	{
		int count = readInt();
		List<T> list = new List<T>();
		for (int i = 0; i < count; i++)
			list.Add(readObject(this));
		return list;
	}

	public List<T> readNumList<T>()
	{
		int count = readInt();
		List<T> list = new List<T>();
		for (int i = 0; i < count; i++)
			list.Add(readNum<T>());
		return list;
	}

	public List<int> readIntList()
	{
		return readNumList<int>();
	}
}
