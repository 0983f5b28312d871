/*
 * Builds a 640×480 window filled with a VideoPlayerControl and binds a VideoPlayerDS to it. The
 * file is opened only from the Shown handler, once the form is on screen. Application.Run blocks
 * until the form closes, either at end of clip or after a failed open. Main returns 0 in both
 * cases; only a wrong argument count gives 2.
 */
using System;
using System.Windows.Forms;
using Brarovo.VideoUtils;

namespace PlayFile
{
    /// <summary>
    /// Opens the file named on the command line in a VideoPlayerControl through VideoPlayerDS,
    /// prints its duration and plays it to the end.
    /// </summary>
    internal static class Program
    {
        [STAThread]
        private static int Main(string[] args)
        {
            // Zero arguments and two or more arguments both print the usage line and exit with 2.
            if (args.Length != 1)
            {
                Console.Error.WriteLine("usage: PlayFile <video file>");
                return 2;
            }

            var form = new Form { Text = args[0], Width = 640, Height = 480 };
            var view = new VideoPlayerControl { Dock = DockStyle.Fill };
            form.Controls.Add(view);

            var player = new VideoPlayerDS();
            player.PlayerEvent += (sender, e) => Console.Error.WriteLine(e.Message);
            player.EndClip += (sender, e) =>
            {
                Console.WriteLine("End of clip");
                form.Close();
            };

            form.Shown += (sender, e) =>
            {
                player.SetWindowsControl(view);
                // On failure the form closes at once, Main still reaches CloseFile and returns 0.
                if (!player.OpenFile(args[0]))
                {
                    form.Close();
                    return;
                }
                Console.WriteLine("Duration: {0:0.00} s", player.GetDurationSec());
                player.Play();
            };

            Application.Run(form);
            // Runs after the message loop ends, whether or not OpenFile succeeded.
            player.CloseFile();
            return 0;
        }
    }
}
