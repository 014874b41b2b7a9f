/*
 * Builds a lyric layer that stacks every lyric line in a vertical column, scrolls the column
 * upward across the song's time window, and steers a camera rig toward whichever line sits nearest
 * the middle. Build, which subclasses call because Init throws, sets the timing, requests the
 * font, and creates one box collider per line under a kinematic rigidbody. It also creates a
 * mirror camera that renders layer 25 into a render texture, a TextNoiseMesh fed with those
 * objects, and two camera reference transforms. Once the font arrives, LineStart creates one text
 * mesh per line. From then on, Update repositions lines and colliders through UpdateText, blends
 * the camera between the two references, fires short meteor streaks, and disables the modifier
 * once time passes _tEnd. Playback time is always _lastTimestamp plus the seconds elapsed since
 * CurrentTime was last set.
 */
using System;
using System.Collections.Generic;
using LyricSpeaker.Core;
using LyricSpeaker.Rendering;
using LyricSpeaker.Text;
using UnityEngine;
using UnityEngine.Rendering;
using Random = UnityEngine.Random;

namespace LyricSpeaker.Motions.TextSprint
{
	public class TextSprint : LyricLayer
	{
		private delegate bool Checker(Vector3 size, float marginY, ref Bounds position);

		/// <summary>
		/// Widest unscaled mesh width a line may keep; wider lines are shrunk in LineStart so that,
		/// after the 0.01 factor, no line exceeds 15 world units.
		/// </summary>
		private const float MAX_WIDTH = 1500f;

		/// <summary>
		/// Vertical gap in world units between stacked lines, which is also how far the column
		/// scrolls per line.
		/// </summary>
		public static readonly float   LINE_HEIGHT   = 0.5f;
		public static readonly Bounds  WORLD_BOUNDS  = new Bounds(Vector3.zero, Vector3.one * 9f);
		/// <summary>
		/// The mirror camera renders only this layer, and every text mesh and meteor is placed on
		/// it.
		/// </summary>
		private static readonly int    MIRROR_LAYER  = 25;

		private LyricData _data;
		private SDFFontSubsetAtlas _atlas;
		private SDFTextMesh _currentLine;
		/// <summary>
		/// Kept in data order, so index i matches _modifier[i] and the i-th downward offset in
		/// UpdateText.
		/// </summary>
		private List<SDFTextMesh> _lines;
		/// <summary>
		/// Holds the same meshes as _lines, but UpdateText re-sorts it every frame by distance from
		/// local y = 0, so the front entries are the lines nearest the middle.
		/// </summary>
		private List<SDFTextMesh> _centerLines;

		/// <summary>
		/// World bounds of the line the camera last aimed at; it starts zero-sized at (0,10,0) so
		/// the first move has a direction to travel.
		/// </summary>
		private Bounds    _currentBounds;

		private GameObject  _focus;
		/// <summary>
		/// Blend from 0 to 1 between the previous and next camera reference, driven by the tween in
		/// MoveCameraPosition and reset to 0 after the swap.
		/// </summary>
		private float       _motionBlendValue = 0f;
		private GameObject _nextCameraReference;
		private GameObject _previousCameraReference;
		private AnimationCurve _cameraMotionCurve;

		private TextNoiseMesh      _mesh;
		private Rigidbody          _rootModifier;
		/// <summary>
		/// One collider per lyric line, in the same order as _data.Lines.
		/// </summary>
		private List<BoxCollider>  _modifier;

		private RenderTexture _mirrorTexture;
		private Camera        _mirrorCamera;

		private float     _tStart;
		private float     _tEnd;
		private float     _yStart;
		private float     _yEnd;
		/// <summary>
		/// Static and public, so each Build overwrites the value seen by any other reader.
		/// </summary>
		public static float     _lineDuration;

		private bool   _playing;
		private bool   _inverted;
		/// <summary>
		/// Together with _originTime this anchors the clock; see CurrentTime.
		/// </summary>
		private float  _lastTimestamp;
		private float  _originTime;

		/// <summary>
		/// Id of the running blend tween, so camera moves can be refused until it ends.
		/// </summary>
		private int _camTweenId = 0;
		/// <summary>
		/// Number of meteors currently in flight.
		/// </summary>
		private int _meteorCount = 0;

