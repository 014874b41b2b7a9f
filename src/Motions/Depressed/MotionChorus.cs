/*
 * Chorus sub-motion: it enables the shared particle system while active and splits each line into
 * pieces of about 2 s each. Every piece is scattered at a random position and roll. At its time,
 * the camera swings to face it while its characters fly in. After the piece's DurationUntilNext,
 * its characters drift, spin and fade. All pieces fade together and are destroyed at
 * DurationUntilNextLine, which also clears _parent.
 */
using UnityEngine;
using System.Collections.Generic;
using LyricSpeaker.Core;
using LyricSpeaker.Text;
using LyricSpeaker.Util;

namespace LyricSpeaker.Motions.Depressed
{
	/// <summary>
	/// パーティクルの回転
	/// </summary>
	class MotionChorus : SubMotion
	{
		ParticleSystem _particles; // kept for Dispose, as a finished fade-out clears _parent

		#region SubMotion
		public override void Init(Depressed parent, Vector2 prevDirection)
		{
			base.Init(parent, prevDirection);
			_particles = _parent.Particles;
			_particles.gameObject.SetActive(true);
		}

		public override void Dispose()
		{
			if (_particles != null)
				_particles.gameObject.SetActive(false);

			base.Dispose();
		}
		#endregion SubMotion

		#region シーケンサからのイベント
		public override void OnLineStart(LyricElement line, SDFFontSubsetAtlas atlas)
		{
			// Whitespace-only lines produce no pieces.
			if (line.Data.Trim() == string.Empty)
				return;

			// 剣に区切れメッシュ作製
			var parts = Mathf.CeilToInt(Mathf.Max(line.Duration / 2, 1f));
			var linesInfo = line.SplitElement(parts);
			var meshes = new List<LyricTextMeshElement>();
			foreach (var lineInfo in linesInfo)
			{
				var newMesh = CreateMesh(lineInfo, atlas);
				// The delay is the piece's start offset from the line start.
				AnimateLine(newMesh, newMesh.Element.Start - line.Start);
				meshes.Add(newMesh);
			}

			// だんだんフェードアウト，消滅
			FadeOutAll(meshes, 0.5f, line.DurationUntilNextLine(), LeanTweenType.easeInSine).setOnComplete(() =>
			{
				for (int i = 0; i < meshes.Count; i++)
					MonoBehaviour.Destroy(meshes[i].gameObject);
				_parent = null;
			});
		}

		void AnimateLine(LyricTextMesh mesh, float delay)
		{
			// Example: an offset of 1.5 s becomes 1.3 s, and 0.1 s clamps to 0.
			delay = Mathf.Max(0, delay - 0.2f); // 歯切れよく見せるため0.2秒早める

			Layout.Align(mesh, HorizontalAlign.Center, VerticalAlign.Middle);
			var tr = mesh.transform;
			// Each piece lands within 1000 units of the origin, rolled up to ±130°.
			tr.localPosition = Random.insideUnitSphere * 1000f;
			tr.localEulerAngles = new Vector3(0f, 0f, Random.Range(-130f, 130f));
			tr.localScale *= GetAspect(mesh) * 0.6f;
			mesh.Alpha = 0;

			// Without a parent the piece stays hidden at alpha 0.
			if (_parent == null)
				return;

			// A value tween used only as a timer that fires after delay.
			LeanTween.value(mesh.gameObject, 0, 1, delay).setOnComplete(() => {
				if (_parent == null)
					return;

				// 歌詞部分を表示
				mesh.Alpha = 1;

				// カメラ移動
				var lookAt = tr.position + tr.rotation * new Vector3(0f, 0f, -Depressed.CameraZ);
				// Characters are pushed 40–100 units along this vector and tween back to their
				// places, so they appear to settle away from the viewer.
				var motionVec = tr.rotation * (lookAt - _parent.CameraTransform.position).normalized;
				// Character motion lasts at least 0.4 s, or 40% of the piece's duration if that is
				// longer.
				var charDuration = Mathf.Max(mesh.Element.Duration * 0.4f, 0.4f);
				_parent.TweenLookAt(lookAt, tr.rotation, mesh.Element.DurationUntilNext(), GetCameraEase());

				// 文字部分アニメーション
				foreach (var word in mesh)
				{
					foreach (var character in word)
					{
						// 背景の方へ遠ざかりつつ
						var to = character.transform.localPosition;
						character.transform.localPosition += motionVec * Random.Range(40f, 100f);
						LeanTween.moveLocal(character.gameObject, to, charDuration).setEase(LeanTweenType.easeOutQuad);

						// フェードイン
						FadeIn(character, charDuration, 0f, LeanTweenType.easeInQuad);
					}
				}
			});

			// The second timer fires once the camera move has run its course. It works only on the
			// mesh and does not read _parent.
			LeanTween.value(mesh.gameObject, 0, 1, delay + mesh.Element.DurationUntilNext()).setOnComplete(() =>
			{
				// 文字部分，ランダムな方向へ消滅
				foreach (var word in mesh)
				{
					foreach (var character in word)
					{
						var to = character.transform.localPosition + Random.insideUnitSphere * 50f;
						LeanTween.moveLocal(character.gameObject, to, 0.4f).setEase(LeanTweenType.easeInSine);
						LeanTween.rotateLocal(character.gameObject, Random.rotation.eulerAngles * 0.2f, 0.4f).setEase(LeanTweenType.easeInSine);
						FadeOut(character, 1, 0, LeanTweenType.easeInOutSine);
					}
				}
			});
		}

		// 遠い LookAt を変えるので，とりあえずイージングを指定
		static AnimationCurve GetCameraEase()
		{
			// The curve reaches about 1 at 17.6% of the tween and then stays flat, so the camera
			// covers nearly the whole distance early.
			var curve = new AnimationCurve();
			curve.AddKey(new Keyframe(0f, 0.0f, 12.3f, 12.3f));
			curve.AddKey(new Keyframe(0.176f, 1.001f, 0.040f, 0.040f));
			curve.AddKey(new Keyframe(1f, 1f, -0.0203f, -0.0203f));
			return curve;
		}
		#endregion シーケンサからのイベント
	}
}
