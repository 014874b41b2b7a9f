// Stand-in for the Unity engine: Collider, BoxCollider and Rigidbody (values and world bounds only; no physics is simulated).
using System;

namespace UnityEngine
{
	public class Collider : Component
	{
		public bool enabled { get; set; } = true;

		/// <summary>The world-space axis-aligned box around the collider.</summary>
		public virtual Bounds bounds => new Bounds(transform.position, Vector3.zero);

		internal override void CopyFrom(Component source, Func<object, object> remap)
		{
			enabled = ((Collider)source).enabled;
		}
	}

	public sealed class BoxCollider : Collider
	{
		public Vector3 center { get; set; }
		public Vector3 size { get; set; } = Vector3.one;

		public override Bounds bounds
		{
			get
			{
				var t = transform;
				var e = size * 0.5f;
				var b = new Bounds(t.TransformPoint(center), Vector3.zero);
				for (int i = 0; i < 8; i++)
					b.Encapsulate(t.TransformPoint(center + new Vector3((i & 1) == 0 ? -e.x : e.x, (i & 2) == 0 ? -e.y : e.y, (i & 4) == 0 ? -e.z : e.z)));
				return b;
			}
		}

		internal override void CopyFrom(Component source, Func<object, object> remap)
		{
			base.CopyFrom(source, remap);
			var b = (BoxCollider)source;
			center = b.center;
			size = b.size;
		}
	}

	public sealed class Rigidbody : Component
	{
		public bool isKinematic { get; set; }
		public bool useGravity { get; set; } = true;
		public Vector3 velocity { get; set; }

		/// <summary>The point nearest to position on the world box around the enabled colliders of this body and its children.</summary>
		public Vector3 ClosestPointOnBounds(Vector3 position)
		{
			var any = false;
			var b = new Bounds();
			foreach (var c in GetComponentsInChildren<Collider>())
			{
				if (!c.enabled)
					continue;
				if (any)
					b.Encapsulate(c.bounds);
				else
					b = c.bounds;
				any = true;
			}
			return any ? b.ClosestPoint(position) : position;
		}

		internal override void CopyFrom(Component source, Func<object, object> remap)
		{
			var r = (Rigidbody)source;
			isKinematic = r.isKinematic;
			useGravity = r.useGravity;
			velocity = r.velocity;
		}
	}
}
