/*
 * Plays one lyric layer by driving a Sequencer over the lyric data and handing its events to
 * whichever SubMotion is current. Init subscribes the sequencer events, starts an asynchronous
 * font-atlas load and adds a disabled Invert effect to the camera. Start builds the particle and
 * interlude objects and installs the interlude motion first. Init must run before Start, because
 * InitInterlude parents to _cameraTransform. Each non-blank line start, and each long gap after a
 * line, makes NextMotion dispose the current motion and pick a new one. Sub-motions call back into
 * TweenLookAt and read Particles, Interlude and CameraTransform.
 */
using System.Collections;
using System.Collections.Generic;
using LyricSpeaker.Core;
using LyricSpeaker.Rendering;
using LyricSpeaker.Text;
using UnityEngine;
using UnityStandardAssets.ImageEffects;

namespace LyricSpeaker.Motions.Depressed
{
	/// <summary>
	/// DEPRESSED MODE モーション
	/// </summary>
	public class Depressed : LyricLayer
	{
		// screen resolution constants
		public static readonly float SCREEN_WIDTH = 1680f;

		public static readonly float SCREEN_HEIGHT = 1050f;

		/// <summary>
		/// Depth along the camera's local z: Motion1A places line meshes this far ahead of the
		/// camera, and MotionChorus stops the camera this far behind a line piece.
		/// </summary>
		public static readonly float CameraZ = 1000f;

		#region コアモチーフ
		LyricData _data;
		Sequencer _sequencer;
		SDFFontSubsetAtlas _atlas;
		#endregion コアモチーフ

		#region 背景モチーフ
		SubMotion _motion;
		/// <summary>
		/// Type of the last randomly picked line motion. It is removed from the next candidate
		/// list, so the same type does not repeat back to back while alternatives exist. Chorus and
		/// interlude switches leave it unchanged.
		/// </summary>
		System.Type _lastMotion;
		/// <summary>
		/// Holds at most one pending switch, because OnLineEnd stops the previous coroutine before
		/// it stores a new one.
		/// </summary>
		IEnumerator _nextMotion; // pending delayed switch
		Invert _invertEffect; // 反転エフェクト
		ParticleSystem _particles; // 粒子エフェクト
		public ParticleSystem Particles
		{
			get { return _particles; }
		}
		Transform _cameraTransform;
		public Transform CameraTransform
		{
			get { return _cameraTransform; }
		}
		ShapeRenderer _interlude; // 間奏モチーフ
		public ShapeRenderer Interlude
		{
			get { return _interlude; }
		}
		/// <summary>
		/// Set once in Init. When true, Motion1A draws its rectangle effect per character instead
		/// of per word.
		/// </summary>
		bool _characterAnimation = false;
		public bool CharacterAnimation
		{
			get { return _characterAnimation; }
		}
		#endregion 背景モチーフ

		public override void Init(LyricData data)
		{
			base.Init();
			_data = data;

			// シーケンサ初期化
			_sequencer = new Sequencer(data);
			_sequencer.Offset = 0.3f;
			_sequencer.SegmentStart += OnSegmentStart;
			_sequencer.LineStart += OnLineStart;
			_sequencer.LineEnd += OnLineEnd;
			_sequencer.WordStart += OnWordStart;
			_sequencer.CharacterStart += OnCharacterStart;
			_sequencer.Beat += OnBeat;

			// フォント読み込み
			SDFFontLoader.Load(_data.Language == "ja" ? FontNames.A_OTF_A1_MINCHO_STD_BOLD : FontNames.HOEFLER_TXT_ROMAN, _data.AllText, (atlas) =>
			{
				// The atlas arrives through this callback; Update skips the sequencer until it is
				// set, so no lyric event fires before glyphs exist. A layer destroyed meanwhile frees
				// it at once.
				if (this == null) atlas.Destroy(); else _atlas = atlas;
			});

			#region 初期化
			_characterAnimation = (data.Language == "ja"); // 単体アニメーションは日本語歌詞のみ
			_cameraTransform = _camera.transform;
			_invertEffect = _camera.gameObject.AddComponent<Invert>();
			_invertEffect.enabled = false;
			#endregion 初期化
		}

		void Start()
		{
			InitParticle();
			InitInterlude();

			// Passes interlude = true, so the layer opens on MotionInterlude and no lyric element
			// is needed yet.
			NextMotion(false, true);
		}

		/// <summary>
		/// Per-frame step: the sequencer, and through it every lyric event, only advances once Init
		/// has built it, the atlas exists and the layer is not paused.
		/// </summary>
		void Update()
		{
			// シーケンサ初期化待ち
			if (_sequencer == null || _atlas == null || _pausing)
				return;

			// 再生時間の設定
			_sequencer.Update();
		}