		public override void Init(LyricData data)
		{
			throw new UnityException("Do not use TextSprint class directly. Use TextSprintDarkside or TextSprintLightside class instead.");
		}

		protected void Build(LyricData data, bool inverted)
		{
			_data = data;

			// Example: a 200 s song with 20 lines gives _tStart 8, _tEnd 189, _yEnd -10 and
			// _lineDuration 181/20 = 9.05 s per line.
			_tStart = 8f;
			_tEnd = _data.Duration - 11f;
			_yStart = 0f;
			_yEnd = _data.Lines.Length * -LINE_HEIGHT;
			_lineDuration = (_tEnd - _tStart) / _data.Lines.Length;

			_inverted = inverted;
			_meteorCount = 0;

			// Alphabet and number glyphs take one face and every other character takes the default
			// entry; the atlas arrives later through OnFontLoaded, so no text mesh exists when
			// Build returns.
			SDFFontLoader.Load(
				new CompositeFontOption[] {
					new CompositeFontOption {
						CharType = CharType.Alphabet,
						FontName = FontNames.A_OTF_GOTHIC_MB101_PRO_B,
					},
					new CompositeFontOption {
						CharType = CharType.Number,
						FontName = FontNames.A_OTF_GOTHIC_MB101_PRO_B,
					},
					new CompositeFontOption {
						CharType = CharType.Default,
                        FontName = FontNames.A_OTF_GOTHIC_MB101_PRO_DB 
					},
				},
				_data.AllText, OnFontLoaded
			);

			_lines = new List<SDFTextMesh>();
			_centerLines = new List<SDFTextMesh>();

			_modifier = new List<BoxCollider>();
			var modifierGroup = NewGameObject("Modifier");
			// A kinematic rigidbody without gravity groups the child box colliders into one
			// compound body that physics never moves.
			_rootModifier = modifierGroup.AddComponent<Rigidbody>();
			_rootModifier.useGravity = false;
			_rootModifier.isKinematic = true;
			// The size and scale set here are only starting values; UpdateText refits every
			// collider to its line each frame.
			foreach (var line in _data.Lines)
			{
				var modifierObj = NewGameObject("Modifier-" + line.Data);
				modifierObj.transform.SetParent(modifierGroup.transform);

				var modifier = modifierObj.AddComponent<BoxCollider>();
				modifier.center = Vector3.zero;
				modifier.size = Vector3.one;
				modifier.transform.localScale = new Vector3(8f, 3f, 10f);
				_modifier.Add(modifier);
			}

            _mirrorTexture = new RenderTexture(1650, 1080, 24, RenderTextureFormat.ARGB32);
            _mirrorTexture.wrapMode = TextureWrapMode.Clamp;
            _mirrorTexture.filterMode = FilterMode.Bilinear;

			{
				var camObj = NewGameObject("MirrorCamera");
				{
					_mirrorCamera = camObj.AddComponent<Camera>();
					_mirrorCamera.clearFlags = CameraClearFlags.SolidColor;
					_mirrorCamera.backgroundColor = Color.black;
					_mirrorCamera.cullingMask = 1 << MIRROR_LAYER;
					_mirrorCamera.fieldOfView = 25f;
					_mirrorCamera.nearClipPlane = 0.1f;
					_mirrorCamera.farClipPlane = 50f;
					// A lower depth makes this camera render before the main one, so the mirror
					// texture is filled before the main camera draws.
					_mirrorCamera.depth = _camera.depth - 1f;
					_mirrorCamera.targetTexture = _mirrorTexture;
					// Placed 13 units along +z and turned 180 degrees so it looks back at the text
					// from behind.
					_mirrorCamera.transform.localPosition = new Vector3(0, 0, 13);
					_mirrorCamera.transform.localEulerAngles = new Vector3(0, 180, 0);

					var meshObj = NewGameObject("Mesh");
					{
			            _mesh = meshObj.AddComponent<TextNoiseMesh>();
			            _mesh.RootModifier = _rootModifier;
			            _mesh.Modifier = _modifier;
			            _mesh.MirrorCamera = _mirrorCamera;
			            _mesh.MirrorTexture = _mirrorTexture;
			            _mesh.Inverted = _inverted;

			            // calc input average
			            if (_data.Beats != null)
			            {
				            float prevTime = 0f;
				            int cnt = 0;
				            float timeSum = 0f;

				            // Averages the gap between consecutive beats over at most the first 50
				            // beats, then doubles it until it reaches 1.5 s; for example, beats
				            // 0.5 s apart give 0.5, then 1.0, then 2.0.
				            for (int i = 0, ci = Mathf.Min(50, _data.Beats.Length); i < ci; ++i)
				            {
					            BeatInfo beat = _data.Beats[i];

					            if (i > 0)
					            {
						            timeSum += beat.Time - prevTime;
						            ++cnt;
					            }

					            prevTime = beat.Time;
				            }

				            float avg = timeSum / cnt;

				            for (; avg < 1.5f; avg *= 2f)
					            ;

				            _mesh._waveIntervalSecs = avg;
			            }

			            _focus = NewGameObject("Focus");
			            _focus.transform.localEulerAngles = new Vector3(-20, 30, -20);
			            // The camera becomes a child of _focus, so rotating the focus orbits the
			            // camera around the origin.
			            _camera.transform.SetParent(_focus.transform, false);

						_camera.fieldOfView = 25f;
						_camera.nearClipPlane = 1f;
						_camera.farClipPlane = 30f;

						// Sets the distance at which a 4-unit-tall slice fills the 25-degree view:
						// tan(12.5°) ≈ 0.2217, so 4 / 0.2217 / 2 ≈ 9.02 units back.
						float length = 4f / Mathf.Tan(_camera.fieldOfView * 0.5f * Mathf.Deg2Rad) / 2;
						_camera.transform.localPosition = new Vector3(0, 0, -length);

			            _motionBlendValue = 0f;

			            _nextCameraReference = NewGameObject("CameraRefA");
						_previousCameraReference = NewGameObject("CameraRefB");

						// Both camera references start with the same position and rotation so the
						// first blend has no jump.
						var cameraReferenceA = _nextCameraReference.transform;
						{
							Vector3 pos = _camera.transform.localPosition;
							_previousCameraReference.transform.position = pos;
							cameraReferenceA.position = pos;

							{
								// One random tilt of up to 10 degrees per axis, shared by both
								// references.
								Quaternion q = Quaternion.Euler(Random.Range(-10f, 10f), Random.Range(-10f, 10f), Random.Range(-10f, 10f));
								_previousCameraReference.transform.rotation = q;
								cameraReferenceA.rotation = q;

								// Custom ease from 0 to 1 that rises steeply at first and flattens
								// toward the end.
								_cameraMotionCurve = new AnimationCurve();
								_cameraMotionCurve.AddKey(new Keyframe(0f, 0f));
								_cameraMotionCurve.AddKey(new Keyframe(0.2746f, 0.3459f, 3.8392f, 3.8392f));
								_cameraMotionCurve.AddKey(new Keyframe(0.5151f, 0.8376f, 0.9566f, 0.9566f));
								_cameraMotionCurve.AddKey(new Keyframe(1f, 1f));
							}
						}

						_currentBounds.size = Vector3.zero;
						_currentBounds.center = new Vector3(0, 10, 0);
					}
				}
			}
		}

