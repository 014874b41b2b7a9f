/*
 * Draws a notification panel of up to three text lines over three animated corner-cut rectangles.
 * Awake builds the rectangles once. Show creates the line texts, sizes the panel to the widest
 * line, plays a timed sequence of rectangle tweens and then reveals the text; its promise yields
 * how long over-wide text will scroll. Hide fades the lines, shrinks the masking rectangle and
 * resolves when that finishes. Show throws while any line exists, and Hide resolves at once when
 * none does, so the two must alternate.
 */
using LyricSpeaker.Graphics;
using LyricSpeaker.Text;
using LyricSpeaker.UI.Element;
using log4net;
using RSG;
using UnityEngine;
using Action = System.Action;

namespace LyricSpeaker.UI {
    public class NotificationBox : MonoBehaviour {
        /// <summary>
        /// Length of _lines. Show, IsShown and OnDestroy all address slots 0 to 2 directly, so this
        /// must stay 3 unless they change with it.
        /// </summary>
        public const int MAX_NUM_LINES = 3;

        private static readonly ILog log = LogManager.GetLogger(typeof(NotificationBox));

        private CornerCutRect _rect1;
        private CornerCutRect _rect2;
        private CornerCutRect _rect3;
        /// <summary>
        /// One slot per line, where a null slot means that line is absent. Show replaces the whole
        /// array with the one CreateMulti hands back.
        /// </summary>
        private NotificationText[] _lines;
        private Underline _underline;

        /// <summary>
        /// Per character class font choice: alphabet and number glyphs use a second font with
        /// BaseScale 1.04 and 1.07 and a BaseLine of -0.06, while everything else uses the default
        /// font.
        /// </summary>
        private static readonly CompositeFontOption[] FONT_OPTIONS = {
            new CompositeFontOption { CharType = CharType.Default, FontName = FontNames.A_OTF_GOTHIC_MB101_PRO_DB },
            new CompositeFontOption { CharType = CharType.Alphabet, FontName = FontNames.MO_CLEARTONE_SG_DEMIBOLD, BaseScale = 1.04f, BaseLine = -0.06f },
            new CompositeFontOption { CharType = CharType.Number, FontName = FontNames.MO_CLEARTONE_SG_DEMIBOLD, BaseScale = 1.07f, BaseLine = -0.06f }
        };

        /// <summary>
        /// True while any line slot holds a text. Show refuses to run in that state, and Hide and
        /// NotificationManager test it.
        /// </summary>
        public bool IsShown {
            get { return _lines[0] != null || _lines[1] != null || _lines[2] != null; }
        }

        /// <summary>
        /// Reads and writes only the first line. The setter does nothing when that line or its text
        /// is null or the value is unchanged, so it never brings up a box that is not shown.
        /// </summary>
        public string Text {
            get { return _lines[0] != null ? _lines[0].Text ?? string.Empty : string.Empty; }
            set {
                if (_lines[0] != null && _lines[0].Text != null && _lines[0].Text != value) {
                    _lines[0].Text = value;
                }
            }
        }

        /// <summary>
        /// Creates the three rectangles as children once per component, and Show resets their Start
        /// and End before each run. Rect3 gets a black, stencil-writing mask material with depth
        /// writes on. It keeps the 40-unit size passed here, which Show later scales up to the
        /// panel size.
        /// </summary>
        private void Awake() {
            _lines = new NotificationText[MAX_NUM_LINES];
            _rect1 = CornerCutRect.Create("Rect1", 120f, false, 2f);
            _rect1.transform.SetParent(transform, false);
            _rect1.GetComponent<RectTransform>().anchoredPosition = new Vector2(-40f, 40f);
            _rect1.End = 0f;
            _rect2 = CornerCutRect.Create("Rect2", 80f, false, 10f);
            _rect2.transform.SetParent(transform, false);
            _rect2.GetComponent<RectTransform>().anchoredPosition = new Vector2(-20f, 20f);
            _rect2.Start = 1f;
            _rect3 = CornerCutRect.Create("Rect3", 40f, true, 2f);
            _rect3.transform.SetParent(transform, false);
            _rect3.End = 0f;
            Material material = new Material(Shader.Find("Lyric Speaker/Mask"));
            material.SetColor("_Color", Color.black);
            material.SetFloat("_ColorMask", (float) UnityEngine.Rendering.ColorWriteMask.All);
            material.SetFloat("_Stencil", 1f);
            material.SetFloat("_ZWrite", 1f);
            _rect3.Material = material;
        }

