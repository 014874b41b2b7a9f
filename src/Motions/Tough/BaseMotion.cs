/*
 * Base component for lyric motions. A host sets LyricData, Layer, DefaultCamera and Font, then
 * calls Init and forwards line and word events to the virtual hooks, which do nothing here. The
 * helpers create child objects and cameras on the motion's Layer.
 */
using UnityEngine;
using LyricSpeaker.Core;
using LyricSpeaker.Text;

namespace LyricSpeaker.Motions.Tough
{
	class BaseMotion : MonoBehaviour
	{
		public LyricData    LyricData { get; set; }
		public int          Layer { get; set; }
		public Camera       DefaultCamera { get; set; }     //< default camera
		public SDFFontSubsetAtlas Font { get; set; }

		/// <summary>
		/// The child is parented with worldPositionStays false, so its local transform starts at
		/// identity under the motion. It sits on Layer, so it is drawn only by cameras whose mask
		/// includes that layer.
		/// </summary>
		protected GameObject NewGameObject(string name = "GameObject")
		{
			var go = new GameObject(name);
			go.layer = Layer;
			go.transform.SetParent(transform, false);
			return go;
		}

		/// <summary>
		/// DefaultCamera must be set first. The new camera draws after it (depth + 1) into the same
		/// target. Depth-only clearing keeps the default camera's image, and the culling mask shows
		/// only this Layer; for example, Layer 9 gives mask 512.
		/// </summary>
		protected Camera NewCamera(float nearClipPlane, float farClipPlane)
		{
			var cameraObject = NewGameObject("Camera");
			var camera  = cameraObject.AddComponent<Camera>();
			camera.clearFlags       = CameraClearFlags.Depth;
			camera.cullingMask      = 1 << Layer;
			camera.fieldOfView      = 40f;
			camera.nearClipPlane    = nearClipPlane;
			camera.farClipPlane     = farClipPlane;
			camera.depth            = DefaultCamera.depth + 1;
			camera.hdr              = false;
			camera.targetTexture    = DefaultCamera.targetTexture;

			return camera;
		}

		public virtual void Init()
			{}

		public virtual void OnLineStart(LyricElement el)
		{}

		public virtual void OnWordStart(LyricElement el)
		{}

		public virtual void OnLineEnd(LyricElement el)
		{}

		public virtual void Cleanup()
		{}

		public string TypeName { get { return GetType().Name; } }
	}
}