		private void OnFontLoaded(SDFFontSubsetAtlas atlas)
		{
			// A layer destroyed while the font loaded frees the atlas at once.
			if (this == null) { atlas.Destroy(); return; }
			// The atlas is owned by this layer from here on and is freed in OnDestroy.
			_atlas = atlas;
			LineStart();
		}

		/// <summary>
		/// Creates one mesh per lyric line and leaves _currentLine pointing at the last one, then
		/// positions everything once and starts a 1.5 s camera move to the first line.
		/// </summary>
		private void LineStart()
		{
			_playing = true;
			float duration = _lineDuration;

			var line = _data.Lines[0];

			float lineIndex = 0f;
			foreach (var chunk in _data.Lines)
			{
				lineIndex += 1;
				var mesh = SDFTextMesh.Build(_atlas);
				mesh.name = chunk.Data;
				mesh.gameObject.layer = MIRROR_LAYER;
				mesh.transform.SetParent(transform, false);
				mesh.Size = 26f;
				mesh.Text = chunk.Data;
				mesh.Color = Color.white;
				mesh.Shearing = 5f * Mathf.Deg2Rad;
				mesh.BuildMesh();
				// ZTest Always draws the text over anything already in the depth buffer.
				mesh.SharedMaterial.SetInt("_ZTest", (int)CompareFunction.Always);

				float origWidth = mesh.Bounds.size.x;
				// Example: a 3000-wide mesh gets ratio 0.5 and scale 0.005, so 15 units; a
				// 1000-wide mesh keeps ratio 1 and scale 0.01, so 10 units.
				float ratio = Mathf.Min(1f, MAX_WIDTH / origWidth);
				float scale = ratio * 0.01f;
				mesh.transform.localScale = Vector3.one * scale;

				origWidth *= scale;

				_lines.Add(mesh);
				_centerLines.Add(mesh);
				_currentLine = mesh;
			}

			UpdateText();

			MoveCameraPosition(_lines[0]);
		}

