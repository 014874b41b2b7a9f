// Stand-in for the Unity engine: Texture, Texture2D and RenderTexture (they hold their size, settings and raw bytes; nothing is drawn).
namespace UnityEngine
{
	public enum TextureWrapMode
	{
		Repeat = 0,
		Clamp = 1
	}

	public enum FilterMode
	{
		Point = 0,
		Bilinear = 1
	}

	public enum TextureFormat
	{
		Alpha8 = 1,
		RGBA32 = 4
	}

	public enum RenderTextureFormat
	{
		ARGB32 = 0,
		Default = 7
	}

	public class Texture : Object
	{
		internal int m_Width, m_Height;

		public virtual int width { get => m_Width; set => m_Width = value; }
		public virtual int height { get => m_Height; set => m_Height = value; }
		public TextureWrapMode wrapMode { get; set; }
		public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
	}

	public sealed class Texture2D : Texture
	{
		byte[] _data = new byte[0];

		public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true)
		{
		}

		public Texture2D(int width, int height, TextureFormat format, bool mipmap)
		{
			// The mipmap argument is ignored; Unity allocates a mip chain when it is true.
			m_Width = width;
			m_Height = height;
			this.format = format;
		}

		public TextureFormat format { get; }

		/// <summary>
		/// Any length is kept; Unity throws when too few bytes are given for the texture's size and
		/// format.
		/// </summary>
		public void LoadRawTextureData(byte[] data) => _data = (byte[])data.Clone();
		public byte[] GetRawTextureData() => (byte[])_data.Clone();

		public void Apply()
		{
		}

		/// <summary>A texture sized from a PNG header (IHDR), or 1x1 when the bytes are not a PNG.</summary>
		internal static Texture2D FromImageBytes(byte[] bytes, string name)
		{
			int w = 1, h = 1;
			if (bytes != null && bytes.Length >= 24 && bytes[0] == 0x89 && bytes[1] == (byte)'P' && bytes[2] == (byte)'N' && bytes[3] == (byte)'G'
				&& bytes[12] == (byte)'I' && bytes[13] == (byte)'H' && bytes[14] == (byte)'D' && bytes[15] == (byte)'R')
			{
				w = bytes[16] << 24 | bytes[17] << 16 | bytes[18] << 8 | bytes[19];
				h = bytes[20] << 24 | bytes[21] << 16 | bytes[22] << 8 | bytes[23];
			}
			return new Texture2D(w, h) { name = name ?? "" };
		}
	}

	public sealed class RenderTexture : Texture
	{
		public RenderTexture(int width, int height, int depth) : this(width, height, depth, RenderTextureFormat.Default)
		{
		}

		public RenderTexture(int width, int height, int depth, RenderTextureFormat format)
		{
			m_Width = width;
			m_Height = height;
			this.depth = depth;
			this.format = format;
		}

		public int depth { get; set; }
		public RenderTextureFormat format { get; set; }
		public int antiAliasing { get; set; } = 1;

		public void Release()
		{
		}

		public void DiscardContents()
		{
		}
	}
}
