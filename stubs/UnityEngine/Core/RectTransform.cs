// Stand-in for the Unity engine: RectTransform (a plain anchor/pivot/size model; AddComponent<RectTransform> replaces the Transform).
using System;

namespace UnityEngine
{
	public sealed class RectTransform : Transform
	{
		Vector2 _anchorMin = new Vector2(0.5f, 0.5f);
		Vector2 _anchorMax = new Vector2(0.5f, 0.5f);
		Vector2 _pivot = new Vector2(0.5f, 0.5f);
		Vector2 _sizeDelta = new Vector2(100f, 100f);

		RectTransform()
		{
		}

		internal static RectTransform Replace(GameObject go)
		{
			if (go.m_Transform is RectTransform existing)
				return existing;
			var old = go.m_Transform;
			var rt = (RectTransform)Create(typeof(RectTransform), go);
			rt.m_LocalPosition = old.m_LocalPosition;
			rt.m_LocalRotation = old.m_LocalRotation;
			rt.m_LocalScale = old.m_LocalScale;
			rt.m_Parent = old.m_Parent;
			rt.m_Children = old.m_Children;
			rt.m_ResetStamp = old.m_ResetStamp;
			foreach (var c in rt.m_Children)
				c.m_Parent = rt;
			if (old.m_Parent != null)
				old.m_Parent.m_Children[old.m_Parent.m_Children.IndexOf(old)] = rt;
			go.m_Components[0] = rt;
			go.m_Transform = rt;
			old.m_Destroyed = true;
			return rt;
		}

		Rect ParentRect => m_Parent is RectTransform p ? p.rect : new Rect();

		// The parent-space point the anchors and the pivot put the anchored position relative to.
		Vector2 AnchorReference
		{
			get
			{
				var pr = ParentRect;
				return new Vector2(
					pr.xMin + pr.width * Mathf.LerpUnclamped(_anchorMin.x, _anchorMax.x, _pivot.x),
					pr.yMin + pr.height * Mathf.LerpUnclamped(_anchorMin.y, _anchorMax.y, _pivot.y));
			}
		}

		public Rect rect
		{
			get
			{
				var pr = ParentRect;
				var size = new Vector2(pr.width * (_anchorMax.x - _anchorMin.x), pr.height * (_anchorMax.y - _anchorMin.y)) + _sizeDelta;
				return new Rect(-_pivot.x * size.x, -_pivot.y * size.y, size.x, size.y);
			}
		}

		public Vector2 anchoredPosition
		{
			get => (Vector2)m_LocalPosition - AnchorReference;
			set
			{
				var r = AnchorReference;
				localPosition = new Vector3(r.x + value.x, r.y + value.y, m_LocalPosition.z);
			}
		}

		public Vector2 anchorMin { get => _anchorMin; set => KeepAnchored(() => _anchorMin = value); }
		public Vector2 anchorMax { get => _anchorMax; set => KeepAnchored(() => _anchorMax = value); }
		public Vector2 pivot { get => _pivot; set => KeepAnchored(() => _pivot = value); }

		void KeepAnchored(Action change)
		{
			var a = anchoredPosition;
			change();
			anchoredPosition = a;
		}

		public Vector2 sizeDelta
		{
			get => _sizeDelta;
			set
			{
				_sizeDelta = value;
				Changed();
			}
		}

		public Vector2 offsetMin
		{
			get => anchoredPosition - Vector2.Scale(_sizeDelta, _pivot);
			set
			{
				var d = value - offsetMin;
				sizeDelta = _sizeDelta - d;
				anchoredPosition += Vector2.Scale(d, Vector2.one - _pivot);
			}
		}

		public Vector2 offsetMax
		{
			get => anchoredPosition + Vector2.Scale(_sizeDelta, Vector2.one - _pivot);
			set
			{
				var d = value - offsetMax;
				sizeDelta = _sizeDelta + d;
				anchoredPosition += Vector2.Scale(d, _pivot);
			}
		}

		internal override void CopyFrom(Component source, Func<object, object> remap)
		{
			base.CopyFrom(source, remap);
			if (source is RectTransform r)
			{
				_anchorMin = r._anchorMin;
				_anchorMax = r._anchorMax;
				_pivot = r._pivot;
				_sizeDelta = r._sizeDelta;
			}
		}
	}
}
