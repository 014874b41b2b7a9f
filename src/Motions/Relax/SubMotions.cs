/*
 * Shared staging of Relax lyric lines, plus a microphone-driven particle pulse. SubMotion keeps
 * the lines currently on screen in _texts. Each subclass's OnLineStart lays out and places the new
 * line relative to the parent camera or to the previous line, schedules its fade-out and removal,
 * and then calls the base method, which flips the parent's invert effect when the list was empty
 * and adds the line. OnWordStart fades in and settles each word as it is sung, after the line
 * start has set every mesh alpha to zero. BeatParticle scales its transform from the peak levels
 * of two microphone bands.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using LyricSpeaker.Audio;
using LyricSpeaker.Core;
using LyricSpeaker.Text;
using UnityEngine;
using UnityEngine.PostProcessing;
using Timer = System.Timers.Timer;

namespace LyricSpeaker.Motions.Relax
{
    #region Base

    /// <summary>
    /// _texts holds the lines still on screen, and removal happens in each subclass's fade-out
    /// callback. Dispose sets _texts to null, which is why those callbacks use ?. on it.
    /// </summary>
    public abstract class SubMotion : IDisposable
    {
        protected List<LyricTextMesh> _texts;
        protected RelaxBase _parent;

        public SubMotion(RelaxBase parent)
        {
            _texts = new List<LyricTextMesh>();
            _parent = parent;
        }

        public void Dispose()
        {
            _texts.Clear();
            _texts = null;
            _parent = null;
        }

        /// <summary>
        /// Subclasses call this last, so both they and this check see the count before the new line
        /// is added. The invert effect flips only when a line starts with no others visible.
        /// </summary>
        public virtual void OnLineStart(LyricElement line, LyricTextMesh text)
        {
            if (_texts.Count == 0)
            {
                _parent.InvertEffect.enabled = !_parent.InvertEffect.enabled;
            }
            _texts.Add(text);
        }
        
        /// <summary>
        /// Returns early if the parent mesh, the indexed word or its game object is missing.
        /// Otherwise it brings the word forward in z to 0 while its alpha rises from 0 to 1.
        /// </summary>
        public virtual void OnWordStart(LyricElement word)
        {
            if(_parent.Mesh == null) return;
            var wordObj = _parent.Mesh[word.Index];
            if (wordObj == null || wordObj.gameObject == null) return;
            if (_parent.LyricType == LyricType.CharacterSync)
            {
                // In character-synced lyrics, each element starts 20 units back and settles over
                // its own duration, but never in less than 0.2 s.
                var duration = Mathf.Max(0.2f, word.Duration);
                wordObj.transform.localPosition += new Vector3(0.0f, 0.0f, -20.0f);
                LeanTween.moveLocalZ(wordObj.gameObject, 0.0f, duration).setEase(LeanTweenType.easeInOutSine);
                LeanTween.value(wordObj.gameObject, 0.0f, 1.0f, duration)
                    .setEase(LeanTweenType.easeInOutSine)
                    .setOnUpdate((value) => wordObj.Alpha = value);
            }
            else
            {
                // Other lyrics use 15% of the whole line's duration, at least 0.5 s. A 4-second
                // line gives 0.6 s.
                var duration = Mathf.Max(0.5f, word.Parent.Duration * 0.15f);

                if (_parent.IsJapanese)
                {
                    // For Japanese text, each character starts at its own random depth up to 100
                    // units back, so the word assembles piece by piece. Otherwise the whole word
                    // moves as one.
                    foreach (var c in wordObj)
                    {
                        c.transform.localPosition += new Vector3(0.0f, 0.0f, UnityEngine.Random.Range(-100.0f, 0.0f));
                        LeanTween.moveLocalZ(c.gameObject, 0.0f, duration).setEase(LeanTweenType.easeOutQuart);
                    }
                }
                else
                {
                    wordObj.transform.localPosition += new Vector3(0.0f, 0.0f, UnityEngine.Random.Range(-100.0f, 0.0f));
                    LeanTween.moveLocalZ(wordObj.gameObject, 0.0f, duration).setEase(LeanTweenType.easeOutQuart);
                }

                LeanTween.value(wordObj.gameObject, 0.0f, 1.0f, duration)
                    .setEase(LeanTweenType.easeOutSine)
                    .setOnUpdate((value) => wordObj.Alpha = value);
            }
        }

        /// <summary>
        /// Returns one random angle in [min, max], applied to either the X axis or the Y axis,
        /// never both.
        /// </summary>
        protected Vector3 LimitedRandomRotation(float min, float max)
        {
            var value = UnityEngine.Random.Range(min, max);
            return UnityEngine.Random.Range(0,2) == 0 ? new Vector3(value, 0.0f, 0.0f) : new Vector3(0.0f, value, 0.0f);
        }

        /// <summary>
        /// Returns the world point reached by offsetting the last child (or the mesh itself if it
        /// has no children) by its visible width along local x and its visible height down local y,
        /// after scaling by lossyScale and rotating. Returns zero for a null mesh.
        /// </summary>
        protected Vector3 GetTail(LyricTextMesh mesh)
        {
            if (mesh == null) return Vector3.zero;
            var target = mesh.ChildCount > 0 ? mesh.Last() : mesh;
            var transform = target.transform;
            var scale = Vector3.Scale(transform.lossyScale, new Vector3(target.VisibleWidth, -target.VisibleHeight, 1.0f));
            var offset = transform.rotation * scale;
            return transform.position + offset;
        }
    }

    #endregion
    
    public class MotionUp : SubMotion
    {
        public MotionUp(RelaxBase parent) : base(parent)
        {
        }
        public override void OnLineStart(LyricElement line, LyricTextMesh text)
        {
            // Scales the text so it fits within 80% of the screen on its tighter axis. If the
            // width and height ratios are 0.96 and 2.16, the scale factor is 0.768. Text with no
            // visible width keeps its scale.
            var size = _parent.LayoutTile(text);
            if (text.VisibleWidth > 0.0f)
            {
                text.transform.localScale *= Mathf.Min(RelaxBase.SCREEN_WIDTH / size.x, RelaxBase.SCREEN_HEIGHT / size.y) * 0.8f;
            }
            // Shifts every child left by half the laid-out width and up by half its height, so the
            // block is centred on the text's transform.
            var pivotX = -size.x * 0.5f;
            var pivotY = size.y * 0.5f;
            foreach (var t in text)
            {
                var tmp = t.transform.localPosition;
                tmp.x += pivotX;
                tmp.y += pivotY;
                t.transform.localPosition = tmp;
            }
            text.UpdateBounds();

            // The text keeps moving for one second longer than the line lasts, and lines shorter
            // than 0.1 s are treated as 0.1 s.
            var time = Mathf.Max(line.Duration, 0.1f) + 1;
            var startPos = _parent.GetRelativePosition(new Vector3(0.5f,0.3f,0.0f));
            var endPos = _parent.GetRelativePosition(new Vector3(0.5f, 0.7f, 0.0f));
            var lookAt = Vector3.zero;
            // The first line of a run starts 5000 units deeper and gets a look-at tween toward z
            // -1500. Later lines skip the look-at, because lookAt.z stays 0.
            if (_texts.Count == 0)
            {
                startPos.z -= 5000.0f;
                endPos.z -= 5000.0f;
                lookAt.z = -1500.0f;
            }
            text.transform.rotation = _parent.Camera.transform.rotation;
            text.transform.position = startPos;
            if (!lookAt.z.Equals(0.0f))
            {
                _parent.TweenLookAt(text.transform, lookAt, text.transform.rotation, Mathf.Min(line.Duration, 1.0f));
            }
            // Hides every word of the parent mesh, and OnWordStart fades each word back in.
            foreach (var m in _parent.Mesh)
            {
                m.Alpha = 0.0f;
            }
            LeanTween.moveLocal(text.gameObject, endPos, time);
            // Fades out over one second once the line ends, then removes it from _texts and
            // destroys the object.
            LeanTween.value(text.gameObject, 1.0f, 0.0f, 1.0f).setDelay(line.Duration).setEase(LeanTweenType.easeInOutSine).
                setOnUpdate((value) => text.Alpha = value).setOnComplete(() => _texts?.Remove(text)).setDestroyOnComplete(true);
            
            base.OnLineStart(line,text);
        }
    }

    /// <summary>
    /// Chains lines flat in the screen plane. The first line is centred 5000 deep, and each later
    /// line starts at the previous line's tail, turned 90° left or right about z.
    /// </summary>
    public class Motion2D : SubMotion
    {
        public Motion2D(RelaxBase parent) : base(parent)
        {
        }
        public override void OnLineStart(LyricElement line, LyricTextMesh text)
        {
            var size = _parent.LayoutTile(text);
            if (text.VisibleWidth > 0.0f)
            {
                text.transform.localScale *= Mathf.Min(RelaxBase.SCREEN_WIDTH / size.x, RelaxBase.SCREEN_HEIGHT / size.y) * 0.8f;
            }
            text.UpdateBounds();

            Transform transform = text.transform;
            if (_texts.Count == 0)
            {
                transform.rotation = _parent.CameraContainer.rotation;
                transform.position = _parent.GetRelativePosition(new Vector3(0.5f,0.5f,5000.0f));
            }
            else
            {
                // Last() is the newest line still visible. Once every earlier line has faded out,
                // the list is empty and the next line restarts at the centre.
                var previous = _texts.Last();
                var t = previous.transform;
                var tail = GetTail(previous);

                var random = UnityEngine.Random.Range(0, 2);
                if (random == 0)
                {
                    transform.position = tail;
                    transform.rotation = t.rotation * Quaternion.Euler(0.0f, 0.0f, -90.0f);
                }
                else
                {
                    transform.position = tail;
                    transform.rotation = t.rotation * Quaternion.Euler(0.0f, 0.0f, 90.0f);
                }
            }

            // The look-at target is the scaled centre of the text, 1000 units toward the viewer.
            // The random tilt of up to 35° on x or y is applied over at most 0.5 s.
            var lookAt = new Vector3(size.x * 0.5f * transform.localScale.x, -size.y * 0.5f * transform.localScale.y,-1000.0f);
            var rotation = transform.rotation * Quaternion.Euler(LimitedRandomRotation(-35.0f,35.0f));
            var time = Mathf.Min(line.Duration, 0.5f);
            _parent.TweenLookAt(transform, lookAt, rotation, time);
            foreach (var m in _parent.Mesh)
            {
                m.Alpha = 0.0f;
            }
            
            var fadeInTime = line.Duration;
            // The text dims to 0.6 over one second after the line ends, then fades out after 2.5
            // times the duration plus 3 s. A 2-second line dims from 2 to 3 s and fades from 8 to
            // 9 s, after which it is removed from _texts and destroyed.
            var fadeOutTime = line.Duration * 2.5f + 3.0f;
            LeanTween.value(text.gameObject, 1.0f, 0.6f, 1.0f).setDelay(fadeInTime).setOnUpdate((value) => text.Alpha = value);
            LeanTween.value(text.gameObject, 0.6f, 0.0f, 1.0f).setDelay(fadeOutTime).setEase(LeanTweenType.easeInOutSine).
                setOnUpdate((value) => text.Alpha = value).
                setOnComplete(() =>
            {
                _texts?.Remove(text);
                UnityEngine.Object.Destroy(text.gameObject);
            });
            
            base.OnLineStart(line,text);
        }
    }
    
    /// <summary>
    /// Chains lines through 3D space. Each line after the first attaches to the previous line's
    /// tail and turns onto another face, using one of six orientations. A random tilt of up to 30°
    /// is then added before the look-at.
    /// </summary>
    public class Motion3D : SubMotion
    {
        public Motion3D(RelaxBase parent) : base(parent)
        {
        }
        public override void OnLineStart(LyricElement line, LyricTextMesh text)
        {
            var size = _parent.LayoutTile(text);
            if (text.VisibleWidth > 0.0f)
            {
                text.transform.localScale *= Mathf.Min(RelaxBase.SCREEN_WIDTH / size.x, RelaxBase.SCREEN_HEIGHT / size.y) * 0.8f;
            }
            text.UpdateBounds();

            Transform transform = text.transform;
            Quaternion rotation;
            if (_texts.Count == 0)
            {
                transform.rotation = _parent.CameraContainer.rotation;
                transform.position = _parent.GetRelativePosition(new Vector3(0.5f,0.5f,5000.0f));
                rotation = transform.rotation;
            }
            else
            {
                var previous = _texts.Last();
                var t = previous.transform;
                var tail = GetTail(previous);

                var previousSize = Vector3.Scale(previous.VisibleGlyphBounds.size, t.localScale);
                // The int range gives 0–5. Cases 0 and 1 raise the attach point by the previous
                // line's scaled glyph height and yaw ±90°. Cases 2 and 3 turn 90° on two axes.
                // Cases 4 and 5 roll 90° and yaw ±90°.
                var random = UnityEngine.Random.Range(0, 6);
                if (random == 0)
                {
                    transform.position = tail + t.rotation * new Vector3(0.0f, previousSize.y, 0.0f);
                    transform.rotation = t.rotation * Quaternion.Euler(0.0f, 90.0f, 0.0f);
                    rotation = transform.rotation * Quaternion.Euler(UnityEngine.Random.Range(-30.0f, 30.0f), 0.0f,
                        UnityEngine.Random.Range(-30.0f, 30.0f));
                    
                }
                else if (random == 1)
                {
                    transform.position = tail + t.rotation * new Vector3(0.0f, previousSize.y, 0.0f);
                    transform.rotation = t.rotation * Quaternion.Euler(0.0f, -90.0f, 0.0f);
                    rotation = transform.rotation * Quaternion.Euler(UnityEngine.Random.Range(-30.0f, 30.0f), 0.0f,
                        UnityEngine.Random.Range(-30.0f, 30.0f));
                }
                else if (random == 2)
                {
                    transform.position = tail + t.rotation * new Vector3(0.0f, 0.0f, 0.0f);
                    transform.rotation = t.rotation * Quaternion.Euler(90.0f, 90.0f, 0.0f);
                    rotation = transform.rotation * Quaternion.Euler(UnityEngine.Random.Range(-30.0f, 30.0f), 0.0f,
                        UnityEngine.Random.Range(-30.0f, 30.0f));
                }
                else if (random == 3)
                {
                    transform.position = tail + t.rotation * new Vector3(0.0f, 0.0f, 0.0f);
                    transform.rotation = t.rotation * Quaternion.Euler(-90.0f, -90.0f, 0.0f);
                    rotation = transform.rotation * Quaternion.Euler(UnityEngine.Random.Range(-30.0f, 30.0f), UnityEngine.Random.Range(0.0f, 30.0f),
                        UnityEngine.Random.Range(-30.0f, 30.0f));
                }
                else if (random == 4)
                {
                    transform.position = tail + t.rotation * new Vector3(0.0f, 0.0f, 0.0f);
                    transform.rotation = t.rotation * Quaternion.Euler(0.0f, 90.0f, 90.0f);
                    rotation = transform.rotation * Quaternion.Euler(0.0f, UnityEngine.Random.Range(-30.0f, 30.0f),
                        UnityEngine.Random.Range(-30.0f, 30.0f));
                }
                else
                {
                    transform.position = tail + t.rotation * new Vector3(0.0f, 0.0f, 0.0f);
                    transform.rotation = t.rotation * Quaternion.Euler(0.0f, -90.0f, 90.0f);
                    rotation = transform.rotation * Quaternion.Euler(0.0f, UnityEngine.Random.Range(-30.0f, 30.0f),
                        UnityEngine.Random.Range(-30.0f, 30.0f));
                }
            }

            var lookAt = new Vector3(size.x * 0.5f * transform.localScale.x, -size.y * 0.5f * transform.localScale.y, -500.0f);
            var time = Mathf.Min(line.Duration, 0.5f);
            _parent.TweenLookAt(transform, lookAt, rotation, time);
            foreach (var m in _parent.Mesh)
            {
                m.Alpha = 0.0f;
            }
            
            var fadeInTime = line.Duration;
            // Unlike Motion2D, there is no 3-second hold. A 2-second line dims at 2 s and starts
            // fading at 5 s.
            var fadeOutTime = line.Duration * 2.5f;
            LeanTween.value(text.gameObject, 1.0f, 0.6f, 1.0f).setDelay(fadeInTime).setOnUpdate((value) => text.Alpha = value);
            LeanTween.value(text.gameObject, 0.6f, 0.0f, 1.0f).setDelay(fadeOutTime).setEase(LeanTweenType.easeInOutSine).
                setOnUpdate((value) => text.Alpha = value).
                setOnComplete(() =>
                {
                    _texts?.Remove(text);
                    UnityEngine.Object.Destroy(text.gameObject);
                });
            
            base.OnLineStart(line,text);
        }
    }

    /// <summary>
    /// Beatで弾むパーティクル
    /// </summary>
    class BeatParticle : MonoBehaviour
    {
        public float scale = 1.2f;

        /// <summary>
        /// _max is a running peak that never decays, so later pulses are measured against the
        /// loudest sample seen so far.
        /// </summary>
        float _max;
        float _gain;

        void OnEnable()
        {
            // Switching the shared band mode on enable makes Update valid. If other code later
            // changes the mode, Update stops scaling and leaves the last size.
            MicrophoneInput.BandType = BandType.EightBand;
        }

        void Update()
        {
            if(MicrophoneInput.BandType != BandType.EightBand) return;
            // Adds the peak levels of the first and last of the eight bands.
            var sample = MicrophoneInput.PeakLevels[0] + MicrophoneInput.PeakLevels[7];
            _max = Mathf.Max(_max, sample);
            // Normalizes the sample against _max and adds it to a base of 1. With _max at 2, a
            // sample of 1 and a scale of 1.2, the goal is 1.6. While _max is 0, InverseLerp
            // returns 0 and the goal is 1.
            var goal = 1.0f + Mathf.InverseLerp(0.0f, _max, sample) * scale;
            // The gain jumps up to a higher goal immediately but falls back by only 20% of the gap
            // per frame. For example, from 2.0 toward 1.0 it goes to 1.8 and then 1.64.
            if (goal > _gain)
            {
                _gain = goal;
            }
            else
            {
                _gain += (goal - _gain) * 0.2f; // ダウンヒル
            }
            transform.localScale = Vector3.one * _gain;
        }

        /// <summary>
        /// 指定したパーティクルに付与
        /// </summary>
        public static BeatParticle Create(ParticleSystem particle)
        {
            return particle.GetOrAddComponent<BeatParticle>();
        }
    }
}
