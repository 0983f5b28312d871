using System;
using System.Diagnostics;
using System.Resources;
using System.Windows.Forms;
using Xunit;

// The players and views are Windows Forms controls: tests run one at a time on a thread that pumps messages.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace VideoUtils.Tests
{
    /// <summary>
    /// Pumps window messages while a test waits, and runs the command-line tools that make test media.
    /// </summary>
    internal static class TestUi
    {
        private static readonly ResourceManager Resources =
            new ResourceManager("VideoUtils.Properties.Resources", typeof(Brarovo.VideoUtils.IPCameraFactory).Assembly);

        /// <summary>
        /// The library's text for a resource key (its Resources class is internal).
        /// </summary>
        public static string Text(string key)
        {
            return Resources.GetString(key);
        }

        public static bool WaitFor(Func<bool> condition, int timeoutMs)
        {
            var watch = Stopwatch.StartNew();
            while (!condition())
            {
                if (watch.ElapsedMilliseconds > timeoutMs)
                {
                    return false;
                }
                Application.DoEvents();
                System.Threading.Thread.Sleep(10);
            }
            return true;
        }

        public static string RunTool(string fileName, string arguments)
        {
            var info = new ProcessStartInfo(fileName, arguments)
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true
            };
            using (var process = Process.Start(info))
            {
                var error = process.StandardError.ReadToEndAsync();
                var output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                if (process.ExitCode != 0)
                {
                    throw new InvalidOperationException(fileName + " " + arguments + ": " + error.Result);
                }
                return output;
            }
        }
    }
}
