/*
 * Shows a status panel of up to two text lines over a fading logo. Awake builds the hidden logo
 * under this object and an empty two-slot line array. Show fades any current lines, waits, creates
 * both lines in one StatusText.CreateMulti call, stacks and shows them, fades the logo in and
 * resolves its promise. Hide fades the lines and then the logo, resolving when the logo tween
 * ends. The _lines array is shared by IsShown, Text, Hide and OnDestroy, and Show's callback
 * replaces it whole.
 */
using UnityEngine;
using UnityEngine.UI;
using RSG;
using System;
using LyricSpeaker;
using LyricSpeaker.UI.Element;
using LyricSpeaker.Text;

namespace LyricSpeaker.UI
{
	public class StatusBox : MonoBehaviour
	{
		private static readonly log4net.ILog log = log4net.LogManager.GetLogger(typeof(StatusBox));
		public const int MAX_NUM_LINES = 2;

		private GameObject _logo;
		private StatusText[] _lines;

		private static readonly CompositeFontOption[] FONT_OPTIONS = {
			new CompositeFontOption() {
				CharType = CharType.Default,
				FontName = FontNames.A_OTF_GOTHIC_MB101_PRO_DB
			},
			new CompositeFontOption() {
				CharType = CharType.Alphabet,
				FontName = FontNames.MO_CLEARTONE_SG_DEMIBOLD,
				BaseScale = 1.04f,
				BaseLine = -0.06f
			},
			new CompositeFontOption() {
				CharType = CharType.Number,
				FontName = FontNames.MO_CLEARTONE_SG_DEMIBOLD,
				BaseScale = 1.07f,
				BaseLine = -0.06f
			}
		};

		public bool IsShown
		{
			get
			{
				// True while either slot holds a line. Hide only fades lines and never clears the
				// slots, so this stays true after Hide until Show replaces the array.
				return _lines[0] != null || _lines[1] != null;
			}
		}

		public string Text
		{
			get
			{
				return _lines[0] != null ? _lines[0].Text ?? string.Empty : string.Empty;
			}
			set
			{
				// The value is dropped unless a first line with text exists and the text differs,
				// so setting text while nothing is shown does nothing.
				if (_lines[0] != null && _lines[0].Text != null && _lines[0].Text != value)
				{
					_lines[0].Replace(value);
				}
			}
		}

		private void Awake()
		{
			// ロゴリソース
			{
				_logo = new GameObject("logo");
				RectTransform rt = _logo.AddComponent<RectTransform>();
				rt.pivot = new Vector2(0.5f, 0.5f);
				rt.anchoredPosition = Vector3.zero;
				rt.anchorMin = new Vector2(0.5f, 0.5f);
				rt.anchorMax = new Vector2(0.5f, 0.5f);
				rt.offsetMin = Vector2.zero;
				// With both anchors at the centre, the rect size is offsetMax minus offsetMin, so
				// the logo is 370 by 370.
				rt.offsetMax = new Vector2(370, 370);

				RawImage img = _logo.AddComponent<RawImage>();
				// Alpha 0 plus the inactive object keeps the logo invisible until Show fades it
				// in.
				img.color = new Color(1,1,1,0);
				img.texture = Resources.Load<Texture>("UI/Lyric-Speaker-logo");
				img.raycastTarget = false;

				// Layer 5 is Unity's built-in UI layer.
				_logo.layer = 5;
				_logo.transform.localPosition = new Vector3(0,0,0);
				_logo.transform.SetParent(transform, false);
				_logo.SetActive(false);
			}

			_lines = new StatusText[MAX_NUM_LINES];
		}

