// Stand-in for an issue area platform: on the address given and the plug-in's platform port it answers
// the plug-in's one request (GET /api/info) with its info as JSON, and prints each request it answers.
// Usage: Platform.exe 127.0.0.X
using System;
using System.Net;
using System.Text;
using System.Threading;

namespace Platform
{
  public static class Program
  {
    public const int Port = 5075;

    public static void Main(string[] args)
    {
      Start(args[0]);
      Thread.Sleep(Timeout.Infinite);
    }

    public static HttpListener Start(string address)
    {
      var listener = new HttpListener();
      listener.Prefixes.Add($"http://{address}:{Port}/");
      listener.Start();
      new Thread(() => Serve(listener, address)) { IsBackground = true }.Start();
      Console.WriteLine($"Platform {address} listens on port {Port}");
      return listener;
    }

    private static void Serve(HttpListener listener, string address)
    {
      while (true)
      {
        HttpListenerContext context;
        try
        {
          context = listener.GetContext();
        }
        catch (Exception)
        {
          return;
        }
        var request = $"{context.Request.HttpMethod} {context.Request.Url.AbsolutePath}";
        var body = Encoding.UTF8.GetBytes($"{{\"Name\":\"Platform {address}\",\"Version\":\"1.0\"}}");
        context.Response.StatusCode = request == "GET /api/info" ? 200 : 404;
        if (context.Response.StatusCode == 200)
          context.Response.OutputStream.Write(body, 0, body.Length);
        context.Response.Close();
        Console.WriteLine($"{DateTime.Now:HH:mm:ss.fff} Platform {address}: {request} {context.Response.StatusCode}");
      }
    }
  }
}
