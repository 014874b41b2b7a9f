// Stand-in for the Unity engine: Camera (holds its settings with Unity's defaults; renders nothing).
using System;

namespace UnityEngine
{
	public enum CameraClearFlags
	{
		Skybox = 1,
		SolidColor = 2,
		Depth = 3
	}

	public enum TransparencySortMode
	{
		Default = 0,
		Orthographic = 2
	}

	public sealed class Camera : Behaviour
	{
		public float fieldOfView { get; set; } = 60f;
		public float nearClipPlane { get; set; } = 0.3f;
		public float farClipPlane { get; set; } = 1000f;
		public float depth { get; set; }
		public CameraClearFlags clearFlags { get; set; } = CameraClearFlags.Skybox;
		public Color backgroundColor { get; set; } = new Color(0.192f, 0.302f, 0.475f, 0f);
		public int cullingMask { get; set; } = -1;
		public RenderTexture targetTexture { get; set; }
		public bool hdr { get; set; }
		public bool useOcclusionCulling { get; set; } = true;
		public TransparencySortMode transparencySortMode { get; set; }

		/// <summary>Width / height of the target texture when there is one, else of the screen.</summary>
		public float aspect
		{
			// Unity's Camera.aspect can also be set and then keeps that value until ResetAspect;
			// here it is only computed, so it cannot be overridden.
			get
			{
				var t = targetTexture;
				return t != null && t.height != 0 ? (float)t.width / t.height : (float)Screen.width / Screen.height;
			}
		}

		internal override void CopyFrom(Component source, Func<object, object> remap)
		{
			base.CopyFrom(source, remap);
			var c = (Camera)source;
			fieldOfView = c.fieldOfView;
			nearClipPlane = c.nearClipPlane;
			farClipPlane = c.farClipPlane;
			depth = c.depth;
			clearFlags = c.clearFlags;
			backgroundColor = c.backgroundColor;
			cullingMask = c.cullingMask;
			targetTexture = c.targetTexture;
			hdr = c.hdr;
			useOcclusionCulling = c.useOcclusionCulling;
			transparencySortMode = c.transparencySortMode;
		}
	}
}
