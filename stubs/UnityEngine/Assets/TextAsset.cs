// Stand-in for the Unity engine: TextAsset (the text of a file under Assets/Resources, from Resources.LoadAll).

namespace UnityEngine
{
	public class TextAsset : Object
	{
		internal TextAsset(string text)
		{
			this.text = text;
		}

		public string text { get; }
	}
}
