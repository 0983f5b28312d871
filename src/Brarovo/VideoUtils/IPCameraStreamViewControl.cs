/*
 * The source field is the one live stream: null means not started, paused or failed, and Start,
 * Popup and GetFps all read it. Frame and error callbacks run on the source's thread and are moved
 * to the UI thread with BeginInvoke. There they are dropped when their sender is no longer source,
 * so a stopped or failed stream cannot overwrite the view. CreateView must run before any other
 * member, since it builds tmp, picture, status and the menu. Menu choices write into config, which
 * Start and the save item read later.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Linq;
using System.Windows.Forms;
using log4net;
using Brarovo.VideoUtils.Protocol;

namespace Brarovo.VideoUtils
{
    /// <summary>
    /// Live view of an MJPEG camera: the frames of an MJPEGSource in a picture box of the chosen
    /// video size, centred in the control, with a context menu to start, pause, choose the video
    /// size and the compression (kept in the settings; the JPEG quality of saved frames) and save
    /// the current frame. While connecting, and after a failed connection, a label tells so.
    /// </summary>
    public class IPCameraStreamViewControl : ICameraViewControl
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(IPCameraStreamViewControl));

        /// <summary>
        /// Compression choices; a saved frame's JPEG quality is 100 minus the value, so 10 gives 90
        /// and 90 gives 10.
        /// </summary>
        private static readonly int[] Compressions = { 10, 30, 50, 70, 90 };

        private readonly FPSCounter fpsCounter = new FPSCounter();
        private IPCameraSettings config;
        /// <summary>
        /// Null while not started, after Stop, and after a camera error.
        /// </summary>
        private MJPEGSource source;
        private Control tmp;
        private PictureBox picture;
        private Label status;
        private MenuItem itemStart;
        private MenuItem itemPause;
        private MenuItem itemCompression;
        private MenuItem itemVideoSize;

        public bool CreateView(Control parent, IPCameraSettings newConfig)
        {
            // Replaced on every call; the menu delegates read this field, so they act on the
            // latest config.
            config = newConfig;
            // Child controls and the menu are built only on the first call; later calls reuse
            // them.
            if (tmp == null)
            {
                picture = new PictureBox { SizeMode = PictureBoxSizeMode.Zoom };
                status = new Label { Dock = DockStyle.Fill, TextAlign = ContentAlignment.MiddleCenter, ForeColor = Color.White, Visible = false };
                tmp = new Control { Location = parent.Location, Size = parent.Size, Name = "tmp", Dock = DockStyle.Fill, BackColor = Color.Black };
                tmp.Controls.Add(status);
                tmp.Controls.Add(picture);
                tmp.Resize += delegate { CenterPicture(); };
                InitContextMenu();
            }
            SetVideoSize(VideoStreamSize.FindVideoSize(config.Width, config.Height));
            // Stops repeated calls with the same parent from adding tmp twice; adding it to a new
            // parent moves it there.
            if (!parent.Controls.Contains(tmp))
            {
                parent.Controls.Add(tmp);
            }
            return true;
        }

        private void InitContextMenu()
        {
            tmp.ContextMenu = new ContextMenu();
            itemStart = tmp.ContextMenu.MenuItems.Add(global::VideoUtils.Properties.Resources.IPCameraStreamViewControlStart, delegate { Start(); });
            itemPause = tmp.ContextMenu.MenuItems.Add(global::VideoUtils.Properties.Resources.IPCameraStreamViewControlPause, delegate { Stop(); });

            itemCompression = tmp.ContextMenu.MenuItems.Add(global::VideoUtils.Properties.Resources.IPCameraStreamViewControlCompression,
                Compressions.Select(c => new MenuItem(c.ToString(), delegate { config.Compression = c; })).ToArray());

            itemVideoSize = tmp.ContextMenu.MenuItems.Add(global::VideoUtils.Properties.Resources.IPCameraStreamViewControlVideoSize,
                VideoStreamSize.VALUES.Select(s => new MenuItem(s.FriendlyName, delegate
                {
                    // Stores the choice in config and only resizes the picture box; the running
                    // source is not restarted.
                    config.Width = s.Width;
                    config.Height = s.Height;
                    SetVideoSize(s);
                })).ToArray());

            tmp.ContextMenu.MenuItems.Add(global::VideoUtils.Properties.Resources.IPCameraStreamViewControlSelectFileToSave, delegate
            {
                // Nothing to save before the first frame arrives.
                if (picture.Image == null)
                {
                    return;
                }
                var dial = new SaveFileDialog { Title = global::VideoUtils.Properties.Resources.IPCameraStreamViewControlSelectFileToSave, Filter = "JPEG|*.jpg" };
                if (dial.ShowDialog(tmp) == DialogResult.OK)
                {
                    var quality = new EncoderParameters(1);
                    quality.Param[0] = new EncoderParameter(Encoder.Quality, (long)(100 - config.Compression));
                    // Finds the JPEG encoder by format GUID, so the quality parameter applies.
                    picture.Image.Save(dial.FileName, ImageCodecInfo.GetImageEncoders().First(c => c.FormatID == ImageFormat.Jpeg.Guid), quality);
                }
            });
            tmp.ContextMenu.Popup += ContextMenu_Popup;
        }

        private void ContextMenu_Popup(object sender, EventArgs e)
        {
            // Start is checked while a source exists; after Stop or a camera error, Pause is
            // checked.
            itemStart.Checked = source != null;
            itemPause.Checked = source == null;
            foreach (MenuItem item in itemCompression.MenuItems)
            {
                // Matched by text; a Compression value outside the five choices leaves no item
                // checked.
                item.Checked = item.Text == config.Compression.ToString();
            }
            var size = VideoStreamSize.FindVideoSize(config.Width, config.Height);
            foreach (MenuItem item in itemVideoSize.MenuItems)
            {
                item.Checked = item.Text == size.FriendlyName;
            }
        }

        private void SetVideoSize(VideoStreamSize size)
        {
            picture.Size = new Size(size.Width, size.Height);
            CenterPicture();
        }

        private void CenterPicture()
        {
            // A 640×480 picture in an 800×600 control sits at (80, 60); a picture larger than the
            // control gets negative coordinates and is clipped evenly.
            picture.Location = new Point((tmp.Width - picture.Width) / 2, (tmp.Height - picture.Height) / 2);
        }

        public void Start()
        {
            // No-op while a stream runs; changing the address or credentials needs Stop, then
            // Start.
            if (source != null)
            {
                return;
            }
            ShowStatus(global::VideoUtils.Properties.Resources.StreamCameraWindowConnection);
            fpsCounter.Reset();
            // Address and credentials are read from config only here, at start time.
            source = new MJPEGSource(IPCameraUtils.GetCameraUrl(config), config.Login, config.Password);
            source.NewFrame += source_NewFrame;
            source.CameraError += source_CameraError;
            source.Start();
        }

        /// <summary>
        /// Pauses: the last frame stays shown, and frames still on their way are dropped.
        /// </summary>
        public void Stop()
        {
            var old = source;
            // Cleared before stopping, so callbacks already queued see sender != source and drop
            // their frames.
            source = null;
            if (old != null)
            {
                old.Stop();
            }
        }

        /// <summary>
        /// Runs on the source's thread: the frame is copied, since the source disposes its bitmap,
        /// and handed to the UI thread.
        /// </summary>
        private void source_NewFrame(object sender, CameraEventArgs e)
        {
            var frame = new Bitmap(e.Bitmap);
            // Before the control has a window handle, BeginInvoke cannot be used, so the copy is
            // discarded.
            if (!tmp.IsHandleCreated)
            {
                frame.Dispose();
                return;
            }
            tmp.BeginInvoke(new MethodInvoker(() =>
            {
                // Drops frames from a source that was stopped or replaced after this frame was
                // queued.
                if (sender != source)
                {
                    frame.Dispose();
                    return;
                }
                // The old image is disposed only after the swap, so the picture box never shows a
                // disposed bitmap.
                var old = picture.Image;
                picture.Image = frame;
                if (old != null)
                {
                    old.Dispose();
                }
                // The first frame hides the "connecting" label.
                status.Visible = false;
            }));
        }

        private void source_CameraError(object sender, CameraErrorEventArgs e)
        {
            Log.Error(e.ErrorMessage);
            // Without a window handle the error is only logged and source stays set.
            if (tmp.IsHandleCreated)
            {
                tmp.BeginInvoke(new MethodInvoker(() =>
                {
                    if (sender == source)
                    {
                        // Clearing source lets Start connect again and makes the menu show Pause
                        // as checked.
                        source = null;
                        ShowStatus(e.ErrorMessage);
                    }
                }));
            }
        }

        private void ShowStatus(string text)
        {
            status.Text = text;
            status.Visible = true;
            status.BringToFront();
        }

        public void SetSize(Size newSize)
        {
            tmp.Size = newSize;
        }

        public Control GetControl()
        {
            return tmp;
        }

        public bool Visible
        {
            set { tmp.Visible = value; }
        }

        public bool IsSupportSound()
        {
            return false;
        }

        public void SetSound(bool on)
        {
        }

        public double? GetFps()
        {
            // Null while no stream runs; otherwise the counter derives the rate from the source's
            // frame count since the last Start.
            return source == null ? (double?)null : fpsCounter.GetFps(source.FramesReceived);
        }
    }
}
