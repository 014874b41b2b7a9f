using LyricSpeaker.Audio;
using LyricSpeaker.Graphics;
using LyricSpeaker.Rendering;
using UnityEngine;

namespace LyricSpeaker.Motions.Inst1
{
	/// <summary>
	/// The visualizer, shown when there is no lyric data or motion: one bar per band of
	/// MicrophoneInput's peak levels, rising from a base line. The bars hold still while paused.
	/// </summary>
	public class Inst1 : LyricLayer
	{
		[SerializeField]
		private float _width = 1600;
		[SerializeField]
		private float _height = 800;
		[SerializeField]
		private Color _color = Color.black;

		private Transform[] _bars;
		private Mesh _mesh;
		private Material _material;

		public override void Init()
		{
			base.Init();
			var builder = new ShapeMeshBuilder();
			builder.Rectangle(-0.5f, 0, 1, 1);
			builder.Update();
			_mesh = builder.Mesh;
			_material = MaterialLibrary.CreateColor(_color);
		}

		private void Update()
		{
			var levels = MicrophoneInput.PeakLevels;
			if (levels == null || _pausing) return;

			// The band count follows MicrophoneInput.BandType, so the bars are rebuilt when it changes.
			if (_bars == null || _bars.Length != levels.Length)
			{
				BuildBars(levels.Length);
			}
			float step = _width / levels.Length;
			for (int i = 0; i < levels.Length; i++)
			{
				_bars[i].localScale = new Vector3(step * 0.8f, Mathf.Max(1, Mathf.Clamp01(levels[i]) * _height), 1);
			}
		}

		private void BuildBars(int count)
		{
			if (_bars != null)
			{
				foreach (var bar in _bars) Destroy(bar.gameObject);
			}
			_bars = new Transform[count];
			float step = _width / count;
			for (int i = 0; i < count; i++)
			{
				var go = NewGameObject("Bar" + i);
				go.AddComponent<MeshFilter>().sharedMesh = _mesh;
				go.AddComponent<MeshRenderer>().sharedMaterial = _material;
				go.transform.localPosition = new Vector3((i + 0.5f) * step - _width / 2, -_height / 2, 0);
				_bars[i] = go.transform;
			}
		}

		public override void OnDestroy()
		{
			if (_mesh != null) Destroy(_mesh);
			if (_material != null) Destroy(_material);
			base.OnDestroy();
		}
	}
}
