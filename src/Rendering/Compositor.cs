using System;
using System.Collections.Generic;
using log4net;
using UnityEngine;

namespace LyricSpeaker.Rendering
{
	/// <summary>
	/// Every layer has a camera that renders its own Unity layer into one shared RenderTexture, in
	/// priority order (higher priorities draw later, on top).
	/// </summary>
	public class Compositor : MonoBehaviour
	{
		private static readonly ILog log = LogManager.GetLogger(typeof(Compositor));

		/// <summary>
		/// Layer IDs handed out stay below this one; motions use MAX_LAYER_ID and up (to 31) for
		/// their private cameras.
		/// </summary>
		public const int MAX_LAYER_ID = 27;

		// Free IDs are 3 apart, so a layer's ID-1 and ID+1 hit no other layer. They stop below 25,
		// the mirror layer of Sprint and TextSprint.
		private const int FIRST_FREE_LAYER_ID = 10;
		private const int LAST_FREE_LAYER_ID = 22;
		private const int LAYER_ID_STEP = 3;

		private RenderTexture _renderTexture;
		private readonly List<Layer> _layers = new List<Layer>();
		private float _nextPriority;

		public RenderTexture RenderTexture
		{
			get
			{
				if (_renderTexture == null)
				{
					_renderTexture = new RenderTexture(1920, 1080, 24, RenderTextureFormat.ARGB32);
					_renderTexture.name = "Compositor";
				}
				return _renderTexture;
			}
		}

		/// <summary>
		/// Creates a GameObject with a T layer. A layerId of -1 takes a free ID; a NaN priority
		/// draws above every layer added before. Init is left to the caller.
		/// </summary>
		public T Add<T>(string name, int layerId = -1, float priority = float.NaN) where T : Layer
		{
			return (T)Add(typeof(T), name, layerId, priority);
		}

		public Layer Add(Type type, string name, int layerId = -1, float priority = float.NaN)
		{
			var layer = (Layer)new GameObject(name).AddComponent(type);
			return Add(layer, layerId, priority);
		}

		/// <summary>
		/// Registers an existing layer (one instantiated from a prefab).
		/// </summary>
		public Layer Add(Layer layer, int layerId = -1, float priority = float.NaN)
		{
			if (layerId == -1)
			{
				layerId = FIRST_FREE_LAYER_ID;
				while (_layers.Exists(l => l.ID == layerId))
					layerId += LAYER_ID_STEP;
				if (layerId > LAST_FREE_LAYER_ID)
					throw new InvalidOperationException("No free layer ID for " + layer.name);
			}
			if (float.IsNaN(priority))
				priority = _nextPriority;
			if (Math.Abs(priority) < float.MaxValue)
				_nextPriority = Mathf.Max(_nextPriority, priority + 1);

			layer.Attach(this, layerId, priority);
			_layers.Add(layer);
			log.DebugFormat("Add layer {0}: ID={1}, priority={2}", layer.name, layerId, priority);
			return layer;
		}

		/// <summary>
		/// Unregisters the layer and frees its ID; destroying it is left to the caller.
		/// </summary>
		public void Remove(Layer layer)
		{
			_layers.Remove(layer);
		}

		/// <summary>
		/// A finite camera depth for a priority, strictly between the clear camera (float.MinValue)
		/// and the sender camera (float.MaxValue), with room for depth-1/depth+1 helper cameras.
		/// </summary>
		internal static float DepthOf(float priority)
		{
			return Mathf.Clamp(priority, -1e6f, 1e6f) * 10f;
		}

		private void OnDestroy()
		{
			if (_renderTexture != null)
			{
				_renderTexture.Release();
				Destroy(_renderTexture);
			}
		}
	}
}