		///
		/// 二行分のテキストを生成
		///
		public IPromise Show(string text, string text2 = "", bool alert = false)
		{
			// The first line loads the characters of progressChars along with its own text; the
			// second line loads only its own text.
			const string progressChars = "DownloadingUploading0123456789-.%()";
			Promise promise = new Promise();

			// With nothing shown, creation starts after 0.1 s. With lines shown, it waits for
			// their 0.6 s fade plus 0.1 s, which is 0.7 s.
			float textHideDuration = 0.0f;
			if (IsShown)
			{
				// テキスト生成前に現存のものを消しておく
				textHideDuration = 0.6f;
				for (int i = 0; i < MAX_NUM_LINES; i++)
				{
					if (_lines[i] != null)
					{
						_lines[i].Hide(textHideDuration);
					}
				}
			}

			log.InfoFormat("show ish={0}, hidr={1}", IsShown, textHideDuration);

			// テキストを２つ生成し、作成完了時に準備完了となる
			Timer.SetTimeout(textHideDuration + 0.1f, () =>
			{
				StatusText.CreateMulti(new NotificationTextCreateOption[]
				{
					new NotificationTextCreateOption() {
						FontOption = FONT_OPTIONS,
						Text = text,
						LoadText = text + progressChars
					},
					new NotificationTextCreateOption() {
						FontOption = FONT_OPTIONS,
						Text = text2,
						LoadText = text2
					}
				}, (textObjs) =>
				{
						Color fontColor = new Color32( 0xCD, 0xD7, 0xE3, 255 );
						// ユーザ向けメッセージの場合は、色を変える
						if (alert)
						{
							fontColor = new Color32( 0xff, 0Xff, 0X33, 255 );
						}

						// Stored so IsShown, Text and Hide see the lines. The second is null when
						// text2 is empty; each line is built below the ones above it.
						_lines = textObjs;
						float offsetY = 0.0f;
						for (int i = 0; i < MAX_NUM_LINES; i++)
						{
							if (textObjs[i] == null) continue;
							// offsetY grows by each built line's height. For example, a first line
							// of height 30 puts the second at offset 30.
							textObjs[i].Build(24.0f, 0.0f, 0.0f, gameObject, offsetY);
							offsetY += textObjs[i].Height;
							textObjs[i].FontColor = fontColor;
							textObjs[i].Show(0.6f, alert);
						}

						// Mirrors Hide: the logo fades in from its current alpha and grows from 0.9.
						_logo.SetActive(true);
						RawImage logo = _logo.GetComponent<RawImage>();
						// The tween starts from the current alpha. Scale is 1 - (1 - alpha) * 0.1,
						// so alpha 0 gives 0.9, 0.5 gives 0.95 and 1 gives 1.
						LeanTween.value(gameObject, logo.color.a, 1, 0.3f).setOnUpdate((float value) =>
						{
							logo.color = new Color(1, 1, 1, value);
							float scale = 1 - (1-value) * 0.1f;
							_logo.transform.localScale = new Vector3(scale,scale,scale);
						});

						// Resolved only after the lines exist, colours are set and they are
						// parented.
						promise.Resolve();
				});
			});

			return promise;
		}

		///
		/// 現在表示中のテキストを非表示にする
		///
		public IPromise Hide()
		{
			Promise promise = new Promise();

			if (!IsShown)
			{
				// Nothing is shown, so callers get an already resolved promise.
				promise.Resolve();
				return promise;
			}

			log.Info("Hide");

			//テキストは
			for (int i = 0; i < MAX_NUM_LINES; i++)
			{
				if (_lines[i] != null)
				{
					_lines[i].Hide(0.6f);
				}
			}

			// The tween always starts at alpha 1. It waits 0.6 s so the logo stays until the lines
			// finish fading, then shrinks toward 0.9 scale over 0.3 s.
			LeanTween.value(gameObject, 1, 0, 0.3f).setDelay(0.6f).setEase(LeanTweenType.linear).setOnUpdate((float value) =>
			{
				_logo.GetComponent<RawImage>().color = new Color(1, 1, 1, value);
				float scale = 1 - (1-value) * 0.1f;
				_logo.transform.localScale = new Vector3(scale,scale,scale);
			}).setOnComplete(() =>
			{
				promise.Resolve();
			});
			return promise;
		}

		///
		/// 表示中のテキストをすべて削除する
		///
		public void OnDestroy()
		{
			GameObject.Destroy(_logo);
			_logo = null;

			// Every non-null slot is destroyed and cleared, so IsShown reads false afterwards.
			for (int i = 0; i < _lines.Length; i++)
			{
				if (_lines[i] != null)
				{
					GameObject.Destroy(_lines[i]);
					_lines[i] = null;
				}
			}
		}
	}
}
