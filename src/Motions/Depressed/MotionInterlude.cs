/*
 * Interlude sub-motion: it shows the parent's ShapeRenderer object, redraws its shapes, and eases
 * it from a random x/y offset to the centre at SPHERE_Z over 1 s. Beats are passed on to it, and
 * Dispose hides it again.
 */
using UnityEngine;
using LyricSpeaker.Core;

namespace LyricSpeaker.Motions.Depressed
{
	/// <summary>
	/// 間奏時のモチーフ
	/// </summary>
	class MotionInterlude : SubMotion
	{
		public const float SPHERE_Z = -350f;

		#region SubMotion
		public override void Init(Depressed parent, Vector2 prevDirection)
		{
			base.Init(parent, prevDirection);
			var interlude = _parent.Interlude.gameObject;
			interlude.SetActive(true);

			_parent.Interlude.UpdateShapes();
			// The start offset is up to ±120 in x and ±100 in y, at the final depth.
			interlude.transform.localPosition =  new Vector3(Random.Range(-120f,120f), Random.Range(-100f,100f), SPHERE_Z);
			LeanTween.moveLocal(interlude, Vector3.forward * SPHERE_Z, 1.0f).setEase(LeanTweenType.easeOutCirc);
		}

		public override void Dispose()
		{
			_parent.Interlude.gameObject.SetActive(false);
			base.Dispose();
		}
		#endregion SubMotion

		#region シーケンサからのイベント
		// 音に合わせて図形を描画するメンバ
		public override void OnBeat(BeatInfo beat)
		{
			base.OnBeat(beat);
			_parent.Interlude.Beat(beat);
		}
		#endregion シーケンサからのイベント
	}
}
