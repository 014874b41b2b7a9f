// Stand-in for the BestHTTP HTTP client library: HTTPManager (the global settings, the shared HttpClient that
// does the real HTTP, and the delivery of request callbacks on the main thread from a hidden MonoBehaviour that
// the engine's frame loop updates) and HTTPProxy.
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using BestHTTP.Logger;
using UnityEngine;

namespace BestHTTP
{
	public sealed class HTTPProxy
	{
		public HTTPProxy(Uri address)
		{
			Address = address;
		}

		internal Uri Address { get; private set; }

		/// <summary>Only stored: HttpClient sends plain requests to the proxy and tunnels https through it either way.</summary>
		public bool IsTransparent { get; set; }
	}

	public static class HTTPManager
	{
		static readonly object s_lock = new object();
		static readonly List<HTTPRequest> s_requests = new List<HTTPRequest>();
		static HttpClient s_client;
		static string s_clientKey;
		static Dispatcher s_dispatcher;

		public static byte MaxConnectionPerServer { get; set; } = 4;
		public static bool KeepAliveDefaultValue { get; set; } = true;
		public static TimeSpan ConnectTimeout { get; set; } = TimeSpan.FromSeconds(20);
		public static TimeSpan RequestTimeout { get; set; } = TimeSpan.FromSeconds(60);
		/// <summary>Only stored: no cache is kept (see HTTPCacheService).</summary>
		public static bool IsCachingDisabled { get; set; }
		public static HTTPProxy Proxy { get; set; }
		/// <summary>None at first: nothing is logged.</summary>
		public static ILogger Logger { get; set; }

		/// <summary>The client for the current settings; a new one is made when ConnectTimeout, MaxConnectionPerServer or Proxy change.</summary>
		internal static HttpClient Client
		{
			get
			{
				lock (s_lock)
				{
					var key = ConnectTimeout + "|" + MaxConnectionPerServer + "|" + Proxy?.Address;
					if (s_client == null || key != s_clientKey)
					{
						var handler = new SocketsHttpHandler
						{
							ConnectTimeout = ConnectTimeout,
							MaxConnectionsPerServer = Math.Max(1, (int)MaxConnectionPerServer),
							UseProxy = Proxy != null,
							Proxy = Proxy != null ? new WebProxy(Proxy.Address) : null
						};
						s_client = new HttpClient(handler) { Timeout = System.Threading.Timeout.InfiniteTimeSpan };
						s_clientKey = key;
					}
					return s_client;
				}
			}
		}

		/// <summary>Keeps the request until its last callback; makes the dispatcher object if there is none (or it was destroyed).</summary>
		internal static void Queue(HTTPRequest request)
		{
			if (s_dispatcher == null)
			{
				var go = new GameObject("HTTPManager");
				UnityEngine.Object.DontDestroyOnLoad(go);
				s_dispatcher = go.AddComponent<Dispatcher>();
			}
			lock (s_lock)
				s_requests.Add(request);
		}

		internal static void Log(Loglevels level, string message, Exception ex = null)
		{
			var logger = Logger;
			if (logger == null || logger.Level > level)
				return;
			switch (level)
			{
				case Loglevels.All: logger.Verbose("HTTPRequest", message); break;
				case Loglevels.Information: logger.Information("HTTPRequest", message); break;
				case Loglevels.Warning: logger.Warning("HTTPRequest", message); break;
				case Loglevels.Error: logger.Error("HTTPRequest", message); break;
				default: logger.Exception("HTTPRequest", message, ex); break;
			}
		}

		sealed class Dispatcher : MonoBehaviour
		{
			void Update()
			{
				HTTPRequest[] requests;
				lock (s_lock)
					requests = s_requests.ToArray();
				foreach (var request in requests)
					if (request.Deliver())
						lock (s_lock)
							s_requests.Remove(request);
			}
		}
	}
}
