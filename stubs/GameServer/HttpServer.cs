// Stand-in for the game's server, for local runs and tests; it listens on loopback (127.0.0.1)
// only. This file is the HTTP plumbing (options, listener, request and reply); Endpoints.cs answers
// what the client sends. Start: dotnet run --project stubs/GameServer/GameServer.csproj -- [--port N]
// [--assets DIR] [--store FILE] [--maintenance] [--consumer-secret S]; the first line it prints is
// "listening on http://127.0.0.1:N/", the URL to give the client as its config server.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace GameServer
{
	public class Options
	{
		public int Port;
		public string AssetsDir;
		public string StoreFile;
		public bool Maintenance;
		// The client signs its action batches with the consumer secret it is given (GameManager
		// sets it); an empty secret here turns the signature check off.
		public string ConsumerSecret = "YOUR_CONSUMER_SECRET";

		public static Options Parse(string[] args)
		{
			var o = new Options();
			for (int i = 0; i < args.Length; i++) {
				string a = args[i];
				bool hasValue = i + 1 < args.Length;
				if (a == "--maintenance") {
					o.Maintenance = true;
				} else if (a == "--port" && hasValue) {
					o.Port = int.Parse(args[++i]);
				} else if (a == "--assets" && hasValue) {
					o.AssetsDir = args[++i];
				} else if (a == "--store" && hasValue) {
					o.StoreFile = args[++i];
				} else if (a == "--consumer-secret" && hasValue) {
					o.ConsumerSecret = args[++i];
				} else {
					throw new ArgumentException("unknown or incomplete option: " + a);
				}
			}
			return o;
		}
	}

	public class Request
	{
		public string Method;
		public string Path;
		public NameValueCollection Query;
		public NameValueCollection Headers;
		public string Body;
		/// <summary>"http://" plus the Host the client addressed, e.g. http://127.0.0.1:5000.</summary>
		public string BaseUrl;
	}

	public class Reply
	{
		public int Status = 200;
		public string ContentType = "application/json; charset=utf-8";
		public byte[] Body = new byte[0];
		public Dictionary<string, string> Headers = new Dictionary<string, string>();

		public static Reply Text(int _status, string _text, string _type = "application/json; charset=utf-8")
		{
			return new Reply { Status = _status, ContentType = _type, Body = Encoding.UTF8.GetBytes(_text) };
		}
	}

	/// <summary>
	/// Serves on http://127.0.0.1:port/ until Stop; port 0 picks a free one.
	/// </summary>
	public class Server
	{
		readonly HttpListener m_listener = new HttpListener();
		readonly Endpoints m_endpoints;
		Thread m_thread;

		public int Port { get; private set; }
		public string Url { get { return "http://127.0.0.1:" + Port + "/"; } }

		public Server(Options _options)
		{
			m_endpoints = new Endpoints(_options);
			Port = _options.Port;
		}

		public void Start()
		{
			int port = Port != 0 ? Port : FreePort();
			m_listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
			m_listener.Start();
			Port = port;
			m_thread = new Thread(Loop) { IsBackground = true, Name = "GameServer" };
			m_thread.Start();
		}

		public void Stop()
		{
			m_listener.Close();
		}

		static int FreePort()
		{
			var probe = new TcpListener(IPAddress.Loopback, 0);
			probe.Start();
			int port = ((IPEndPoint)probe.LocalEndpoint).Port;
			probe.Stop();
			return port;
		}

		void Loop()
		{
			while (m_listener.IsListening) {
				HttpListenerContext ctx;
				try {
					ctx = m_listener.GetContext();
				} catch (Exception) {
					return; // closed by Stop
				}
				ThreadPool.QueueUserWorkItem(_ => Serve(ctx));
			}
		}

		void Serve(HttpListenerContext _ctx)
		{
			Reply reply;
			try {
				var http = _ctx.Request;
				string body;
				using (var reader = new StreamReader(http.InputStream, Encoding.UTF8)) {
					body = reader.ReadToEnd();
				}
				string raw = http.RawUrl;
				int q = raw.IndexOf('?');
				var req = new Request {
					Method = http.HttpMethod,
					Path = Uri.UnescapeDataString(q < 0 ? raw : raw.Substring(0, q)),
					Query = ParseQuery(q < 0 ? string.Empty : raw.Substring(q + 1)),
					Headers = http.Headers,
					Body = body,
					BaseUrl = "http://" + (http.Headers["Host"] ?? ("127.0.0.1:" + Port)),
				};
				reply = m_endpoints.Handle(req);
			} catch (Exception e) {
				reply = Reply.Text(500, Endpoints.ErrorJson("internal error: " + e.Message));
			}
			try {
				var res = _ctx.Response;
				res.StatusCode = reply.Status;
				res.ContentType = reply.ContentType;
				foreach (var h in reply.Headers) {
					res.AddHeader(h.Key, h.Value);
				}
				res.ContentLength64 = reply.Body.Length;
				res.OutputStream.Write(reply.Body, 0, reply.Body.Length);
				res.OutputStream.Close();
			} catch (Exception) {
				// the client went away
			}
		}

		/// <summary>
		/// Splits "a=1&amp;b=2" and percent-decodes each part; the client sends its values unencoded,
		/// so a '+' stays a '+'.
		/// </summary>
		public static NameValueCollection ParseQuery(string _text)
		{
			var result = new NameValueCollection();
			foreach (string pair in _text.Split('&')) {
				if (pair.Length == 0) {
					continue;
				}
				int eq = pair.IndexOf('=');
				string key = eq < 0 ? pair : pair.Substring(0, eq);
				string value = eq < 0 ? string.Empty : pair.Substring(eq + 1);
				result[Unescape(key)] = Unescape(value);
			}
			return result;
		}

		static string Unescape(string _s)
		{
			try {
				return Uri.UnescapeDataString(_s);
			} catch (Exception) {
				return _s;
			}
		}
	}

	public static class Program
	{
		public static int Main(string[] args)
		{
			Options options;
			try {
				options = Options.Parse(args);
			} catch (Exception e) {
				Console.Error.WriteLine(e.Message);
				Console.Error.WriteLine("usage: GameServer.exe [--port N] [--assets DIR] [--store FILE] [--maintenance] [--consumer-secret S]");
				return 2;
			}
			var server = new Server(options);
			server.Start();
			Console.WriteLine("listening on " + server.Url);
			Console.Out.Flush();
			var stop = new ManualResetEvent(false);
			Console.CancelKeyPress += (s, e) => { e.Cancel = true; stop.Set(); };
			stop.WaitOne();
			server.Stop();
			return 0;
		}
	}
}