		/// <summary>
		/// Expects Init and Start to have run, since _sequencer and _motion are used without null
		/// checks; the atlas is null when the font never finished loading.
		/// </summary>
		public override void OnDestroy()
		{
			// 破棄
			_data = null;
			_sequencer.SegmentStart -= OnSegmentStart;
			_sequencer.LineStart -= OnLineStart;
			_sequencer.LineEnd -= OnLineEnd;
			_sequencer.WordStart -= OnWordStart;
			_sequencer.CharacterStart -= OnCharacterStart;
			_sequencer.Beat -= OnBeat;
			_sequencer = null;
			_motion.Dispose();
			_motion = null;
			_invertEffect = null;
			_particles = null;
			_interlude = null;
			if (_atlas != null) _atlas.Destroy();
			_atlas = null;

			base.OnDestroy();
		}

		#region Setter/Getter
		/// <summary>
		/// Setter only; it forwards seeking to the sequencer, so it needs Init to have run first.
		/// </summary>
		public override float CurrentTime
		{
			set
			{
				_sequencer.CurrentTime = value;
			}
		}
		#endregion Setter/Getter

		#region シーケンサからのイベント
		/// <summary>
		/// Copied from each segment start. OnLineEnd flips it on a long gap, and the flipped value
		/// lasts until the next segment start.
		/// </summary>
		private bool _isChorus = false;

		void OnSegmentStart(object sender, LyricEventArgs ev)
		{
			_isChorus = ev.Segment.IsChorus;
		}

		void OnLineStart(object sender, LyricEventArgs ev)
		{
			// Blank or whitespace-only lines neither switch the motion nor reach the sub-motion.
			if (string.IsNullOrEmpty(ev.Element.Data.Trim()))
				return;

			// Every sung line gets a fresh sub-motion, created before that motion receives the
			// line.
			NextMotion(_isChorus, false, ev.Element);

			// サブモチーフの実行
			_motion.OnLineStart(ev.Element, _atlas);
		}

		void OnLineEnd(object sender, LyricEventArgs ev)
		{
			// A gap counts when there is no next line, the next line has no children, or it starts
			// more than 5 s after this one ends. Example: End 40.0 and next Start 46.0 give 6 > 5,
			// so a switch is scheduled.
			if (ev.Element.Next == null || ev.Element.Next.Start - ev.Element.End > 5f ||
				ev.Element.Next.Children.Length == 0)
			{
				// An interlude already showing is left running.
				if (_motion is MotionInterlude)
					return;

				_isChorus = !_isChorus;

				if (_nextMotion != null) StopCoroutine(_nextMotion);
				// Interlude is true, so the switch 0.15 s later creates MotionInterlude whatever
				// the chorus flag is.
				_nextMotion = NextMotion(0.15f, _isChorus, true);
				StartCoroutine(_nextMotion);
			}
		}

		void OnWordStart(object sender, LyricEventArgs ev)
		{
			_motion.OnWordStart(ev.Element);
		}

		void OnCharacterStart(object sender, LyricEventArgs ev)
		{
			_motion.OnCharacterStart(ev.Element);
		}

		void OnBeat(object sender, LyricEventArgs ev)
		{
			_motion.OnBeat(ev.Beat);
		}
		#endregion シーケンサからのイベント

		#region SubMotions
		void InitParticle()
		{
			// The particle prefab goes on the layer numbered _id, follows the camera at the depth
			// of its box shape, and stays inactive until MotionChorus enables it.
			var obj = Object.Instantiate(Resources.Load<GameObject>("Motions/Depressed/Particles"));
			obj.layer = _id;
			_particles = obj.GetComponent<ParticleSystem>();
			_particles.transform.SetParent(_camera.transform);
			_particles.transform.localPosition = Vector3.forward * _particles.shape.box.z;
			obj.SetActive(false);
		}

		void InitInterlude()
		{
			var obj = Object.Instantiate(Resources.Load<GameObject>("Motions/Depressed/Interlude"));
			obj.layer = _id;
			obj.transform.SetParent(_cameraTransform);
			// The same depth as MotionInterlude.SPHERE_Z, which tweens the object back to this z
			// after offsetting it in x and y.
			obj.transform.localPosition = Vector3.forward * -350f;
			_interlude = obj.AddComponent<ShapeRenderer>();
		}
		#endregion SubMotions

		#region モチーフ
		/// <summary>
		/// Coroutine form of the switch, selected by its leading float argument: it waits delay
		/// seconds, then performs the switch.
		/// </summary>
		IEnumerator NextMotion(float delay, bool isChorus = false, bool interlude = false, LyricElement element = null)
		{
			yield return new WaitForSeconds(delay);
			NextMotion(isChorus, interlude, element);
		}

