// Stand-in for the build manifest that the engine's cloud build service writes into the player
// (Resources/UnityCloudBuildManifest.json). A local build has none, so Load returns plain defaults.
using System.IO;
using UnityEngine;

namespace LyricSpeaker.Net
{
	public class UnityCloudBuildManifest
	{
		public string scmBranch = "local";
		public string scmCommitId = "0000000";
		public string buildNumber = "0";
		public string unityVersion = Application.unityVersion;

		public static UnityCloudBuildManifest Load()
		{
			var path = Path.Combine(Application.dataPath, "Resources/UnityCloudBuildManifest.json");
			return File.Exists(path) ? JsonUtility.FromJson<UnityCloudBuildManifest>(File.ReadAllText(path)) : new UnityCloudBuildManifest();
		}
	}
}
