/*
 * Wraps the VLC plugin in a container control and drives it both as a clip player and as a live
 * camera view. SetWindowsControl or CreateView must run first: each builds the plugin through
 * CreateVlcObject and adds the container to the caller's control, but only SetWindowsControl
 * subscribes to the plugin's end, pause and playing events. Media is loaded by OpenMedia, OpenFile
 * or Start and started by Play. A seek requested while nothing plays is kept in shiftPosSec and
 * applied by the next Play. The plugin works in milliseconds, while the Sec methods work in
 * seconds.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Brarovo.VideoUtils.Install;
using Brarovo.VideoUtils.Protocol;

namespace Brarovo.VideoUtils
{
    /// <summary>
    /// Hosts the VLC ActiveX control for clip playback and live camera views. Every member checks
    /// vlc for null because setup failure leaves it null rather than throwing, and so does
    /// RemoveWindowsControl.
    /// </summary>
    public class VideoPlayerVlc : IVideoPlayer, ICameraViewControl
    {
        private Control ctl;
        private AxAXVLC.AxVLCPlugin2 vlc;
        private bool hasPlayed;
        private IPCameraSettings liveCameraConfig;
        private double shiftPosSec;

        private string currentMedia = string.Empty;

        private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(typeof(VideoPlayerVlc));

        public static bool IsVlcInstalled()
        {
            return InstallHelper.IsExistCLSID("CLSID\\{9BE31822-FDAD-461B-AD51-BE1D1C159921}");
        }

        public event VideoPlayerEventHandler PlayerEvent;

        public event VideoPlayerEndClip EndClip;

        /// <summary>
        /// Builds the plugin between BeginInit and EndInit, restoring its saved OcxState from
        /// resources. The plugin is anchored on all sides so it follows the docked container's
        /// size. The caller must still add ctl to a parent.
        /// </summary>
        internal void CreateVlcObject(Control control)
        {
            vlc = new AxAXVLC.AxVLCPlugin2();
            vlc.BeginInit();
            vlc.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            vlc.Enabled = true;
            vlc.Location = new Point(0, 0);
            vlc.Name = "vlc";
            var resources = new System.Resources.ResourceManager(typeof(global::VideoUtils.src.Player.vlcplugin));
            vlc.OcxState = (System.Windows.Forms.AxHost.State)(resources.GetObject("vlc.OcxState"));
            vlc.Size = control.Size;
            vlc.TabIndex = 0;
            vlc.TabStop = false;
            vlc.EndInit();
            ctl = new Control()
            {
                Location = control.Location,
                Size = control.Size,
                Name = "ctl",
                Dock = DockStyle.Fill
            };
            ctl.Controls.Add(vlc);
            shiftPosSec = 0;
        }

        public void SetWindowsControl(Control control)
        {
            try
            {
                // If any step here throws, vlc is set to null below so later calls become no-ops.
                // FatalError reaches only handlers that were subscribed before this call.
                CreateVlcObject(control);
                control.Controls.Add(ctl);
                vlc.MediaPlayerEndReached +=
                    VlcOnMediaPlayerEndReached;
                vlc.MediaPlayerPaused += VlcOnMediaPlayerPaused;
                vlc.MediaPlayerPlaying += VlcOnMediaPlayerPlaying;
            }
            catch (Exception ex)
            {
                Log.Debug("Setup AxVLCPlugin2", ex);
                vlc = null;
                if (PlayerEvent != null)
                {
                    PlayerEvent(this, new VideoPlayerEventArgs(VideoPlayerEventArgs.EvType.FatalError, ex.Message));
                }
            }
        }

        private void VlcOnMediaPlayerPlaying(object sender, EventArgs e)
        {
            try
            {
                // ContinuePlaying is raised only when the playlist actually reports playing.
                if (PlayerEvent != null && vlc.playlist.isPlaying)
                {
                    PlayerEvent(this,
                        new VideoPlayerEventArgs(VideoPlayerEventArgs.EvType.ContinuePlaying, string.Empty));
                }
            }
            catch (Exception ex)
            {
                Log.Warn("Failed to stop video playback in VLC: " + ex.Message);
            }
        }


        private void VlcOnMediaPlayerPaused(object sender, EventArgs e)
        {
            if (PlayerEvent != null)
            {
                PlayerEvent(this,
                    new VideoPlayerEventArgs(VideoPlayerEventArgs.EvType.Pause, string.Empty));
            }
        }


        public void RemoveWindowsControl(Control control)
        {
            if (ctl != null)
            {
                control.Controls.Remove(ctl);
                // Disposing the container disposes the plugin in it, and with it its player.
                ctl.Dispose();
                ctl = null;
                vlc = null;
            }
        }

        public bool OpenMedia(string url)
        {
            Log.DebugFormat("VLC OpenMedia({0}) isPlaying:{1}, currentMedia:'{2}', nextMedia: '{3}'", url,
                vlc != null && vlc.playlist.isPlaying, currentMedia, url);

            // The log call above tests vlc itself, because this null check comes after it.
            if (vlc == null || string.IsNullOrEmpty(url)) return false;
            
            {
                // Stopping and clearing leaves exactly one item in the playlist. With AutoPlay
                // off, nothing starts until Play is called.
                vlc.playlist.stop();
                vlc.playlist.clear();
                vlc.Toolbar = false;
                vlc.AutoPlay = false;
                vlc.playlist.add(url, Type.Missing, Type.Missing);
                currentMedia = url;
                return true;
            }
        }

        public bool OpenFile(string newFileName)
        {
            return OpenMedia(GetMediaUriFromFileName(newFileName));
        }

        private string GetMediaUriFromFileName(string fileName)
        {
            return new Uri(fileName).ToString();
        }
        private bool IsMediaSame(string fileName)
        {
            // Compares case-insensitively, so a file name matches the URL stored by OpenMedia even
            // if the casing differs.
            return ((currentMedia.ToLowerInvariant() == GetMediaUriFromFileName(fileName).ToLowerInvariant()));
        }

        private void VlcOnMediaPlayerEndReached(object sender, EventArgs eventArgs)
        {
            // hasPlayed is cleared before raising, so EndClip fires once per Play and any further
            // end events are ignored until Play runs again. The event arguments are null.
            if (EndClip != null && hasPlayed)
            {
                hasPlayed = false;
                EndClip(this, null);
            }
        }

        public void CloseFile()
        {
            if (vlc == null) return;
            vlc.playlist.stop();
            shiftPosSec = 0;
        }

        public void Play()
        {
            // Does nothing when the playlist is empty or already playing, so a pending seek is
            // applied only on a real start.
            if (vlc != null && vlc.playlist.itemCount > 0 && !vlc.playlist.isPlaying)
            {
                vlc.playlist.play();
                hasPlayed = true;
                if (shiftPosSec > 0)
                {
                    Log.DebugFormat("VLC Play() currentTime: {0}, newTime: {1}", vlc.input.Time, shiftPosSec * 1000);
                    // The pending seek is converted to milliseconds, so 12.5 s becomes 12500. The
                    // value is not cleared here; Stop, Pause, CloseFile and CreateVlcObject reset
                    // it.
                    vlc.input.Time = shiftPosSec*1000;
                }
            }
        }

        public void Stop(string newFileName)
        {
            try
            {
                // COM failures while stopping are logged rather than thrown to the caller.
                if (vlc == null || vlc.playlist == null)
                    return;
                vlc.playlist.stop();
                hasPlayed = false;
                shiftPosSec = 0;
            }
            catch (Exception ex)
            {
                Log.Warn("Failed to stop video playback in VLC: " + ex.Message);
            }
        }

        public void Pause()
        {
            if (vlc != null && vlc.playlist.isPlaying)
            {
                vlc.playlist.pause();
            }
            // Any pending seek is dropped, even when nothing was playing.
            shiftPosSec = 0;
        }

        public long GetDuration()
        {
            if (vlc != null)
                return (long)vlc.input.Length;
            return 0;
        }

        public long GetCurrentPosition()
        {
            // Position is a fraction of the clip: 0.25 of a 60000 ms clip gives 15000 ms.
            if (vlc != null)
                return (long)(vlc.input.Position * vlc.input.Length);
            return 0;
        }

        public bool SetCurrentPosition(long pos)
        {
            if (vlc == null)
                return false;
            // pos is in milliseconds like input.Length (a double): 15000 of a 60000 ms clip gives 0.25.
            vlc.input.Position = pos / vlc.input.Length;
            return true;
        }

        public double GetDurationSec()
        {
            // Truncated to whole seconds: 90500 ms gives 90.
            return vlc == null ? 0 : (long)(vlc.input.Length / 1000);
        }

        public double GetCurrentPositionSec()
        {
            Log.DebugFormat("VLC GetCurrentPositionSec() Position: {0} ({3}s), Time: {1}ms, Length: {2}",
                vlc == null ? -1 : vlc.input.Position,
                vlc == null ? -1 : vlc.input.Time,
                vlc == null ? -1 : vlc.input.Length,
                vlc == null ? -1 : (long)(vlc.input.Position * vlc.input.Length/1000));
            if (vlc == null)
                return 0;
            // Reads input.Time rather than Position, truncated to whole seconds even though the
            // return type is double.
            return (long)(vlc.input.Time / 1000);
        }

        public bool SetCurrentPositionSec(double offset, double pos, string newFileName)
        {
            Log.DebugFormat("VLC SetCurrentPositionSec({0}, {1}, '{2}') Position: {3}, Length: {4}", offset, pos, newFileName, 
                vlc == null ? -1 : vlc.input.Position,
                vlc == null ? -1 : vlc.input.Length);
            if (vlc == null)
                return false;

            // Switches to newFileName only if it differs from the current media. A failed open is
            // only logged, and the method still returns true.
            if (pos >= 0 && !string.IsNullOrEmpty(newFileName) && !IsMediaSame(newFileName) && !OpenFile(newFileName))
            {
                Log.WarnFormat("VLC SetCurrentPositionSec() failed to open file: {0}", newFileName);
            }

            // When nothing plays (also right after a switch, since OpenMedia stops the playlist),
            // pos is stored for Play to apply. Otherwise it is applied at once in milliseconds.
            if (!vlc.playlist.isPlaying)
            {
                shiftPosSec = pos;
            }
            else
            {
                Log.DebugFormat("VLC SetCurrentPositionSec() new position: {0}ms, Time: {1}ms, Length: {2}, state: {3}", pos * 1000, vlc.input.Time, vlc.input.Length, vlc.input.state);
                vlc.input.Time = pos * 1000;
            }
            return true;
        }

        public void SetRate(double rate)
        {
            if (vlc == null)
                return;
            vlc.input.rate = rate;
        }

        public bool FullScreen
        {
            get
            {
                return vlc != null && vlc.video.fullscreen;
            }
            set
            {
                // The plugin offers only a toggle, so it is called only when the current state
                // differs from the requested one.
                if (vlc != null && vlc.video.fullscreen != value)
                {
                    vlc.video.toggleFullscreen();
                }
            }
        }

        public bool CreateView(Control parent, IPCameraSettings config)
        {
            try
            {
                // Unlike SetWindowsControl, this path subscribes to no plugin events, so EndClip
                // and PlayerEvent never fire for camera views.
                CreateVlcObject(parent);
                parent.Controls.Add(ctl);
                liveCameraConfig = config;
            }
            catch (Exception ex)
            {
                Log.Debug("CreateView AxVLCPlugin2", ex);
                vlc = null;
                return false;
            }
            return true;
        }

        public void Start()
        {
            if (liveCameraConfig == null)
                return;
            // Requires CreateView to have stored the camera settings; the stream URL is derived
            // from them and played at once.
            OpenMedia(IPCameraUtils.GetCameraUrl(liveCameraConfig));
            Play();
        }

        public void Stop()
        {
            Stop(null);
        }

        public void SetSize(Size newSize)
        {
            if (vlc == null || ctl == null)
                return;

            Log.DebugFormat("VLC SetSize({0} x {1}) prev ctl size: {2} x {3}, video size: {4} x {5}", newSize.Width, newSize.Height, ctl.Size.Width, ctl.Size.Height, 
                vlc.video.width, vlc.video.height);
            // Only the container is resized; the anchored plugin follows it.
            ctl.Size = newSize;
        }


        public Control GetControl()
        {
            return ctl;
        }


        public bool Visible
        {
            set
            {
                if (ctl != null)
                    ctl.Visible = value;
            }
        }

        public bool IsSupportSound()
        {
            return true;
        }

        public void SetSound(bool on)
        {
            if (vlc == null)
                return;
            vlc.audio.mute = !on;
        }

        public double? GetFps()
        {
            if (vlc == null || vlc.input == null)
            {
                // Reports 0 rather than null when there is no player or input.
                return 0;
            }
            return vlc.input.fps;
        }
    }
}
