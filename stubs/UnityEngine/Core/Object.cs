// Stand-in for the Unity engine: Object (base of every engine object; destroyed objects compare equal to null).
using System;
using System.Collections.Generic;
using System.Threading;

namespace UnityEngine
{
	public class Object
	{
		static int s_nextId;

		int _id = Interlocked.Increment(ref s_nextId);
		string _name = "";
		internal bool m_Destroyed;
		internal bool m_PendingDestroy;

		public virtual string name
		{
			get => _name;
			set => _name = value;
		}

		public override string ToString() => m_Destroyed ? "null" : name + " (" + GetType().FullName + ")";
		public override int GetHashCode() => _id;
		public override bool Equals(object other) => other is Object o ? this == o : other == null && m_Destroyed;

		internal static bool IsNull(Object o) => (object)o == null || o.m_Destroyed;

		public static bool operator ==(Object x, Object y)
		{
			bool xn = IsNull(x), yn = IsNull(y);
			if (xn || yn)
				return xn && yn;
			return ReferenceEquals(x, y);
		}

		public static bool operator !=(Object x, Object y) => !(x == y);

		public static implicit operator bool(Object exists) => !IsNull(exists);

		public static void Destroy(Object obj) => EngineLoop.ScheduleDestroy(obj, 0f);
		public static void Destroy(Object obj, float t) => EngineLoop.ScheduleDestroy(obj, t);
		public static void DestroyImmediate(Object obj) => EngineLoop.DestroyNow(obj);

		/// <summary>
		/// The body is empty, so the object is neither marked nor moved; Unity moves it to a
		/// separate scene that is kept across scene loads.
		/// </summary>
		public static void DontDestroyOnLoad(Object target)
		{
		}

		public static Object Instantiate(Object original)
		{
			if (IsNull(original))
				throw new ArgumentException("Instantiate needs an object, not null.");
			if (original is GameObject go)
				return Prefabs.Instantiate(go, null);
			if (original is Component c)
			{
				var map = new Dictionary<Object, Object>();
				Prefabs.Instantiate(c.gameObject, map);
				return map[c];
			}
			var clone = original.CloneObject();
			clone._id = Interlocked.Increment(ref s_nextId);
			clone.m_PendingDestroy = false;
			clone.name = original.name + "(Clone)";
			return clone;
		}

		public static T Instantiate<T>(T original) where T : Object => (T)Instantiate((Object)original);

		/// <summary>A copy of this object for Instantiate; types holding arrays or bags override it to copy them.</summary>
		internal virtual Object CloneObject() => (Object)MemberwiseClone();

		public static T FindObjectOfType<T>() where T : Object => (T)FindObjectOfType(typeof(T));

		public static Object FindObjectOfType(Type type)
		{
			var all = FindObjectsOfType(type);
			return all.Length > 0 ? all[0] : null;
		}

		public static T[] FindObjectsOfType<T>() where T : Object => Array.ConvertAll(FindObjectsOfType(typeof(T)), o => (T)o);

		/// <summary>Live, active game objects and their components of the type (Resources templates are not searched).</summary>
		public static Object[] FindObjectsOfType(Type type)
		{
			var found = new List<Object>();
			foreach (var go in EngineLoop.GameObjects)
			{
				if (go.m_Destroyed || !go.activeInHierarchy)
					continue;
				if (type.IsInstanceOfType(go))
					found.Add(go);
				foreach (var c in go.m_Components)
					if (type.IsInstanceOfType(c))
						found.Add(c);
			}
			return found.ToArray();
		}
	}
}