        public IPromise<float> Show(string text, string text2 = "", string text3 = "", bool showUnderline = false) {
            if (IsShown) {
                throw new UnityException("Hide first!");
            }
            log.InfoFormat("Show: {0}", text);
            Promise<float> promise = new Promise<float>();
            // The first line's glyph load set gets these digits and symbols in addition to its own
            // text.
            const string numbers = "0123456789-.%()";
            NotificationTextCreateOption[] options = {
                new NotificationTextCreateOption { FontOption = FONT_OPTIONS, Text = text, LoadText = text + numbers },
                new NotificationTextCreateOption { FontOption = FONT_OPTIONS, Text = text2, LoadText = text2 },
                new NotificationTextCreateOption { FontOption = FONT_OPTIONS, Text = text3, LoadText = text3 }
            };
            // Everything in this callback runs when CreateMulti calls back, so layout and
            // animation happen after the promise has already been returned.
            NotificationText.CreateMulti(options, texts => {
                _lines = texts;
                // Each present line adds a fixed height. Lines two and three are built at a
                // vertical offset equal to the heights above them; with all lines present, line
                // three starts at 55 + 32.5 = 87.5.
                float line1Height = 0f;
                if (_lines[0] != null) {
                    line1Height = 55f;
                    _lines[0].Build(30.7f, 1f, 21f, gameObject);
                }
                float line2Height = 0f;
                if (_lines[1] != null) {
                    line2Height = 32.5f;
                    _lines[1].Build(16.8f, 0.65f, 8f, gameObject, line1Height);
                }
                float line3Height = 0f;
                if (_lines[2] != null) {
                    line3Height = 37.5f;
                    _lines[2].Build(16.8f, 0.65f, 23f, gameObject, line1Height + line2Height);
                }
                // 幅をそろえる
                float line1Width = _lines[0] == null ? 0f : _lines[0].Width;
                float line2Width = _lines[1] == null ? 0f : _lines[1].Width;
                float line3Width = _lines[2] == null ? 0f : _lines[2].Width;
                // The box is the widest line clamped to 600..775, and anything wider overflows. A
                // 900-wide line gives box 775 and overflow 125. A 500-wide line gives box 600 and
                // a negative overflow, which means no scroll.
                float maxTextWidth = Mathf.Max(line1Width, line2Width, line3Width);
                float boxWidth = Mathf.Clamp(maxTextWidth, 600f, 775f);
                float maxOverflowWidth = maxTextWidth - boxWidth;
                if (_lines[0] != null) {
                    _lines[0].BuildWithBoxWidth(boxWidth, 23f);
                }
                if (_lines[1] != null) {
                    _lines[1].BuildWithBoxWidth(boxWidth, 23f);
                }
                if (_lines[2] != null) {
                    _lines[2].BuildWithBoxWidth(boxWidth, 23f);
                }
                // サイズをそろえる
                float width = boxWidth + 46f;
                float height = line1Height + line2Height + line3Height + 60f;
                GetComponent<RectTransform>().offsetMin = new Vector2(-width, -height);
                // 四角形演出
                _rect1.Start = 0f;
                _rect1.End = 0f;
                LeanTween.value(gameObject, 0f, 1f, 0.07f).setOnUpdate(value => _rect1.End = value);
                LeanTween.value(gameObject, 0f, 1f, 0.25f).setDelay(0.1f).setOnUpdate(value => _rect1.Start = value);
                _rect2.Start = 1f;
                _rect2.End = 1f;
                LeanTween.value(gameObject, 0.7f, 0f, 0.05f).setDelay(0.14f).setOnUpdate(value => _rect2.Start = value);
                LeanTween.value(gameObject, 1f, 0f, 0.08f).setDelay(0.27f).setOnUpdate(value => _rect2.End = value);
                // 四角形演出（揺らぎ）
                _rect3.Start = 0f;
                _rect3.End = 0f;
                _rect3.transform.localScale = Vector3.one;
                LeanTween.value(gameObject, 0f, 1f, 0.1f).setDelay(0.315f).setEase(LeanTweenType.easeOutSine).setOnUpdate(value => _rect3.End = value).setOnComplete(() => {
                    Vector2 offsetMin = GetComponent<RectTransform>().offsetMin;
                    // The scale factor is the panel size over the 40 units rect3 was created with,
                    // so a panel of 821 by 185 gives 20.525 by 4.625.
                    Vector3 boxScale = new Vector3(-offsetMin.x / 40f, -offsetMin.y / 40f);
                    LeanTween.scale(_rect3.gameObject, boxScale, 0.5f).setEase(LeanTweenType.easeInOutSine).setOnComplete(
                        () => {
                            // The underline is added only after the 0.5 s scale finishes. It sits
                            // 6 units below the panel's bottom edge and is as wide as the panel.
                            if (showUnderline) {
                                GameObject obj = new GameObject("Underline");
                                obj.layer = 5;
                                obj.transform.SetParent(transform, false);
                                _underline = obj.AddComponent<Underline>();
                                _underline.Y = -(height + 6f);
                                _underline.Width = width;
                            }
                        });
                    // テキストを表示させる
                    float overflowWidth = maxOverflowWidth > 0f ? maxOverflowWidth + boxWidth * 0.382f : 0f;
                    float overflowScrollDuration = maxOverflowWidth > 0f ? overflowWidth / 75f : 0f;
                    if (_lines[0] != null) {
                        _lines[0].Show(1f, overflowScrollDuration, overflowWidth);
                    }
                    if (_lines[1] != null) {
                        _lines[1].Show(1f, overflowScrollDuration, overflowWidth);
                    }
                    if (_lines[2] != null) {
                        _lines[2].Show(1f, overflowScrollDuration, overflowWidth);
                    }
                    // Resolves 1 s after the lines start showing and carries the scroll duration,
                    // which NotificationManager uses to schedule a Hide.
                    Timer.SetTimeout(1f, () => promise.Resolve(overflowScrollDuration));
                });
            });
            return promise;
        }

