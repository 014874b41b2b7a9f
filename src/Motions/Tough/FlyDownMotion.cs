/*
 * Shows each lyric line as a randomly scaled, depth-scattered block placed two screen heights
 * below the previous one, and slides a wobbling camera down to it. Init builds the camera, dot
 * particles, a stencil mask, a black frame and a white backdrop, and the stencil-tested parts draw
 * only where stencil value 1 is. OnLineStart lays out a line, tweens _currentY to it and opens the
 * mask, and Update eases the camera toward _currentY.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using LyricSpeaker.Core;
using LyricSpeaker.Text;
using LyricSpeaker.Graphics;

namespace LyricSpeaker.Motions.Tough
{

	class FlyDownMotion : BaseMotion
	{
		Camera _camera;
		WobbleCam _wobble;
		float _viewportWidth;
		float _viewportHeight;
		float _nextY;
		float _currentY;

		GameObject _particle;
		Material _particleMaterial;
		List<LyricTextMesh> _lines;
		GameObject _mask;
		Material _maskMaterial;
		Material _bgMaterial;
		Mesh _maskMesh, _bgMesh;
		MaskFrame _frame;

		public FlyDownMotion ()
		{
		}

		public override void Init ()
		{
			_lines = new List<LyricTextMesh> ();

			_camera = NewCamera (10.0f, 10000.0f);
			// Distance at which 1080 vertical units fill the view: half of 1080 over the tangent
			// of half the FOV, e.g. about 935.3 for a 60° FOV.
			var cz = (1080 / Mathf.Tan (_camera.fieldOfView * Mathf.PI / (360) /* 1/2 FOV radians */) / 2);

			_wobble = _camera.gameObject.AddComponent<WobbleCam> ();
			_wobble.PositionOffset = new Vector3 (0, 0, -cz);
			_wobble.Update ();

			// This always comes back to 1080, because cz was derived from the same FOV; the width
			// follows the aspect, e.g. 1920 at 16:9.
			_viewportHeight = cz * Mathf.Tan (_camera.fieldOfView * 0.5f * Mathf.Deg2Rad) * 2.0f;
			_viewportWidth = _viewportHeight * _camera.aspect;

			// Lines are spaced two viewport heights apart, so the first one is at -2160 and a full
			// empty screen lies between neighbours.
			_nextY = -_viewportHeight * 2;

			var particlePrefab = Resources.Load<GameObject> ("Motions/Particles/Floating Dots");
			_particle = GameObject.Instantiate (particlePrefab);
			_particle.layer = Layer;
			_particle.transform.SetParent (_camera.transform, false);
			_particle.transform.localPosition = new Vector3 (0, -600, 3500);

			var particleRenderer = _particle.GetComponent<ParticleSystemRenderer> ();
			// The material is copied before its stencil changes, so the prefab's own material is
			// left untouched; with Equal against 1, the dots show only inside the mask.
			_particleMaterial = new Material (particleRenderer.sharedMaterial);
			_particleMaterial.SetFloat ("_Stencil", 1);
			_particleMaterial.SetFloat ("_StencilComp", (float)UnityEngine.Rendering.CompareFunction.Equal);
			particleRenderer.sharedMaterial = _particleMaterial;

			var maskMesh = new ShapeMeshBuilder (null);
			maskMesh.Filled = true;
			maskMesh.Rectangle (-_viewportWidth * 0.5f, -_viewportHeight * 0.5f, _viewportWidth, _viewportHeight);
			maskMesh.Update ();

			_mask = NewGameObject ("Mask");
			_mask.AddComponent <MeshFilter> ().sharedMesh = _maskMesh = maskMesh.Mesh;
			var maskRenderer = _mask.AddComponent <MeshRenderer> ();
			_maskMaterial = new Material (Shader.Find ("Lyric Speaker/Mask"));
			_maskMaterial.SetFloat ("_Stencil", 1);
			maskRenderer.sharedMaterial = _maskMaterial;
			_mask.transform.SetParent (_camera.transform, false);
			_mask.transform.localPosition = new Vector3 (0, 0, cz);
			_mask.transform.localScale = Vector3.zero;

			var frameObject = NewGameObject ("MaskFrame");
			_frame = frameObject.AddComponent<MaskFrame> ();
			frameObject.transform.SetParent (_camera.transform, false);
			frameObject.transform.localPosition = new Vector3 (0, 0, cz - 1);

			var bgShape = new ShapeMeshBuilder (null);
			bgShape.Filled = true;
			// This 2000 by 2000 square covers a 1920 by 1080 view, so the mask region becomes
			// white.
			bgShape.Rectangle (-1000, -1000, 2000, 2000);
			bgShape.Update ();

			var backgroundObject = NewGameObject ("White");
			backgroundObject.AddComponent <MeshFilter> ().sharedMesh = _bgMesh = bgShape.Mesh;
			var bgRenderer = backgroundObject.AddComponent <MeshRenderer> ();
			_bgMaterial = new Material (Shader.Find ("Lyric Speaker/Color"));
			_bgMaterial.SetColor ("_Color", Color.white);
			_bgMaterial.SetFloat ("_Stencil", 1);
			_bgMaterial.SetFloat ("_StencilComp", (float)UnityEngine.Rendering.CompareFunction.Equal);
			_bgMaterial.SetInt ("_ZWrite", 0);
			bgRenderer.sharedMaterial = _bgMaterial;
			backgroundObject.transform.SetParent (_camera.transform, false);
			backgroundObject.transform.localPosition = new Vector3 (0, 0, cz);
		}

		public override void OnLineStart (LyricElement el)
		{
			var txt = LyricTextMesh.Create (el, Font, 100, LyricTextMeshOrigin.Center, 0);
			txt.gameObject.layer = Layer;
			txt.transform.SetParent (transform, false);
			txt.SharedMaterial.SetFloat ("_Stencil", 1);
			txt.SharedMaterial.SetFloat ("_StencilComp", (float)UnityEngine.Rendering.CompareFunction.Equal);

			// PackIntoRect gives arrays of word indices per line; on null, every word index goes
			// into one line so the loops below still run.
			var lines = Layout.PackIntoRect (txt, 3, HorizontalAlign.Center, 130);
			if (lines == null) {
				lines = new int[][] { txt.Select ((w, n) => n).ToArray () };
			}

			foreach (var line in lines) {
				var dx = 0.0f;
				foreach (var wordIndex in line) {
					var word = txt [wordIndex];
					if (LyricData.Language == "ja") {
						// Evaluate by characters for Japanese
						foreach (LyricTextMeshElement child in word) {
							RandomScale (child, ref dx);
						}
					} else {
						RandomScale (word, ref dx);
					}
				}
			}

			txt.UpdateBounds ();

			{
				// Camera position z
				var cz = _camera.transform.position.z;

				// Randomly rotates and scales each element
				foreach (var word in txt) {
					// Centres the words on the bounds measured after random scaling, before the
					// depth moves and the fit-to-view scale.
					var pos = word.transform.localPosition;
					pos -= txt.VisibleGlyphBounds.center;
					word.transform.localPosition = pos;

					// Evaluate by characters for Japanese
					if (LyricData.Language == "ja") {
						foreach (LyricTextMeshElement child in word) {
							RandomZMove (child, cz);
							RotZNoise.Setup (child.gameObject, 30, 0.1f, 0.0f);
						}
					} else {
						RandomZMove (word, cz);

						// Find a suitable line
						int lineIndex = 0;
						// First throws InvalidOperationException when a line lacks the word, and
						// the exception is swallowed; lineIndex ends as the last line holding it,
						// or 0.
						for (int l = 0; l < lines.Length; ++l) {
							try {
								int idx = lines[l].First (n => word.Element.Index == n);
								lineIndex = l;
							} catch (InvalidOperationException) {
							}
						}

						RotZNoise.Setup (word.gameObject, 7, 0.1f, (lineIndex % 2 == 0) ? 7 : -7);
					}
				}
			}

			txt.transform.position = new Vector3 (0, _nextY, 0);
			RotZNoise.Setup (txt.gameObject, 30, 0.03f, 0);

			// Randomly scales the lyric
			{
				var scale = UnityEngine.Random.Range (0.75f, 0.9f);
				// Fits the block into a random 75–90% of the view on its tighter axis, e.g. at 0.8
				// a 3000 by 500 text in 1920 by 1080 gets min(0.512, 1.728) = 0.512.
				scale = Mathf.Min (_viewportWidth * scale / txt.VisibleWidth, _viewportHeight * scale / txt.VisibleHeight);
				txt.transform.localScale = new Vector3 (scale, scale, 1);
			}

			_lines.Add (txt);

			{
				// Animate body verticaly
				var dur = el.Next == null ? 1 : Mathf.Min (1.0f, el.Next.Start - el.Start);
				// Lasts one second, or the gap to the next line if that is shorter; the target is
				// _nextY before the decrement below, so the camera heads to the line just placed.
				LeanTween.value (_camera.gameObject, _currentY, _nextY, dur).setEase (LeanTweenType.easeInOutExpo)
					.setOnUpdate ((float y) => _currentY = y)
					.setOnComplete (() => {
						// Trimming only after the scroll ends keeps the line being left visible
						// while the camera moves.
						if (_lines.Count > 2) {
							var oldest = _lines [0];
							_lines.RemoveAt (0);
							Destroy (oldest.gameObject);
						}
					});
				_nextY -= _viewportHeight * 2;

				if (_mask.transform.localScale.x < 0.5f) {
					Open ();
				}
			}
		}

		/// <summary>
		/// Scales an element and shifts it left by dx so the row closes up: half its lost width is
		/// added before the move and half after. Two 100-wide words at 0.5 give delta 50 and move
		/// 25 and 75 left; kanji grow, so their negative delta pushes later elements right.
		/// </summary>
		void RandomScale (LyricTextMeshElement el, ref float dx)
		{
			var scale = SDFFontSubsetAtlas.IsKanji (el.Element.Data [0])
				? UnityEngine.Random.Range (1.0f, 1.5f)
				: UnityEngine.Random.Range (0.5f, 1.0f);
			var delta = el.Width - el.Width * scale;

			dx += delta * 0.5f;
			var pos = el.transform.position;
			pos.x -= dx;
			dx += delta * 0.5f;

			el.transform.position = pos;
			el.transform.localScale = Vector3.one * scale;
		}

		/// <summary>
		/// Sends an element to a random depth and multiplies x, y and size by its new distance from
		/// the camera's z over the old one, keeping its look from the z axis. With the camera at
		/// -935, z = 935 doubles them and z = -200 gives about 0.79.
		/// </summary>
		void RandomZMove (LyricTextMeshElement el, float cz)
		{
			var pos = el.transform.position;

			pos.z = UnityEngine.Random.Range (-200.0f, 2000.0f);
			var scale = (-cz + pos.z) / (-cz);
			pos.x *= scale;
			pos.y *= scale;

			el.transform.position = pos;
			el.transform.localScale *= scale;
		}

		void Open ()
		{
			LeanTween.value (gameObject, 0.0f, 1.0f, 0.3f)
				.setDelay (0.5f).setEase (LeanTweenType.easeOutCubic)
				.setOnUpdate ((float t) => {
					_mask.transform.localScale = Vector3.one * t;
					// While the mask grows from zero, the frame stays solid for the first half and
					// then its hole widens to the full view.
					_frame.Draw (_viewportWidth, _viewportHeight, Mathf.Max (0.0f, ((t - 0.5f) / 0.5f)));
				});
		}

		public override void Cleanup ()
		{
			LeanTween.value (gameObject, 1.0f, 0.0f, 0.2f)
				.setDelay (0.5f).setEase (LeanTweenType.easeOutCubic)
				.setOnUpdate ((float t) => {
					_mask.transform.localScale = Vector3.one * t;
					_frame.Draw (_viewportWidth, _viewportHeight, Mathf.Max (0.0f, ((t - 0.5f) / 0.5f)));
				})
				.setOnComplete (() => Destroy (gameObject));
		}

		void Update ()
		{
			var o = _wobble.PositionOffset;
			// Each frame covers 8% of the remaining gap, e.g. 172.8 of a 2160 gap on the first
			// frame.
			o.y += (_currentY - o.y) * 0.08f;
			_wobble.PositionOffset = o;
		}

		void OnDestroy ()
		{
			// Runtime materials and meshes are not freed with the GameObject, so they are
			// destroyed here.
			Destroy (_particleMaterial);
			_particleMaterial = null;
			Destroy (_maskMaterial);
			_maskMaterial = null;
			Destroy (_bgMaterial);
			_bgMaterial = null;
			Destroy (_maskMesh);
			Destroy (_bgMesh);
		}
	}

}
