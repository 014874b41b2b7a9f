// Stand-in for the Unity engine: Component, Behaviour and MonoBehaviour (scripts; messages and coroutines are run by EngineLoop).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public class Component : Object
	{
		[ThreadStatic] static GameObject t_owner;

		internal GameObject m_GameObject;

		public Component()
		{
			m_GameObject = t_owner;
		}

		internal static Component Create(Type type, GameObject owner)
		{
			var previous = t_owner;
			t_owner = owner;
			try
			{
				return (Component)Activator.CreateInstance(type, true);
			}
			catch (TargetInvocationException e) when (e.InnerException != null)
			{
				throw e.InnerException;
			}
			finally
			{
				t_owner = previous;
			}
		}

		/// <summary>
		/// No destroyed check: a destroyed component still gives its old game object and transform,
		/// where Unity throws MissingReferenceException.
		/// </summary>
		public GameObject gameObject => m_GameObject;
		public Transform transform => m_GameObject.m_Transform;

		public override string name
		{
			get => m_GameObject.name;
			set => m_GameObject.name = value;
		}

		public T GetComponent<T>() => m_GameObject.GetComponent<T>();
		public T GetComponentInChildren<T>() => m_GameObject.GetComponentInChildren<T>();
		public T[] GetComponentsInChildren<T>() => m_GameObject.GetComponentsInChildren<T>();

		/// <summary>Instantiate: copies the values that matter from the original component (references remapped into the clone).</summary>
		internal virtual void CopyFrom(Component source, Func<object, object> remap)
		{
		}
	}

	public class Behaviour : Component
	{
		bool _enabled = true;

		public bool enabled
		{
			get => _enabled;
			set
			{
				if (_enabled == value)
					return;
				_enabled = value;
				if (this is MonoBehaviour b)
					EngineLoop.Refresh(b);
			}
		}

		internal override void CopyFrom(Component source, Func<object, object> remap)
		{
			_enabled = ((Behaviour)source)._enabled;
		}
	}

	public class MonoBehaviour : Behaviour
	{
		internal bool m_Awoken;
		internal bool m_Started;
		internal bool m_OnEnabled;
		internal bool m_Destroying;
		internal readonly List<Coroutine> m_Coroutines = new List<Coroutine>();

		public Coroutine StartCoroutine(IEnumerator routine) => EngineLoop.StartCoroutine(this, routine);

		public void StopCoroutine(IEnumerator routine)
		{
			foreach (var c in m_Coroutines.ToArray())
				if (c.m_Root == routine)
					EngineLoop.StopCoroutine(c);
		}

		internal override void CopyFrom(Component source, Func<object, object> remap)
		{
			base.CopyFrom(source, remap);
			Prefabs.CopySerializedFields(source, this, remap);
		}
	}
}
