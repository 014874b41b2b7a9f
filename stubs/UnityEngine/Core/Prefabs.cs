// Stand-in for the Unity engine: Instantiate of game objects (hierarchy clone, component values copied, then made live).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	internal static class Prefabs
	{
		static readonly Dictionary<Type, FieldInfo[]> s_serialized = new Dictionary<Type, FieldInfo[]>();

		/// <summary>Clones the hierarchy (name + "(Clone)", layer, active state, local TRS, children, components with their values), then runs Awake/OnEnable as Unity does.</summary>
		internal static GameObject Instantiate(GameObject original, Dictionary<Object, Object> map)
		{
			map = map ?? new Dictionary<Object, Object>();
			var root = CloneTree(original, map);
			Func<object, object> remap = v => v is Object o && map.TryGetValue(o, out var m) ? m : v;
			foreach (var pair in map)
				if (pair.Key is Component source)
					((Component)pair.Value).CopyFrom(source, remap);
			root.m_Transform.m_LocalPosition = original.m_Transform.position;
			root.m_Transform.m_LocalRotation = original.m_Transform.rotation;
			root.name = original.name + "(Clone)";
			MakeLive(root);
			EngineLoop.ActivationChanged(root, false);
			return root;
		}

		static GameObject CloneTree(GameObject source, Dictionary<Object, Object> map)
		{
			var go = new GameObject(source.name, false) { layer = source.layer, tag = source.tag };
			go.m_ActiveSelf = source.m_ActiveSelf;
			if (source.m_Transform is RectTransform)
				RectTransform.Replace(go);
			map[source] = go;
			map[source.m_Transform] = go.m_Transform;
			for (int i = 1; i < source.m_Components.Count; i++)
			{
				var c = source.m_Components[i];
				var clone = Component.Create(c.GetType(), go);
				go.m_Components.Add(clone);
				map[c] = clone;
			}
			foreach (var child in source.m_Transform.m_Children)
			{
				var t = CloneTree(child.m_GameObject, map).m_Transform;
				t.m_Parent = go.m_Transform;
				go.m_Transform.m_Children.Add(t);
			}
			return go;
		}

		static void MakeLive(GameObject go)
		{
			go.m_Live = true;
			EngineLoop.Register(go);
			foreach (var child in go.m_Transform.m_Children)
				MakeLive(child.m_GameObject);
		}

		/// <summary>Copies what Unity serializes on a script: public fields and [SerializeField] fields of serializable types (lists and arrays copied one level deep).</summary>
		internal static void CopySerializedFields(Component source, Component target, Func<object, object> remap)
		{
			foreach (var f in SerializedFields(source.GetType()))
				f.SetValue(target, CopyValue(f.GetValue(source), remap));
		}

		static FieldInfo[] SerializedFields(Type type)
		{
			if (!s_serialized.TryGetValue(type, out var fields))
			{
				var list = new List<FieldInfo>();
				const BindingFlags flags = BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
				for (var t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
					foreach (var f in t.GetFields(flags))
						if (!f.IsInitOnly && !f.IsDefined(typeof(NonSerializedAttribute), false) && (f.IsPublic || f.IsDefined(typeof(SerializeField), false)) && IsSerializable(f.FieldType))
							list.Add(f);
				fields = list.ToArray();
				s_serialized[type] = fields;
			}
			return fields;
		}

		static bool IsSerializable(Type t)
		{
			if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t))
				return true;
			if (typeof(Delegate).IsAssignableFrom(t) || t.IsInterface || t.IsAbstract)
				return false;
			if (t.IsArray)
				return t.GetArrayRank() == 1 && IsSerializable(t.GetElementType());
			if (t.IsGenericType)
				return t.GetGenericTypeDefinition() == typeof(List<>) && IsSerializable(t.GetGenericArguments()[0]);
			if (t.Namespace == "UnityEngine")
				return t.IsValueType || t == typeof(AnimationCurve);
			if (t.Namespace != null && t.Namespace.StartsWith("System", StringComparison.Ordinal))
				return false;
			return t.IsDefined(typeof(SerializableAttribute), false);
		}

		static object CopyValue(object value, Func<object, object> remap)
		{
			if (value is Array array)
			{
				var copy = (Array)array.Clone();
				for (int i = 0; i < copy.Length; i++)
					copy.SetValue(remap(copy.GetValue(i)), i);
				return copy;
			}
			if (value is IList list && value.GetType().IsGenericType)
			{
				var copy = (IList)Activator.CreateInstance(value.GetType());
				foreach (var item in list)
					copy.Add(remap(item));
				return copy;
			}
			// Values other than arrays and lists only pass through remap. A field holding an
			// instance of a [Serializable] plain class, or a list or array element of that kind,
			// therefore still points at the original's instance, while Unity's serialization gives
			// the clone its own copy.
			return remap(value);
		}
	}
}
