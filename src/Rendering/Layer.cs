using System;
using RSG;
using UnityEngine;

namespace LyricSpeaker.Rendering
{
	/// <summary>
	/// Something on screen: the objects on the Unity layer ID, seen by the layer's own camera and
	/// drawn into the compositor's texture.
	/// </summary>
	public class Layer : MonoBehaviour
	{
		protected Camera _camera;
		protected int _id;
		private float _priority;
		private Compositor _compositor;

		public Camera Camera
		{
			get { return _camera; }
		}

		public int ID
		{
			get { return _id; }
		}

		internal void Attach(Compositor compositor, int id, float priority)
		{
			_compositor = compositor;
			_id = id;
			_priority = priority;
			gameObject.layer = id;
		}

		/// <summary>
		/// Makes the layer camera: a child that sees only this layer, keeps what lower layers drew
		/// (depth-only clear) and shows the z=0 plane 1080 units high.
		/// </summary>
		public virtual void Init()
		{
			_camera = NewGameObject("Camera").AddComponent<Camera>();
			_camera.cullingMask = 1 << _id;
			_camera.clearFlags = CameraClearFlags.Depth;
			_camera.targetTexture = _compositor.RenderTexture;
			_camera.depth = Compositor.DepthOf(_priority);
			_camera.hdr = false;
			_camera.transform.localPosition = new Vector3(0, 0, -540f / Mathf.Tan(_camera.fieldOfView * 0.5f * Mathf.Deg2Rad));
		}

		/// <summary>
		/// A child GameObject on this layer.
		/// </summary>
		protected GameObject NewGameObject(string name)
		{
			var go = new GameObject(name);
			go.layer = _id;
			go.transform.SetParent(transform, false);
			return go;
		}

		/// <summary>
		/// Resolves when the fade has ended; the layer is no longer drawn from then on.
		/// </summary>
		public IPromise FadeOut(float duration)
		{
			var promise = new Promise();
			Action done = () => {
				if (_camera != null) _camera.enabled = false;
				promise.Resolve();
			};
			if (duration > 0f)
				Timer.SetTimeout(duration, done);
			else
				done();
			return promise;
		}

		public virtual void OnDestroy()
		{
			if (_camera != null) _camera.targetTexture = null;
			if (_compositor != null) _compositor.Remove(this);
		}
	}
}
