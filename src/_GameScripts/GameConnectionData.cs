using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;

// Data the server (or an offline resource) sends as a table: row 0 holds the column names, each later row the values
// as strings. A column fills the field "_" + its name ("quantity" fills _qty). Plain classes read row 1 into their
// own fields; the others override readJson.
public class GameConnectionData
{
	public virtual void readJson(JSONObject json)
	{
		readRow(this, json, 1);
	}

	protected static void readTable<T>(JSONObject json, List<T> dataList) where T : new()
	{
		for(int i = 1; isTable(json) && i < json.Count; i++) {
			T data = new T();
			readRow(data, json, i);
			dataList.Add(data);
		}
	}

	protected static void readRow(object target, JSONObject json, int row)
	{
		if(!isTable(json) || row >= json.Count) {
			return;
		}
		JSONObject names = json[0];
		JSONObject values = json[row];
		for(int i = 0; i < names.Count && i < values.Count; i++) {
			setField(target, names[i].str, values[i]);
		}
	}

	static bool isTable(JSONObject json)
	{
		return json != null && json.type == JSONObject.Type.ARRAY && json.Count > 0;
	}

	// A field of a class type (UnitAttrib ...) takes a JSON object whose keys name its fields; an array field a JSON array.
	static void setField(object target, string name, JSONObject value)
	{
		Type type = target.GetType();
		FieldInfo field = type.GetField("_" + (name == "quantity" ? "qty" : name)) ?? type.GetField(name);
		if(field != null) {
			field.SetValue(target, readValue(value, field.FieldType));
		}
	}

	static object readValue(JSONObject value, Type type)
	{
		if(type.IsArray) {
			Array array = Array.CreateInstance(type.GetElementType(), value.Count);
			for(int i = 0; i < value.Count; i++) {
				array.SetValue(readValue(value[i], type.GetElementType()), i);
			}
			return array;
		}
		string text = value.type == JSONObject.Type.STRING ? value.str : value.ToString();
		if(type == typeof(string)) {
			return Util.DecodeEncodedNonAsciiCharacters(text);
		}
		if(type == typeof(DateTime)) {
			double seconds;
			return double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out seconds) ?
				DateTime.Now.AddSeconds(seconds) : DateTime.Parse(text, CultureInfo.InvariantCulture);
		}
		if(type.IsPrimitive) {
			return Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
		}
		object obj = Activator.CreateInstance(type);
		for(int i = 0; i < value.keys.Count; i++) {
			setField(obj, value.keys[i], value[i]);
		}
		return obj;
	}
}
