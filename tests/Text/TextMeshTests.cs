using System.Linq;
using LyricSpeaker.Text;
using UnityEngine;
using Xunit;

namespace LyricSpeaker.Tests.Text
{
	/// <summary>
	/// The placeholder fonts: 32 px per em, padding 4, ascender 0.8, descender -0.2; capitals and
	/// '?' are 18x22 px boxes, lower case 14x16, each with bearing 2 and advance ink + 4; space
	/// advances 8. At size 100 one pixel is 3.125 units.
	/// </summary>
	public class TextMeshTests
	{
		public TextMeshTests()
		{
			EngineLoop.Reset();
		}

		[Fact]
		public void SDFTextMeshAlignsTwoLines()
		{
			var text = SDFTextMesh.Build(Fonts.Atlas("AB"));
			text.Size = 100;
			text.Text = "AB\nA";
			// horizontal, vertical, bounds min x, max x, min y, max y, x of the second line's quad
			var cases = new object[][] {
				new object[] { HorizontalAlign.Left, VerticalAlign.Baseline, 6.25f, 131.25f, -100f, 68.75f, 6.25f },
				new object[] { HorizontalAlign.Center, VerticalAlign.Baseline, -62.5f, 62.5f, -100f, 68.75f, -28.125f },
				new object[] { HorizontalAlign.Right, VerticalAlign.Baseline, -131.25f, -6.25f, -100f, 68.75f, -131.25f },
				new object[] { HorizontalAlign.Left, VerticalAlign.Top, 6.25f, 131.25f, -168.75f, 0f, 6.25f },
				new object[] { HorizontalAlign.Left, VerticalAlign.Middle, 6.25f, 131.25f, -84.375f, 84.375f, 6.25f },
				new object[] { HorizontalAlign.Left, VerticalAlign.Bottom, 6.25f, 131.25f, 0f, 168.75f, 6.25f },
			};
			foreach (var c in cases)
			{
				text.HorizontalAlign = (HorizontalAlign)c[0];
				text.VerticalAlign = (VerticalAlign)c[1];
				Frames.Once();
				var b = text.Bounds;
				Assert.Equal(new[] { (float)c[2], (float)c[3], (float)c[4], (float)c[5] }, new[] { b.min.x, b.max.x, b.min.y, b.max.y });
				Assert.Equal((float)c[6], text.GetComponent<MeshFilter>().sharedMesh.vertices[8].x, 3);
			}

			// Null text draws nothing; a text set after it is drawn again.
			text.Text = null;
			Frames.Once();
			text.Text = "A";
			Frames.Once();
			Assert.Equal(4, text.GetComponent<MeshFilter>().sharedMesh.vertexCount);
		}

		[Fact]
		public void LyricTextMeshGroupsCharacterQuadsByWordAndFollowsThem()
		{
			var line = Lyrics.Load(Lyrics.CharacterSync(new Lyrics.Line(0, 2000, "Hi you"))).Lines[0];
			// 'u' is not in the atlas, so it is drawn as '?'.
			var text = LyricTextMesh.Create(line, Fonts.Atlas("Hi yo"), 100);
			var mesh = text.GetComponent<MeshFilter>().sharedMesh;

			Assert.Equal(new[] { "Hi ", "you" }, text.Select(w => w.Element.Data));
			Assert.Equal(new[] { 3, 3 }, text.Select(w => w.ChildCount));
			Assert.Equal(24, mesh.vertexCount);
			Assert.Equal(36, mesh.triangles.Length);
			Assert.Equal(new Vector3(0, -100), text.GlyphBounds.min);
			Assert.Equal(new Vector3(331.25f, 0), text.GlyphBounds.max);
			var v = mesh.vertices;
			Assert.Equal(43.75f, v[17].x - v[16].x, 3);
			Assert.Equal(56.25f, v[21].x - v[20].x, 3);
			Assert.Equal(-11.25f, mesh.bounds.max.y, 3);

			text[1].transform.localPosition += new Vector3(0, 50);
			text.Alpha = 0.5f;
			Frames.Once();

			Assert.Equal(38.75f, mesh.bounds.max.y, 3);
			Assert.Equal(v[20] + new Vector3(0, 50), mesh.vertices[20]);
			Assert.Equal(v[0], mesh.vertices[0]);
			Assert.Equal(0.5f, text.SharedMaterial.GetFloat("_Alpha"));
		}

		[Fact]
		public void LayoutPacksALineIntoARect()
		{
			var line = Lyrics.Load(Lyrics.CharacterSync(new Lyrics.Line(0, 2000, "aa bb cc dd"))).Lines[0];
			var text = LyricTextMesh.Create(line, Fonts.Atlas(line.Data), 100);
			Assert.Equal(525f, text.VisibleWidth);

			var lines = text.PackIntoRect(1f, HorizontalAlign.Center);
			text.Align(HorizontalAlign.Center, VerticalAlign.Middle);
			text.UpdateBounds();

			// Three lines (250 x 300) come closest to a square; the short lines are centred.
			Assert.Equal(new[] { new[] { 0 }, new[] { 1 }, new[] { 2, 3 } }, lines);
			Assert.Equal(new Vector3(250, 300), text.VisibleGlyphBounds.size);
			Assert.Equal(Vector3.zero, text.VisibleGlyphBounds.center);
			Assert.Equal(text[0].transform.position - new Vector3(0, 100), text[1].transform.position);
			Assert.Equal(text[0].transform.position - new Vector3(68.75f, 200), text[2].transform.position);
		}
	}
}
