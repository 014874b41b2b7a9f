/*
 * A loopback HTTP server for tests. The constructor borrows a free port, starts an HttpListener on
 * it and runs Serve on the thread pool. Serve takes one request at a time: it records the request
 * under a lock, awaits the respond callback and writes back the status and body that callback
 * returns. Dispose closes the listener, which ends the loop.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;

namespace LyricSpeaker.Tests
{
	/// <summary>
	/// A loopback HTTP server on a free port: answers each request with respond(path) (status, body)
	/// and keeps what it was sent (path, body, User-Agent; and each body as bytes).
	/// </summary>
	public sealed class Http : IDisposable
	{
		readonly HttpListener _listener = new HttpListener();
		readonly Func<string, Task<(int, byte[])>> _respond;

		public string Url { get; }
		public List<string> Requests { get; } = new List<string>();
		public List<byte[]> Bodies { get; } = new List<byte[]>();

		public Http(Func<string, Task<(int, byte[])>> respond)
		{
			_respond = respond;
			Url = "http://127.0.0.1:" + FreePort() + "/";
			_listener.Prefixes.Add(Url);
			_listener.Start();
			Task.Run(Serve);
		}

		/// <summary>
		/// Wraps the synchronous callback's result in a completed task, so both constructors share
		/// one Serve loop.
		/// </summary>
		public Http(Func<string, (int, byte[])> respond) : this(path => Task.FromResult(respond(path)))
		{
		}

		/// <summary>A port nothing listens on.</summary>
		public static int FreePort()
		{
			// Port 0 lets the operating system choose; the chosen port is read back and the socket
			// stopped so HttpListener can bind it.
			var tcp = new TcpListener(IPAddress.Loopback, 0);
			tcp.Start();
			int port = ((IPEndPoint)tcp.LocalEndpoint).Port;
			tcp.Stop();
			return port;
		}

		async Task Serve()
		{
			while (_listener.IsListening)
			{
				HttpListenerContext context;
				try
				{
					context = await _listener.GetContextAsync();
				}
				catch (Exception)
				{
					// Closing the listener in Dispose makes the pending GetContextAsync throw;
					// returning here ends the loop.
					return;
				}
				var path = context.Request.Url.AbsolutePath;
				var raw = new MemoryStream();
				context.Request.InputStream.CopyTo(raw);
				// Serve runs on a pool thread; both lists are filled under one lock so entry n of
				// each belongs to the same request.
				lock (Requests)
				{
					// For example, a body "abc" sent to /m.zip with User-Agent X is kept as
					// "/m.zip abc X".
					Requests.Add(path + " " + Encoding.UTF8.GetString(raw.ToArray()) + " " + context.Request.UserAgent);
					Bodies.Add(raw.ToArray());
				}
				var (status, body) = await _respond(path);
				try
				{
					context.Response.StatusCode = status;
					// If the client has gone, the write or Close throws; the error is dropped so
					// later requests are still served.
					context.Response.OutputStream.Write(body, 0, body.Length);
					context.Response.Close();
				}
				catch (Exception)
				{
				}
			}
		}

		public void Dispose()
		{
			_listener.Close();
		}
	}
}
