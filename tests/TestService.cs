/*
 * Provides an in-process HTTP server for the tests. Each incoming request is stored as a Request
 * record, and the test's handler is called to produce the reply. A background loop serves one
 * request at a time, and the handler may set the status and headers before the body is written.
 * Tests read Url to point endpoints at the server and Requests to check what was sent.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;

namespace Fenleno.RestObjectTypeConnector.Tests
{
	public record Request(string Method, string Path, NameValueCollection Query, NameValueCollection Headers, string Body);

	/// <summary>
	/// An HTTP service on 127.0.0.1 that keeps each request and answers it with the test's handler,
	/// which may set the status and headers and returns the body.
	/// </summary>
	public sealed class TestService : IDisposable
	{
		private readonly HttpListener listener = new HttpListener();

		public TestService(Func<Request, HttpListenerResponse, string> handler)
		{
			// Binding to port 0 makes the operating system pick a free port, which is released and
			// then given to HttpListener.
			var probe = new TcpListener(IPAddress.Loopback, 0);
			probe.Start();
			Url = $"http://127.0.0.1:{((IPEndPoint)probe.LocalEndpoint).Port}";
			probe.Stop();
			listener.Prefixes.Add(Url + "/");
			listener.Start();
			Task.Run(async () =>
			{
				while (listener.IsListening)
				{
					var context = await listener.GetContextAsync();
					var request = new Request(context.Request.HttpMethod, context.Request.Url.AbsolutePath, context.Request.QueryString,
						context.Request.Headers, new StreamReader(context.Request.InputStream).ReadToEnd());
					// The loop runs on a pool thread, so additions to the list are locked.
					lock (Requests)
						Requests.Add(request);
					// The content type is set before the handler runs, so a handler could override
					// it. A null reply becomes an empty body.
					context.Response.ContentType = "application/json";
					var body = Encoding.UTF8.GetBytes(handler(request, context.Response) ?? "");
					context.Response.OutputStream.Write(body);
					context.Response.Close();
				}
			});
		}

		public string Url { get; }

		public List<Request> Requests { get; } = new List<Request>();

		public void Dispose() => listener.Close();
	}
}
