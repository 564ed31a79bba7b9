using System;
using System.IO;
using System.Net;
using System.Web;

namespace EvbeNix
{
	/// <summary>
	/// Serves the files of the program's www folder on 127.0.0.1 at a fixed port.
	/// </summary>
	public class HttpSever
	{
		public const string IndexUrl = "http://127.0.0.1:8870/index.html";
		// One listener a process: the port can be taken once.
		private static HttpListener listener;

		public void openSever()
		{
			if (listener != null)
				return;
			listener = new HttpListener();
			listener.Prefixes.Add("http://127.0.0.1:8870/");
			listener.Start();
			listener.BeginGetContext(Serve, null);
		}

		private void Serve(IAsyncResult result)
		{
			HttpListenerContext context = listener.EndGetContext(result);
			listener.BeginGetContext(Serve, null);
			string file = Path.Combine(Directory.GetCurrentDirectory(), "www", context.Request.Url.AbsolutePath.TrimStart('/'));
			if (File.Exists(file))
			{
				byte[] body = File.ReadAllBytes(file);
				context.Response.ContentType = MimeMapping.GetMimeMapping(file);
				context.Response.OutputStream.Write(body, 0, body.Length);
			}
			else
			{
				context.Response.StatusCode = 404;
			}
			context.Response.Close();
		}
	}
}
