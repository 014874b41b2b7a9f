// Stand-in for the Unity engine's standard assets: the Invert image effect (a behaviour that is only toggled) and the
// PostProcessing namespace (imported, nothing used).
using UnityEngine;

namespace UnityStandardAssets.ImageEffects
{
	public class Invert : MonoBehaviour
	{
	}
}

namespace UnityEngine.PostProcessing
{
	internal static class Placeholder
	{
	}
}
