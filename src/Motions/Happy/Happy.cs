/*
 * Drives the Happy lyric layer. A Sequencer built from the lyric data raises line, word and
 * segment events, and at each lyric line start the layer picks one HpySubMotion (A to I, or WAIT
 * between lines). Word events and per-frame updates are forwarded to that motion. Chorus state
 * flips on long gaps between lines and is forced on inside segments; together with the
 * black-background flag that motions set, it steers which motion is chosen. Two extra cameras
 * render the layers just behind and just in front of this layer's own. Line and word events are
 * ignored until the font atlas finishes loading, and Init must run before Update or CurrentTime
 * can reach the sequencer.
 */
using UnityEngine;
using System.Collections.Generic;
using LyricSpeaker.Core;
using LyricSpeaker.Rendering;
using LyricSpeaker.Text;

namespace LyricSpeaker.Motions.Happy
{
	public class Happy : LyricLayer
	{
		private LyricData _data;
		private Sequencer _sequencer;
		private SDFFontSubsetAtlas _atlas;

		private HpySubMotion _motion;
		/// <summary>
		/// Type of the most recently created motion; every candidate in _GetMotion is skipped when
		/// it equals this, so most types never repeat back to back.
		/// </summary>
		private HpyMotionType _nowMotionType;

		private LyricElement _nowLineData;
		private LyricElement _nowWordData;


		private Camera _backObjCamera;
		/// <summary>
		/// Chorus mode makes _GetMotion choose only between H and I.
		/// </summary>
		private bool _IsChorus;
		private bool _IsCallSegment;

		private bool _IsBgBlack;

		private Camera _frontObjCamera;

		private float _tracking;

		public Happy ()
		{
		}

		public LyricData lyricData { get { return _data; } }

		public SDFFontSubsetAtlas atlas { get { return _atlas; } }

		public HpyMotionType nowMotionType { get { return _nowMotionType; } }

		public LyricElement nowLine { get { return _nowLineData; } }

		public Camera backObjCamera { get { return _backObjCamera; } }

		public int backObjID { get { return ID - 1; } }

		public bool IsBgBlack { get { return _IsBgBlack; } set { this._IsBgBlack = value; } }

		public Camera frontObjCamera { get { return _frontObjCamera; } }

		public int frontObjID { get { return ID + 1; } }

		public float tracking { get { return _tracking; } }


		public override void Init (LyricData data)
		{
			base.Init ();

			_data = data;

			// Motions space characters by tracking / 1000 * font size; at size 100 that is 16
			// units for "ja" and 10 otherwise.
			_tracking = _data.Language == "ja" ? 160f : 100f;

			// シーケンサーのセットアップ
			_sequencer = new Sequencer (data);
			_sequencer.Offset = HpyConf.eventOffset;
			_sequencer.LineStart += new Sequencer.LyricEventHandler (OnLineStart);
			_sequencer.LineEnd += new Sequencer.LyricEventHandler (OnLineEnd);
			_sequencer.WordStart += new Sequencer.LyricEventHandler (OnWordStart);
			_sequencer.WordEnd += new Sequencer.LyricEventHandler (OnWordEnd);
			_sequencer.SegmentStart += new Sequencer.LyricEventHandler (OnSegmentStart);
			_sequencer.SegmentEnd += new Sequencer.LyricEventHandler (OnSegmentEnd);
			_sequencer.Beat += new Sequencer.LyricEventHandler (OnBeat);

			// Cameras are created before any motion is constructed, so backObjCamera and
			// frontObjCamera are already set when a motion is built.
			_CreateBackObjCamera ();
			_CreateFrontObjCamera ();

			_SetWaitMotion ();

			CompositeFontOption[] fonts;
			if (_data.Language == "ja") {
				fonts = new CompositeFontOption[]{ 
					new CompositeFontOption{ CharType = CharType.Default, FontName = FontNames.A_OTF_FUTO_GO_B101_PRO_BOLD },
					new CompositeFontOption{ CharType = CharType.Alphabet, FontName = FontNames.MOT_MO_CITRINE_PRO_MEDIUM, BaseScale = 1.15f },
					new CompositeFontOption{ CharType = CharType.Number, FontName = FontNames.MOT_MO_CITRINE_PRO_MEDIUM, BaseScale = 1.06f, BaseLine = -0.06f }
				};
			} else {
				fonts = new CompositeFontOption[]{ 
					new CompositeFontOption{ FontName = FontNames.MOT_MO_CITRINE_PRO_MEDIUM, BaseScale = 0.9f },
				};
			}
		
			// _atlas stays null until this callback runs, and OnLineStart and OnWordStart return
			// early until then.
			SDFFontLoader.Load(fonts, _data.AllText, delegate (SDFFontSubsetAtlas atlas) {
				// A layer destroyed while loading has already run OnDestroy, so the atlas is freed here.
				if (this == null) {
					atlas.Destroy ();
					return;
				}
				this._atlas = atlas;
			});
		}

