using System.Text;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace LyricSpeaker.Dev
{
	/// <summary>
	/// Development helpers.
	/// </summary>
	public static class DebugUtil
	{
		/// <summary>
		/// The scene's object tree as text, one game object a line, indented by depth: name,
		/// "(inactive)" when not active itself, Unity layer and component types.
		/// </summary>
		public static string DumpGameObjects()
		{
			var sb = new StringBuilder();
			foreach (var root in SceneManager.GetActiveScene().GetRootGameObjects())
			{
				Dump(root.transform, 0, sb);
			}
			return sb.ToString();
		}

		private static void Dump(Transform t, int depth, StringBuilder sb)
		{
			var go = t.gameObject;
			sb.Append(' ', depth * 2).Append(go.name);
			if (!go.activeSelf) sb.Append(" (inactive)");
			sb.Append(" [layer ").Append(go.layer).Append("]: ");
			sb.AppendLine(string.Join(", ", System.Array.ConvertAll(go.GetComponents<Component>(), c => c.GetType().Name)));
			foreach (Transform child in t)
			{
				Dump(child, depth + 1, sb);
			}
		}
	}
}
