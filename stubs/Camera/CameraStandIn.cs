// Stands in for the IP cameras (a device): D-Link DCS-2121 and the other D-Link/TRENDnet MJPEG cameras, and Axis
// cameras over VAPIX. An HTTP server on 127.0.0.1 with basic authentication that keeps its own clock (set through
// /config/datetime.cgi or /axis-cgi/date.cgi), restarts on /config/system_reboot.cgi or /axis-cgi/restart.cgi, and
// streams MJPEG frames it draws at the cameras' stream paths.
// Usage: mono CameraStandIn.exe --port 8090 [--login admin --password secret]
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;

namespace CameraStandIn
{
  internal static class Program
  {
    private const string Boundary = "myboundary";
    private const int RestartMs = 1000;
    private static readonly string[] StreamPaths = { "/", "/axis-cgi/mjpg/video.cgi", "/video/mjpg.cgi", "/video.cgi", "/cgi/mjpg/mjpg.cgi" };

    private static string login = string.Empty;
    private static string password = string.Empty;
    private static int port = 8090;
    private static TimeSpan clockOffset; // camera clock = this computer's clock + clockOffset
    private static HttpListener listener;

    private static void Main(string[] args)
    {
      for (var i = 0; i + 1 < args.Length; i += 2)
      {
        if (args[i] == "--port") port = int.Parse(args[i + 1]);
        else if (args[i] == "--login") login = args[i + 1];
        else if (args[i] == "--password") password = args[i + 1];
      }

      while (true)
      {
        listener = new HttpListener();
        listener.Prefixes.Add(string.Format("http://127.0.0.1:{0}/", port));
        listener.Start();
        Console.WriteLine("Camera stand-in listening on 127.0.0.1:{0}", port);
        try
        {
          while (true)
          {
            var context = listener.GetContext();
            new Thread(() => Handle(context)) { IsBackground = true }.Start();
          }
        }
        catch (Exception) // the listener was stopped by a restart
        {
        }
        Console.WriteLine("Camera stand-in restarting");
        Thread.Sleep(RestartMs);
      }
    }

    private static DateTime Clock
    {
      get { return DateTime.Now + clockOffset; }
      set { clockOffset = value - DateTime.Now; }
    }

    private static void Handle(HttpListenerContext context)
    {
      var request = context.Request;
      var response = context.Response;
      var path = request.Url.AbsolutePath;
      var query = request.QueryString;
      Console.WriteLine("{0} {1}", request.HttpMethod, request.Url.PathAndQuery);
      try
      {
        var expected = "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(login + ":" + password));
        if (login.Length > 0 && request.Headers["Authorization"] != expected)
        {
          response.AddHeader("WWW-Authenticate", "Basic realm=\"camera\"");
          Reply(response, 401, "Unauthorized\r\n");
        }
        else if (request.HttpMethod == "POST")
        {
          Reply(response, 200, "OK\r\n");
        }
        else if (path == "/config/datetime.cgi")
        {
          if (query["method"] == "2")
          {
            Clock = DateTime.ParseExact(query["date"] + " " + query["time"], "yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
          }
          var now = Clock;
          Reply(response, 200, string.Format("timezone=46\r\ndate={0:yyyy-MM-dd}\r\ntime={0:HH:mm:ss}\r\ndstenable=no\r\n", now));
        }
        else if (path == "/axis-cgi/date.cgi" && query["action"] == "set")
        {
          var now = Clock;
          Clock = new DateTime(Field(query["year"], now.Year), Field(query["month"], now.Month), Field(query["day"], now.Day),
                               Field(query["hour"], now.Hour), Field(query["minute"], now.Minute), Field(query["second"], now.Second));
          Reply(response, 200, "OK\r\n");
        }
        else if (path == "/axis-cgi/date.cgi")
        {
          Reply(response, 200, Clock.ToString("MMM dd, yyyy HH:mm:ss", CultureInfo.InvariantCulture) + "\r\n");
        }
        else if (path == "/config/system_reboot.cgi" || path == "/axis-cgi/restart.cgi")
        {
          Reply(response, 200, "Restarting\r\n");
          listener.Stop();
        }
        else if (Array.IndexOf(StreamPaths, path) >= 0)
        {
          Stream(response, query["resolution"]);
        }
        else
        {
          Reply(response, 404, "Not found\r\n");
        }
      }
      catch (Exception ex) // a client that went away, or a request the camera can't read
      {
        Console.WriteLine("{0}: {1}", path, ex.Message);
        try
        {
          Reply(response, 400, ex.Message);
        }
        catch (Exception)
        {
          response.Abort();
        }
      }
    }

    private static int Field(string value, int current)
    {
      return value == null ? current : int.Parse(value, CultureInfo.InvariantCulture);
    }

    private static void Reply(HttpListenerResponse response, int status, string text)
    {
      var data = Encoding.ASCII.GetBytes(text);
      response.StatusCode = status;
      response.ContentType = "text/plain";
      response.ContentLength64 = data.Length;
      response.OutputStream.Write(data, 0, data.Length);
      response.Close();
    }

    /// <summary>
    /// multipart/x-mixed-replace of JPEG frames, about 10 a second, until the client goes away.
    /// </summary>
    private static void Stream(HttpListenerResponse response, string resolution)
    {
      var width = 320;
      var height = 240;
      if (resolution != null)
      {
        var size = resolution.Split('x');
        width = int.Parse(size[0]);
        height = int.Parse(size[1]);
      }
      response.StatusCode = 200;
      response.ContentType = "multipart/x-mixed-replace; boundary=" + Boundary;
      var output = response.OutputStream;
      for (var n = 0; ; n++)
      {
        var jpeg = DrawFrame(n, width, height);
        var header = Encoding.ASCII.GetBytes(string.Format("--{0}\r\nContent-Type: image/jpeg\r\nContent-Length: {1}\r\n\r\n", Boundary, jpeg.Length));
        output.Write(header, 0, header.Length);
        output.Write(jpeg, 0, jpeg.Length);
        output.Write(new byte[] { 13, 10 }, 0, 2);
        output.Flush();
        Thread.Sleep(100);
      }
    }

    private static byte[] DrawFrame(int n, int width, int height)
    {
      using (var bitmap = new Bitmap(width, height))
      using (var g = Graphics.FromImage(bitmap))
      using (var font = new Font(FontFamily.GenericSansSerif, Math.Max(8, height / 16)))
      using (var ms = new MemoryStream())
      {
        using (var background = new LinearGradientBrush(new Rectangle(0, 0, width, height),
                                                        Color.FromArgb(n * 5 % 256, 40, 120), Color.FromArgb(20, 80, 255 - n * 5 % 256), 45f))
        {
          g.FillRectangle(background, 0, 0, width, height);
        }
        var x = n * 8 % Math.Max(1, width - height / 4);
        g.FillEllipse(Brushes.Yellow, x, height / 2, height / 4, height / 4);
        g.DrawString(string.Format("{0:yyyy-MM-dd HH:mm:ss}  #{1}", Clock, n), font, Brushes.White, 4, 4);
        bitmap.Save(ms, ImageFormat.Jpeg);
        return ms.ToArray();
      }
    }
  }
}