		/// <summary>
		/// Clearing only depth lets this camera draw over what lower-depth cameras rendered. Field
		/// of view, clip planes, HDR, target texture and position are copied from the layer camera,
		/// so all three views line up.
		/// </summary>
		private Camera _CreateCamera (int cullingMask, float depth, string name)
		{
			GameObject c = new GameObject(name);
			c.transform.SetParent(gameObject.transform);
			Camera cam = c.AddComponent<Camera>();
			cam.clearFlags = CameraClearFlags.Depth;
			cam.backgroundColor = Color.white;
			cam.cullingMask = cullingMask;
			cam.fieldOfView = Camera.fieldOfView;
			cam.nearClipPlane = Camera.nearClipPlane;
			cam.farClipPlane = Camera.farClipPlane;
			cam.depth = depth;
			cam.hdr = Camera.hdr;
			cam.targetTexture = this._camera.targetTexture;
			cam.transform.position = Camera.transform.position;
			return cam;
		}

		private void _CreateBackObjCamera()
		{
			// Each camera sees one layer only. With ID 10, the back camera renders layer 9 at
			// depth-1 and the front camera renders layer 11 at depth+1. Both shifts need ID
			// between 1 and 30 to stay inside a 32-bit mask.
			this._backObjCamera = _CreateCamera(1 << backObjID, Camera.depth - 1, "hpyBackCamera");
		}

		private void _CreateFrontObjCamera()
		{
			this._frontObjCamera = _CreateCamera(1 << frontObjID, Camera.depth + 1, "hpyFrontCamera");
		}

		private void OnBeat (object sender, LyricEventArgs ev)
		{

		}

		private void OnLineStart (object sender, LyricEventArgs ev)
		{
			if (_atlas == null || !(HpyUtil.IsLyric(ev.Element.Data))) {
				return;
			}

			// Cancels the delayed switch to the wait motion that OnLineEnd may have scheduled, so
			// a new line arriving within that 2 s keeps its own motion.
			LeanTween.cancel(gameObject);
			_nowLineData = ev.Element;
			this.NextMotion (ev);

			// The gap checked is the one after the line just accepted. For example, a line ending
			// at 10.0 with the next starting at 14.5 gives 4.5, which flips chorus. Inside a call
			// segment the flag is left as the segment set it.
			if (!_IsCallSegment && NextLineTime() >= 4f) {
				_IsChorus = !_IsChorus;
			}
		}

		private void OnLineEnd (object sender, LyricEventArgs ev)
		{
			if (ev.Element.Next != null) {
				// NextLineTime measures from the line last accepted by OnLineStart. A gap of 6 s
				// or more, or a next line with no children, falls back to the wait motion 2 s
				// later; chorus is cleared at once.
				if (NextLineTime() >= 6f || ev.Element.Next.Children.Length == 0) {
					LeanTween.value(gameObject, 0, 1, 2).setOnComplete(() => {
						_SetWaitMotion();
					});
					_IsChorus = false;
				}
			}
		}

		private void OnWordStart (object sender, LyricEventArgs ev)
		{
			if (_atlas == null) {
				return;
			}

			_nowWordData = ev.Element;

			if (this._motion != null) {
				this._motion.OnWordStart (ev);
			}
		}

		private void OnWordEnd (object sender, LyricEventArgs ev)
		{
			if (this._motion != null) {
				this._motion.OnWordEnd (ev);
			}
		}

		private void OnSegmentStart (object sender, LyricEventArgs ev)
		{
			_IsCallSegment = true;
			_IsChorus = true;
		}

