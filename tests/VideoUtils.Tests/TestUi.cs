using System;
using System.Diagnostics;
using System.Drawing;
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

        /// <summary>
        /// Mean colour of a screen area, grabbed from the X display.
        /// </summary>
        public static Color ScreenColor(Rectangle area)
        {
            var info = new ProcessStartInfo("ffmpeg", string.Format(
                "-loglevel error -f x11grab -video_size {0}x{1} -i {2}+{3},{4} -frames:v 1 -vf scale=1:1:flags=area -pix_fmt rgb24 -f rawvideo -",
                area.Width, area.Height, Environment.GetEnvironmentVariable("DISPLAY"), area.X, area.Y))
            {
                UseShellExecute = false,
                RedirectStandardOutput = true
            };
            using (var process = Process.Start(info))
            {
                var rgb = new System.IO.BinaryReader(process.StandardOutput.BaseStream).ReadBytes(3);
                process.WaitForExit();
                return Color.FromArgb(rgb[0], rgb[1], rgb[2]);
            }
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
