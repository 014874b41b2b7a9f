using System.Linq;
using LyricSpeaker.Text;
using UnityEngine;
using Xunit;

namespace LyricSpeaker.Tests.Text
{
	public class FontTests
	{
		public FontTests()
		{
			EngineLoop.Reset();
		}

		[Fact]
		public void LoaderBuildsASubsetAtlasWithTheLastResortFontForMissingChars()
		{
			var atlas = Fonts.Atlas("Hi あ");

			Assert.True(SDFFontCache.HasCache(FontNames.WEARABLESANS_REGULAR));
			Assert.Equal(1024, atlas.Atlas.width);
			Assert.Equal("Lyric Speaker/SDF (Alpha)", atlas.SharedMaterial.shader.name);
			Assert.Equal(1024f, atlas.SharedMaterial.GetFloat("_Width"));
			var pixels = atlas.Atlas.GetRawTextureData();
			foreach (var c in "Hi ?")
			{
				var option = atlas.FontOptions[atlas.CharFontOptionMap[c]];
				var font = atlas.Fonts[option.FontID];
				var glyph = font.GetGlyph(c);
				Assert.True(glyph.IsVisible);
				var uv = atlas.UVs[option.FontID][font.CharMap[c]];
				// The UV rect covers the glyph's ink, its padding left out, and that ink is in the atlas.
				Assert.Equal(glyph.BitmapRect.width - 2 * font.Padding, uv.width * 1024, 3);
				Assert.Equal(glyph.BitmapRect.height - 2 * font.Padding, uv.height * 1024, 3);
				Assert.InRange(uv.xMin, 0f, 1f);
				if (c != ' ')
					Assert.Equal(255, pixels[(int)(uv.center.y * 1024) * 1024 + (int)(uv.center.x * 1024)]);
			}
			// 'あ' is missing from the Default font and from the system font appended for it.
			Assert.Equal(FontNames.A_OTF_FUTO_GO_B101_PRO_BOLD, atlas.FontOptions[atlas.CharFontOptionMap['あ']].FontName);
			Assert.Null(atlas.Fonts.Last().GetGlyph('あ'));
			Assert.Equal(64, pixels[1023 * 1024 + 1023]);

			// A text mesh draws it as '?'.
			var text = SDFTextMesh.Build(atlas);
			text.Size = 100;
			text.Text = "あ?";
			Frames.Once();
			var v = text.GetComponent<MeshFilter>().sharedMesh.vertices;
			var advance = v[4].x - v[0].x;
			Assert.True(advance > 0);
			for (int i = 0; i < 4; i++)
				Assert.Equal(v[i] + new Vector3(advance, 0), v[i + 4]);
		}
	}
}
