using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using LyricSpeaker.Text;
using LyricSpeaker.Util;

namespace LyricSpeaker.Motions.Happy
{
	/// <summary>
	/// Helpers shared by the Happy motions: screen size in world units (1 unit = 1 pixel at z = 0),
	/// chance, and text measuring.
	/// </summary>
	internal static class HpyUtil
	{
		public static Vector2 ScreenSize ()
		{
			return new Vector2 (Screen.width, Screen.height);
		}

		/// <summary>
		/// True with a chance of 1 in n.
		/// </summary>
		public static bool Hit (int n)
		{
			return Random.Range (0, n) == 0;
		}

		/// <summary>
		/// A random integer from min to max, both included.
		/// </summary>
		public static int Rand (int min, int max)
		{
			return Random.Range (min, max + 1);
		}

		public static T RandArr<T> (List<T> list)
		{
			return list [Random.Range (0, list.Count)];
		}

		/// <summary>
		/// 0 .. n-1 in random order.
		/// </summary>
		public static int[] RandomIDList (int n)
		{
			var ids = Enumerable.Range (0, n).ToArray ();
			ids.Shuffle ();
			return ids;
		}

		/// <summary>
		/// False for text with no letter or digit (empty, blank, or marks only).
		/// </summary>
		public static bool IsLyric (string s)
		{
			return s != null && s.Any (char.IsLetterOrDigit);
		}

		/// <summary>
		/// Maps value linearly from inMin..inMax onto outMin..outMax, unclamped. The output range
		/// comes first.
		/// </summary>
		public static float Map (float value, float outMin, float outMax, float inMin, float inMax)
		{
			return outMin + (value - inMin) * (outMax - outMin) / (inMax - inMin);
		}

		/// <summary>
		/// A vertex colour is the character colour times the word colour, so the words go white
		/// and the characters take c; alphas are kept.
		/// </summary>
		public static void SetColor (LyricTextMesh mesh, Color c)
		{
			foreach (LyricTextMeshElement word in mesh) {
				word.Color = new Color (1f, 1f, 1f, word.Alpha);
				foreach (LyricTextMeshElement chara in word) {
					chara.Color = new Color (c.r, c.g, c.b, chara.Alpha);
				}
			}
		}

		/// <summary>
		/// スペースを除いた文字数
		/// </summary>
		public static int CharaNum (LyricTextMesh mesh)
		{
			int n = 0;
			foreach (LyricTextMeshElement word in mesh) {
				foreach (LyricTextMeshElement chara in word) {
					if (!string.IsNullOrEmpty (chara.Element.Data.Trim ())) n++;
				}
			}
			return n;
		}

		public static int WordNum (LyricTextMesh mesh)
		{
			return mesh.ChildCount;
		}

		/// <summary>
		/// The mesh size with its local scale applied.
		/// </summary>
		public static Rect TextSize (LyricTextMesh mesh)
		{
			Vector3 s = mesh.transform.localScale;
			return new Rect (0, 0, mesh.Width * s.x, mesh.Height * s.y);
		}

		public static void ResizeLyricMeshFromWidth (LyricTextMesh mesh, float width)
		{
			float s = width / mesh.Width;
			mesh.transform.localScale = new Vector3 (s, s, 1f);
		}

		/// <summary>
		/// The font size at which an element built at size 100 would be width wide.
		/// </summary>
		public static float GetFontSizeFromMeshWidth (LyricTextMeshElement mesh, float width)
		{
			return 100f * width / mesh.Width;
		}

		/// <summary>
		/// A text mesh built at once, so MaxWidth, Bounds and Size can be read on return. It sits
		/// under parent, on its layer, unless parent is null.
		/// </summary>
		public static SDFTextMesh SDFText (string text, SDFFontSubsetAtlas atlas, float size, GameObject parent, float tracking)
		{
			SDFTextMesh mesh = SDFTextMesh.Build (atlas);
			mesh.Text = text;
			mesh.Size = size;
			mesh.Tracking = tracking;
			if (parent != null) {
				mesh.gameObject.layer = parent.layer;
				mesh.transform.SetParent (parent.transform, false);
			}
			mesh.BuildMesh ();
			return mesh;
		}

		/// <summary>
		/// A text mesh whose size makes its widest line width wide.
		/// </summary>
		public static SDFTextMesh SDFTextFromWidth (string text, SDFFontSubsetAtlas atlas, float width, GameObject parent, float tracking)
		{
			SDFTextMesh mesh = SDFText (text, atlas, 100f, parent, tracking);
			mesh.Size = 100f * width / mesh.MaxWidth;
			mesh.BuildMesh ();
			return mesh;
		}
	}
}
