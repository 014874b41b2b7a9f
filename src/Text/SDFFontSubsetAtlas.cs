/*
 * Builds one 8-bit texture atlas that holds only the glyphs a given text needs, drawn from SDF
 * fonts chosen per character class. Every constructor runs LoadFonts, which loads each font name
 * once and maps each distinct character to a font option, falling back to the Default option and
 * then to a fixed system font. It then collects unique glyph rectangles, packs them into the
 * smallest size it tries that fits, and copies their bitmaps into a byte buffer with per-font UV
 * rects. BuildTexture must run afterwards to turn that buffer into a Texture2D and the shared
 * material; Destroy releases both.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using Stopwatch = System.Diagnostics.Stopwatch;

using log4net;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace LyricSpeaker.Text
{
	public class SDFFontSubsetAtlas
	{
		private static readonly ILog log = LogManager.GetLogger(typeof(SDFFontSubsetAtlas)); 

		public Texture2D Atlas {get; private set;}
		/// <summary>
		/// Material hands out a fresh copy of this on every read, so callers that change material
		/// values do not affect each other.
		/// </summary>
		public Material SharedMaterial { get; private set; }
		// Create a new material that uses the atlas
		public Material Material { get { return new Material(SharedMaterial); } }

		// Font index -> Glyph index -> (x, y, width, height)	
		public Dictionary<int, Dictionary<uint, Rect>> UVs {get; private set;}
		/// <summary>
		/// Maps each distinct character code of the text to an index into FontOptions.
		/// </summary>
		public Dictionary<uint, int> CharFontOptionMap {get; private set;}
		public List<CompositeFontOption> FontOptions {get; private set;}

		// Raw texture data (8 bits per pixel)
		private int _textureWidth;
		private int _textureHeight;
		private byte[] _textureData;

		public List<SDFFont> Fonts {get; private set;}
		public float LineHeight{get; private set;}
		public float Ascender{get; private set;}
		public float Descender{get; private set;}

		/// <summary>
		/// The single option gets the given font name and every other field at its default.
		/// </summary>
		public SDFFontSubsetAtlas(string fontName, string text)
		{
			List<CompositeFontOption> option = new List<CompositeFontOption>
			{
				new CompositeFontOption{ FontName = fontName }
			};

			LoadFonts(option, text);
		}

		public SDFFontSubsetAtlas(CompositeFontOption[] options, string text)
		{
			LoadFonts (new List<CompositeFontOption> (options), text);
		}

		/// <summary>
		/// This list is changed in place by LoadFonts, so the caller sees any appended options and
		/// the FontID values written into each entry.
		/// </summary>
		public SDFFontSubsetAtlas(List<CompositeFontOption> options, string text)
		{
			LoadFonts (options, text);
		}

		/// <summary>
		/// Mutates fontOptions: it may append the Default system option, writes a FontID into each
		/// entry, and may append the system font again during glyph lookup.
		/// </summary>
		private void LoadFonts(List<CompositeFontOption> fontOptions, string text)
		{
			CompositeFontOption systemFont = new CompositeFontOption ();
			systemFont.CharType = CharType.Default;
			systemFont.FontName = FontNames.A_OTF_FUTO_GO_B101_PRO_BOLD;

			// Guarantees a Default option exists, so systemFontIndex below is never -1.
			if(!fontOptions.Exists(x => x.CharType == CharType.Default)) {
				fontOptions.Add (systemFont);
			}

			var chars = text.ToCharArray().Distinct().ToArray();
			log.DebugFormat("Num distinct chars: {0}", chars.Length);

			List<SDFFont> fonts = new List<SDFFont>();

			// フォントファイルの読み込み
			int optionNum = fontOptions.Count;

			for(int option = 0; option < optionNum; option++ )
			{
				//既読込みのフォント名と同じであれば格納せず、読み込まれたフォントのidを参照する。
				int sameIndex = fontOptions.FindIndex (0, option, x => x.FontName == fontOptions[option].FontName);

				// The FindIndex above searches only options before the current one. On a match,
				// the index found is stored as FontID and no second load is done.
				if (0 > sameIndex)	// 存在しなかった
				{
					var font = SDFFont.Load (fontOptions[option].FontName, chars);

					if(null == font)
					{
						// A failed load leaves this option's FontID at whatever value it already
						// held.
						continue;
					}

					fonts.Add (font);

					sameIndex = fonts.Count - 1;
					log.DebugFormat ("load font -> font id:{0}  font path:{1}", sameIndex, fontOptions [option].FontName);
				}
				else
				{
					log.DebugFormat ("cache font -> font id:{0}  font path:{1}", sameIndex, fontOptions [option].FontName);
				}

				//FontOptionごとにフォントIDを記録
				var tmp = fontOptions[option];
				// The entry is read, changed and stored back so the change lands in the list even
				// if CompositeFontOption is a value type.
				tmp.FontID = sameIndex;
				fontOptions [option] = tmp;
			}

			Dictionary<int, List<uint> > glyphIndices = new Dictionary<int, List<uint>>();
			Dictionary<uint, int> charFontOptionMap = new Dictionary<uint, int> ();

			List<GlyphRect> allRects = new List<GlyphRect>();
			//Rの文字が含まれない場合はシステムフォントのインデックス
			int systemFontIndex = fontOptions.FindIndex (x => x.CharType == CharType.Default);

			// Find which fonts have which glyphs
			for(int charIndex = 0; charIndex < chars.Length; charIndex++)
			{
				// Picks the first option whose CharType equals the character's class; otherwise
				// the Default option is used.
				int optionIndex = fontOptions.FindIndex (x => x.CharType == GetCharType (chars [charIndex]));
				//対応するCharTypeが無い場合はDefaultのフォントインデックスを入れる
				optionIndex = 0 <= optionIndex ? optionIndex : systemFontIndex; 
				int fontId = fontOptions [optionIndex].FontID;

				uint glyphIndex;
				bool found = fonts[ fontId ].CharMap.TryGetValue( chars[charIndex], out glyphIndex );

				//char type指定のフォントに含まれない場合はDefaultのフォントからリソース読み込み
				if(!found)
				{
					// Looks for an option already naming the system font, so the fallback font is
					// loaded at most once here.
					int specFontOptionIndex = fontOptions.FindIndex (x => x.FontName == systemFont.FontName);
					int specFontIndex;

					if (specFontOptionIndex < 0) {
						var loadedFont = SDFFont.Load (systemFont.FontName, chars);
						// Without the system font the char stays with its class font and no glyph.
						if (null == loadedFont) {
							charFontOptionMap.Add (chars [charIndex], optionIndex);
							continue;
						}
						fontOptions.Add (systemFont);
						fonts.Add (loadedFont);

						specFontOptionIndex = fontOptions.Count - 1;
						var tmp = fontOptions [specFontOptionIndex];
						tmp.FontID = fonts.Count - 1;
						fontOptions [specFontOptionIndex] = tmp;
						specFontIndex = fontOptions [specFontOptionIndex].FontID;
					} else {
						specFontIndex = fontOptions [specFontOptionIndex].FontID;
					}

					// The glyph can still be missing from the system font; the character is then
					// mapped but gets no atlas rectangle.
					found = fonts[specFontIndex].CharMap.TryGetValue( chars[charIndex], out glyphIndex );

					optionIndex = specFontOptionIndex; 
					fontId = specFontIndex;
				}
					
				// Add cannot hit a duplicate key because chars holds distinct characters, and the
				// earlier continue path skips this line.
				charFontOptionMap.Add (chars [charIndex], optionIndex);

				// If the glyph is new, add it to the list
				if(found)
				{					
					// Deduplicates per font, so the same glyph index needed by several characters
					// is packed only once.
					if(!glyphIndices.ContainsKey(fontId) || !glyphIndices[fontId].Contains(glyphIndex))
					{
						if(!glyphIndices.ContainsKey( fontId ))
							glyphIndices[fontId] = new List<uint>();
						
						glyphIndices[fontId].Add(glyphIndex);
						
						var bitmapRect = fonts[ fontId ].Glyphs[glyphIndex].BitmapRect;
		
						allRects.Add( new GlyphRect 
							{
								glyphIndex = glyphIndex,
								fontOptionId = optionIndex,
								fontId = fontOptions[optionIndex].FontID,
								x = 0, y = 0,
								width = (int) bitmapRect.width,
								height = (int) bitmapRect.height
							});
					}
				}
			}
			
			// Calculate the max line height of all fonts
			int numFonts = fonts.Count;
			float maxLineHeight = 0f;
			float maxAscender = 0f;
			float maxDescender = 0f;
			// The ascender and descender kept come from the single font with the tallest scaled
			// line, not separate maxima. Example: font 0 with 0.8 and -0.2 gives 1.0, and font 1
			// with 0.9 and -0.05 gives 0.95, so the result is 0.8, -0.2 and 1.0.
			for (int fontId=0; fontId < numFonts;fontId++) 
			{				
				// Uses the first option pointing at this font, so its VerticalScale and BaseScale
				// decide the font's metrics.
				int optionIndex = fontOptions.FindIndex (x => x.FontID == fontId);
				float ascender = fonts [fontId].Ascender * fontOptions [optionIndex].VerticalScale * fontOptions[optionIndex].BaseScale;
				float descender = fonts [fontId].Descender * fontOptions [optionIndex].VerticalScale * fontOptions[optionIndex].BaseScale;
				float lineHeight = ascender - descender;

				if (maxLineHeight < lineHeight)
				{
					maxLineHeight = lineHeight;
					maxAscender = fonts [fontId].Ascender * fontOptions [optionIndex].VerticalScale * fontOptions[optionIndex].BaseScale;
					maxDescender = fonts [fontId].Descender * fontOptions [optionIndex].VerticalScale * fontOptions[optionIndex].BaseScale;
				}
			}

			this.Ascender = maxAscender;
			this.Descender = maxDescender;
			LineHeight = maxLineHeight;

			// Create texture subset atlas
			Fonts = fonts;
			CharFontOptionMap = charFontOptionMap; 
			FontOptions = fontOptions;

			log.DebugFormat ("Num glyphs: {0}", glyphIndices.Sum (kv => kv.Value.Count));

			// Pack them
			int width = 1024, height = 1024;
			List<RectPacker.IRect> packedRects = null;

			// On a failed pass the sizes grow 1024x1024, 2048x1024, 2048x2048, 4096x2048, then
			// 4096x4096, doubling width when square and height otherwise.
			while(width <= 4096 && height <= 4096)
			{
				var packer = new RectPacker(width, height, 2000);
				for (int i = 0; i < allRects.Count; i++) 
				{
					packer.AddRect( allRects[i] );
				}
				
				packer.Compile();
				
				packedRects = packer.PackedRectList;
				
				// All rects packed succesfully, we're done
				if(packedRects.Count == allRects.Count)
					break;
				
				// Try a larger texture
				if(width == height)
					width *= 2;
				else
					height *= 2;
			}

			// Write the glyphs onto a texture
			byte[] data = new byte[width * height];

			for (int dataPos = 0; dataPos < data.Length; dataPos++)
				data [dataPos] = 64;

			Dictionary< int, Dictionary<uint, Rect> > uvs = new Dictionary<int, Dictionary<uint, Rect>>();

			for (int i = 0; i < packedRects.Count; i++) 
			{
				GlyphRect rect = (GlyphRect) packedRects[i];
				SDFGlyph glyph = fonts[rect.fontId].Glyphs[rect.glyphIndex];

				for(int j = 0; j < glyph.BitmapRect.height; j++)
				{
					// Glyph rows are stored contiguously with a stride of the bitmap width; the
					// destination stride is the atlas width.
					int srcIndex = j * (int) glyph.BitmapRect.width;
					int dstIndex = (rect.y + j) * width + rect.x;

					System.Buffer.BlockCopy(glyph.RawBitmap, srcIndex, data, dstIndex, (int)glyph.BitmapRect.width);
				}

				// The UV trims the font's padding from each side. Example: x 10, width 40, padding
				// 4 in a 1024-wide atlas gives u = 14/1024 and width 32/1024.
				var uv = new Rect((float)(rect.x + fonts [rect.fontId].Padding) / width, (float)(rect.y + fonts [rect.fontId].Padding) / height,
					(float)(rect.width - fonts [rect.fontId].Padding * 2)/width, (float)(rect.height - fonts [rect.fontId].Padding * 2)/height);

				if (!uvs.ContainsKey( rect.fontId ))
					uvs[rect.fontId] = new Dictionary<uint, Rect>();

				uvs[rect.fontId].Add( rect.glyphIndex, uv );
			}
			
			UVs = uvs;
			_textureWidth = width;
			_textureHeight = height;
			_textureData = data;
		}

		public void BuildTexture()
		{
			// Create texture
			Texture2D texture = new Texture2D(_textureWidth, _textureHeight, TextureFormat.Alpha8, false);
			texture.wrapMode = TextureWrapMode.Clamp;
			texture.filterMode = FilterMode.Point;
			
			texture.LoadRawTextureData(_textureData);
			texture.Apply();
			
			Atlas = texture;
			// The raw buffer is released once uploaded.
			_textureData = null;

			SharedMaterial = CreateMaterial(Shader.Find("Lyric Speaker/SDF (Alpha)"));
		}
		
		/// <summary>
		/// Reads Atlas, so it needs BuildTexture to have run first.
		/// </summary>
		public Material CreateMaterial(Shader shader)
		{
			Material material = new Material(shader);
			material.mainTexture = Atlas;
			material.SetFloat("_Width", Atlas.width);
			material.SetFloat("_Height", Atlas.height);
			return material;
		}
		
		public void Destroy()
		{
			Object.Destroy(Atlas);
			Atlas = null;
			
			Object.Destroy(SharedMaterial);
			SharedMaterial = null;
			
			UVs = null;

			CharFontOptionMap = null;
			FontOptions = null;
			Fonts = null;
		}

		/// <summary>
		/// Order matters: IsAlphabet runs first and claims every non-digit character up to 255,
		/// including punctuation, so only characters above 255 can become Other.
		/// </summary>
		public static CharType GetCharType(char c) {
			CharType type;

			//数字や記号を除く
			if(IsAlphabet(c)) {
				type = CharType.Alphabet;
			} else if(IsKanji(c)) {
				type = CharType.Kanji;
			} else if(Char.IsDigit(c)) {
				type = CharType.Number;
			} else if(IsKana(c)) {
				type = CharType.Kana;
			} else {
				type = CharType.Other;	//記号等の場合はDefault
			}

			return type;
		}

		public static bool IsAlphabet(char c) {

			return(!Char.IsDigit(c) && c <= 255) ? true : false;

		}

		public static bool IsKana(char c) {

			return (
			(c >= 0x3041 && c <= 0x309f) ||	// ひらがな
			(c == 0x30fc || c == 0x30a0) || // 長音
			(c >= 0x30a0 && c <= 0x30ff) || // カタカナ
			(c >= 0x31f0 && c <= 0x31ff) || // 音声拡張
			(c >= 0x3099 && c <= 0x309c) || // 結合記号
			(c >= 0xff65 && c <= 0xff9f)    // 半角カナ
			) ? true : false;	

		}
	
		public static bool IsKanji(char c) {

			return (
			(c >= 0x4e00 && c <= 0x9fcf) || //漢字
			(c >= 0xf900 && c <= 0xfaff) || //漢字
			(c >= 0x3400 && c <= 0x4dbf)    //漢字
			) ? true : false;
		}

		/// <summary>
		/// The packer fills in x and y; the packed copies are cast back at the glyph copy loop to
		/// find each glyph and font.
		/// </summary>
		struct GlyphRect : RectPacker.IRect
		{
			public uint glyphIndex {get; set;}
			public int fontOptionId { get; set; }
			public int fontId { get; set; }
			public int x { get; set; }
			public int y { get; set; }
			public int width { get; set; }
			public int height { get; set; }
		}
	}
}
