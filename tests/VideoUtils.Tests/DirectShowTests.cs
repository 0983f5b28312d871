using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using Brarovo.VideoUtils;
using Brarovo.VideoUtils.DirectShow;
using Brarovo.VideoUtils.Player;
using Xunit;

namespace VideoUtils.Tests
{
    /// <summary>
    /// File playback through DirectShow (the stand-in plays through libvlc, frames from ffmpeg).
    /// </summary>
    public class DirectShowTests : IDisposable
    {
        private readonly string dir = Path.Combine(Path.GetTempPath(), "ds-" + Guid.NewGuid().ToString("N"));
        private readonly Form form = new Form { ClientSize = new Size(400, 300) };
        private readonly VideoPlayerControl control = new VideoPlayerControl { Dock = DockStyle.Fill };

        public DirectShowTests()
        {
            Directory.CreateDirectory(dir);
            form.Controls.Add(control);
            form.Show();
        }

        public void Dispose()
        {
            form.Dispose();
            Directory.Delete(dir, true);
        }

        private string Ffmpeg(string name, string arguments)
        {
            var file = Path.Combine(dir, name);
            TestUi.RunTool("ffmpeg", "-v error " + arguments + " " + file);
            return file;
        }

        private string Avi(string name, double seconds)
        {
            return Ffmpeg(name, "-f lavfi -i testsrc=duration=" + seconds + ":size=320x240:rate=25 -c:v mjpeg");
        }

        [Fact]
        public void VideoPlayerDSPlaysAFileInAVideoPlayerControl()
        {
            var first = Avi("first.avi", 2);
            var second = Avi("second.avi", 3);
            var player = new VideoPlayerDS();
            player.SetWindowsControl(control);
            var ends = 0;
            var errors = 0;
            player.EndClip += (s, e) => ends++;
            player.PlayerEvent += (s, e) => errors++;

            Assert.True(player.OpenFile(first));
            Assert.InRange(player.GetDurationSec(), 1.9, 2.1);
            player.Play();
            Assert.True(TestUi.WaitFor(() => player.GetCurrentPositionSec() > 0.3, 5000));
            player.Pause();
            var paused = player.GetCurrentPositionSec();
            TestUi.WaitFor(() => false, 300);
            Assert.Equal(paused, player.GetCurrentPositionSec());
            player.Stop(null);
            Assert.Equal(0, player.GetCurrentPositionSec());

            Assert.True(player.SetCurrentPositionSec(0, 1.2, null));
            Assert.Equal(1.2, player.GetCurrentPositionSec(), 2);
            var snapshot = player.CreateSnapshort(1.2);
            var expected = new Bitmap(Ffmpeg("frame.bmp", "-ss 1.2 -i " + first + " -frames:v 1"));
            Assert.Equal(new Size(320, 240), snapshot.Size);
            for (var x = 10; x < 320; x += 60)
            {
                for (var y = 10; y < 240; y += 45)
                {
                    Assert.InRange(Math.Abs(snapshot.GetPixel(x, y).GetBrightness() - expected.GetPixel(x, y).GetBrightness()), 0, 0.02);
                }
            }

            player.SetRate(2);
            player.Play();
            Assert.True(TestUi.WaitFor(() => ends > 0, 5000));
            TestUi.WaitFor(() => false, 500);
            Assert.Equal(1, ends);
            Assert.Equal(0, errors);

            Assert.True(player.OpenFile(second));
            Assert.InRange(player.GetDurationSec(), 2.9, 3.1);
            Assert.Equal(0, player.GetCurrentPositionSec());
            player.CloseFile();
        }

        /// <summary>
        /// A 4 s clip: red in second 0, green in 1, blue in 2, yellow in 3.
        /// </summary>
        private string Colors()
        {
            return Ffmpeg("colors.avi", "-f lavfi -i color=red:s=320x240:d=1 -f lavfi -i color=green:s=320x240:d=1 " +
                "-f lavfi -i color=blue:s=320x240:d=1 -f lavfi -i color=yellow:s=320x240:d=1 -filter_complex concat=n=4 -c:v mjpeg");
        }

        private bool Shows(Color color)
        {
            var shown = TestUi.ScreenColor(control.RectangleToScreen(new Rectangle(150, 100, 100, 100)));
            return Math.Abs(shown.R - color.R) + Math.Abs(shown.G - color.G) + Math.Abs(shown.B - color.B) < 60;
        }

        [Fact]
        public void StopShowsTheFirstFrame()
        {
            var player = new VideoPlayerDS();
            player.SetWindowsControl(control);
            Assert.True(player.OpenFile(Colors()));
            player.Play();
            Assert.True(TestUi.WaitFor(() => player.GetCurrentPositionSec() > 0.3, 5000));
            player.Pause();
            Assert.True(player.SetCurrentPositionSec(0, 3.5, null));
            Assert.True(TestUi.WaitFor(() => Shows(Color.Yellow), 3000));

            player.Stop(null);
            Assert.Equal(0, player.GetCurrentPositionSec());
            Assert.True(TestUi.WaitFor(() => Shows(Color.Red), 3000));
            player.CloseFile();
        }

