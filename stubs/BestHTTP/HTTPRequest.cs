// Stand-in for the BestHTTP HTTP client library: HTTPRequest (sent on a background task through HttpClient; its
// callback runs on the main thread, once per batch of streamed fragments with state Processing, then once with the
// final state) and HTTPResponse.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using BestHTTP.Logger;

namespace BestHTTP
{
	/// <summary>
	/// Only GET and POST exist in this stub, while BestHTTP's HTTPMethods also has Head, Put,
	/// Delete, Patch and more.
	/// </summary>
	public enum HTTPMethods
	{
		Get,
		Post
	}

	/// <summary>
	/// This stub has no Initial or Queued state, so State reads Processing (value 0) from
	/// construction until the first delivery, where a BestHTTP request starts as Initial.
	/// </summary>
	public enum HTTPRequestStates
	{
		Processing,
		Finished,
		Error,
		Aborted,
		ConnectionTimedOut,
		TimedOut
	}

	public delegate void OnRequestFinishedDelegate(HTTPRequest originalRequest, HTTPResponse response);

	public class HTTPRequest
	{
		readonly Dictionary<string, string> _headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
		readonly CancellationTokenSource _abort = new CancellationTokenSource();
		readonly object _lock = new object();
		readonly Uri _uri;
		readonly HTTPMethods _methodType;
		readonly OnRequestFinishedDelegate _callback;
		List<KeyValuePair<string, string>> _fields;
		HTTPResponse _response;
		HTTPRequestStates? _outcome;
		Exception _error;

		public HTTPRequest(Uri uri, OnRequestFinishedDelegate callback) : this(uri, HTTPMethods.Get, callback)
		{
		}

		public HTTPRequest(Uri uri, HTTPMethods methodType, OnRequestFinishedDelegate callback)
		{
			_uri = uri;
			_methodType = methodType;
			_callback = callback;
		}

		/// <summary>The body sent; when null, the fields added with AddField are sent form-urlencoded.</summary>
		public byte[] RawData { get; set; }
		public bool UseStreaming { get; set; }
		public int StreamFragmentSize { get; set; } = 4 * 1024;
		public HTTPRequestStates State { get; private set; }
		public Exception Exception { get; private set; }

		public void SetHeader(string name, string value) => _headers[name] = value;

		public void AddField(string fieldName, string value) => (_fields ??= new List<KeyValuePair<string, string>>()).Add(new KeyValuePair<string, string>(fieldName, value));

		/// <summary>
		/// Returns void here, while BestHTTP's Send returns the request itself.
		/// </summary>
		public void Send()
		{
			HTTPManager.Queue(this);
			HTTPManager.Log(Loglevels.All, "Sending " + _methodType + " " + _uri);
			Task.Run(RunAsync);
		}

		/// <summary>Stops the request; its callback still runs once, with state Aborted. Does nothing once the request is over.</summary>
		public void Abort()
		{
			lock (_lock)
			{
				if (_outcome != null)
					return;
				_outcome = HTTPRequestStates.Aborted;
			}
			_abort.Cancel();
		}