        /// <summary>
        /// Resolves at once when nothing is shown. Otherwise it stops and forgets the underline and
        /// hides the lines over 0.3 s. It resolves only when rect3 has shrunk to 0.01 scale and its
        /// Start and End are zeroed, ready for the next Show.
        /// </summary>
        public IPromise Hide() {
            Promise promise = new Promise();
            if (!IsShown) {
                promise.Resolve();
                return promise;
            }
            log.Info("Hide");
            if (_underline != null) {
                _underline.Stop();
                _underline = null;
            }
            if (_lines[0] != null) {
                _lines[0].Hide(0.3f);
            }
            if (_lines[1] != null) {
                _lines[1].Hide(0.3f);
            }
            if (_lines[2] != null) {
                _lines[2].Hide(0.3f);
            }
            LeanTween.scale(_rect3.gameObject, Vector3.one * 0.01f, 0.3f).setEase(LeanTweenType.easeInSine).setOnComplete(() => {
                _rect3.Start = 0f;
                _rect3.End = 0f;
                promise.Resolve();
            });
            return promise;
        }

        /// <summary>
        /// Destroys the rectangles, the underline and any line objects, and clears each reference.
        /// </summary>
        public void OnDestroy() {
            Destroy(_rect1);
            _rect1 = null;
            Destroy(_rect2);
            _rect2 = null;
            Destroy(_rect3);
            _rect3 = null;
            Destroy(_underline);
            _underline = null;
            for (int i = 0; i < MAX_NUM_LINES; i++) {
                if (_lines[i] != null) {
                    Destroy(_lines[i]);
                    _lines[i] = null;
                }
            }
        }
    }
}
