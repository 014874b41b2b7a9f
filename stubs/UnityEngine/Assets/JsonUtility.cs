// Stand-in for the Unity engine: JsonUtility (fills the public fields of a plain object from JSON).
using System.Text.Json;
using System.Text.Json.Serialization;

namespace UnityEngine
{
	public static class JsonUtility
	{
		static readonly JsonSerializerOptions s_options = new JsonSerializerOptions
		{
			IncludeFields = true,
			NumberHandling = JsonNumberHandling.AllowReadingFromString
		};

		public static T FromJson<T>(string json) => JsonSerializer.Deserialize<T>(json, s_options);
	}
}
