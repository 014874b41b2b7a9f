// Stand-in for the Unity engine: Resources. There are no Unity assets: Load reads placeholder files under
// <repo>/Assets/Resources/ — "<path>.prefab.json" gives a GameObject template, "<path>.png" a Texture2D sized from its header.
// LoadAll gives the files in the folder <path> there as TextAssets (none when it does not exist).
//
// Prefab JSON: { "name": "...", "layer": 0, "active": true, "transform": { "localPosition": [x,y,z], ... },
//   "components": [ { "type": "<full or simple type name>", "<member>": <value>, ... } ], "children": [ <same shape> ] }
// A member is a public field or property (or a [SerializeField] field): numbers, bools, strings, enums by name, Vector2/3/4,
// Quaternion and Color as arrays, objects for class members (new instance filled the same way; a Material takes "shader"
// and "_Property": number or [r,g,b,a]) and for struct members (read, filled, written back). A string for an engine
// object member loads it (Shader.Find for a Shader, else Resources.Load).
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text.Json;

namespace UnityEngine
{
	/// <summary>
	/// Empty in this stub, unlike Unity's AsyncOperation, which reports isDone and progress while
	/// the operation runs.
	/// </summary>
	public class AsyncOperation : YieldInstruction
	{
	}

	public static class Resources
	{
		static readonly Dictionary<string, Object> s_cache = new Dictionary<string, Object>();
		static readonly Dictionary<string, Type> s_types = new Dictionary<string, Type>();

		public static T Load<T>(string path) where T : Object => Load(path, typeof(T)) as T;

		public static Object Load(string path, Type systemTypeInstance)
		{
			string file = Path.Combine(Application.dataPath, "Resources", path);
			// Only a prefab JSON (for GameObject or a base type of it) or a PNG (for Texture2D or
			// a base type of it) is loaded; any other asset type gives null here, unlike Unity,
			// which loads any asset kind kept under Resources.
			if (systemTypeInstance.IsAssignableFrom(typeof(GameObject)) && File.Exists(file + ".prefab.json"))
				return Cached(file + ".prefab.json", f =>
				{
					using (var doc = JsonDocument.Parse(File.ReadAllText(f), new JsonDocumentOptions { CommentHandling = JsonCommentHandling.Skip, AllowTrailingCommas = true }))
						return Build(doc.RootElement);
				});
			if (systemTypeInstance.IsAssignableFrom(typeof(Texture2D)) && File.Exists(file + ".png"))
				return Cached(file + ".png", f => Texture2D.FromImageBytes(File.ReadAllBytes(f), Path.GetFileNameWithoutExtension(path)));
			return null;
		}

		public static Object[] LoadAll(string path, Type systemTypeInstance)
		{
			string dir = Path.Combine(Application.dataPath, "Resources", path);
			var found = new List<Object>();
			// Only a TextAsset request finds anything here, one per file directly in the folder;
			// any other type gives an empty array, unlike Unity, which returns the folder's assets
			// of that type.
			if (systemTypeInstance.IsAssignableFrom(typeof(TextAsset)) && Directory.Exists(dir))
				foreach (var f in Directory.GetFiles(dir))
					found.Add(new TextAsset(File.ReadAllText(f)) { name = Path.GetFileNameWithoutExtension(f) });
			return found.ToArray();
		}

		static Object Cached(string file, Func<string, Object> load)
		{
			if (!s_cache.TryGetValue(file, out var o) || o == null)
				s_cache[file] = o = load(file);
			return o;
		}

		/// <summary>
		/// Unloads nothing in this stub, unlike Unity, which frees the loaded assets that nothing
		/// references any more.
		/// </summary>
		public static AsyncOperation UnloadUnusedAssets() => new AsyncOperation();

		static GameObject Build(JsonElement e)
		{
			var go = new GameObject(e.TryGetProperty("name", out var n) ? n.GetString() : "GameObject", false);
			if (e.TryGetProperty("layer", out var layer))
				go.layer = layer.GetInt32();
			if (e.TryGetProperty("active", out var active))
				go.m_ActiveSelf = active.GetBoolean();
			if (e.TryGetProperty("transform", out var t))
				Fill(go.transform, t);
			if (e.TryGetProperty("components", out var components))
			{
				foreach (var c in components.EnumerateArray())
				{
					var type = ResolveType(c.GetProperty("type").GetString());
					object component = typeof(Transform).IsAssignableFrom(type) ? go.AddComponent(type) : go.GetComponent(type);
					if (component == null || component.GetType() != type)
						component = go.AddComponent(type);
					Fill(component, c);
				}
			}
			if (e.TryGetProperty("children", out var children))
				foreach (var c in children.EnumerateArray())
					Build(c).transform.SetParent(go.transform, false);
			return go;
		}

