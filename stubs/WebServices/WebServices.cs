// Stand-in for the outside web servers the package talks to (its two version feeds and the two SQL
// formatters), which can't be had here. It is an HTTP proxy on 127.0.0.1: it answers plain
// requests itself and, after CONNECT, speaks TLS as the named host. It formats SQL with ScriptDom.
using Microsoft.SqlServer.TransactSql.ScriptDom;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using System.Web;
using System.Web.Script.Serialization;

namespace Stubs
{
	public class WebServices
	{
		private readonly string version;
		private readonly X509Certificate2 certificate;

		public WebServices(string version, X509Certificate2 certificate)
		{
			this.version = version;
			this.certificate = certificate;
		}

		/// <summary>Listens on the port (0: any free one) and returns it.</summary>
		public int Start(int port)
		{
			var listener = new TcpListener(IPAddress.Loopback, port);
			listener.Start();
			new Thread(() =>
			{
				while (true)
				{
					var client = listener.AcceptTcpClient();
					ThreadPool.QueueUserWorkItem(_ => Serve(client));
				}
			}) { IsBackground = true }.Start();
			return ((IPEndPoint)listener.LocalEndpoint).Port;
		}

		private void Serve(TcpClient client)
		{
			using (client)
			try
			{
				Stream stream = client.GetStream();
				var (method, target, body, brotli) = Read(stream);
				if (method == "CONNECT")
				{
					Write(stream, "200 Connection established", null, null);
					var tls = new SslStream(stream);
					tls.AuthenticateAsServer(certificate);
					stream = tls;
					string path;
					(method, path, body, brotli) = Read(stream);
					target = $"https://{target.Split(':')[0]}{path}";
				}
				Answer(stream, method, new Uri(target), HttpUtility.ParseQueryString(body), brotli);
				stream.Flush();
			}
			catch (Exception ex)
			{
				// A client that drops its connection ends that connection only.
				Console.WriteLine(ex.Message);
			}
		}

		private void Answer(Stream stream, string method, Uri uri, System.Collections.Specialized.NameValueCollection form, bool brotli)
		{
			var json = new JavaScriptSerializer();
			if (method == "GET" && (uri.AbsoluteUri == "http://planviewer.example/api/Downloads/ssms2016/current/version" || uri.AbsoluteUri == "http://www.planviewer.example/version.txt"))
				Write(stream, "200 OK", "text/plain", version, brotli);
			else if (method == "POST" && uri.Host == "format-sql.com" && uri.AbsolutePath == "/Embed")
			{
				var sql = Format(form["sql"], out var errors);
				var callback = HttpUtility.ParseQueryString(uri.Query)["callback"];
				Write(stream, "200 OK", "application/javascript",
					$"{callback}({{Html:{json.Serialize(WebUtility.HtmlEncode(sql))},Errors:{json.Serialize(errors)},PlainText:{json.Serialize(sql)}}})", brotli);
			}
			else if (method == "POST" && uri.Host == "sql-format.com" && uri.AbsolutePath == "/")
			{
				var sql = Format(form["text"], out var errors);
				if (errors.Count == 0)
					Write(stream, "200 OK", "text/plain", sql, brotli);
				else
					Write(stream, "400 Bad Request", "text/plain", String.Join("\n", errors), brotli);
			}
			else
				Write(stream, "404 Not Found", "text/plain", "Not found", brotli);
		}

		private static string Format(string sql, out List<string> errors)
		{
			var tree = new TSql160Parser(true).Parse(new StringReader(sql ?? ""), out var parseErrors);
			errors = parseErrors.Select(e => $"Line {e.Line}, column {e.Column}: {e.Message}").ToList();
			if (errors.Count > 0)
				return sql;
			new Sql160ScriptGenerator().GenerateScript(tree, out var text);
			return text;
		}

		/// <summary>
		/// Reads one request: its method, target, body and whether it accepts brotli (answering an
		/// expected 100-continue).
		/// </summary>
		private static (string Method, string Target, string Body, bool Brotli) Read(Stream stream)
		{
			var head = new List<byte>();
			while (head.Count < 4 || head[head.Count - 1] != '\n' || head[head.Count - 3] != '\n')
			{
				var b = stream.ReadByte();
				if (b < 0)
					throw new EndOfStreamException();
				head.Add((byte)b);
			}
			var lines = Encoding.ASCII.GetString(head.ToArray()).Split(new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);
			var headers = lines.Skip(1).Select(l => l.Split(new[] { ':' }, 2)).ToDictionary(h => h[0].Trim().ToLowerInvariant(), h => h[1].Trim());
			if (headers.TryGetValue("expect", out var expect) && expect.Equals("100-continue", StringComparison.OrdinalIgnoreCase))
				Write(stream, "100 Continue", null, null);
			var body = new byte[headers.TryGetValue("content-length", out var length) ? Int32.Parse(length) : 0];
			for (int read = 0, n; read < body.Length; read += n)
				if ((n = stream.Read(body, read, body.Length - read)) == 0)
					throw new EndOfStreamException();
			var request = lines[0].Split(' ');
			var brotli = headers.TryGetValue("accept-encoding", out var encodings) && encodings.Split(',').Any(e => e.Trim() == "br");
			return (request[0], request[1], Encoding.UTF8.GetString(body), brotli);
		}

		/// <summary>Writes one reply, its body brotli-encoded where the request accepts that.</summary>
		private static void Write(Stream stream, string status, string type, string body, bool brotli = false)
		{
			var content = Encoding.UTF8.GetBytes(body ?? "");
			if (brotli)
			{
				// Mono's System.IO.Compression holds a BrotliStream that the net48 reference assemblies don't name.
				var encoded = new MemoryStream();
				using (var encoder = (Stream)Activator.CreateInstance(typeof(ZipArchive).Assembly.GetType("System.IO.Compression.BrotliStream"), encoded, CompressionMode.Compress))
					encoder.Write(content, 0, content.Length);
				content = encoded.ToArray();
			}
			var head = type == null ? $"HTTP/1.1 {status}\r\n\r\n"
				: $"HTTP/1.1 {status}\r\nContent-Type: {type}; charset=utf-8\r\n{(brotli ? "Content-Encoding: br\r\n" : "")}Content-Length: {content.Length}\r\nConnection: close\r\n\r\n";
			stream.Write(Encoding.ASCII.GetBytes(head), 0, head.Length);
			stream.Write(content, 0, content.Length);
		}

		/// <summary>Arguments: the port, the PKCS#12 certificate file, the version to serve.</summary>
		public static void Main(string[] args)
		{
			new WebServices(args[2], new X509Certificate2(args[1])).Start(Int32.Parse(args[0]));
			Console.WriteLine($"web services on 127.0.0.1:{args[0]}, serving version {args[2]}");
			Thread.Sleep(Timeout.Infinite);
		}
	}
}