        /// <summary>
        /// A rate chosen while stopped plays the whole clip from the start; a refused rate names the file.
        /// </summary>
        [Fact]
        public void RateChosenWhileStoppedPlaysFromTheStart()
        {
            var file = Colors();
            var player = new VideoPlayerDS();
            player.SetWindowsControl(control);
            var ends = 0;
            VideoPlayerEventArgs error = null;
            player.EndClip += (s, e) => ends++;
            player.PlayerEvent += (s, e) => error = e;
            Assert.True(player.OpenFile(file));
            player.Play();
            Assert.True(TestUi.WaitFor(() => player.GetCurrentPositionSec() > 0.3, 5000));
            player.Stop(null);

            player.SetRate(-1);
            Assert.Equal(string.Format(TestUi.Text("VideoPlayerDSFailedToSetPlaySpeed"), file, -100), error.Message);
            player.SetRate(2);
            TestUi.WaitFor(() => false, 1000);
            var played = System.Diagnostics.Stopwatch.StartNew();
            player.Play();
            Assert.True(TestUi.WaitFor(() => ends > 0, 5000));
            Assert.InRange(played.ElapsedMilliseconds, 1850, 3000);
            player.CloseFile();
        }

        [Fact]
        public void OpenFileWithoutAWindowRaisesFatalError()
        {
            var player = new VideoPlayerDS();
            VideoPlayerEventArgs raised = null;
            player.PlayerEvent += (s, e) => raised = e;

            Assert.False(player.OpenFile(Path.Combine(dir, "none.avi")));
            Assert.False(player.IsOpened());
            Assert.Equal(VideoPlayerEventArgs.EvType.FatalError, raised.EventType);
            Assert.Equal(TestUi.Text("VideoPlayerDSNoWindow"), raised.Message);
        }

        [Fact]
        public void LeavingFullScreenReopensAndPlaysTheFile()
        {
            var player = new VideoPlayerDS();
            player.SetWindowsControl(control);
            Assert.True(player.OpenFile(Avi("clip.avi", 2)));
            player.Play();
            Assert.True(TestUi.WaitFor(() => player.GetCurrentPositionSec() > 0.5, 5000));

            player.FullScreen = true;
            Assert.True(player.FullScreen);
            player.FullScreen = false;
            Assert.False(player.FullScreen);
            Assert.InRange(player.GetCurrentPositionSec(), 0, 0.3);
            Assert.True(TestUi.WaitFor(() => player.GetCurrentPositionSec() > 0.3, 5000));
            player.CloseFile();
            Assert.False(player.IsOpened());
        }

        /// <summary>
        /// An Axis ASF recording without the Axis decoders is rendered as DirectShow finds it;
        /// a sound file has no video window and no snapshots.
        /// </summary>
        [Fact]
        public void FilesWithoutTheirDecodersOrWithoutVideoStillPlay()
        {
            var asf = Ffmpeg("camera.asf", "-f lavfi -i testsrc=duration=2:size=320x240:rate=25 -f lavfi -i sine=duration=2 -c:v wmv2 -c:a wmav2");
            var wav = Ffmpeg("sound.wav", "-f lavfi -i sine=duration=1");
            var player = new VideoPlayerDS();
            player.SetWindowsControl(control);
            var ends = 0;
            player.EndClip += (s, e) => ends++;

            Assert.True(player.OpenFile(asf));
            Assert.InRange(player.GetDurationSec(), 1.9, 2.2);
            Assert.Equal(new Size(320, 240), player.CreateSnapshort(1).Size);

            Assert.True(player.OpenFile(wav));
            Assert.InRange(player.GetDurationSec(), 0.9, 1.1);
            Assert.Null(player.CreateSnapshort(0.5));
            player.Play();
            Assert.True(TestUi.WaitFor(() => ends == 1, 5000));
            player.CloseFile();
        }

        [Fact]
        public void AxisFilterHelperFindsNoDecoderForAnAvi()
        {
            var graph = (IGraphBuilder)new FilterGraph();
            Assert.False(new AxisFilterHelper().BuildGraph(graph, Avi("clip.avi", 1)));
        }

        /// <summary>
        /// A file whose graph cannot take another source: Stop or a seek with a new name leaves that file to OpenFile.
        /// </summary>
        [Fact]
        public void NameThatCannotBeSwappedInIsLeftToOpenFile()
        {
            var player = new VideoPlayerDS();
            player.SetWindowsControl(control);
            var first = Ffmpeg("first.mp4", "-f lavfi -i testsrc=duration=2:size=320x240:rate=25 -c:v mpeg4");
            var second = Avi("second.avi", 3);
            Assert.True(player.OpenFile(first));
            player.Play();
            Assert.True(TestUi.WaitFor(() => player.GetCurrentPositionSec() > 0.3, 5000));
            player.Stop(second);
            Assert.True(player.OpenFile(second));
            Assert.InRange(player.GetDurationSec(), 2.9, 3.1);

            player.CloseFile();
            Assert.True(player.OpenFile(first));
            Assert.True(player.SetCurrentPositionSec(0, 1, second));
            Assert.True(player.OpenFile(second));
            Assert.InRange(player.GetDurationSec(), 2.9, 3.1);
            player.CloseFile();
        }
    }
}