		void NextMotion(bool isChorus = false, bool interlude = false, LyricElement element = null)
		{
			// 現在のモーションを破棄
			var directions = new []{ Vector2.right, Vector2.left, Vector2.up, Vector2.down };
			// One random direction is passed both to the outgoing motion's Dispose and to the new
			// motion's Init.
			var direction = directions[Random.Range(0, directions.Length)];
			if (_motion != null)
			{
				_motion.Dispose(direction);
				_motion = null;
			}

			if (interlude)
				_motion = new MotionInterlude();
			else if (isChorus)
				_motion = new MotionChorus();
			else
			{
				var candidate = new List<System.Type>();
				// Candidates depend on the child count: 0 or 1 gives 1A, 1B and 1C; exactly 2 adds
				// 2A, 2B and 2C; 3 or more gives 2A, 2B, 2C, 3A and 3B. Example: a two-child line
				// after Motion2B leaves five candidates.
				if (element.Children.Length <= 1)
				{
					candidate.Add(typeof(Motion1A));
					candidate.Add(typeof(Motion1B));
					candidate.Add(typeof(Motion1C));
				}
				else if (element.Children.Length <= 2)
				{
					candidate.Add(typeof(Motion1A));
					candidate.Add(typeof(Motion1B));
					candidate.Add(typeof(Motion1C));
					candidate.Add(typeof(Motion2A));
					candidate.Add(typeof(Motion2B));
					candidate.Add(typeof(Motion2C));
				}
				else
				{
					candidate.Add(typeof(Motion2A));
					candidate.Add(typeof(Motion2B));
					candidate.Add(typeof(Motion2C));
					candidate.Add(typeof(Motion3A));
					candidate.Add(typeof(Motion3B));
				}

				// Removing a type that is not in the list, such as null, changes nothing.
				if (candidate.Count > 1)
					candidate.Remove(_lastMotion);

				var type = candidate[Random.Range(0, candidate.Count)];
				_lastMotion = type;
				_motion = (SubMotion)System.Activator.CreateInstance(type);
			}

			_motion.Init(this, direction);
		}
		#endregion モチーフ

		#region Animation
		/// <summary>
		/// カメラの向きをトゥイーンでアニメーションする，Easeタイプはデフォルトで InOutCirc
		/// </summary>
		/// <param name="lookAt">ローカル座標で見る位置</param>
		/// <param name="rot">向き</param>
		/// <param name="duration">トゥイーン時間</param>
		/// <param name="easing">アニメーションの型</param>
		public void TweenLookAt(Vector3 lookAt, Quaternion rot, float duration, LeanTweenType easing = LeanTweenType.easeInOutCirc)
		{
			// The rotation is tweened as Euler angles, not as a quaternion.
			Vector3 euler = rot.eulerAngles;

			var target = _cameraTransform.gameObject;
			// Cancelling first stops any running camera tween from fighting the new one.
			LeanTween.cancel(target);

			var tween1 = LeanTween.moveLocal(target, lookAt, duration).setEase(easing);
			var tween2 = LeanTween.rotateLocal(target, euler, duration).setEase(easing);

			// Only the back-type eases get an overshoot of 0.4 and a period of 0.5; other eases
			// keep LeanTween's settings.
			switch (easing)
			{
			case LeanTweenType.easeOutBack:
			case LeanTweenType.easeInBack:
			case LeanTweenType.easeInOutBack:
			{
				tween1.setOvershoot(0.4f).setPeriod(0.5f);
				tween2.setOvershoot(0.4f).setPeriod(0.5f);
				break;
			}
			default: break;
			}
		}

		/// <summary>
		/// カメラの向きをトゥイーンでアニメーションする，AnimationCurveでアニメーションの型を指定する
		/// </summary>
		/// <param name="lookAt">ローカル座標で見る位置</param>
		/// <param name="rot">向き</param>
		/// <param name="duration">トゥイーン時間</param>
		/// <param name="curve">アニメーションの型</param>
		public void TweenLookAt(Vector3 lookAt, Quaternion rot, float duration, AnimationCurve curve)
		{
			// Curve-driven version with the same cancel-then-tween order and no overshoot
			// handling.
			Vector3 euler = rot.eulerAngles;

			var target = _cameraTransform.gameObject;
			LeanTween.cancel(target);

			LeanTween.moveLocal(target, lookAt, duration).setEase(curve);
			LeanTween.rotateLocal(target, euler, duration).setEase(curve);
		}
		#endregion Animation
	}
}
