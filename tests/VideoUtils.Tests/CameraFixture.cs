using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;

namespace VideoUtils.Tests
{
    /// <summary>
    /// Runs the camera stand-in (stubs/Camera, copied beside the tests; CodeBase, not the shadow copy's Location) with mono on a free port of 127.0.0.1
    /// with a login, until disposed. Its output lines (one per request, and "listening" after each start) are kept.
    /// </summary>
    public class CameraFixture : IDisposable
    {
        private readonly Process process;
        private readonly List<string> lines = new List<string>();

        public int Port { get; private set; }
        public string Login { get { return "admin"; } }
        public string Password { get { return "secret"; } }
        public string CameraIP { get { return "127.0.0.1:" + Port; } }

        public CameraFixture()
        {
            var free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            Port = ((IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();

            var exe = Path.Combine(Path.GetDirectoryName(new Uri(typeof(CameraFixture).Assembly.CodeBase).LocalPath), "CameraStandIn.exe");
            var info = new ProcessStartInfo("mono", string.Format("\"{0}\" --port {1} --login {2} --password {3}", exe, Port, Login, Password))
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true
            };
            process = new Process { StartInfo = info };
            process.OutputDataReceived += (s, e) =>
            {
                if (e.Data == null) return;
                lock (lines) lines.Add(e.Data);
            };
            process.ErrorDataReceived += (s, e) =>
            {
                if (e.Data == null) return;
                lock (lines) lines.Add(e.Data);
            };
            process.Start();
            process.BeginOutputReadLine();
            process.BeginErrorReadLine();
            if (!TestUi.WaitFor(() => CountLines("listening") > 0, 20000))
            {
                Dispose();
                lock (lines) throw new InvalidOperationException(exe + " did not start listening on port " + Port + ": " + string.Join("\n", lines));
            }
        }

        /// <summary>
        /// How many output lines so far contain the text.
        /// </summary>
        public int CountLines(string text)
        {
            lock (lines) return lines.Count(l => l.Contains(text));
        }

        public void Dispose()
        {
            if (!process.HasExited)
            {
                process.Kill();
                process.WaitForExit(5000);
            }
            process.Dispose();
        }
    }
}