		private void LineEnd()
		{
			_mesh.DisableModifier();
		}

		/// <summary>
		/// At blend 1 the camera sits on the next reference; on completion the references swap and
		/// the blend returns to 0, so the camera stays put. The modifier is re-enabled only while
		/// still playing.
		/// </summary>
		private void MoveCameraPosition(SDFTextMesh line, float duration = 1.5f)
		{
			// A request made during a running blend is dropped, not queued.
			if (LeanTween.isTweening(_camTweenId))
				return;

			var blendTween = LeanTween
				.value(gameObject, 0f, 1f, duration)
				.setEase(_cameraMotionCurve)
				.setOnUpdate(value => _motionBlendValue = value)
				.setOnComplete(() =>
				{
					var swapTemp = _nextCameraReference;
					_nextCameraReference = _previousCameraReference;
					_previousCameraReference = swapTemp;
					_motionBlendValue = 0f;

					if (_playing && !_mesh.MeshEnabled)
					{
						_mesh.EnableModifier();
					}
				});
			_camTweenId = blendTween.id;

			// Keeps the old bounds so the direction of travel from the old line to the new one can
			// be measured.
			Bounds b = _currentBounds;

			Vector3 pos1 = line.transform.TransformPoint(line.Bounds.min);
			Vector3 pos2 = line.transform.TransformPoint(line.Bounds.max);

			_currentBounds.SetMinMax(pos1, pos2);

			// Stops any drift still running on the next reference before it is repositioned.
			LeanTween.cancel(_nextCameraReference);

			// The reference drifts 1 unit along the travel direction, centred on the new line, at
			// z = -17 over 10 s; when both centres coincide the direction is zero and the
			// reference holds still.
			Vector3 diff = (_currentBounds.center - b.center).normalized;

			const float depth = -17f;

			Vector3 from = _currentBounds.center - diff * 0.5f;
			from.z = depth;
			Vector3 to = _currentBounds.center + diff * 0.5f;
			to.z = depth;

			_nextCameraReference.transform.position = from;
			LeanTween.move(_nextCameraReference, to, 10f)
				.setEase(LeanTweenType.easeInOutSine);

			// Integer overloads of Random.Range exclude the maximum, so x and y fall in -20..-16
			// and z in -5..4 degrees.
			Vector3 rotFrom = new Vector3(
				Random.Range(-20, -15),
				Random.Range(-20, -15),
				Random.Range(-5, 5)
			);
			// The reference starts 5 units behind the chosen angles along this direction and
			// rotates to 5 units past them over 10 s.
			Vector3 rotDiff = (rotFrom - _nextCameraReference.transform.eulerAngles).normalized;
			_nextCameraReference.transform.eulerAngles = rotFrom - rotDiff * 5;

			LeanTween.rotate(_nextCameraReference, rotFrom + rotDiff * 5, 10f)
				.setEase(LeanTweenType.easeInOutSine);
		}

