/*
 * Plays one lyric line as a layered animation. A camera rig carries a stencil mask, its frame, a
 * white backdrop and a particle field, and each word flies in from the right while the view drifts
 * back and rotates. Init builds the rig once, OnLineStart lays out the text and slides the mask
 * in, and OnWordStart animates each word. OnLineEnd blinks the letters away and starts the
 * particles, and Cleanup shrinks the mask and destroys the object, whose OnDestroy frees what Init
 * made.
 */
using System.Linq;
using UnityEngine;
using LyricSpeaker.Graphics;
using LyricSpeaker.Text;

namespace LyricSpeaker.Motions.Tough
{
	class FlyBackMotion : BaseMotion
	{
		/// <summary>
		/// The mask writes this stencil value, and the particles, the backdrop and the text draw
		/// only where the stencil equals it.
		/// </summary>
		const int STENCIL_ID = 2;

		Camera _camera;

		float _viewportWidth, _viewportHeight;

		int _rotateDirection = 1;

		GameObject _particle;
		Material _particleMaterial;

		GameObject _mask;
		Material _maskMaterial;

		Material _bgMaterial;

		Mesh _maskMesh, _bgMesh;

		MaskFrame _frame;

		GameObject _textBase;
		LyricTextMesh _text;

		public override void Init()
		{
			_camera = NewCamera(100, 100000);
			_rotateDirection = (Random.value < 0.5f) ? -1 : 1;

			// This is the distance at which a plane 1080 units tall exactly fills the vertical
			// field of view. The mask, the frame and the backdrop sit at this depth.
			float d = 1080 / Mathf.Tan(_camera.fieldOfView * Mathf.Deg2Rad / 2) / 2;
			_camera.transform.localPosition = new Vector3(0, 0, -d);

			// This inverts the previous step, so the height always comes out as 1080 units; with a
			// 16:9 aspect the width is 1920.
			_viewportHeight = d * Mathf.Tan(_camera.fieldOfView * Mathf.Deg2Rad * 0.5f) * 2;
			_viewportWidth = _viewportHeight * _camera.aspect;

			//
			// Particle
			//
			var prefab = Resources.Load<GameObject>("Motions/Tough/Dots for FlyBack");

			_particle = Object.Instantiate(prefab);
			_particle.SetActive(false);

			_particle.layer = Layer;

			_particle.transform.SetParent(_camera.transform, false);
			_particle.transform.localPosition = new Vector3(0, 0, 6000);

			var psr = _particle.GetComponent<ParticleSystemRenderer>();
			// The material is copied so the stencil settings below leave the prefab's shared
			// material untouched; OnDestroy frees this copy.
			_particleMaterial = new Material(psr.sharedMaterial);
			_particleMaterial.SetFloat("_Stencil", STENCIL_ID);
			_particleMaterial.SetFloat("_StencilComp", (float)UnityEngine.Rendering.CompareFunction.Equal);
			psr.sharedMaterial = _particleMaterial;

			//
			// Mask
			//
			var maskMesh = new ShapeMeshBuilder();
			maskMesh.Filled = true;
			maskMesh.Rectangle(-_viewportWidth * 0.5f, -_viewportHeight * 0.5f, _viewportWidth, _viewportHeight);
			maskMesh.Update();

			_mask = NewGameObject("Mask");

			var mf = _mask.AddComponent<MeshFilter>();
			mf.sharedMesh = _maskMesh = maskMesh.Mesh;

			var mr = _mask.AddComponent<MeshRenderer>();
			_maskMaterial = new Material(Shader.Find("Lyric Speaker/Mask"));
			_maskMaterial.SetFloat("_Stencil", STENCIL_ID);
			mr.sharedMaterial = _maskMaterial;

			_mask.transform.SetParent(_camera.transform, false);
			// The mask starts one viewport width to the right, fully out of view, and OnLineStart
			// tweens its x back to 0.
			_mask.transform.localPosition = new Vector3(_viewportWidth, 0, d);

			//
			// MaskFrame
			//
			var md = NewGameObject("MaskFrame");

			_frame = md.AddComponent<MaskFrame>();
			_frame.StencilID = STENCIL_ID;

			md.transform.SetParent(_camera.transform, false);
			// The frame sits one unit nearer the camera than the mask, so it draws in front of it.
			md.transform.localPosition = new Vector3(0, 0, d - 1);

			//
			// White BG (behind mask)
			//

			var bgMesh = new ShapeMeshBuilder();
			bgMesh.Filled = true;
			bgMesh.Rectangle(-1000, -1000, 2000, 2000);
			bgMesh.Update();

			var bg = NewGameObject("White");

			mf = bg.AddComponent<MeshFilter>();
			mf.sharedMesh = _bgMesh = bgMesh.Mesh;

			mr = bg.AddComponent<MeshRenderer>();
			_bgMaterial = new Material(Shader.Find("Lyric Speaker/Color"));
			_bgMaterial.SetColor("_Color", Color.white);
			_bgMaterial.SetFloat("_Stencil", STENCIL_ID);
			_bgMaterial.SetFloat("_StencilComp", (float)UnityEngine.Rendering.CompareFunction.Equal);
			// With depth writes off, the white plane at the mask's depth doesn't depth-reject
			// layers drawn after it.
			_bgMaterial.SetInt("_ZWrite", 0);

			mr.sharedMaterial = _bgMaterial;

			bg.transform.SetParent(_camera.transform, false);
			bg.transform.localPosition = new Vector3(0, 0, d);

			_textBase = NewGameObject("TextBase");
		}

