/*
 * Animates one character of motion A in two stages. Start records the resting position, takes an
 * off-axis point from the shared position table, hides the mesh there, and tweens it to a nearer
 * point after a delay of id times the per-character delay, showing it as the tween begins. When
 * that tween completes, a second tween settles it on the resting position.
 */
using System.Collections.Generic;
using LyricSpeaker.Text;
using UnityEngine;

namespace LyricSpeaker.Motions.Happy
{
	class HpyMotionACharacter
	{
		private int _id;
		private int _total;
		private HpyMotionDir _dir;
		private SDFTextMesh _mesh;
		private Happy _hpy;

		private Vector3 _posTg;
		
		private HpyPositionTable _table;

		public HpyMotionACharacter (int id, int total, int lineId, SDFTextMesh mesh, HpyMotionDir dir, Happy hpy, HpyMotionA sub, HpyPositionTable table)
		{
			this._id = id;
			this._total = total;
			this._mesh = mesh;
			this._dir = dir;
			this._hpy = hpy;
			this._table = table;
		}

		public void Dispose()
		{
			if (this._mesh != null) {
				LeanTween.cancel (this._mesh.gameObject);
				this._mesh = null;
			}

			this._hpy = null;
			this._table = null;
		}

		public void Start()
		{
			this._posTg = this._mesh.transform.localPosition;

			List<Vector3> pos = _GetStartPos ();
			// The stagger comes from tm.delay multiplied by _id, so a higher id starts later.
			HpyMotionTime tm = new HpyMotionTime (this._hpy.WordTime () * 0.15f, 0.6f, this._total);

			// Starts at pos[1], the scaled-out point, moves to pos[0], then to the resting
			// position.
			this._mesh.transform.localPosition = pos [1];
			this._mesh.gameObject.SetActive (false);
			LeanTween.moveLocal (this._mesh.gameObject, pos [0], tm.anm).setEase (LeanTweenType.easeInOutExpo).setDelay (this._id * tm.delay)
				.setOnStart (this._OnStart1).setOnComplete(this._OnComplete1);
		}

		private void _OnStart1()
		{
			this._mesh.gameObject.SetActive (true);
		}

		// アニメーション
		private void _OnComplete1()
		{
			// メイン
			LeanTween.moveLocal (this._mesh.gameObject, this._posTg, this._hpy.WordTime () * 0.25f).setEase (LeanTweenType.easeInOutExpo).setDelay (
				this._hpy.WordTime () * 0.08f);
		}

		private List<Vector3> _GetStartPos()
		{
			Vector3 posTg = this._mesh.transform.TransformPoint(this._posTg);
			Vector2 posTg2 = new Vector2 (posTg.x, posTg.y);

			// The search box is one glyph height wide and four tall.
			Vector2 size = new Vector2 (this._mesh.Bounds.size.y, this._mesh.Bounds.size.y * 4f);

			Vector3 pos3 = posTg;

			HpyPositionTableBlock b;
			switch(this._dir) {
				// TOP and BOTTOM fix x and take only the block's y; other directions fix y and
				// take its x.
				case HpyMotionDir.TOP:
					b = this._table.UsePositionFixX(posTg.x, posTg2, size);
					pos3.y = b.ToV3().y;
					break;
				case HpyMotionDir.RIGHT:
					b = this._table.UsePositionFixY(posTg.y, posTg2, size);
					pos3.x = b.ToV3().x;
					break;
				case HpyMotionDir.BOTTOM:
					b = this._table.UsePositionFixX(posTg.x, posTg2, size);
					pos3.y = b.ToV3().y;
					break;
				default:
					b = this._table.UsePositionFixY(posTg.y, posTg2, size);
					pos3.x = b.ToV3().x;
					break;
			}
			float scl = 1.2f;

			List<Vector3> pos = new List<Vector3>();
			// The block is released at once, so other characters can reuse the same cell.
			b.isUse = false;

			Vector3 pos2 = this._mesh.transform.InverseTransformPoint(pos3);
			pos.Add(new Vector3(pos2.x, pos2.y));
			// pos[1] pushes the moving axis 20% further from the mesh origin; with pos2.y = 50,
			// pos[1].y is 60.
			if (this._dir == HpyMotionDir.TOP || this._dir == HpyMotionDir.BOTTOM) {
				pos.Add(new Vector3(pos2.x, pos2.y * scl));
			} else {
				pos.Add(new Vector3(pos2.x * scl, pos2.y));
			}

			return pos;
		}
	}
}
