// Stand-in for the Unity engine: SceneManager and Scene (one scene holding every live game object).
using System.Collections.Generic;

namespace UnityEngine.SceneManagement
{
	public struct Scene
	{
		/// <summary>The live top-level game objects, active or not, in creation order.</summary>
		public GameObject[] GetRootGameObjects()
		{
			var roots = new List<GameObject>();
			foreach (var go in EngineLoop.GameObjects)
				if (!go.m_Destroyed && go.m_Live && go.m_Transform.m_Parent == null)
					roots.Add(go);
			return roots.ToArray();
		}
	}

	public static class SceneManager
	{
		public static Scene GetActiveScene() => new Scene();
	}
}