		async Task RunAsync()
		{
			HTTPRequestStates outcome;
			Exception error = null;
			// One HTTPManager.RequestTimeout bounds the whole exchange, body read included, while
			// a BestHTTP request carries its own ConnectTimeout and Timeout properties.
			using var timeout = new CancellationTokenSource(HTTPManager.RequestTimeout);
			using var token = CancellationTokenSource.CreateLinkedTokenSource(timeout.Token, _abort.Token);
			try
			{
				using var message = new HttpRequestMessage(new HttpMethod(_methodType.ToString().ToUpperInvariant()), _uri);
				if (RawData != null)
					message.Content = new ByteArrayContent(RawData);
				else if (_fields != null)
					message.Content = new FormUrlEncodedContent(_fields);
				foreach (var header in _headers)
					if (!message.Headers.TryAddWithoutValidation(header.Key, header.Value) && message.Content != null)
					{
						message.Content.Headers.Remove(header.Key);
						message.Content.Headers.TryAddWithoutValidation(header.Key, header.Value);
					}
				if (!HTTPManager.KeepAliveDefaultValue)
					message.Headers.ConnectionClose = true;

				using var res = await HTTPManager.Client.SendAsync(message, HttpCompletionOption.ResponseHeadersRead, token.Token);
				var response = _response = new HTTPResponse((int)res.StatusCode, res.ReasonPhrase);
				using var body = await res.Content.ReadAsStreamAsync(token.Token);
				if (UseStreaming && response.IsSuccess)
				{
					var buffer = new byte[Math.Max(1, StreamFragmentSize)];
					int filled = 0, n;
					while ((n = await body.ReadAsync(buffer, filled, buffer.Length - filled, token.Token)) > 0)
						if ((filled += n) == buffer.Length)
						{
							response.AddFragment(buffer);
							buffer = new byte[buffer.Length];
							filled = 0;
						}
					if (filled > 0)
						response.AddFragment(buffer.AsSpan(0, filled).ToArray());
				}
				else
				{
					var data = new MemoryStream();
					await body.CopyToAsync(data, token.Token);
					response.Data = data.ToArray();
				}
				outcome = HTTPRequestStates.Finished;
			}
			catch (OperationCanceledException) when (timeout.IsCancellationRequested && !_abort.IsCancellationRequested)
			{
				outcome = HTTPRequestStates.TimedOut;
			}
			catch (OperationCanceledException e) when (e.InnerException is TimeoutException)
			{
				outcome = HTTPRequestStates.ConnectionTimedOut;
			}
			catch (Exception e)
			{
				outcome = HTTPRequestStates.Error;
				error = e;
			}
			lock (_lock)
				if (_outcome == null)
				{
					_outcome = outcome;
					_error = error;
				}
		}

		/// <summary>
		/// Called on the main thread each frame: runs the callback with state Processing while streamed fragments wait,
		/// then once with the final state. True when the request is over.
		/// </summary>
		internal bool Deliver()
		{
			HTTPRequestStates? outcome;
			lock (_lock)
				outcome = _outcome;
			if (outcome == null)
			{
				if (_response != null && _response.HasFragments)
				{
					State = HTTPRequestStates.Processing;
					Invoke();
				}
				return false;
			}
			State = outcome.Value;
			Exception = _error;
			var text = State + " " + _methodType + " " + _uri;
			if (State == HTTPRequestStates.Finished)
				HTTPManager.Log(Loglevels.Information, text + ": " + _response.StatusCode + " " + _response.Message);
			else if (State == HTTPRequestStates.Error)
				HTTPManager.Log(Loglevels.Exception, text, Exception);
			else
				HTTPManager.Log(State == HTTPRequestStates.Aborted ? Loglevels.Information : Loglevels.Warning, text);
			Invoke();
			return true;
		}

		void Invoke()
		{
			try
			{
				_callback?.Invoke(this, _response);
			}
			catch (Exception e)
			{
				HTTPManager.Log(Loglevels.Exception, "Callback of " + _uri, e);
				UnityEngine.Debug.LogException(e);
			}
		}
	}

	public class HTTPResponse
	{
		readonly List<byte[]> _fragments = new List<byte[]>();

		internal HTTPResponse(int statusCode, string message)
		{
			StatusCode = statusCode;
			Message = message;
		}

		public int StatusCode { get; private set; }
		public string Message { get; private set; }
		/// <summary>
		/// Only 2xx counts as success here, while BestHTTP's IsSuccess also accepts 304.
		/// </summary>
		public bool IsSuccess => StatusCode >= 200 && StatusCode < 300;
		/// <summary>The whole body; null when it was streamed.</summary>
		public byte[] Data { get; internal set; }
		public string DataAsText => Data == null ? null : Encoding.UTF8.GetString(Data);

		/// <summary>The fragments received since the last call, or null when there are none.</summary>
		public List<byte[]> GetStreamedFragments()
		{
			lock (_fragments)
			{
				if (_fragments.Count == 0)
					return null;
				var fragments = new List<byte[]>(_fragments);
				_fragments.Clear();
				return fragments;
			}
		}

		internal bool HasFragments
		{
			get
			{
				lock (_fragments)
					return _fragments.Count > 0;
			}
		}

		internal void AddFragment(byte[] fragment)
		{
			lock (_fragments)
				_fragments.Add(fragment);
		}
	}
}
