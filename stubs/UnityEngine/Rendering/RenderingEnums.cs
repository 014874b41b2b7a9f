// Stand-in for the Unity engine: the UnityEngine.Rendering enums (Unity's numeric values).
namespace UnityEngine.Rendering
{
	public enum ShadowCastingMode
	{
		Off = 0,
		On = 1
	}

	public enum LightProbeUsage
	{
		Off = 0,
		BlendProbes = 1
	}

	public enum ReflectionProbeUsage
	{
		Off = 0,
		BlendProbes = 1
	}

	public enum CompareFunction
	{
		Equal = 3,
		NotEqual = 6,
		Always = 8
	}

	[System.Flags]
	public enum ColorWriteMask
	{
		All = 15
	}
}
