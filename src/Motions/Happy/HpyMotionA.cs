/*
 * Motion A shows a two-word line as two rows, one per word start. StartAnimation only stores the
 * line and clears the black background. The first two word starts each measure the word as a whole
 * mesh, rebuild it as per-character meshes in a row container, discard the measuring mesh and
 * start staggered fly-ins for the characters. After the second row, gradient boxes slide in beside
 * the rows and the whole container recedes along z.
 */
using System.Collections.Generic;
using LyricSpeaker.Text;
using LyricSpeaker.Core;
using UnityEngine;

namespace LyricSpeaker.Motions.Happy
{
	class HpyMotionA: HpySubMotion
	{
		private List<SDFTextMesh> _listA;
		private List<SDFTextMesh> _listB;

		private Rect _sizeA = new Rect();
		private Rect _sizeB = new Rect();

		private GameObject _lineContainerA;
		private GameObject _lineContainerB;

		private HpyPositionTable _table;
		private List<HpyMotionACharacter> _charas;
		private List<HpyShapeBox> _shapes;

		public HpyMotionA (Happy parent): base(parent)
		{
			this._type = HpyMotionType.A;
			this._container = this._CreateContainer (HpyOrigin.CENTER);
			this._charas = new List<HpyMotionACharacter> ();
			this._shapes = new List<HpyShapeBox> ();
			this._listA = new List<SDFTextMesh> ();
			this._listB = new List<SDFTextMesh> ();
		}

		public override void StartAnimation(LyricEventArgs ev)
		{
			this._ev = ev;
			this._parent.IsBgBlack = false;
		}

		public override void OnWordStart (LyricEventArgs ev)
		{
			// Word events arriving before StartAnimation has stored a line are ignored.
			if (this._ev == null) {
				return;
			}

			this._StartAnimation2 (ev);
		}

		private void _StartAnimation2 (LyricEventArgs ev)
		{
			// num counts rows shown and stops at 2, the count Happy._GetMotion waits for before
			// replacing this motion.
			if (this._num >= 2) {
				return;
			}
			this._num++;

			float maxWidth = HpyUtil.ScreenSize ().x * 0.4f;
			// The fitted mesh supplies only width, height and font size; the per-character meshes
			// reuse that size, and this mesh is destroyed afterwards.
			SDFTextMesh m = HpyUtil.SDFTextFromWidth (ev.Element.Data, this._parent.atlas, maxWidth, this._container, this._parent.tracking);
					
			Vector2 pos1 = new Vector2 (HpyUtil.ScreenSize().x * 0.05f, HpyUtil.ScreenSize().y * 0.1f);
			Vector2 pos2 = new Vector2 (0, HpyUtil.ScreenSize().y * 0.1f);

			// Each row drifts 10% of screen height over twice the line time; with LineTime 3 s the
			// drift takes 6 s, row A moving down and row B up.
			float anmTm = this._parent.LineTime () * 2f;

			List<SDFTextMesh> list;
			if (this._num == 1) {	
				this._sizeA.width = m.MaxWidth;
				this._sizeA.height = m.Bounds.size.y;

				// A fresh table per row, with cells 1.5 times the row height, supplies start
				// positions for that row's characters.
				this._table = new HpyPositionTable (this._sizeA.height * 1.5f);

				this._lineContainerA = this._CreateGameObject (this._container.layer, this._container);
				// Row A's centre sits a quarter screen width right of the container origin, with
				// its top 10% of screen height below half a screen height up. Row B mirrors it to
				// the left and near the bottom.
				this._lineContainerA.transform.localPosition = new Vector3 (HpyUtil.ScreenSize().x * 0.25f - this._sizeA.width * 0.5f, HpyUtil.ScreenSize().y * 0.5f - this._sizeA.height - pos1.y);

				this._CreateChara (m.Text, m.Size, this._lineContainerA, this._listA);
				list = this._listA;
				LeanTween.moveLocal (this._lineContainerA, new Vector3(
					this._lineContainerA.transform.localPosition.x,
					this._lineContainerA.transform.localPosition.y - pos2.y,
					this._lineContainerA.transform.localPosition.z
				), anmTm);
			} else {
				this._sizeB.width = m.MaxWidth;
				this._sizeB.height = m.Bounds.size.y;

				this._table = new HpyPositionTable (this._sizeB.height * 1.5f);

				this._lineContainerB = this._CreateGameObject (this._container.layer, this._container);
				m.transform.SetParent(this._lineContainerB.transform);
				this._lineContainerB.transform.localPosition = new Vector3 (-HpyUtil.ScreenSize().x * 0.25f - this._sizeB.width * 0.5f, -HpyUtil.ScreenSize().y * 0.5f + pos1.y);
				
				this._CreateChara (m.Text, m.Size, this._lineContainerB, this._listB);
				list = this._listB;
				LeanTween.moveLocal (this._lineContainerB, new Vector3(
					this._lineContainerB.transform.localPosition.x,
					this._lineContainerB.transform.localPosition.y + pos2.y,
					this._lineContainerB.transform.localPosition.z
				), anmTm);
			}
			GameObject.Destroy(m.gameObject);

			int i = 0;
			int total = list.Count;

			// ランダムなID配列
			int[] randomIdList = HpyUtil.RandomIDList(total);

			foreach (SDFTextMesh c in list) {
				int lId  = randomIdList[i];
				HpyMotionDir dir;
				// Only TOP and BOTTOM are used here, so every character enters vertically.
				if (HpyUtil.Hit(3)) {
					dir = HpyMotionDir.BOTTOM;
				} else {
					dir = HpyMotionDir.TOP;
				}

				HpyMotionACharacter chara = new HpyMotionACharacter (lId, total, this._num - 1, c, dir, this._parent, this, this._table);
				chara.Start ();
				i++;

				_charas.Add (chara);
			}

			if (this._num == 2) {
				this._CreateShape ();

				// Pushes the whole motion back by the far clip distance over the gap to the next
				// line, capped at 2 s, starting one word time later. For example, a 5 s gap gives
				// a 2 s move.
				LeanTween.moveLocalZ(this._container, 
				                     this._container.transform.localPosition.z - this._parent.Camera.farClipPlane,
				                     Mathf.Min(this._parent.NextLineTime(), 2.0f)).setEase(LeanTweenType.easeInOutExpo).setDelay(this._parent.WordTime() * 1f);
			}
		}

