/*
 * Builds a save line one token at a time: put adds a comma before every token but the first.
 * Numbers use the invariant culture, strings are quoted with backslash escapes, and objects are
 * framed by markers around the fields they write themselves. Lists write their count first, so
 * SaveDeserializer knows how many tokens follow, and ToString returns the line so far.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

// One line of comma separated tokens: numbers, quoted strings with \-escapes, "{" ... "}" around a class object, "~" for a null object.
public class SaveSerializer
{
	StringBuilder _sb = new StringBuilder();

	void put(string token)
	{
		if (_sb.Length > 0)
			_sb.Append(',');
		_sb.Append(token);
	}

	public void writeInt(int value) { put(value.ToString(CultureInfo.InvariantCulture)); }
	public void writeUInt(uint value) { put(value.ToString(CultureInfo.InvariantCulture)); }
	public void writeLong(long value) { put(value.ToString(CultureInfo.InvariantCulture)); }

	public void writeString(string value)
	{
		StringBuilder sb = new StringBuilder("\"");
		// A null string is written as an empty one and reads back as empty, not null.
		foreach (char c in value ?? string.Empty)
		{
			switch (c)
			{
			case '"': sb.Append("\\\""); break;
			case '\\': sb.Append("\\\\"); break;
			case '\n': sb.Append("\\n"); break;
			case '\r': sb.Append("\\r"); break;
			default: sb.Append(c); break;
			}
		}
		put(sb.Append('"').ToString());
	}

	public void writeDateTimeSec(DateTime value)
	{
		writeLong(value.Ticks / TimeSpan.TicksPerSecond);
	}

	public void writeClassObject(ISaveSerializable obj)
	{
		if (obj == null)
		{
			put("~");
			return;
		}
		put("{");
		obj.AppendSaveString(this);
		put("}");
	}

	public void writeClassObjectArray<T>(List<T> list) where T : ISaveSerializable
	{
		// A null list and an empty one both write count 0.
		writeInt(list == null ? 0 : list.Count);
		if (list != null)
			foreach (T obj in list)
				writeClassObject(obj);
	}

	public void writeNumArray<T>(List<T> list) where T : IFormattable
	{
		writeInt(list == null ? 0 : list.Count);
		if (list != null)
			foreach (T value in list)
				put(value.ToString(null, CultureInfo.InvariantCulture));
	}

	public override string ToString()
	{
		return _sb.ToString();
	}
}