		private void FireMeteor()
		{
			// The check happens before the increment, so at most four meteors exist at once.
			if (_meteorCount > 3)
				return;

			_meteorCount++;

			// Picks randomly among the up to five lines currently nearest the middle.
			SDFTextMesh line = _centerLines[Random.Range(0, Mathf.Min(5, _centerLines.Count))];
			Vector3 lineSize = line.transform.TransformPoint(line.Bounds.size);

			Vector3 ofs = new Vector3(Random.Range(0, lineSize.x * 2), 0, 0);
			// Length is 3 to 6 units, pointing left or right with equal odds.
			float meteorLength = (Random.value * 3 + 3) * (Random.value > 0.5 ? -1 : 1);

			var go = new GameObject("LineText");
			go.gameObject.layer = MIRROR_LAYER;
			go.transform.SetParent(transform, false);
			var l = go.AddComponent<LineRenderer>();
			l.material = new Material(Shader.Find("Particles/Additive"));
			l.SetColors(Color.white, Color.white);
			l.SetWidth(0.015f, 0.015f);

			// Example: length 5 gives time 1 s; the tail starts at 0.8 s and finishes at 1.8 s, so
			// the streak begins retracting before the head is fully out.
			float time = Mathf.Abs(meteorLength) * 0.2f;
			float delay = 0.8f;

			LeanTween.value(gameObject, 0f, 1f, time)
				.setEase(LeanTweenType.easeInOutSine)
				.setOnUpdate(v =>
				{
					// Rebuilt on every update so the streak follows its line as the column
					// scrolls; the -30 degree roll slants it.
					Matrix4x4 t =
						Matrix4x4.TRS(
							line.transform.localPosition + ofs,
							Quaternion.Euler(0, 0, -30),
							Vector3.one
						);
					Vector3 a = t.MultiplyPoint(new Vector3(0, 0, 0));
					Vector3 b = t.MultiplyPoint(new Vector3(meteorLength, 0, 0));
					// First phase: point 0 slides from a to b while point 1 stays at a, so the
					// streak grows.
					l.SetPosition(0, (1 - v) * a + b * v);
					l.SetPosition(1, a);
				});

			LeanTween.value(gameObject, 0f, 1f, time)
				.setDelay(time * delay)
				.setEase(LeanTweenType.easeInOutSine)
				.setOnUpdate(v =>
				{
					Matrix4x4 t =
						Matrix4x4.TRS(
							line.transform.localPosition + ofs,
							Quaternion.Euler(0, 0, -30),
							Vector3.one
						);
					Vector3 a = t.MultiplyPoint(new Vector3(0, 0, 0));
					Vector3 b = t.MultiplyPoint(new Vector3(meteorLength, 0, 0));
					// Second phase: point 1 slides from a to b while point 0 stays at b, so the
					// streak shrinks into b.
					l.SetPosition(1, (1 - v) * a + b * v);
					l.SetPosition(0, b);
				})
				.setOnComplete(() =>
				{
					_meteorCount--;
					// The material was made with new Material for this meteor alone, so it is
					// destroyed along with the object.
					Destroy(l.sharedMaterial);
					Destroy(go);
				});
		}