		private void _CreateChara(string text, float size, GameObject parent, List<SDFTextMesh> list)
		{
			Vector3 pos = new Vector3 ();
			for (int i = 0, len = text.Length; i < len; i++) {
				SDFTextMesh m = HpyUtil.SDFText (text.Substring (i, 1), this._parent.atlas, size, parent, this._parent.tracking);
				m.transform.localPosition = pos;
				// Advances by glyph width plus tracking; at size 100 with tracking 160 the extra
				// space is 16 units.
				pos.x += m.MaxWidth + this._parent.tracking / 1000f * m.Size;
				list.Add (m);
			}
		}

		private void _CreateShape()
		{
			// Both boxes slide in over 30% of a word time after half a word time's delay.
			float sTm = this._parent.WordTime () * 0.3f;
			float delay = this._parent.WordTime () * 0.5f;

			float rate = 1.5f;
			float m = HpyUtil.ScreenSize ().y * 0.05f;

			// Full-height boxes as wide as each row. Box A ends just below row A, 5% of screen
			// height clear, starting one screen height lower. Box B ends above row B, starting one
			// screen height higher.
			HpyShapeBox s1 = new HpyShapeBox(new Rect(0, 0, this._sizeA.width, HpyUtil.ScreenSize().y), this._lineContainerA, HpyShapeColorType.GRD_TOP_BOTTOM, HpyOrigin.CENTER, 1, rate);
			Vector3 pos1 = new Vector3(
				s1.width * 0.5f,
				-s1.height * 0.5f - m
			);
			LeanTween.moveLocal (s1.gameObject, pos1, sTm).setEase (LeanTweenType.easeInOutExpo).setDelay (delay);
			s1.transform.localPosition = new Vector3(pos1.x, pos1.y - HpyUtil.ScreenSize().y);
			this._shapes.Add (s1);

			HpyShapeBox s2 = new HpyShapeBox(new Rect(0, 0, this._sizeB.width, HpyUtil.ScreenSize().y), this._lineContainerB, HpyShapeColorType.GRD_BOTTOM_TOP, HpyOrigin.CENTER, 1, rate);
			Vector3 pos2 = new Vector3(
				s2.width * 0.5f,
				s2.height * 0.5f + this._sizeB.height + m
			);
			LeanTween.moveLocal (s2.gameObject, pos2, sTm).setEase (LeanTweenType.easeInOutExpo).setDelay (delay);
			s2.transform.localPosition = new Vector3(pos2.x, pos2.y + HpyUtil.ScreenSize().y);
			this._shapes.Add (s2);
		}

		public override void Dispose()
		{
			// Shapes and characters are released first so their tweens stop; destroying the row
			// containers then also removes the character meshes parented under them.
			if (this._shapes != null) {
				foreach (HpyShapeBox c in this._shapes) {
					c.Dispose();
				}
				_shapes = null;
			}

			if (this._charas != null) {
				foreach (HpyMotionACharacter c in this._charas) {
					c.Dispose();
				}
				this._charas = null;
			}

			if (this._lineContainerA != null) {
				GameObject.Destroy(this._lineContainerA);
				this._lineContainerA = null;
			}
			if (this._lineContainerB != null) {
				GameObject.Destroy(this._lineContainerB);
				this._lineContainerB = null;
			}

			this._listA = null;
			this._listB = null;
	
			base.Dispose ();
		}
	}
}
