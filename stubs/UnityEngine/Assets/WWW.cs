// Stand-in for the Unity engine: WWW and WWWForm. The request runs on a background task (file:// through File, http(s)
// through one shared HttpClient); a coroutine yielding the WWW resumes once it is done.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine
{
	public sealed class WWWForm
	{
		internal readonly List<KeyValuePair<string, string>> m_Fields = new List<KeyValuePair<string, string>>();
		internal readonly List<Tuple<string, byte[], string, string>> m_Files = new List<Tuple<string, byte[], string, string>>();

		public void AddField(string fieldName, string value) => m_Fields.Add(new KeyValuePair<string, string>(fieldName, value));

		public void AddBinaryData(string fieldName, byte[] contents, string fileName = null, string mimeType = null) =>
			m_Files.Add(Tuple.Create(fieldName, contents, fileName ?? fieldName + ".dat", mimeType ?? "application/octet-stream"));

		internal HttpContent ToContent()
		{
			if (m_Files.Count == 0)
				return new FormUrlEncodedContent(m_Fields);
			var content = new MultipartFormDataContent();
			foreach (var f in m_Fields)
				content.Add(new StringContent(f.Value, Encoding.UTF8), f.Key);
			foreach (var f in m_Files)
			{
				var part = new ByteArrayContent(f.Item2);
				part.Headers.ContentType = MediaTypeHeaderValue.Parse(f.Item4);
				content.Add(part, f.Item1, f.Item3);
			}
			return content;
		}
	}

	public sealed class WWW : CustomYieldInstruction, IDisposable
	{
		static readonly HttpClient s_http = new HttpClient();

		volatile bool _done;
		byte[] _bytes = new byte[0];
		Texture2D _texture;

		public WWW(string url) : this(url, null)
		{
		}

		public WWW(string url, WWWForm form)
		{
			this.url = url;
			Task.Run(() => Run(url, form));
		}

		public string url { get; }
		public override bool keepWaiting => !_done;

		public byte[] bytes => Ready()._bytes;

		/// <summary>A texture sized from the bytes' PNG header, or 1x1 when they are not a PNG.</summary>
		public Texture2D texture => _texture ?? (_texture = Texture2D.FromImageBytes(bytes, Path.GetFileNameWithoutExtension(url)));

		/// <summary>Drops the downloaded bytes; a texture already handed out stays the caller's.</summary>
		public void Dispose()
		{
			_bytes = new byte[0];
			_texture = null;
		}

		WWW Ready()
		{
			if (!_done)
				throw new UnityException("WWW: the request for " + url + " has not finished");
			return this;
		}

		async Task Run(string url, WWWForm form)
		{
			try
			{
				var uri = new Uri(url);
				if (uri.IsFile)
					_bytes = File.ReadAllBytes(uri.LocalPath);
				else
				{
					using (var request = new HttpRequestMessage(form == null ? HttpMethod.Get : HttpMethod.Post, uri))
					{
						if (form != null)
							request.Content = form.ToContent();
						using (var response = await s_http.SendAsync(request).ConfigureAwait(false))
						{
							_bytes = await response.Content.ReadAsByteArrayAsync().ConfigureAwait(false);
						}
					}
				}
			}
			catch (Exception)
			{
				// A failed request leaves no bytes.
			}
			finally
			{
				_done = true;
			}
		}
	}
}
