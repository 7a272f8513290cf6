// Stand-in for the image host's anonymous upload API (POST /2/upload, answered in XML), so that
// perfectupload can upload to a server on this machine. Images are kept in memory only.
// Usage: ImageHost.exe [prefix]   (default http://127.0.0.1:8080/)
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Security;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Web;

namespace ImageHost
{
  public static class Server
  {
    static Dictionary<string, byte[]> images = new Dictionary<string, byte[]>();

    static void Main(string[] args)
    {
      string prefix = args.Length > 0 ? args[0] : "http://127.0.0.1:8080/";
      Start(prefix);
      Console.WriteLine("Serving on " + prefix + " (POST " + prefix + "2/upload)");
      Thread.Sleep(Timeout.Infinite);
    }

    //Starts serving on prefix (which ends in "/") from a background thread
    public static HttpListener Start(string prefix)
    {
      HttpListener listener = new HttpListener();
      listener.Prefixes.Add(prefix);
      listener.Start();
      Thread thread = new Thread(() => Serve(listener, prefix));
      thread.IsBackground = true;
      thread.Start();
      return listener;
    }

    static void Serve(HttpListener listener, string prefix)
    {
      string root = new Uri(prefix).AbsolutePath;
      while (listener.IsListening)
      {
        HttpListenerContext context;
        try { context = listener.GetContext(); }
        catch (Exception) { return; }
        HttpListenerRequest request = context.Request;
        string path = request.Url.AbsolutePath;
        byte[] image;
        if (request.HttpMethod == "POST" && path == root + "2/upload")
          Upload(context, prefix);
        else if (request.HttpMethod == "GET" && path.StartsWith(root) && TryGet(path.Substring(root.Length), out image))
          Answer(context.Response, 200, "application/octet-stream", image);
        else
          Answer(context.Response, 404, "text/plain", Encoding.UTF8.GetBytes("Not found"));
      }
    }

    static void Upload(HttpListenerContext context, string prefix)
    {
      string body;
      using (StreamReader reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
        body = reader.ReadToEnd();
      NameValueCollection form = HttpUtility.ParseQueryString(body);
      // Any non-empty key passes here, while the real service checks the key it is sent, so this
      // stub cannot produce a rejected-key answer.
      if (string.IsNullOrEmpty(form["key"]))
      {
        Error(context.Response, "No API key was sent.");
        return;
      }
      byte[] image;
      try { image = Convert.FromBase64String(form["image"] ?? ""); }
      catch (FormatException) { image = null; }
      if (image == null || image.Length == 0)
      {
        Error(context.Response, "The image field is missing or is not base64.");
        return;
      }
      string id;
      using (SHA256 sha = SHA256.Create())
        id = BitConverter.ToString(sha.ComputeHash(image)).Replace("-", "").Substring(0, 16).ToLowerInvariant();
      lock (images)
        images[id] = image;
      string xml = "<upload><links><original>" + SecurityElement.Escape(prefix + id) + "</original></links></upload>";
      Answer(context.Response, 200, "text/xml", Encoding.UTF8.GetBytes(xml));
    }

    static bool TryGet(string id, out byte[] image)
    {
      lock (images)
        return images.TryGetValue(id, out image);
    }

    static void Error(HttpListenerResponse response, string message)
    {
      string xml = "<error><message>" + SecurityElement.Escape(message) + "</message></error>";
      Answer(response, 400, "text/xml", Encoding.UTF8.GetBytes(xml));
    }

    static void Answer(HttpListenerResponse response, int status, string contentType, byte[] body)
    {
      response.StatusCode = status;
      response.ContentType = contentType;
      response.ContentLength64 = body.Length;
      response.OutputStream.Write(body, 0, body.Length);
      response.OutputStream.Close();
    }
  }
}