		private void OnSegmentEnd (object sender, LyricEventArgs ev)
		{
			_IsCallSegment = false;
			_IsChorus = false;
		}

		void Update ()
		{
			// The sequencer stops advancing while paused, but the current motion keeps updating.
			if (_sequencer != null && !_pausing) {
				_sequencer.Update ();
			}
			if (this._motion != null) {
				this._motion.Update ();
			}
		}

		private void NextMotion (LyricEventArgs ev)
		{
			// Blank or single-space lines keep the running motion instead of replacing it.
			if (ev.Element.Data == string.Empty || ev.Element.Data == " ") {
				return;
			}

			_motion = _GetMotion (ev);
			_motion.StartAnimation (ev);
		}

		private void _SetWaitMotion()
		{
			_DisposeMotion ();
			_motion = _CreateMotion (HpyMotionType.WAIT);
			_motion.StartAnimation (null);
		}

		private HpySubMotion _GetMotion(LyricEventArgs ev)
		{
			// Motions that count their own steps in num keep running across later lines until the
			// count is reached: 2 for A and E, 4 for H and I. Any other motion is disposed before
			// a new one is picked.
			if (this._motion != null) {
				if (this._motion.type == HpyMotionType.A &&  this._motion.num < 2) {
					return this._motion;
				}
				if (this._motion.type == HpyMotionType.E &&  this._motion.num < 2) {
					return this._motion;
				}
				if (this._motion.type == HpyMotionType.H && this._motion.num < 4) {
					return this._motion;
				}
				if (this._motion.type == HpyMotionType.I && this._motion.num < 4) {
					return this._motion;
				}
				_DisposeMotion ();
			}

			List<HpyMotionType> ary = new List<HpyMotionType> ();

			// chorus
			if (_IsChorus) {
				if (_nowMotionType != HpyMotionType.H) {
					ary.Add (HpyMotionType.H);
				}
				if (_nowMotionType != HpyMotionType.I) {
					ary.Add (HpyMotionType.I);
				}
				return this._CreateMotion (HpyUtil.RandArr (ary));
			}

			// Aモーション
			if (_nowMotionType != HpyMotionType.A && !_IsBgBlack && ev.Element.Children.Length == 2
				&& HpyUtil.IsLyric (ev.Element.Children [0].Data) && HpyUtil.IsLyric (ev.Element.Children [1].Data)
				&& ev.Element.Children [0].Data.Length >= 4 && ev.Element.Children [1].Data.Length >= 4
				&& ev.Element.Duration >= 2f) {
				return this._CreateMotion (HpyMotionType.A);
			}

			// Eモーション
			if (this._nowMotionType != HpyMotionType.E && HpyUtil.IsLyric (ev.Element.Data)
				&& ev.Element.Data.Length <= 40 && ev.Element.Next != null && HpyUtil.IsLyric (ev.Element.Next.Data)
				&& ev.Element.Next.Next != null && ev.Element.Next.Data.Length <= ev.Element.Data.Length * 0.5f
				&& ev.Element.Next.Data.Length >= 5) {
				return this._CreateMotion (HpyMotionType.E);
			}

			// Fモーション
			if (this._nowMotionType != HpyMotionType.F && !_IsBgBlack
				&& ev.Element.Children.Length >= 2 && ev.Element.Data.Length <= 26
				&& ev.Element.Duration >= 2f && HpyUtil.Hit(2)) {
				return _CreateMotion (HpyMotionType.F);
			}

			// Cモーション
			if (this._nowMotionType != HpyMotionType.C && !_IsBgBlack && ev.Element.Data.Length <= 16
				&& ev.Element.Duration >= 2f) {
				return this._CreateMotion (HpyMotionType.C);
			}

			// Gモーション
			if (this._nowMotionType != HpyMotionType.G && !_IsBgBlack
				&& ev.Element.Duration >= 2f && ev.Element.Data.Length <= 30) {
				return this._CreateMotion (HpyMotionType.G);
			}

			// Bモーション
			if (this._nowMotionType != HpyMotionType.B && !_IsBgBlack) {
				if (ev.Element.Children.Length > 1 || ev.Element.Children[0].Data.Length >= 5) {
					return this._CreateMotion (HpyMotionType.B);
				}
			}

			// Bモーション除く
			ary.Add(HpyMotionType.D);
			return _CreateMotion (HpyUtil.RandArr(ary));
		}

