/*
 * Shows each lyric line as one slanted row that the camera pulls back from, under stencil 3. Init
 * builds a CameraBase → ZMove → camera chain, particles, a hidden mask, a frame and a white
 * backdrop. After a half-second delay, OnLineStart replaces the previous text, turns the whole rig
 * to a random angle, zooms out and shrinks the characters. OnWordStart adds a Diamond on every
 * fourth qualifying word, Update drifts ZMove backward, and Cleanup closes the mask.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using LyricSpeaker.Core;
using LyricSpeaker.Text;
using LyricSpeaker.Graphics;

namespace LyricSpeaker.Motions.Tough
{

	class SlantedTextBack : BaseMotion
	{
		/// <summary>
		/// The mask, frame, backdrop, particles, text and diamonds all use this stencil value.
		/// </summary>
		const int STENCIL_ID = 3;

		Camera _camera;
		float _cameraZ;
		GameObject _cameraBase;
		GameObject _cameraZMove;

		float _viewportWidth;
		float _viewportHeight;

		GameObject _particle;
		Material _particleMaterial;
		GameObject _mask;
		Material _maskMaterial;
		Material _bgMaterial;
		Mesh _maskMesh, _bgMesh;
		MaskFrame _frame;
		LyricTextMesh _text;
		int _lineCount;

		public SlantedTextBack ()
		{
		}

		public override void Init ()
		{
			// Base of the camera rotation and the text
			_cameraBase = NewGameObject ("CameraBase");
			_cameraBase.transform.localPosition = Vector3.zero;

			// Camera z moving Move
			_cameraZMove = NewGameObject ("ZMove");
			_cameraZMove.transform.SetParent (_cameraBase.transform, false);
			_cameraZMove.transform.localPosition = Vector3.zero;

			_camera = NewCamera (10.0f, 10000.0f);
			_camera.transform.SetParent (_cameraZMove.transform);

			_cameraZ = (1080 / Mathf.Tan (_camera.fieldOfView * Mathf.PI / (360) /* 1/2 FOV radians */) / 2);
			// The camera sits cz behind local z = -4500 at the start. OnLineStart later sets the
			// text to -4500 + cz and tweens the camera to -4500, leaving the text at the distance
			// where it fills 1080 units of height.
			_camera.transform.localPosition = new Vector3 (0, 0, -4500 + _cameraZ);

			_viewportHeight = _cameraZ * Mathf.Tan (_camera.fieldOfView * 0.5f * Mathf.Deg2Rad) * 2.0f;
			_viewportWidth = _viewportHeight * _camera.aspect;

			var particlePrefab = Resources.Load<GameObject> ("Motions/Tough/Dots for Slated");
			_particle = GameObject.Instantiate (particlePrefab);
			_particle.layer = Layer;
			_particle.transform.SetParent (transform, false);
			_particle.transform.localPosition = Vector3.zero;

			var particleRenderer = _particle.GetComponent<ParticleSystemRenderer> ();
			_particleMaterial = new Material (particleRenderer.sharedMaterial);
			_particleMaterial.SetFloat ("_Stencil", STENCIL_ID);
			_particleMaterial.SetFloat ("_StencilComp", (float)UnityEngine.Rendering.CompareFunction.Equal);
			particleRenderer.sharedMaterial = _particleMaterial;

			var maskMesh = new ShapeMeshBuilder (null);
			maskMesh.Filled = true;
			maskMesh.Rectangle (-_viewportWidth * 0.5f, -_viewportHeight * 0.5f, _viewportWidth, _viewportHeight);
			maskMesh.Update ();

			_mask = NewGameObject ("Mask");
			_mask.AddComponent <MeshFilter>().sharedMesh = _maskMesh = maskMesh.Mesh;
			var maskRenderer = _mask.AddComponent <MeshRenderer>();
			_maskMaterial = new Material(Shader.Find("Lyric Speaker/Mask"));
			_maskMaterial.SetFloat("_Stencil", STENCIL_ID);
            maskRenderer.sharedMaterial = _maskMaterial;
			_mask.transform.SetParent(_camera.transform, false);
			_mask.transform.localPosition = new Vector3(0, 0, _cameraZ);
            // The mask stays hidden until the first delayed line callback turns it on.
            _mask.SetActive(false);

            var frameObject = NewGameObject("MaskFrame");
            _frame = frameObject.AddComponent<MaskFrame>();
            // The frame exists from here on, but it is only drawn by Cleanup.
            _frame.StencilID = STENCIL_ID;
            frameObject.transform.SetParent(_camera.transform, false);
            frameObject.transform.localPosition = new Vector3(0, 0, _cameraZ - 1);

            var bgShape = new ShapeMeshBuilder (null);
			bgShape.Filled = true;
			bgShape.Rectangle (-1000, -1000, 2000, 2000);
            bgShape.Update();

            var backgroundObject = NewGameObject ("White");
            backgroundObject.AddComponent <MeshFilter> ().sharedMesh = _bgMesh = bgShape.Mesh;
			var bgRenderer = backgroundObject.AddComponent <MeshRenderer> ();
			_bgMaterial = new Material (Shader.Find ("Lyric Speaker/Color"));
			_bgMaterial.SetColor ("_Color", Color.white);
            _bgMaterial.SetFloat("_Stencil", STENCIL_ID);
            _bgMaterial.SetFloat("_StencilComp", (float)UnityEngine.Rendering.CompareFunction.Equal);
            _bgMaterial.SetInt ("_ZWrite", 0);
            bgRenderer.sharedMaterial = _bgMaterial;
            backgroundObject.transform.SetParent (_camera.transform, false);
            backgroundObject.transform.localPosition = new Vector3 (0, 0, _cameraZ);
        }

        public override void OnLineStart(LyricElement el)
        {
            // Everything below waits half a second, capturing el.
            LeanTween.delayedCall(gameObject, 0.5f, new Action(() =>
            {
                _mask.SetActive(true);
                // The text and camera both hang under _cameraBase, so this random turn keeps the
                // text framed the same and only changes the view of things outside it, such as the
                // particles parented to this motion.
                _cameraBase.transform.localEulerAngles = new Vector3(UnityEngine.Random.Range(-90.0f, 90.0f), UnityEngine.Random.Range(-90.0f, 90.0f), UnityEngine.Random.Range(-90.0f, 90.0f));
                _cameraZMove.transform.localPosition = Vector3.zero;

                if (_text != null)
                {
                    // Cancelling first stops the old scale tween's callback from touching
                    // destroyed characters.
                    LeanTween.cancel(_text.gameObject);
                    Destroy(_text.gameObject);
                    _text = null;
                }

                _text = LyricTextMesh.Create(el, Font, 100, LyricTextMeshOrigin.Center, 0);
                _text.gameObject.layer = Layer;
                _text.transform.SetParent(_cameraBase.transform, false);
                _text.SharedMaterial.SetFloat("_Stencil", STENCIL_ID);
                _text.SharedMaterial.SetFloat("_StencilComp", (float)UnityEngine.Rendering.CompareFunction.Equal);

                // Packs all into a single row
                Layout.PackIntoRect(_text, 7, HorizontalAlign.Left, float.NaN);

                // Fits the row to the view width, capped at 2, e.g. 1200 wide gives 1.6 and 600
                // wide gives 2.
                var scale = Mathf.Min(2, _viewportWidth / _text.VisibleWidth);
                _text.transform.localPosition = new Vector3(0, 0, -4500 + _cameraZ);
                _text.transform.localEulerAngles = new Vector3(0, 0, 20);
                _text.transform.localScale = Vector3.one * scale;


                {
                    // for each for the word's bounds will be inconsistent while scaling up.
                    // Use the text bounds.
                    var bounds = _text.VisibleGlyphBounds;
                    var chars = new List<LyricTextMeshElement>();

                    foreach (var word in _text)
                    {
                        // Uses bounds taken once before the loop, as the comment above explains.
                        word.transform.localPosition -= bounds.center;

                        foreach (var ch in word)
                        {
                            chars.Add(ch);
                        }
                    }

                    // Starting at half the final distance and easing back to -4500 over one second
                    // gives a zoom-out that ends cz from the text.
                    _camera.transform.localPosition = new Vector3(0, 0, -4500 + _cameraZ * 0.5f);
                    LeanTween.moveLocalZ(_camera.gameObject, -4500, 1).setEase(LeanTweenType.easeOutExpo);

                    var startScale = 1.0f;
                    var endScale = 0.7f;
                    // The tween sits on the text's GameObject, so the cancel above can stop it.
                    LeanTween.value(_text.gameObject, startScale, endScale, 1).setEase(LeanTweenType.easeOutCubic)
                    .setOnUpdate((float v) =>
                    {
                        var s = Vector3.one * v;
                        foreach (var w in chars)
                        {
                            w.transform.localScale = s;
                        }
                    });
                }

            }));
        }

        public override void OnWordStart(LyricElement el)
        {
            if (el.Index == 1)
            {
                // Post-increment means the 1st, 5th, 9th and later matches spawn a diamond, each
                // one a second later.
                if (_lineCount++ % 4 == 0)
                {
                    LeanTween.delayedCall(1, new Action(() =>
                    {
                        var diamond = NewGameObject("Diamond");
                        var diamondMotion = diamond.AddComponent<Diamond>();
                        diamondMotion.StencilID = STENCIL_ID;
                        diamond.transform.SetParent(_cameraBase.transform, false);
                        // Placed 10 units nearer the camera than the text plane, under _cameraBase
                        // so it turns with the rig.
                        diamond.transform.localPosition = new Vector3(0, 0, -4500 + _cameraZ - 10);

                    }));
                }
            }
        }

        void Update ()
		{
			var pos = _cameraZMove.transform.localPosition;
			// Backs the camera off 0.5 units every frame; OnLineStart resets this drift for each
			// line.
			pos.z -= 0.5f;
			_cameraZMove.transform.localPosition = pos;
		}

		public override void Cleanup ()
		{
			// Same close as FlyDownMotion: the frame closes, the mask shrinks and the object is
			// destroyed.
			LeanTween.value (gameObject, 1.0f, 0.0f, 0.2f)
				.setDelay (0.5f).setEase (LeanTweenType.easeOutCubic)
				.setOnUpdate ((float t) => {
					_mask.transform.localScale = Vector3.one * t;
					_frame.Draw (_viewportWidth, _viewportHeight, Mathf.Max (0.0f, ((t - 0.5f) / 0.5f)));
				})
				.setOnComplete (() => Destroy (gameObject));
		}

        void OnDestroy()
        {
            // Frees the runtime materials and meshes created in Init.
            Destroy(_particleMaterial);
            _particleMaterial = null;
            Destroy(_maskMaterial);
            _maskMaterial = null;
            Destroy(_bgMaterial);
            _bgMaterial = null;
            Destroy(_maskMesh);
            Destroy(_bgMesh);
        }
    }
}
