/*
 * Shows each lyric line as a glyph mesh placed next to the previous line, moves a box collider
 * that a noise mesh uses as its modifier, and blends the main camera between two reference
 * objects. Build sets everything up and hooks the sequencer's LineStart and LineEnd events. Update
 * advances that sequencer and so drives those handlers. OnLineStart places the new line through
 * FindNextPosition and the four placement checks, then starts tweens on the modifier, the segments
 * and the camera references. Update reads the shared blend and noise fields every frame and stays
 * idle until both the sequencer and the font atlas exist. OnDestroy cancels all tweens and frees
 * the atlas and mirror texture.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using LyricSpeaker.Core;
using LyricSpeaker.Text;
using LyricSpeaker.Util;
using LyricSpeaker.Rendering;
using System;

namespace LyricSpeaker.Motions.Sprint
{
    /// <summary>
    /// Init always throws, so a derived layer must set this layer up through the protected Build
    /// and pass the inverted flag to the noise mesh.
    /// </summary>
    public class Sprint : LyricLayer
    {
        /// <summary>
        /// A cube of side 20 centred on the origin, spanning -10..10 on each axis. A candidate
        /// rectangle is rejected unless both of its corners, which have z 0, lie inside it.
        /// </summary>
        public static readonly Bounds   WORLD_BOUNDS = new Bounds(Vector3.zero, Vector3.one * 20.0f);
        /// <summary>
        /// Each new line's root object is put on this layer, and the mirror camera's culling mask
        /// shows only this layer.
        /// </summary>
        private static readonly int     MIRROR_LAYER = 25;

        private LyricData _data;
        private Sequencer _sequencer;
        private SDFFontSubsetAtlas _atlas;
        private LyricTextMesh _lastLine;
        /// <summary>
        /// World-space glyph bounds of the newest line. Placement checks and camera targets are
        /// measured from it.
        /// </summary>
        private Bounds  _lastBounds;
        private GameObject _focus;
        /// <summary>
        /// Weight from 0 to 1 between the previous and next camera reference. It goes back to 0
        /// when the two references swap.
        /// </summary>
        private float _motionBlendValue;
        /// <summary>
        /// Weight of the idle camera noise. At 1 the camera drifts fully with the noise, and the
        /// first shown line fades it to 0.
        /// </summary>
        private float _cameraMotionNoise = 1.0f;
        private GameObject  _nextCameraReference;
        private GameObject  _previousCameraReference;
        private AnimationCurve  _cameraMotionCurve;
        private NoiseMesh   _mesh;
        private BoxCollider _modifier;
        private RenderTexture   _mirrorTexture;
        private Camera          _mirrorCamera;

        public override void Init(LyricData data)
        {
            throw new UnityException("Do not use Sprint class directly. Use SprintDarkside or SprintLightside class instead.");
        }

        protected void Build(LyricData data, bool inverted)
        {
            _data = data;
            // Merges a line into the previous one when IsLowerOrConjunctions holds or the starts
            // are under 1.5 s apart. For example, starts at 10.0 and 11.2 are merged.
            _data.CombineLines((prev,next)=> LyricData.IsLowerOrConjunctions(prev,next) || next.Start - prev.Start < 1.5f , true);
            _data.ToUpper();
            _sequencer = new Sequencer(data);
            // OnLineStart adds this offset to the current time when it works out how much of a
            // line is left.
            _sequencer.Offset = 1.0f;
            _sequencer.LineStart += OnLineStart;
            _sequencer.LineEnd += OnLineEnd;
            // The atlas arrives through a callback, and Update does nothing until it is set.
            SDFFontLoader.Load(new CompositeFontOption[]{
                    new CompositeFontOption { CharType = CharType.Alphabet, FontName = FontNames.A_OTF_GOTHIC_MB101_PRO_B },
                    new CompositeFontOption { CharType = CharType.Number, FontName = FontNames.A_OTF_GOTHIC_MB101_PRO_B },
                    new CompositeFontOption { CharType = CharType.Default, FontName = FontNames.A_OTF_GOTHIC_MB101_PRO_DB },
                },
                _data.AllText,
                (atlas)=>{
                    // A layer destroyed while the font loaded frees the atlas at once.
                    if (this == null) { atlas.Destroy(); return; }
                    _atlas = atlas;
                });
            var go = NewGameObject("Modifier");
            _modifier = go.AddComponent<BoxCollider>();
            _modifier.center = Vector3.zero;
            _modifier.size = Vector3.one;
            // A unit box scaled to 8x3x10. OnLineStart later tweens its position and scale to
            // follow each line.
            _modifier.transform.localScale = new Vector3(8, 3, 10);
            _mirrorTexture = new RenderTexture(1650, 1080, 24, RenderTextureFormat.ARGB32);
            _mirrorTexture.wrapMode = TextureWrapMode.Clamp;
            _mirrorTexture.filterMode = FilterMode.Bilinear;
            var camera = NewGameObject("MirrorCamera");
            _mirrorCamera = camera.AddComponent<Camera>();
            _mirrorCamera.clearFlags = CameraClearFlags.SolidColor;
            _mirrorCamera.backgroundColor = Color.black;
            _mirrorCamera.cullingMask = 1 << MIRROR_LAYER;
            _mirrorCamera.fieldOfView = 25.0f;
            _mirrorCamera.nearClipPlane = 0.1f;
            _mirrorCamera.farClipPlane = 50.0f;
            // One step below the main camera's depth, so the mirror texture is drawn before the
            // main camera renders.
            _mirrorCamera.depth = _camera.depth - 1.0f;
            _mirrorCamera.targetTexture = _mirrorTexture;
            _mirrorCamera.transform.localPosition = new Vector3(0, 0, 13.0f);
            // Placed at z 13 and turned 180 degrees to look back at the origin. Update later moves
            // it each frame.
            _mirrorCamera.transform.localEulerAngles = new Vector3(0,180,0);
            go = NewGameObject("Mesh");
            _mesh = go.AddComponent<NoiseMesh>();
            _mesh.Modifier = _modifier;
            _mesh.MirrorCamera = _mirrorCamera;
            _mesh.MirrorTexture = _mirrorTexture;
            _mesh.Inverted = inverted;
            // Averages the gaps between up to the first 50 beats, then doubles the result until it
            // is at least 1.5 s. With beats every 0.5 s this goes 0.5, 1.0, 2.0, so waves repeat
            // every 2 s.
            if (_data.Beats != null)
            {
                var sampleLen = 50;
                var lastTime = 0.0f;
                var count = 0;
                var sum = 0.0f;
                for (int i = 0, max = Mathf.Min(sampleLen, _data.Beats.Length); i < max; i++)
                {
                    var beat = _data.Beats[i];
                    if (i > 0)
                    {
                        sum += beat.Time - lastTime;
                        count++;
                    }
                    lastTime = beat.Time;
                }
                var waveInterval = sum / count;
                while (waveInterval < 1.5f)
                    waveInterval *= 2;
                _mesh._waveIntervalSecs = waveInterval;
            }
            _focus = NewGameObject("Focus");
            _focus.transform.localEulerAngles = new Vector3(-20,30,-20);
            _camera.transform.SetParent(_focus.transform, false);
            _camera.fieldOfView = 25;
            _camera.nearClipPlane = 1;
            _camera.farClipPlane = 30;
            // Distance at which the 25 degree vertical view spans 4 units: 4 / tan(12.5°) / 2,
            // about 9.02.
            float distance = 4/Mathf.Tan(_camera.fieldOfView * 0.5f * Mathf.Deg2Rad)/2;
            _camera.transform.localPosition = new Vector3(0, 0, -distance);
            _motionBlendValue = 0;
            _nextCameraReference = NewGameObject("CameraRefA");
            _previousCameraReference = NewGameObject("CameraRefB");
            // Both references start at the same position and the same random tilt of up to ±10°,
            // so the first blend does not jump.
            _nextCameraReference.transform.position = _previousCameraReference.transform.position = _camera.transform.localPosition;
            _nextCameraReference.transform.rotation = _previousCameraReference.transform.rotation = Quaternion.Euler(UnityEngine.Random.Range(-10f,10f), UnityEngine.Random.Range(-10f,10f), UnityEngine.Random.Range(-10f,10f));
            _cameraMotionCurve = new AnimationCurve();
            _cameraMotionCurve.AddKey(new Keyframe(0, 0.0f));
            _cameraMotionCurve.AddKey(new Keyframe(0.2746f, 0.3459f, 3.8392f, 3.8392f));
            _cameraMotionCurve.AddKey(new Keyframe(0.5151f, 0.8376f, 0.9566f, 0.9566f));
            _cameraMotionCurve.AddKey(new Keyframe(1, 1.0f));
            // A zero-size start at y 10, the top of WORLD_BOUNDS. The upper checks then fail for
            // the first line, since their min y is 11, and it is placed below y 9.
            _lastBounds.size = Vector3.zero;
            _lastBounds.center = new Vector3(0.0f,10.0f,0.0f);
        }

        private void OnLineStart(object sender, LyricEventArgs ev)
        {
            // Time left in the line at this event, with the sequencer offset applied. Duration 4,
            // start 10, time 9.5 and offset 1 give 4 - 0.5 = 3.5. Lines with less than half left
            // are skipped, for example after a seek into their middle.
            var rest = ev.Element.Duration - (_sequencer.CurrentTime + _sequencer.Offset - ev.Element.Start);
            if (rest / ev.Element.Duration < 0.5f)
                return;
            _mesh.EnableModifier();
            // The fade to 0 starts only when the noise sits exactly at 1, which is the idle value
            // OnLineEnd restores.
            if (_cameraMotionNoise.Equals(1.0f))
            {
                LeanTween.value(this.gameObject, 1.0f, 0.0f, 1.0f).setEase(LeanTweenType.easeInOutSine).setOnUpdate((float v)=>{
                    _cameraMotionNoise = v;
                });
            }
            // Copies of the old line and bounds for the delayed closures, taken before the fields
            // are overwritten below.
            var prevLine = _lastLine;
            var prevBounds = _lastBounds;
            if (prevLine != null)
            {
                // The closure reads _lastBounds when it fires, after it was set to the new line.
                // So the old line moves 2 units away from the new line's centre.
                LeanTween.delayedCall(this.gameObject, 1.5f, () => HideLine(prevLine, (prevBounds.center - _lastBounds.center).normalized * 2));
            }
            var line = LyricTextMesh.Create(ev.Element, _atlas, 0.5f, LyricTextMeshOrigin.Bottom, 0.0f);
            line.gameObject.layer = MIRROR_LAYER;
            RandomBoxLayout.Layout(line, 5.0f);
            line.transform.SetParent(this.transform, false);
            foreach(var seg in line)
            {
                seg.Color = Color.white;
                foreach(var glyph in seg)
                {
                    glyph.Color = Color.white;
                }
            }
            _lastLine = line;
            var combinePrevious = false;
            var prev = ev.Element.Previous;
            var next = ev.Element.Next;
            // With no neighbour the gaps default to 1.0 s and 5.0 s. A gap under 0.5 s keeps the
            // placement order fixed, trying lower-left first.
            var prevInterval = prev == null ? 1.0f : ev.Element.Start - prev.End; // previous line interval
            var nextInterval = next == null ? 5.0f : next.Start - ev.Element.End; // next line interval
            combinePrevious =  prevInterval < 0.5f;
            line.transform.localPosition = FindNextPosition(line, combinePrevious);
            // rendering: animation
            {
                var dir = line.transform.localPosition;
                dir.z = 0;
                dir.Normalize();
                // Each segment starts 4 units from its slot, towards the origin in x and y, and
                // slides back. Position (3,-4) gives an offset of (-2.4,3.2,0).
                dir *= -4; //hiding distance
                // Delay between segments, capped at 0.15 s. A 2 s line with 20 children gets 0.1
                // s, so segment i starts at i*0.1+0.6 s.
                var maxInterval = Mathf.Min(0.15f, line.Element.Duration / line.Element.Children.Length );
                foreach(var seg in line)
                {
                    var pos = seg.transform.localPosition;
                    seg.transform.localPosition = pos + dir;
                    LeanTween.moveLocal(seg.gameObject, pos, 0.4f).setEase(LeanTweenType.easeOutCubic).setDelay(seg.Element.Index * maxInterval + 0.6f);
                    var originalScale = seg.transform.localScale;
                    seg.transform.localScale = Vector3.zero;
                    LeanTween.scale(seg.gameObject, originalScale, 0.25f).setEase(LeanTweenType.easeOutCubic).setDelay(seg.Element.Index * maxInterval + 0.6f);
                }
            }
            // 背景：目標
            var glyphMin = line.transform.TransformPoint(line.GlyphBounds.min);
            var glyphMax = line.transform.TransformPoint(line.GlyphBounds.max);
            _lastBounds.SetMinMax(glyphMin, glyphMax);
            {// backgroud
                // Drops the previous line's modifier tweens before new ones are set.
                LeanTween.cancel(_modifier.gameObject);
                var duration1 = ev.Element.Duration - 0.2f;
                // Time until the next line minus 0.5, capped at 4 s. It can be negative when lines
                // overlap.
                var duration2 = Mathf.Min(4, nextInterval - 0.5f); //next line interval
                var totalDuration = duration1 + duration2;
                // The box covers the line plus 2 in width and 0.5 in height, at least 2 high and
                // 10 deep.
                var scale = new Vector3( _lastBounds.size.x + 2.0f, Mathf.Max(_lastBounds.size.y + 0.5f, 2.0f), 10.0f);
                if (totalDuration > 0.2f)
                {
                    var basePoint = _lastBounds.center;
                    basePoint.y = _lastBounds.max.y;
                    var pos = basePoint;
                    if (duration2 > 0)
                    {
                        // The box sweeps down past the line. With duration1 2, duration2 1 and
                        // height 1, the target is max.y - 1.5, below the line's bottom.
                        pos.y -= _lastBounds.size.y * (totalDuration/duration1);
                    }
                    else
                    {
                        pos = _lastBounds.center;
                    }
                    LeanTween.move(_modifier.gameObject, basePoint, 0.7f).setEase(LeanTweenType.easeOutSine).setDelay(0.5f).setOnComplete(()=>{
                        LeanTween.move(_modifier.gameObject, pos, totalDuration).setEase(LeanTweenType.easeInOutSine);
                    });
                }
                else {
                    // When too little time is left, the box only centres on the line and grows 1
                    // unit taller.
                    LeanTween.move(_modifier.gameObject, _lastBounds.center, 0.7f).setEase(LeanTweenType.easeOutSine).setDelay(0.5f);
                    scale.y = scale.y + 1;
                }
                LeanTween.scale(_modifier.gameObject, scale, 1 + rest * 0.5f).setEase(LeanTweenType.easeOutSine);
            }
            // camera: blend transition
            {
                // The blend lasts 1.5 s, shortened when the next line and the rest of this one are
                // close. A next gap of 5 gives 1.5, while a gap of 0.2 with rest 1 gives 1.5 - 0.4
                // = 1.1.
                var t = 1.5f - Mathf.Max(1.0f - nextInterval + 0.5f - rest+0.1f, 0);
                LeanTween.value(line.gameObject, 0, 1, t).setEase(_cameraMotionCurve).setOnUpdate((float value)=>{
                   _motionBlendValue = value;
                }).setOnComplete(()=>{
                    // After the swap the finished target becomes the previous reference at blend
                    // 0, so the camera does not jump.
                    var swap = _nextCameraReference;
                    _nextCameraReference = _previousCameraReference;
                    _previousCameraReference = swap;
                    _motionBlendValue = 0;
                });
            }
            // camera: target
            {
                LeanTween.cancel(_nextCameraReference);
                // Direction from the previous line's centre to the new one. For the first line
                // this is measured from the start point (0,10,0).
                var dir = (_lastBounds.center - prevBounds.center).normalized;
                //are lyrics displayed in the screen?
                var cameraPos = Mathf.Min(-2.5f, - _lastBounds.size.x * 0.5f * 1.2f / Mathf.Tan(_camera.GetHFOV() * 0.5f * Mathf.Deg2Rad));
                Vector3 pos1;
                Vector3 pos2;
                // With a 30% chance, when moving right and down, the camera starts nearer the
                // top-left at 50–70% of the distance and pulls back to the centre.
                if (dir.x > 0 && dir.y < 0 && UnityEngine.Random.value < 0.3f)
                {
                    pos1 = Vector3.Lerp(_lastBounds.TopLeft(), _lastBounds.center, 0.6f);
                    pos1.z = (cameraPos * UnityEngine.Random.Range(0.5f,0.7f));
                    pos2 = _lastBounds.center;
                    pos2.z = (cameraPos);
                }
                else {
                    // Otherwise the camera drifts 1 unit across the centre along the travel
                    // direction.
                    pos1 = _lastBounds.center - dir * 0.5f;
                    pos1.z = (cameraPos);
                    pos2 = _lastBounds.center + dir * 0.5f;
                    pos2.z = (cameraPos);
                }
                _nextCameraReference.transform.position = pos1;
                LeanTween.move(_nextCameraReference, pos2, rest + 2.0f).setEase(LeanTweenType.easeInOutSine);
                var rot = new Vector3(UnityEngine.Random.Range(-30,-15), UnityEngine.Random.Range(-30,30), UnityEngine.Random.Range(-20,5));
                var dirDelta = (rot - _nextCameraReference.transform.eulerAngles).normalized;
                // Starts 5 units short of a random target angle and ends 5 beyond it, so the turn
                // keeps moving through the target.
                _nextCameraReference.transform.eulerAngles = rot - dirDelta * 5.0f;
                LeanTween.rotate(_nextCameraReference, rot + dirDelta * 5.0f, rest+2.0f).setEase(LeanTweenType.easeInOutSine);
                if(ev.Element.Next == null)
                {
                    // The last line has no successor to push it out, so it is hidden after 1 +
                    // rest + 2 s.
                    LeanTween.delayedCall(this.gameObject, 1 + rest + 2, ()=> HideLine(line, dir.normalized * 2));
                }
            }
            if (prevLine != null)
            {
                LeanTween.delayedCall(this.gameObject, 1.5f, ()=> HideLine(prevLine, (prevBounds.center - _lastBounds.center).normalized * 2));
            }
            
        }

        private void OnLineEnd(object sender, LyricEventArgs ev)
        {
            var line = ev.Element;
            var next = ev.Element.Next;
            // After the last line, or before a gap over 4 s, the scene goes back to idle after 2
            // s. The modifier is turned off and the noise returns to 1, so the next line fades it
            // again.
            if (next == null || next.Start - line.End > 4.0f)
            {
                LeanTween.delayedCall(this.gameObject, 2.0f, ()=>{
                    if (_lastLine != null)
                        HideLine(_lastLine, Vector3.zero);
                    _mesh.DisableModifier();
                    LeanTween.value(this.gameObject, _cameraMotionNoise, 1.0f, 1.0f).setEase(LeanTweenType.easeInOutSine).setOnUpdate((float v)=>{
                        _cameraMotionNoise = v;
                    });
                });
            }
        }

        /// <summary>
        /// Shrinks each segment and shifts the line by v over 0.5 s, then destroys it. A null line
        /// is ignored.
        /// </summary>
        private void HideLine(LyricTextMesh line, Vector3 v)
        {
            if (line == null)
                return;
            foreach(var seg in line)
            {
                LeanTween.scale(seg.gameObject, Vector3.zero, 0.5f).setEase(LeanTweenType.easeInSine);
            }
            LeanTween.move(line.gameObject, line.transform.position + v, 0.5f).setEase(LeanTweenType.easeInSine).setOnComplete(()=>{
                UnityEngine.Object.Destroy(line.gameObject);
            });
        }

        /// <summary>
        /// Fills the ref bounds only when the candidate fits.
        /// </summary>
        delegate bool Checker(Vector3 size, float marginY, ref Bounds position);
            
        /// <summary>
        /// Tries lower-left, lower-right, upper-left and upper-right, reordered by Shuffle unless
        /// the line joins the previous one. The first candidate that fits wins. If none fits, a
        /// message is logged and zero is returned.
        /// </summary>
        private Vector3 FindNextPosition(LyricTextMesh text, bool combinePrevious)
        {
            var checkers = new List<Checker>();
            checkers.Add( IsPlaceableAtLowerLeft );
            checkers.Add( IsPlaceableAtLowerRight );
            checkers.Add( IsPlaceableAtUpperLeft );
            checkers.Add( IsPlaceableAtUpperRight );
            if (!combinePrevious)
                checkers.Shuffle();
            var textSize = text.GlyphBounds.size;
            textSize.x = textSize.x * text.transform.localScale.x;
            textSize.y = textSize.y * text.transform.localScale.y;
            var bounds = new Bounds();
            foreach(var test in checkers)
            {
                if (!test.Invoke(textSize, 1.0f, ref bounds))
                    continue;
                var glyphMin = text.transform.TransformPoint(text.GlyphBounds.min);
                // Shifts the line so its world glyph minimum lands on the candidate's minimum
                // corner.
                return text.transform.position + (bounds.min - glyphMin);
            }
            Debug.Log("failed");
            return Vector3.zero;
        }

        private bool IsPlaceableAtUpperRight(Vector3 size, float marginY, ref Bounds bounds)
        {
            // The left edge falls 30–80% across the previous line, with the bottom 1 margin above
            // it.
            var min = new Vector3(_lastBounds.min.x + _lastBounds.size.x * UnityEngine.Random.Range(0.3f,0.8f), _lastBounds.max.y + marginY);
            var max = min + new Vector3(size.x, size.y);
            var result = WORLD_BOUNDS.Contains(min) && WORLD_BOUNDS.Contains(max);
            if (result)
                bounds.SetMinMax(min, max);
            return result;
        }

        private bool IsPlaceableAtUpperLeft(Vector3 size, float marginY, ref Bounds bounds)
        {
            // The right edge lands 20–70% across the previous line, above it.
            var min = new Vector3(_lastBounds.min.x - size.x + _lastBounds.size.x * UnityEngine.Random.Range(0.2f,0.7f), _lastBounds.max.y + marginY);
            var max = min + new Vector3(size.x, size.y);
            var result = WORLD_BOUNDS.Contains(min) && WORLD_BOUNDS.Contains(max);
            if (result)
                bounds.SetMinMax(min, max);
            return result;
        }

        private bool IsPlaceableAtLowerRight(Vector3 size, float marginY, ref Bounds bounds)
        {
            // The left edge falls 40–90% across the previous line, with the top a margin below its
            // bottom.
            var min = new Vector3(_lastBounds.min.x + _lastBounds.size.x * UnityEngine.Random.Range(0.4f,0.9f), _lastBounds.min.y - size.y - marginY);
            var max = min + new Vector3(size.x, size.y);
            var result = WORLD_BOUNDS.Contains(min) && WORLD_BOUNDS.Contains(max);
            if (result)
                bounds.SetMinMax(min, max);
            return result;
        }

        private bool IsPlaceableAtLowerLeft(Vector3 size, float marginY, ref Bounds bounds)
        {
            // The right edge lands 20–70% across the previous line, below it.
            var min = new Vector3(_lastBounds.min.x - size.x + _lastBounds.size.x * UnityEngine.Random.Range(0.2f,0.7f), _lastBounds.min.y - size.y - marginY); //add margin for combining lines
            var max = min + new Vector3(size.x, size.y);
            var result = WORLD_BOUNDS.Contains(min) && WORLD_BOUNDS.Contains(max);
            if (result)
                bounds.SetMinMax(min, max);
            return result;
        }

        private void Update()
        {
            if (_sequencer == null || _atlas == null)
                return;
            // Advancing the sequencer here is what fires LineStart and LineEnd.
            if (!_pausing)
                _sequencer.Update();
            var cameraPos1 = _previousCameraReference.transform.position;
            var cameraPos2 = _nextCameraReference.transform.position;
            // Noise is sampled only while its weight is above 0.
            var cameraNoise = _cameraMotionNoise>0 ? NoisedPosition.Current : Vector3.zero;
            var realCameraPos = Vector3.Lerp(cameraPos1, cameraPos2, _motionBlendValue);
            realCameraPos.x = realCameraPos.x + cameraNoise.x * _cameraMotionNoise;
            realCameraPos.y = realCameraPos.y + cameraNoise.y * _cameraMotionNoise;
            var focusPos = realCameraPos;
            focusPos.z = 0;
            _focus.transform.position = focusPos;
            // The mirror camera mirrors the main camera's depth at 1.5 times. A camera z of -4
            // puts it at 6.
            focusPos.z = -realCameraPos.z * 1.5f;
            _mirrorCamera.transform.position = focusPos;
            focusPos = _camera.transform.localPosition;
            // At noise weight 1 the depth follows the noise entirely, and at 0 it follows the
            // references.
            focusPos.z = Mathf.Lerp(realCameraPos.z, cameraNoise.z, _cameraMotionNoise);
            _camera.transform.localPosition = focusPos;
            var rot1 = _previousCameraReference.transform.rotation;
            var rot2 = _nextCameraReference.transform.rotation;
            _focus.transform.rotation = Quaternion.Slerp(rot1, rot2, _motionBlendValue);
        }

        public override float CurrentTime
        {
            set
            {
                // Seeks by forwarding the time to the sequencer.
                _sequencer.CurrentTime = value;
            }
        }

        public override void OnDestroy()
        {
            // Tweens on this object and all children are cancelled first, so no callback runs on
            // freed objects.
            LeanTween.cancel(this.gameObject);
            foreach(var child in this.GetComponentsInChildren<Transform>())
            {
                LeanTween.cancel(child.gameObject);
            }
            _data = null;
            _sequencer.LineStart -= OnLineStart;
            _sequencer.LineEnd -= OnLineEnd;
            _sequencer = null;
            // The atlas is set only after the font load finishes, so it may still be null.
            if (_atlas != null) _atlas.Destroy();
            _atlas = null;
            _mirrorTexture.DiscardContents();
            _mirrorTexture.Release();
            UnityEngine.Object.Destroy(_mirrorTexture);
            _mirrorTexture = null;
            base.OnDestroy();
        }
    }
}	