		public override void OnLineStart(Core.LyricElement el)
		{
			_text = LyricTextMesh.Create(el, Font, 100f);
			_text.gameObject.layer = Layer;

			_text.transform.SetParent(_textBase.transform, false);
			_text.SharedMaterial.SetFloat("_Stencil", STENCIL_ID);
			_text.SharedMaterial.SetFloat("_StencilComp", (float)UnityEngine.Rendering.CompareFunction.Equal);

			var chunks = Layout.PackIntoRect(_text, 3.0f, HorizontalAlign.Left, 130);

			if (chunks == null){
				// If packing returns no layout, one chunk holds every word index, e.g. 0, 1, 2 for
				// three words.
				chunks = new[] { _text.Select((w, n) => n).ToArray() };
			}

			float s = _viewportWidth / _text.VisibleWidth;
			foreach (var ids in chunks)
			{
				// Each chunk gets a single random horizontal shift, so the words inside one chunk
				// stay aligned with each other.
				float offset = Random.Range(-30f, 30) * s;
				for (int i = 0; i < ids.Length; i ++){
					var p = _text[ids[i]].transform.localPosition;
					p.x += offset;
					_text[ids[i]].transform.localPosition = p;
				}
			}

			// The bounds must be refreshed after the words move, or the scale and centring below
			// would use the unshifted layout.
			_text.UpdateBounds();

			s = _viewportWidth / _text.VisibleWidth;
			// This centres the glyph bounds on the parent's origin and scales the line so it spans
			// exactly the viewport width.
			_text.transform.localPosition = -_text.VisibleGlyphBounds.center * s;
			_text.transform.localScale = Vector3.one * s;
			foreach (var w in _text)
				w.Alpha = 0;

			LeanTween.moveLocalX(_mask.gameObject, 0, 0.5f).setDelay(0.3f).setEase(LeanTweenType.easeOutCubic);
		}

		public override void OnWordStart(Core.LyricElement el)
		{
			var word = _text[el.Index];
			var p = word.transform.localPosition;
			float x = p.x;
			// The word starts one line width to the right, then eases back to its laid-out x over
			// one second while it fades in.
			p.x += _text.VisibleWidth;
			word.transform.localPosition = p;

			LeanTween.moveLocalX(word.gameObject, x, 1).setEase(LeanTweenType.easeOutCubic);
			LeanTween.value(word.gameObject, 0, 1, 1).setEase(LeanTweenType.easeInCubic).setOnUpdate(delegate (float v)
			{
				word.Alpha = v;
			});
		}

		public override void OnLineEnd(Core.LyricElement el)
		{
			// The inner 0.4 s wait equals BlinkHide's longest delay plus its duration (0.2 + 0.2),
			// so every letter is hidden before the text is destroyed.
			LeanTween.delayedCall(gameObject, 2, delegate ()
			{
				_particle.SetActive(true);

				foreach (var w in _text)
					foreach (var ch in w)
						BlinkHide(ch);

				LeanTween.delayedCall(_text.gameObject, 0.4f, delegate ()
				{
					var sys = _particle.GetComponent<ParticleSystem>();
					var emission = sys.emission;
					var rate = emission.rate;
					rate.constant = 3;
					emission.rate = rate;

					Object.Destroy(_text);
					_text = null;
				});
			});
		}

		void BlinkHide(LyricTextMeshElement ch)
		{
			// After a random delay of 0 to 0.2 s, the letter flickers for 0.2 s, each update
			// picking alpha 0 or 1 with equal odds, and ends at 0.
			LeanTween.value(ch.gameObject, 0, 1, 0.2f).setDelay(Random.Range(0, 0.2f)).setOnUpdate(delegate (float v){
				ch.Alpha = Random.value < 0.5f ? 0 : 1;
			}).setOnComplete(delegate(){
				ch.Alpha = 0;
			});
		}

		void Update()
		{
			// The step is per frame, not time-scaled: at 60 fps the camera backs off 180 units a
			// second, carrying its child mask, frame, backdrop and particles.
			var cur = _camera.transform.localPosition;
			cur.z -= 3;
			_camera.transform.localPosition = cur;

			var euler = _camera.transform.localEulerAngles;
			euler.z -= 0.02f * _rotateDirection;
			_camera.transform.localEulerAngles = euler;

			euler = _textBase.transform.localEulerAngles;
			// The text base turns at a different rate from the camera, so the text drifts in angle
			// against the frame.
			euler.z -= 0.035f * _rotateDirection;
			_textBase.transform.localEulerAngles = euler;
		}

		public override void Cleanup()
		{
			LeanTween.value(gameObject, 1, 0, 0.2f).setDelay(0.5f).setEase(LeanTweenType.easeOutCubic)
				.setOnUpdate(delegate (float t)
				{
					_mask.transform.localScale = Vector3.one * t;
					// The frame progress falls from 1 to 0 as t goes from 1 to 0.5 (t = 0.75 gives
					// 0.5) and is clamped to 0 after that.
					_frame.Draw(_viewportWidth, _viewportHeight, UnityEngine.Mathf.Max(0, (t - 0.5f) / 0.5f));
				})
				.setOnComplete(delegate()
				{
					// Destroying the object triggers OnDestroy, which frees the resources Init
					// created.
					Destroy(gameObject);
				});
		}

		void OnDestroy()
		{
			// Materials and meshes created with new are not released with the GameObject, so each
			// one is destroyed here.
			Object.Destroy(_particleMaterial);
			_particleMaterial = null;

			Object.Destroy(_maskMaterial);
			_maskMaterial = null;

			Object.Destroy(_bgMaterial);
			_bgMaterial = null;

			Object.Destroy(_maskMesh);
			Object.Destroy(_bgMesh);
		}
	}
}
