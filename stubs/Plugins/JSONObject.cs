// Stand-in for the third-party JSONObject class (a Unity asset the game was built with): only the members the game's
// scripts call, parsing with System.Text.Json. As in the original, .str keeps a string as written (\uXXXX undecoded).
using System.Collections.Generic;
using System.Text.Json;

/// <summary>
/// Keeps no value for true or false, unlike the library's JSONObject, which holds it in b.
/// </summary>
public class JSONObject
{
	public enum Type { NULL, STRING, NUMBER, OBJECT, ARRAY, BOOL }

	public Type type = Type.NULL;
	public List<JSONObject> list = new List<JSONObject>();
	public List<string> keys = new List<string>();
	public string str;
	public float n;
	string _text = "null";

	public JSONObject(string text)
	{
		if(string.IsNullOrEmpty(text))
			return;
		try {
			using(JsonDocument doc = JsonDocument.Parse(text))
				read(doc.RootElement);
		}
		catch(JsonException) {
		}
	}

	JSONObject(JsonElement element)
	{
		read(element);
	}

	void read(JsonElement element)
	{
		_text = element.GetRawText();
		switch(element.ValueKind) {
		case JsonValueKind.String:
			type = Type.STRING;
			str = _text.Substring(1, _text.Length - 2);
			break;
		case JsonValueKind.Number:
			type = Type.NUMBER;
			n = (float)element.GetDouble();
			break;
		case JsonValueKind.True:
		case JsonValueKind.False:
			type = Type.BOOL;
			break;
		case JsonValueKind.Object:
			type = Type.OBJECT;
			foreach(JsonProperty p in element.EnumerateObject()) {
				keys.Add(p.Name);
				list.Add(new JSONObject(p.Value));
			}
			break;
		case JsonValueKind.Array:
			type = Type.ARRAY;
			foreach(JsonElement e in element.EnumerateArray())
				list.Add(new JSONObject(e));
			break;
		}
	}

	public int Count {
		get { return list.Count; }
	}

	public JSONObject this[int index] {
		get { return list[index]; }
	}

	public JSONObject GetField(string name)
	{
		int i = keys.IndexOf(name);
		return i < 0 ? null : list[i];
	}

	public override string ToString()
	{
		return _text;
	}
}