		static Type ResolveType(string name)
		{
			if (s_types.TryGetValue(name, out var found))
				return found;
			foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
			{
				Type[] types;
				try
				{
					types = assembly.GetTypes();
				}
				catch (ReflectionTypeLoadException ex)
				{
					types = ex.Types;
				}
				foreach (var t in types)
				{
					if (t == null || !typeof(Component).IsAssignableFrom(t) || (t.FullName != name && t.Name != name))
						continue;
					if (found == null || t.FullName == name || t.Namespace == "UnityEngine")
						found = t;
				}
			}
			if (found == null)
				throw new UnityException("Prefab component type not found: " + name);
			return s_types[name] = found;
		}

		static void Fill(object target, JsonElement e)
		{
			var type = target.GetType();
			foreach (var p in e.EnumerateObject())
			{
				if (p.Name == "type")
					continue;
				if (target is Material m && (p.Name == "shader" || p.Name.StartsWith("_", StringComparison.Ordinal)))
				{
					if (p.Name == "shader")
						m.shader = Shader.Find(p.Value.GetString());
					else if (p.Value.ValueKind == JsonValueKind.Number)
						m.SetFloat(p.Name, p.Value.GetSingle());
					else
						m.SetColor(p.Name, (Color)Convert(p.Value, typeof(Color), null));
					continue;
				}
				const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
				var prop = type.GetProperty(p.Name, flags);
				if (prop != null && prop.GetMethod != null && prop.GetMethod.IsPublic)
				{
					var value = Convert(p.Value, prop.PropertyType, prop.GetValue(target));
					if (prop.SetMethod != null && prop.SetMethod.IsPublic)
						prop.SetValue(target, value);
					continue;
				}
				FieldInfo field = null;
				for (var t = type; field == null && t != null; t = t.BaseType)
					field = t.GetField(p.Name, flags | BindingFlags.DeclaredOnly);
				if (field == null || !(field.IsPublic || field.IsDefined(typeof(SerializeField), false)))
					throw new UnityException("Prefab member not found: " + type.Name + "." + p.Name);
				field.SetValue(target, Convert(p.Value, field.FieldType, field.GetValue(target)));
			}
		}

		static object Convert(JsonElement v, Type t, object current)
		{
			if (v.ValueKind == JsonValueKind.Null)
				return null;
			if (t == typeof(string))
				return v.GetString();
			if (t == typeof(bool))
				return v.GetBoolean();
			if (t.IsEnum)
				return v.ValueKind == JsonValueKind.String ? Enum.Parse(t, v.GetString(), true) : Enum.ToObject(t, v.GetInt64());
			if (t.IsPrimitive)
				return System.Convert.ChangeType(v.GetDouble(), t);
			if (v.ValueKind == JsonValueKind.Number)
			{
				var implicitFromFloat = t.GetMethod("op_Implicit", new[] { typeof(float) });
				if (implicitFromFloat != null)
					return implicitFromFloat.Invoke(null, new object[] { v.GetSingle() });
			}
			if (v.ValueKind == JsonValueKind.String && typeof(Object).IsAssignableFrom(t))
				return t == typeof(Shader) ? Shader.Find(v.GetString()) : Load(v.GetString(), t);
			if (v.ValueKind == JsonValueKind.Array)
			{
				var f = new List<float>();
				if (t == typeof(Vector2) || t == typeof(Vector3) || t == typeof(Vector4) || t == typeof(Color) || t == typeof(Quaternion))
				{
					foreach (var x in v.EnumerateArray())
						f.Add(x.GetSingle());
					while (f.Count < 4)
						f.Add(t == typeof(Color) && f.Count == 3 ? 1f : 0f);
					if (t == typeof(Vector2))
						return new Vector2(f[0], f[1]);
					if (t == typeof(Vector3))
						return new Vector3(f[0], f[1], f[2]);
					if (t == typeof(Vector4))
						return new Vector4(f[0], f[1], f[2], f[3]);
					if (t == typeof(Color))
						return new Color(f[0], f[1], f[2], f[3]);
					return new Quaternion(f[0], f[1], f[2], f[3]);
				}
				var element = t.IsArray ? t.GetElementType() : t.GetGenericArguments()[0];
				var items = new List<object>();
				foreach (var x in v.EnumerateArray())
					items.Add(Convert(x, element, null));
				if (t.IsArray)
				{
					var a = Array.CreateInstance(element, items.Count);
					for (int i = 0; i < a.Length; i++)
						a.SetValue(items[i], i);
					return a;
				}
				var list = (IList)Activator.CreateInstance(t);
				foreach (var item in items)
					list.Add(item);
				return list;
			}
			object target = t.IsValueType ? current ?? Activator.CreateInstance(t)
				: t == typeof(Material) ? new Material(Shader.Find("Standard"))
				: Activator.CreateInstance(t, true);
			Fill(target, v);
			if (target is Mesh mesh)
				mesh.RecalculateBounds();
			return target;
		}
	}
}