		/// <summary>
		/// Before the font arrives _lines is empty and _currentLine is null, so only the offset is
		/// computed.
		/// </summary>
		private void UpdateText()
		{
			var MARGIN_Y = LINE_HEIGHT;

			const float rate = 0.9f;

			float currentTime = _lastTimestamp + (Time.time - _originTime);
			// Line i lands on the mesh centre at time _tStart + i * _lineDuration, because the
			// offset falls by LINE_HEIGHT per line duration between _tStart and _tEnd.
			var currentOffset = MathUtils.Map(currentTime, _tStart, _tEnd, _yStart, _yEnd);

			Bounds bounds = _mesh.Bounds;
			Vector3 centeredPosition = bounds.center - new Vector3(0, currentOffset, 0);

			for (int i = 0; i < _lines.Count; i++)
			{
				var modifier = _modifier[i];
				var line = _lines[i];

				float lineScale = line.transform.localScale.x;
				line.transform.localPosition =
					(centeredPosition - (line.Bounds.center * lineScale))
					+ new Vector3(0, -i * MARGIN_Y, 0);

				var a1 = line.transform.TransformPoint(line.Bounds.min);
				var a2 = line.transform.TransformPoint(line.Bounds.max);

				// Scaling x about world x = 0 widens the box for lines near the middle; the
				// collider then takes 90% of that width, the line height plus one margin, and
				// depth 10.
				a1.x *= 1.5f;
				a2.x *= 1.5f;
				Bounds bound = new Bounds();
				bound.SetMinMax(a1, a2);
				modifier.gameObject.transform.position = bound.center;
				modifier.gameObject.transform.localScale = new Vector3(
					bound.size.x * rate,
					bound.size.y + MARGIN_Y,
					10
				);
			}


			// find nearest
			if (_currentLine)
			{
				// Sorts by |local y| in thousandths cast to int, so lines less than 0.001 units
				// apart compare equal; the nearest line to y = 0 comes first.
				_centerLines.Sort((a, b) => (int)(Mathf.Abs(a.transform.localPosition.y * 1000f) - Mathf.Abs(b.transform.localPosition.y * 1000f)));
				var nextLine = _centerLines[0];

				if (!ReferenceEquals(_currentLine, nextLine))
				{
					// The camera retargets only while the modifier is enabled, and then uses a
					// slow 10 s blend.
					if (_mesh.MeshEnabled)
					{
						_currentLine = nextLine;
						MoveCameraPosition(_currentLine, 10f);
					}
				}
			}
		}

		void Update()
		{
			UpdateText();

			// Blends position and rotation between the two references by _motionBlendValue.
			Vector3 prevPosition = _previousCameraReference.transform.position;
			Vector3 targetPosition = _nextCameraReference.transform.position;
			Vector3 synthesis = Vector3.Lerp(prevPosition, targetPosition, _motionBlendValue);

			Vector3 localPosition = synthesis;
			localPosition.z = 0;
			_focus.transform.position = Vector3.zero;

			// The mirror camera takes the blended x and y and sits on the opposite side of the
			// text; references at z = -17 put it at z = 25.5.
			localPosition.z = -synthesis.z * 1.5f;
			_mirrorCamera.transform.position = localPosition;

			localPosition = _camera.transform.localPosition;
			// Replaces the camera's local distance from Build with the blended reference z.
			localPosition.z = synthesis.z;
			_camera.transform.localPosition = localPosition;

			Quaternion prevQuat = _previousCameraReference.transform.rotation;
			Quaternion targetQuat = _nextCameraReference.transform.rotation;
			_focus.transform.rotation = Quaternion.Slerp(prevQuat, targetQuat, _motionBlendValue);

			if (_playing)
			{
				// About a 1% chance per frame, so roughly 0.6 meteors a second at 60 fps.
				if (Random.value > 0.99)
				{
					FireMeteor();
				}

				float currentTime = _lastTimestamp + (Time.time - _originTime);
				// Runs once: after this, meteors stop and the blend completion no longer
				// re-enables the modifier.
				if (currentTime > _tEnd)
				{
					_playing = false;
					LineEnd();
				}
			}
		}

		public override void OnDestroy()
		{
			// Cancels tweens on this object and on every child transform, which covers the blend
			// and meteor tweens registered on gameObject.
			LeanTween.cancel(gameObject);
			foreach (var obj in GetComponentsInChildren<Transform>())
			{
				LeanTween.cancel(obj.gameObject);
			}

			_data = null;

			_atlas?.Destroy();
			_atlas = null;

			// WARN: do not destroy fonts, because fonts are shared

			_mirrorTexture.DiscardContents();
			_mirrorTexture.Release();
			Destroy(_mirrorTexture);
			_mirrorTexture = null;

			foreach (var line in _lines)
			{
				Destroy(line.gameObject);
			}

			base.OnDestroy();
		}

		public override float CurrentTime
		{
			// Example: set to 30 when Time.time is 100, and at 102.5 the layer reads 32.5.
			set
			{
				_lastTimestamp = value;
				_originTime = Time.time;
			}
		}
	}
}
