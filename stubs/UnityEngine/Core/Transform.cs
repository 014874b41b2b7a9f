// Stand-in for the Unity engine: Transform (local TRS, parent/child hierarchy, world <-> local math, hasChanged).
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Transform : Component, IEnumerable
	{
		static long s_stamp;

		internal Vector3 m_LocalPosition;
		internal Quaternion m_LocalRotation = Quaternion.identity;
		internal Vector3 m_LocalScale = Vector3.one;
		internal Transform m_Parent;
		internal List<Transform> m_Children = new List<Transform>();
		// hasChanged: true while this transform or an ancestor changed after the last reset.
		internal long m_ChangeStamp = ++s_stamp;
		internal long m_ResetStamp;

		protected Transform()
		{
		}

		internal void Changed() => m_ChangeStamp = ++s_stamp;

		public bool hasChanged
		{
			get
			{
				long s = 0;
				for (var t = this; t != null; t = t.m_Parent)
					if (t.m_ChangeStamp > s)
						s = t.m_ChangeStamp;
				return s > m_ResetStamp;
			}
			set
			{
				if (value)
					Changed();
				else
					m_ResetStamp = s_stamp;
			}
		}

		public Vector3 localPosition
		{
			get => m_LocalPosition;
			set
			{
				m_LocalPosition = value;
				Changed();
			}
		}

		public Quaternion localRotation
		{
			get => m_LocalRotation;
			set
			{
				m_LocalRotation = value;
				Changed();
			}
		}

		public Vector3 localScale
		{
			get => m_LocalScale;
			set
			{
				m_LocalScale = value;
				Changed();
			}
		}

		public Vector3 localEulerAngles
		{
			get => m_LocalRotation.eulerAngles;
			set => localRotation = Quaternion.Euler(value);
		}

		public Vector3 position
		{
			get => m_Parent == null ? m_LocalPosition : m_Parent.TransformPoint(m_LocalPosition);
			set => localPosition = m_Parent == null ? value : m_Parent.InverseTransformPoint(value);
		}

		public Quaternion rotation
		{
			get => m_Parent == null ? m_LocalRotation : m_Parent.rotation * m_LocalRotation;
			set => localRotation = m_Parent == null ? value : Quaternion.Inverse(m_Parent.rotation) * value;
		}

		public Vector3 eulerAngles
		{
			get => rotation.eulerAngles;
			set => rotation = Quaternion.Euler(value);
		}

		public Vector3 lossyScale => m_Parent == null ? m_LocalScale : Vector3.Scale(m_Parent.lossyScale, m_LocalScale);

		public Vector3 forward => rotation * Vector3.forward;

		public Matrix4x4 localToWorldMatrix
		{
			get
			{
				var m = Matrix4x4.TRS(m_LocalPosition, m_LocalRotation, m_LocalScale);
				return m_Parent == null ? m : m_Parent.localToWorldMatrix * m;
			}
		}

		public Matrix4x4 worldToLocalMatrix
		{
			get
			{
				// (T R S)^-1 = S^-1 R^-1 T^-1, with a zero scale axis mapping to zero.
				var m = Matrix4x4.TRS(Vector3.zero, Quaternion.Inverse(m_LocalRotation), Vector3.one);
				var inv = InverseScale(m_LocalScale);
				for (int c = 0; c < 3; c++)
				{
					m[0, c] *= inv.x;
					m[1, c] *= inv.y;
					m[2, c] *= inv.z;
				}
				var t = m.MultiplyVector(-m_LocalPosition);
				m.m03 = t.x;
				m.m13 = t.y;
				m.m23 = t.z;
				return m_Parent == null ? m : m * m_Parent.worldToLocalMatrix;
			}
		}

		static Vector3 InverseScale(Vector3 s) => new Vector3(s.x == 0f ? 0f : 1f / s.x, s.y == 0f ? 0f : 1f / s.y, s.z == 0f ? 0f : 1f / s.z);

		public Vector3 TransformPoint(Vector3 p)
		{
			var w = m_LocalRotation * Vector3.Scale(m_LocalScale, p) + m_LocalPosition;
			return m_Parent == null ? w : m_Parent.TransformPoint(w);
		}

		public Vector3 TransformPoint(float x, float y, float z) => TransformPoint(new Vector3(x, y, z));

		public Vector3 InverseTransformPoint(Vector3 p)
		{
			var l = m_Parent == null ? p : m_Parent.InverseTransformPoint(p);
			return Vector3.Scale(InverseScale(m_LocalScale), Quaternion.Inverse(m_LocalRotation) * (l - m_LocalPosition));
		}

		public Vector3 TransformDirection(Vector3 d) => rotation * d;

		public void Translate(Vector3 translation) => position += TransformDirection(translation);
		public void Translate(float x, float y, float z) => Translate(new Vector3(x, y, z));

		public void Rotate(Vector3 eulerAngles) => localRotation = m_LocalRotation * Quaternion.Euler(eulerAngles);
		public void Rotate(float xAngle, float yAngle, float zAngle) => Rotate(new Vector3(xAngle, yAngle, zAngle));

		public void RotateAround(Vector3 point, Vector3 axis, float angle)
		{
			var q = Quaternion.AngleAxis(angle, axis);
			position = point + q * (position - point);
			rotation = q * rotation;
		}

		public void LookAt(Vector3 worldPosition, Vector3 worldUp)
		{
			var dir = worldPosition - position;
			if (dir != Vector3.zero)
				rotation = Quaternion.LookRotation(dir, worldUp);
		}

		public Transform parent
		{
			get => m_Parent;
			set => SetParent(value, true);
		}

		public void SetParent(Transform p) => SetParent(p, true);

		public void SetParent(Transform p, bool worldPositionStays)
		{
			if (IsNull(p))
				p = null;
			if (p == m_Parent)
				return;
			for (var a = p; a != null; a = a.m_Parent)
			{
				if (a == this)
				{
					Debug.LogError("Cannot make a transform a child of itself or of its own child: " + name);
					return;
				}
			}
			Vector3 wp = default, ws = default;
			Quaternion wr = default;
			if (worldPositionStays)
			{
				wp = position;
				wr = rotation;
				ws = lossyScale;
			}
			bool wasActive = m_GameObject.activeInHierarchy;
			m_Parent?.m_Children.Remove(this);
			m_Parent = p;
			p?.m_Children.Add(this);
			if (worldPositionStays)
			{
				m_LocalPosition = p == null ? wp : p.InverseTransformPoint(wp);
				m_LocalRotation = p == null ? wr : Quaternion.Inverse(p.rotation) * wr;
				m_LocalScale = p == null ? ws : Vector3.Scale(ws, InverseScale(p.lossyScale));
			}
			Changed();
			EngineLoop.ActivationChanged(m_GameObject, wasActive);
		}

		public int childCount => m_Children.Count;

		public Transform GetChild(int index)
		{
			if (index < 0 || index >= m_Children.Count)
				throw new UnityException("No child at index " + index + " of " + name);
			return m_Children[index];
		}

		/// <summary>A direct child by name, or a descendant by a path of names separated by '/'.</summary>
		public Transform Find(string n)
		{
			var current = this;
			foreach (var part in n.Split('/'))
			{
				if (part.Length == 0)
					continue;
				Transform next = null;
				foreach (var c in current.m_Children)
				{
					if (c.name == part)
					{
						next = c;
						break;
					}
				}
				if (next == null)
					return null;
				current = next;
			}
			return current;
		}

		/// <summary>
		/// Children are copied to an array first, so reparenting children inside a foreach leaves
		/// the loop unchanged. Unity's enumerator reads the live child list by index, so the same
		/// changes there can skip children.
		/// </summary>
		public IEnumerator GetEnumerator() => m_Children.ToArray().GetEnumerator();

		internal override void CopyFrom(Component source, System.Func<object, object> remap)
		{
			var t = (Transform)source;
			m_LocalPosition = t.m_LocalPosition;
			m_LocalRotation = t.m_LocalRotation;
			m_LocalScale = t.m_LocalScale;
		}
	}
}
