/*
 * Checks that the VLC and Axis players, and the Axis camera driver, play and record into a Windows
 * Forms form. Results are judged by sampling screen colours through TestUi.ScreenColor and by the
 * requests the shared CameraFixture counts. xUnit makes a new instance for each test, so each test
 * gets its own temp folder, a 3 s four-colour clip and a shown form, and Dispose removes them.
 * Dispose also removes the Axis registry key that some tests create. Waits go through
 * TestUi.WaitFor so window messages keep being pumped; WaitFor(() => false, n) serves as a pumping
 * sleep of n ms.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using Brarovo.VideoUtils;
using Brarovo.VideoUtils.Protocol;
using Microsoft.Win32;
using Xunit;

namespace VideoUtils.Tests
{
    /// <summary>
    /// VLC and Axis Media Control playback, and the Axis camera driver against the camera stand-in.
    /// </summary>
    public class VlcAxisTests : IClassFixture<CameraFixture>, IDisposable
    {
        /// <summary>
        /// Registration of the Axis Media Control, which AxisCamera looks for (Mono keeps it under /etc/mono/registry).
        /// </summary>
        private const string AxisClsid = "CLSID\\{745395C8-D0E1-4227-8586-624CA9A10A8D}";

        /// <summary>
        /// The colours of the clip frame's quarters: top left, top right, bottom left, bottom right.
        /// </summary>
        private static readonly System.Drawing.Color[] Quarters =
        {
            System.Drawing.Color.Red, System.Drawing.Color.Lime, System.Drawing.Color.Blue, System.Drawing.Color.White
        };

        /// <summary>
        /// Shared across every test of the class; provides the camera address and credentials, and
        /// counts the requests made to each path.
        /// </summary>
        private readonly CameraFixture camera;
        /// <summary>
        /// A Guid in the name keeps the folders of separate test instances apart.
        /// </summary>
        private readonly string dir = Path.Combine(Path.GetTempPath(), "vlcaxis-" + Guid.NewGuid().ToString("N"));
        private readonly string clip;
        /// <summary>
        /// The size fixes the screen footprint, which OutsideBrightness asserts stays clear of its
        /// probe area.
        /// </summary>
        private readonly Form form = new Form { Width = 480, Height = 360 };

        public VlcAxisTests(CameraFixture camera)
        {
            this.camera = camera;
            Directory.CreateDirectory(dir);
            clip = Clip("clip.avi", 3);
            // The form must be on screen before any test runs, because every check reads pixels
            // from the display.
            form.Show();
        }

        public void Dispose()
        {
            form.Dispose();
            // With false as the second argument, a missing key does not throw, so this also works
            // after tests that never registered the control.
            Registry.ClassesRoot.DeleteSubKeyTree(AxisClsid, false);
            // Deleted recursively, taking with it the clips and any recordings under rec.
            Directory.Delete(dir, true);
        }

        /// <summary>
        /// A 320x240 clip of the given length, made by ffmpeg, whose frame has a quarter in each of the Quarters colours.
        /// </summary>
        private string Clip(string name, int seconds)
        {
            var file = Path.Combine(dir, name);
            // The frame is red and has three filled 160x120 boxes drawn on it: lime top right,
            // blue bottom left, white bottom right. The order matches Quarters, and MJPEG keeps
            // each frame intra-coded.
            TestUi.RunTool("ffmpeg", "-loglevel error -f lavfi -i color=c=red:s=320x240:r=25:d=" + seconds
                + ",drawbox=x=160:w=160:h=120:c=lime:t=fill,drawbox=y=120:w=160:h=120:c=blue:t=fill,drawbox=x=160:y=120:w=160:h=120:c=white:t=fill"
                + " -c:v mjpeg \"" + file + "\"");
            return file;
        }

        /// <summary>
        /// The screen area of the player's video control: the innermost control in the form.
        /// </summary>
        private System.Drawing.Rectangle VideoArea()
        {
            // Only the first child is followed at each level, so a nested host such as a panel
            // holding the video surface resolves to the deepest first child.
            Control video = form;
            while (video.Controls.Count > 0)
            {
                video = video.Controls[0];
            }
            return video.RectangleToScreen(video.ClientRectangle);
        }

        /// <summary>
        /// Whether the frame is fitted, at its own aspect, into the area: the middle of each quarter of the fitted
        /// frame shows the quarter's colour.
        /// </summary>
        private bool ShowsFittedFrame(System.Drawing.Rectangle area)
        {
            // Fits a 4:3 frame into the area. For a 400x360 area: width = min(400, 480) = 400,
            // height = 300, giving a 30 px band above and below.
            var width = Math.Min(area.Width, area.Height * 4 / 3);
            var height = width * 3 / 4;
            for (var i = 0; i < Quarters.Length; i++)
            {
                // Centre of quarter i: with width 400 the quarter is 200 wide, and the 100 px
                // sample starts 50 px in, so it covers the middle half of the quarter. i % 2 picks
                // the column and i / 2 the row.
                var x = area.X + (area.Width - width) / 2 + (i % 2) * width / 2 + width / 8;
                var y = area.Y + (area.Height - height) / 2 + (i / 2) * height / 2 + height / 8;
                var c = TestUi.ScreenColor(new System.Drawing.Rectangle(x, y, width / 4, height / 4));
                // The summed channel difference may be up to 120, which tolerates compression and
                // scaling blur but not a neighbouring quarter's colour.
                if (Math.Abs(c.R - Quarters[i].R) + Math.Abs(c.G - Quarters[i].G) + Math.Abs(c.B - Quarters[i].B) > 120)
                {
                    return false;
                }
            }
            return true;
        }

        private IPCameraSettings Settings(VideoDriverType model, int streamType)
        {
            // A fresh Guid per call, so the Id that recordings report can be checked against this
            // config.
            return new IPCameraSettings
            {
                Id = Guid.NewGuid().ToString(),
                DriverName = VideoDriverType.GetFirstDriverName(model.ModelName),
                ModelName = model.ModelName,
                StreamType = streamType,
                CameraIP = camera.CameraIP,
                Login = camera.Login,
                Password = camera.Password
            };
        }

        /// <summary>
        /// Mean blue-difference chroma of the screen where the form is: about 120 for the grey form, well above 128
        /// while the camera stand-in's blue frames are drawn there.
        /// </summary>
        private double FormBlueness()
        {
            var c = TestUi.ScreenColor(form.RectangleToScreen(form.ClientRectangle));
            // The Cb chroma term: pure blue (0,0,255) gives 255.5, so a value above the tests' 140
            // threshold means blue dominates the form's mean colour.
            return 128 - 0.1687 * c.R - 0.3313 * c.G + 0.5 * c.B;
        }

        /// <summary>
        /// Mean brightness of a screen area right of the form: the black screen unless a picture covers it.
        /// </summary>
        private float OutsideBrightness()
        {
            var screen = Screen.PrimaryScreen.Bounds;
            // A 100x100 square 150 px from the right edge, centred vertically.
            var area = new System.Drawing.Rectangle(screen.Right - 150, screen.Height / 2 - 50, 100, 100);
            // If the form overlapped the probe, the windowed video would be mistaken for
            // full-screen output.
            Assert.False(form.Bounds.IntersectsWith(area));
            // GetBrightness is HSL lightness, so a black screen reads exactly 0.
            return TestUi.ScreenColor(area).GetBrightness();
        }

        /// <summary>
        /// Plays an 8 s clip, then shows it over the whole screen and back in the form, playing on, fitted as before, and
        /// so is the next clip.
        /// </summary>
        private void PlaysFullScreenAndBack(IVideoPlayer player)
        {
            // The 8 s length keeps the clip playing through both full-screen switches.
            var longClip = Clip("long.avi", 8);
            player.SetWindowsControl(form);
            Assert.True(player.OpenFile(longClip));
            player.Play();
            Assert.True(TestUi.WaitFor(() => player.GetCurrentPositionSec() >= 1, 5000));
            Assert.Equal(0, OutsideBrightness());
            // Captured before going full screen, so the later checks prove the video returns to
            // the same place.
            var area = VideoArea();
            Assert.True(TestUi.WaitFor(() => ShowsFittedFrame(area), 3000));

            var played = player.GetCurrentPositionSec();
            player.FullScreen = true;
            Assert.True(player.FullScreen);
            Assert.True(TestUi.WaitFor(() => OutsideBrightness() > 0.2, 3000));
            // The position must not have gone back or passed the clip's end; switching mode must
            // not restart playback.
            Assert.InRange(player.GetCurrentPositionSec(), played, 8);

            played = player.GetCurrentPositionSec();
            player.FullScreen = false;
            Assert.False(player.FullScreen);
            Assert.True(TestUi.WaitFor(() => OutsideBrightness() == 0, 3000));
            Assert.True(TestUi.WaitFor(() => ShowsFittedFrame(area), 3000));
            Assert.InRange(player.GetCurrentPositionSec(), played, 8);

            // A second, shorter clip checks that fitting still holds for media opened after the
            // full-screen round trip.
            player.Stop(null);
            Assert.True(player.OpenFile(clip));
            player.Play();
            Assert.True(TestUi.WaitFor(() => ShowsFittedFrame(area), 3000));
        }

        [Fact]
        public void VlcPlaysClipAndCameraLiveStream()
        {
            var player = new VideoPlayerVlc();
            var events = new List<VideoPlayerEventArgs.EvType>();
            var ends = 0;
            player.PlayerEvent += (s, e) => events.Add(e.EventType);
            player.EndClip += (s, e) => ends++;
            player.SetWindowsControl(form);
            Assert.True(player.OpenFile(clip));
            player.Play();
            Assert.True(TestUi.WaitFor(() => player.GetCurrentPositionSec() >= 1, 5000));
            // The 3 s length set when ffmpeg made the clip.
            Assert.Equal(3, player.GetDurationSec());

            player.Pause();
            Assert.True(TestUi.WaitFor(() => events.Contains(VideoPlayerEventArgs.EvType.Pause), 3000));
            // Cleared so that only events raised by the resume are looked for.
            events.Clear();
            player.Play();
            Assert.True(TestUi.WaitFor(() => events.Contains(VideoPlayerEventArgs.EvType.ContinuePlaying), 3000));
            Assert.True(player.SetCurrentPositionSec(0, 2, null));
            // Reading 2 here, 400 ms after the seek, shows that the seek took effect and playback
            // went on from there.
            TestUi.WaitFor(() => false, 400);
            Assert.Equal(2, player.GetCurrentPositionSec());
            Assert.True(TestUi.WaitFor(() => ends > 0, 5000));
            // Waits a further 300 ms so that a second EndClip for the same clip would be counted.
            TestUi.WaitFor(() => false, 300);
            Assert.Equal(1, ends);
            player.RemoveWindowsControl(form);

            var live = new VideoPlayerVlc();
            // The D-Link model with the MJpeg stream type makes the view pull /video/mjpg.cgi from
            // the fixture.
            Assert.True(live.CreateView(form, Settings(VideoDriverType.DLink_DCS2130, VideoStreamType.MJpeg)));
            live.Start();
            Assert.True(TestUi.WaitFor(() => FormBlueness() > 140, 5000));
            // The blueness alone could come from elsewhere; the request count shows the picture
            // came over this path.
            Assert.True(camera.CountLines("/video/mjpg.cgi") > 0);
            live.Stop();
        }

        [Fact]
        public void VlcFullScreenCoversTheScreen()
        {
            PlaysFullScreenAndBack(new VideoPlayerVlc());
        }

        [Fact]
        public void VlcHoldsSeekWhileStoppedAndIgnoresEmptyUrl()
        {
            var player = new VideoPlayerVlc();
            var events = new List<VideoPlayerEventArgs.EvType>();
            player.PlayerEvent += (s, e) => events.Add(e.EventType);
            player.SetWindowsControl(form);

            // An empty URL is refused, and the following Play must raise no PlayerEvent at all.
            Assert.False(player.OpenMedia(string.Empty));
            player.Play();
            TestUi.WaitFor(() => false, 300);
            Assert.Empty(events);

            // Held while stopped, applied by Play: 2 s is reached well before 2 s of playing.
            Assert.True(player.OpenFile(clip));
            // Passing the clip path as the third argument gives the seek target while nothing is
            // playing yet.
            Assert.True(player.SetCurrentPositionSec(0, 2, clip));
            player.Play();
            TestUi.WaitFor(() => false, 500);
            Assert.Equal(2, player.GetCurrentPositionSec());
            player.Stop(null);
        }

        [Fact]
        public void AxisCameraShowsAndRecordsStream()
        {
            // Creating the key is enough for AxisCamera to treat the Media Control as installed.
            Registry.ClassesRoot.CreateSubKey(AxisClsid).Close();
            var config = Settings(VideoDriverType.Axis_M1031, VideoStreamType.AxisMJpeg);
            var view = IPCameraFactory.CreateView(config, null, form);
            // The factory picks the driver class from the settings' driver and model names.
            Assert.IsType<AxisCamera>(view);
            Assert.True(view.CreateView(form, config));
            view.Start();
            // Waits until the driver itself reports running before checking the picture.
            Assert.True(TestUi.WaitFor(() => !((AxisCamera)view).IsCameraStopped(), 5000));
            Assert.True(TestUi.WaitFor(() => FormBlueness() > 140, 5000));
            Assert.True(camera.CountLines("/axis-cgi/mjpg/video.cgi") > 0);

            // The recorder has no parent: its control lives on a hidden form.
            var recorder = IPCameraFactory.Create(config.DriverName, config.ModelName);
            // Pairs the camera Guid with the event data, so both the sender's id and the file name
            // can be checked.
            var files = new List<KeyValuePair<Guid, NewFileArg>>();
            recorder.NewFileEvent += (id, e) => files.Add(new KeyValuePair<Guid, NewFileArg>(id, e));
            Assert.True(recorder.Init(config));
            var file = recorder.StartSaveFile(Path.Combine(dir, "rec"), null);
            // Records for about 3 s, which the encoding-time range of 1 to 4 s below allows for.
            TestUi.WaitFor(() => false, 3000);
            recorder.StopSaveFile();
            recorder.Close();
            view.Stop();

            // Exactly one new file must be reported for one start/stop cycle.
            var record = Assert.Single(files);
            Assert.Equal(new Guid(config.Id), record.Key);
            Assert.Equal(file, record.Value.FileName);
            Assert.Equal(Path.Combine(dir, "rec"), Path.GetDirectoryName(file));
            Assert.InRange(recorder.GetEncodingTime(file), 1.0, 4.0);
            // With csv=p=0, ffprobe prints one codec type per line, so "video" alone means a
            // single video stream.
            Assert.Equal("video", TestUi.RunTool("ffprobe", "-v error -show_entries stream=codec_type -of csv=p=0 \"" + file + "\"").Trim());
        }

        [Fact]
        public void AxisCameraNeedsRegisteredControlAndReportsRefusedStream()
        {
            // Removes any key left registered, so the driver must fail before building a view.
            Registry.ClassesRoot.DeleteSubKeyTree(AxisClsid, false);
            var config = Settings(VideoDriverType.Axis_M1031, VideoStreamType.AxisMJpeg);
            var driver = IPCameraFactory.Create(config.DriverName, config.ModelName);
            var ex = Assert.Throws<Exception>(() => driver.CreateView(form, config));
            Assert.Equal(TestUi.Text("AxisCameraUnregisteredComponentAxisMediaControl"), ex.Message);
            // The failed call must leave no control behind in the form.
            Assert.Empty(form.Controls);

            Registry.ClassesRoot.CreateSubKey(AxisClsid).Close();
            // With a bad password the fixture refuses the stream, which the driver must report
            // instead of showing a picture.
            config.Password = "wrong";
            var errors = new List<ErrorArg>();
            driver.ErrorEvent += (id, e) => errors.Add(e);
            Assert.True(driver.CreateView(form, config));
            driver.Start();
            Assert.True(TestUi.WaitFor(() => errors.Count > 0, 5000));
            // The first reported error asks for the driver to be restarted, and the driver has
            // stopped.
            Assert.Equal(ErrorArg.ErrorActionEnum.RestartDriver, errors[0].ErrorAction);
            Assert.True(driver.IsCameraStopped());
        }

        [Fact]
        public void AxisPlayerFullScreenCoversTheScreen()
        {
            PlaysFullScreenAndBack(new VideoPlayerAxis());
        }

        [Fact]
        public void AxisPlayerPlaysFileToEndAndReportsUnplayableFile()
        {
            var player = new VideoPlayerAxis();
            var events = new List<VideoPlayerEventArgs>();
            var ends = 0;
            player.PlayerEvent += (s, e) => events.Add(e);
            player.EndClip += (s, e) => ends++;
            player.SetWindowsControl(form);
            // Attaching to the form alone raises no player event.
            Assert.Empty(events);

            Assert.True(player.OpenFile(clip));
            var played = System.Diagnostics.Stopwatch.StartNew();
            player.Play();
            Assert.True(TestUi.WaitFor(() => player.GetDurationSec() > 0, 3000));
            // Compared to one decimal place, since this player's duration need not be a whole
            // number.
            Assert.Equal(3.0, player.GetDurationSec(), 1);
            Assert.True(TestUi.WaitFor(() => ends > 0, 6000));
            // Between 2.5 and 6 s of wall time for a 3 s clip, so the clip played at about real
            // speed.
            Assert.InRange(played.ElapsedMilliseconds, 2500, 6000);

            var bad = Path.Combine(dir, "bad.avi");
            // Eight arbitrary bytes make a file that no demuxer can open.
            File.WriteAllBytes(bad, new byte[] { 1, 2, 3, 4, 5, 6, 7, 8 });
            player.OpenFile(bad);
            player.Play();
            Assert.True(TestUi.WaitFor(() => events.Count > 0, 5000));
            Assert.True(events[0].FatalError);
            // The failed file must report a fatal error without raising another EndClip.
            Assert.Equal(1, ends);
        }

        [Fact]
        public void AxisPlayerPausesWhereItIsAndResumes()
        {
            var player = new VideoPlayerAxis();
            var ends = 0;
            player.EndClip += (s, e) => ends++;
            player.SetWindowsControl(form);
            Assert.True(player.OpenFile(clip));
            player.Play();
            Assert.True(TestUi.WaitFor(() => player.GetCurrentPositionSec() >= 1, 5000));
            player.Pause();
            // Lets the pause settle before the position is read.
            TestUi.WaitFor(() => false, 300);
            var paused = player.GetCurrentPositionSec();
            Assert.InRange(paused, 1, 2.5);
            TestUi.WaitFor(() => false, 500);
            // After 500 ms more the position is unchanged and no end is reported, so the player is
            // really paused.
            Assert.Equal(paused, player.GetCurrentPositionSec());
            Assert.Equal(0, ends);

            player.Play();
            TestUi.WaitFor(() => false, 300);
            // Resumes from the paused point, neither going back nor running past the clip's end.
            Assert.InRange(player.GetCurrentPositionSec(), paused, 3);
            Assert.True(TestUi.WaitFor(() => ends > 0, 5000));
        }

        [Fact]
        public void VlcViewRemovedFromItsHostIsDisposed()
        {
            var player = new VideoPlayerVlc();
            player.SetWindowsControl(form);
            Assert.True(player.OpenFile(clip));
            player.Play();
            Assert.True(TestUi.WaitFor(() => player.GetCurrentPositionSec() >= 1, 5000));
            var view = player.GetControl();
            player.RemoveWindowsControl(form);
            // Removing the player from its host disposes of its view control as well as detaching
            // it.
            Assert.True(view.IsDisposed);
            Assert.Empty(form.Controls);
        }
    }
}
