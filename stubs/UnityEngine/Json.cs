// Stand-in for the Unity engine: JsonUtility.FromJsonOverwrite, which fills an object's serialized fields the way
// Unity's scene loading does. A string given for a field of an Object type resolves by name: a registered asset,
// a text asset or texture from Resources, or an object of the scene (by name or "/path").
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.Json;

namespace UnityEngine
{
	public static class JsonUtility
	{
		public static void FromJsonOverwrite(string json, object objectToOverwrite)
		{
			using JsonDocument doc = JsonDocument.Parse(json, new JsonDocumentOptions { CommentHandling = JsonCommentHandling.Skip, AllowTrailingCommas = true });
			Fill(objectToOverwrite, doc.RootElement);
		}

		static void Fill(object target, JsonElement e)
		{
			Type t = target.GetType();
			foreach (JsonProperty p in e.EnumerateObject())
			{
				// Any instance field matches here, private ones without SerializeField included,
				// while Unity's JsonUtility fills only fields its serializer handles.
				FieldInfo f = FindField(t, p.Name);
				if (f != null) { f.SetValue(target, Convert(p.Value, f.FieldType, f.GetValue(target))); continue; }
				// Writable public properties are set here too, whereas Unity's JsonUtility ignores
				// properties altogether.
				PropertyInfo prop = t.GetProperty(p.Name, BindingFlags.Public | BindingFlags.Instance);
				if (prop != null && prop.CanWrite) { prop.SetValue(target, Convert(p.Value, prop.PropertyType, prop.CanRead ? prop.GetValue(target) : null)); continue; }
				// A JSON key that matches neither a field nor a property throws here, unlike
				// Unity's JsonUtility, which skips unknown keys without error.
				throw new ArgumentException("JsonUtility: " + t.Name + " has no field " + p.Name);
			}
			Defaults(target, 0);
		}

		// As Unity's serializer does: serialized strings, arrays, lists and plain classes left out are empty, never null.
		static void Defaults(object target, int depth)
		{
			if (depth > 8) return;
			foreach (FieldInfo f in Runtime.SerializedFields(target.GetType()))
			{
				if (f.GetValue(target) != null) continue;
				Type ft = f.FieldType;
				if (ft == typeof(string)) f.SetValue(target, "");
				else if (ft.IsArray) f.SetValue(target, Array.CreateInstance(ft.GetElementType(), 0));
				else if (ft.IsGenericType && ft.GetGenericTypeDefinition() == typeof(List<>)) f.SetValue(target, Activator.CreateInstance(ft));
				else if (!ft.IsValueType && ft.IsSerializable && !typeof(Object).IsAssignableFrom(ft) && ft.GetConstructor(Type.EmptyTypes) != null)
				{
					object o = Activator.CreateInstance(ft);
					Defaults(o, depth + 1);
					f.SetValue(target, o);
				}
			}
		}

		static FieldInfo FindField(Type t, string name)
		{
			for (; t != null; t = t.BaseType)
			{
				FieldInfo f = t.GetField(name, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly);
				if (f != null) return f;
			}
			return null;
		}

		static object Convert(JsonElement v, Type type, object existing)
		{
			if (v.ValueKind == JsonValueKind.Null) return null;
			if (type == typeof(string)) return v.ValueKind == JsonValueKind.String ? v.GetString() : v.GetRawText();
			if (type.IsEnum) return v.ValueKind == JsonValueKind.String ? Enum.Parse(type, v.GetString()) : Enum.ToObject(type, v.GetInt64());
			if (type == typeof(bool)) return v.ValueKind == JsonValueKind.Number ? v.GetInt32() != 0 : v.GetBoolean();
			if (type.IsPrimitive) return System.Convert.ChangeType(v.ValueKind == JsonValueKind.String ? v.GetString() : v.GetRawText(), type, System.Globalization.CultureInfo.InvariantCulture);
			if (type.IsArray)
			{
				Type et = type.GetElementType();
				JsonElement[] items = v.EnumerateArray().ToArray();
				Array old = existing as Array;
				Array a = Array.CreateInstance(et, items.Length);
				for (int i = 0; i < items.Length; i++) a.SetValue(Convert(items[i], et, old != null && i < old.Length ? old.GetValue(i) : null), i);
				return a;
			}
			if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
			{
				Type et = type.GetGenericArguments()[0];
				IList list = (IList)Activator.CreateInstance(type);
				foreach (JsonElement item in v.EnumerateArray()) list.Add(Convert(item, et, null));
				return list;
			}
			if (typeof(Object).IsAssignableFrom(type))
			{
				if (v.ValueKind == JsonValueKind.String) return Resolve(v.GetString(), type);
				if (existing == null && typeof(Component).IsAssignableFrom(type))
					existing = new GameObject(type.Name).AddComponent(type);
				object o = existing ?? Activator.CreateInstance(type, true);
				Fill(o, v);
				return o;
			}
			object target = existing ?? Activator.CreateInstance(type, true);
			Fill(target, v);
			return target;
		}

		static Object Resolve(string name, Type type)
		{
			if (string.IsNullOrEmpty(name)) return null;
			string[] path = name.Split('/', 2);
			Object asset = Resources.Registered(name);
			if (asset == null && path.Length == 2 && Resources.Registered(path[0]) is GameObject root)
				asset = root.transform.Find(path[1])?.gameObject;
			if (asset != null)
			{
				if (type.IsInstanceOfType(asset)) return asset;
				if (asset is GameObject pg && typeof(Component).IsAssignableFrom(type)) return pg.GetComponent(type);
			}
			if (type == typeof(TextAsset) || type == typeof(Texture2D) || type == typeof(Texture)) return Resources.Load(name, type);
			if (type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type))
			{
				GameObject go = GameObject.Find(name) ?? Runtime.Live.FirstOrDefault(g => g.name == name);
				if (go == null) throw new ArgumentException("JsonUtility: no object named " + name);
				return type == typeof(GameObject) ? go : go.GetComponent(type);
			}
			Object made = (Object)Activator.CreateInstance(type, true);
			made.name = name;
			return made;
		}
	}
}