		private HpySubMotion _CreateMotion(HpyMotionType t)
		{
			HpySubMotion m;
			switch (t) {
				case HpyMotionType.A: m = new HpyMotionA (this); break;
				case HpyMotionType.B: m = new HpyMotionB (this); break;
				case HpyMotionType.C: m = new HpyMotionC (this); break;
				case HpyMotionType.D: m = new HpyMotionD (this); break;
				case HpyMotionType.E: m = new HpyMotionE (this); break;
				case HpyMotionType.F: m = new HpyMotionF (this); break;
				case HpyMotionType.G: m = new HpyMotionG (this); break;
				case HpyMotionType.H:m = new HpyMotionH (this); break;
				case HpyMotionType.WAIT:m = new HpyMotionWait (this); break;
				default: m = new HpyMotionI (this); break;
			}
			// Records the type even for WAIT. Any type not listed, including I, builds HpyMotionI.
			this._nowMotionType = t;
			return m;
		}

		/// <summary>
		/// Start-to-start time of the current line, or its own duration for the last line. Returns
		/// 0 before any line is accepted.
		/// </summary>
		public float LineTime()
		{
			if (_nowLineData == null) {
				return 0;
			}
			if (_nowLineData.Next != null) {
				return _nowLineData.Next.Start - _nowLineData.Start;
			}
			return _nowLineData.Duration;
		}

		public float LineTime2()
		{
			if (_nowLineData == null) {
				return 0;
			}
			return _nowLineData.Duration;
		}

		/// <summary>
		/// Line time with the trailing gap capped at max. For duration 3 and next start 7 s later,
		/// l = 7 and 7 - 3 = 4 ≥ 2, so the result is 5.
		/// </summary>
		public float LineTime3(float max = 2.0f)
		{
			if (_nowLineData == null) {
				return 0;
			}
			float l = LineTime ();
			if (l - _nowLineData.Duration >= max) {
				return _nowLineData.Duration + max;
			}
			return l;
		}

		public float WordTime()
		{
			if (_nowWordData == null) {
				// Before any word event, motions get 0.5 s as the word time.
				return 0.5f;
			}
			return _nowWordData.Duration;
		}

		public float NextLineTime()
		{
			if (_nowLineData == null || _nowLineData.Next == null) {
				return 0;
			}
			// Silence between the end of the current line and the start of the next; 0 when there
			// is no next line.
			return _nowLineData.Next.Start - _nowLineData.End;
		}

		private void _DisposeMotion()
		{
			if (_motion != null) {
				_motion.Dispose();
				_motion = null;
			}
		}

		public override void OnDestroy ()
		{
			// Tweens and the motion are stopped before the cameras and atlas they use are
			// destroyed.
			LeanTween.cancel(gameObject);
			_DisposeMotion();
			if (this._backObjCamera != null) {
				Destroy (_backObjCamera);
				_backObjCamera = null;
			}
			if (this._frontObjCamera != null) {
				Destroy (this._frontObjCamera);
				this._frontObjCamera = null;
			}

			_data = null;

			if (_sequencer != null) {
				// Removing newly created delegates works because delegate equality compares target
				// and method.
				_sequencer.LineStart -= new Sequencer.LyricEventHandler (OnLineStart);
				_sequencer.LineEnd -= new Sequencer.LyricEventHandler (OnLineEnd);
				_sequencer.WordStart -= new Sequencer.LyricEventHandler (OnWordStart);
				_sequencer.WordEnd -= new Sequencer.LyricEventHandler (OnWordEnd);
				_sequencer.SegmentStart -= new Sequencer.LyricEventHandler (OnSegmentStart);
				_sequencer.SegmentEnd -= new Sequencer.LyricEventHandler (OnSegmentEnd);
				_sequencer.Beat -= new Sequencer.LyricEventHandler (OnBeat);
				_sequencer = null;
			}

			// Freed here, which is why the load callback destroys an atlas that arrives after this
			// layer is gone.
			if (_atlas != null) {
				_atlas.Destroy ();
				_atlas = null;
			}

			base.OnDestroy ();
		}

		public override float CurrentTime {
			// Throws if called before Init has created the sequencer.
			set { _sequencer.CurrentTime = value; }
		}
	}
}
