// Stand-in for the Unity engine: Shader and Material (a property bag that reads back what was set; nothing is drawn).
using System.Collections.Generic;

namespace UnityEngine
{
	public sealed class Shader : Object
	{
		static readonly Dictionary<string, Shader> s_shaders = new Dictionary<string, Shader>();
		static readonly Dictionary<string, int> s_ids = new Dictionary<string, int>();

		Shader()
		{
		}

		/// <summary>Every name finds a shader (there are no shader assets); the same name gives the same shader.</summary>
		public static Shader Find(string name)
		{
			lock (s_shaders)
			{
				if (!s_shaders.TryGetValue(name, out var s))
					s_shaders[name] = s = new Shader { name = name };
				return s;
			}
		}

		public static int PropertyToID(string name)
		{
			lock (s_ids)
			{
				if (!s_ids.TryGetValue(name, out int id))
					s_ids[name] = id = s_ids.Count + 1;
				return id;
			}
		}

		/// <summary>
		/// A fixed value: Unity reports the queue named in each shader's tags, while every shader
		/// in this stub reports 2000.
		/// </summary>
		public int renderQueue => 2000;
	}

	public class Material : Object
	{
		Dictionary<int, object> _properties = new Dictionary<int, object>();
		int _renderQueue = -1;

		public Material(Shader shader)
		{
			this.shader = shader;
		}

		public Material(Material source)
		{
			shader = source.shader;
			name = source.name;
			_renderQueue = source._renderQueue;
			_properties = new Dictionary<int, object>(source._properties);
		}

		public Shader shader { get; set; }

		/// <summary>The shader's queue (2000) until set.</summary>
		public int renderQueue
		{
			get => _renderQueue >= 0 ? _renderQueue : shader != null ? shader.renderQueue : 2000;
			set => _renderQueue = value;
		}

		public Color color
		{
			get => GetColor("_Color");
			set => SetColor("_Color", value);
		}

		public Texture mainTexture
		{
			get => GetTexture("_MainTex");
			set => SetTexture("_MainTex", value);
		}

		T Get<T>(int id, T fallback) => _properties.TryGetValue(id, out var v) && v is T t ? t : fallback;

		public void SetFloat(string propertyName, float value) => SetFloat(Shader.PropertyToID(propertyName), value);
		public void SetFloat(int nameID, float value) => _properties[nameID] = value;
		public float GetFloat(string propertyName) => GetFloat(Shader.PropertyToID(propertyName));
		public float GetFloat(int nameID) => Get(nameID, 0f);

		public void SetInt(string propertyName, int value) => SetFloat(propertyName, value);

		/// <summary>An unset colour reads as white, the usual default of a shader's colour property.</summary>
		public void SetColor(string propertyName, Color value) => SetColor(Shader.PropertyToID(propertyName), value);
		public void SetColor(int nameID, Color value) => _properties[nameID] = value;
		public Color GetColor(string propertyName) => GetColor(Shader.PropertyToID(propertyName));
		public Color GetColor(int nameID) => Get(nameID, Color.white);

		public void SetVector(string propertyName, Vector4 value) => SetVector(Shader.PropertyToID(propertyName), value);
		public void SetVector(int nameID, Vector4 value) => _properties[nameID] = value;

		public void SetMatrix(string propertyName, Matrix4x4 value) => SetMatrix(Shader.PropertyToID(propertyName), value);
		public void SetMatrix(int nameID, Matrix4x4 value) => _properties[nameID] = value;

		public void SetTexture(string propertyName, Texture value) => SetTexture(Shader.PropertyToID(propertyName), value);
		public void SetTexture(int nameID, Texture value) => _properties[nameID] = value;
		public Texture GetTexture(string propertyName) => GetTexture(Shader.PropertyToID(propertyName));
		public Texture GetTexture(int nameID) => Get<Texture>(nameID, null);

		internal override Object CloneObject() => new Material(this);
	}
}
