// Stands in for AxAXISMEDIACONTROLLib.AxAxisMediaControl, the Windows Forms wrapper of the Axis
// Media Control ActiveX (AxisMediaControl.dll). Mono cannot show an ActiveX control, so this is a
// plain Control that plays a file or a camera address through Debian's libvlc inside its own
// window and records what it plays into an AVI file on request. Only the members VideoPlayerAxis
// and AxisCamera call are here.
using System;
using System.ComponentModel;
using System.Windows.Forms;
using LibVlc;

namespace AxAXISMEDIACONTROLLib
{
    public class AxAxisMediaControl : Control, ISupportInitialize
    {
        /// <summary>Status bit set while media is playing.</summary>
        public const int StatusPlaying = 0x02;
        /// <summary>Status bit set, with StatusPlaying, while playing media is paused.</summary>
        public const int StatusPaused = 0x04;

        private readonly VlcPlayer player = new VlcPlayer();
        private string media;
        private string recordFile;
        private bool mute;
        private int status;
        private FullScreenWindow fullScreen;

        public AxAxisMediaControl()
        {
            player.Playing += (s, e) => Post(() =>
            {
                player.Mute = mute;
                SetStatus((status | StatusPlaying) & ~StatusPaused);
            });
            player.Paused += (s, e) => Post(() => SetStatus(status | StatusPaused));
            player.Stopped += (s, e) => Post(() => SetStatus(status & ~(StatusPlaying | StatusPaused)));
            player.EndReached += (s, e) => Post(() => SetStatus(status & ~(StatusPlaying | StatusPaused)));
            player.Error += (s, e) => Post(() =>
            {
                SetStatus(status & ~(StatusPlaying | StatusPaused));
                var handler = OnError;
                if (handler != null)
                {
                    // Named without the credentials an address may carry.
                    Uri uri;
                    var name = Uri.TryCreate(media, UriKind.Absolute, out uri) && uri.UserInfo.Length > 0
                        ? media.Replace(uri.UserInfo + "@", string.Empty)
                        : media;
                    handler(this, new _IAxisMediaControlEvents_OnErrorEvent("Can't play " + name));
                }
            });
        }

        /// <summary>Raised on the control's thread.</summary>
        public event _IAxisMediaControlEvents_OnStatusChangeEventHandler OnStatusChange;
        public event _IAxisMediaControlEvents_OnErrorEventHandler OnError;

        public void BeginInit()
        {
        }

        public void EndInit()
        {
        }

        /// <summary>The saved ActiveX state; this control has none to restore.</summary>
        public AxHost.State OcxState { get; set; }

        /// <summary>The control's own bars; the video here is always drawn without them.</summary>
        public bool ShowStatusBar { get; set; }
        public bool ShowToolbar { get; set; }

        /// <summary>A recorded file to play.</summary>
        public string MediaFile
        {
            get { return media; }
            set { media = value; }
        }

        /// <summary>A camera's stream address (http:// MJPEG or rtsp://) to play.</summary>
        public string MediaURL
        {
            get { return media; }
            set { media = value; }
        }

        /// <summary>Credentials for MediaURL, used when the address carries none.</summary>
        public string MediaUsername { get; set; }
        public string MediaPassword { get; set; }

        public bool Mute
        {
            get { return mute; }
            set
            {
                mute = value;
                player.Mute = value;
            }
        }

        /// <summary>Full screen the control's own window covers the screen, playing on.</summary>
        public bool FullScreen
        {
            get { return fullScreen != null; }
            set { fullScreen = FullScreenWindow.Switch(fullScreen, this, value); }
        }

        /// <summary>Milliseconds; 0 while unknown.</summary>
        public int Duration
        {
            get { return (int)Math.Max(0, player.Length); }
        }

        /// <summary>Milliseconds from the start.</summary>
        public int CurrentPosition
        {
            get { return (int)Math.Max(0, player.Time); }
            set { player.Time = value; }
        }

        public int Status
        {
            get { return status; }
        }

        /// <summary>Starts the media, or resumes it where it was paused.</summary>
        public void Play()
        {
            if (player.State == VlcPlayer.StatePaused)
            {
                player.SetPause(false);
            }
            else if (!player.IsPlaying)
            {
                Restart();
            }
        }

        /// <summary>Pauses playing media where it is; Play resumes it.</summary>
        public void Pause()
        {
            player.SetPause(true);
        }

        public void Stop()
        {
            player.Stop();
        }

        /// <summary>
        /// Records what this control plays into an AVI file, starting the media when it is not
        /// playing; the file is complete after StopRecordMedia or Stop.
        /// </summary>
        public void StartRecordMedia(string file)
        {
            recordFile = file;
            Restart();
        }

        public void StopRecordMedia()
        {
            var wasPlaying = player.IsPlaying;
            recordFile = null;
            player.Stop();
            if (wasPlaying)
            {
                Restart();
            }
        }

        private void Restart()
        {
            player.Stop();
            if (string.IsNullOrEmpty(media))
            {
                return;
            }
            var location = media;
            Uri uri;
            if (!string.IsNullOrEmpty(MediaUsername) && Uri.TryCreate(media, UriKind.Absolute, out uri) &&
                !uri.IsFile && string.IsNullOrEmpty(uri.UserInfo))
            {
                location = new UriBuilder(uri) { UserName = MediaUsername, Password = MediaPassword }.Uri.ToString();
            }
            // The credentials are only those given, never a desktop keyring's, whose lookup blocks
            // without a session bus when the camera refuses them.
            var options = recordFile == null
                ? new[] { ":keystore=memory" }
                : new[] { ":keystore=memory", ":sout=#duplicate{dst=display,dst=std{access=file,mux=avi,dst='" + recordFile + "'}}" };
            if (!player.Open(location, options))
            {
                return;
            }
            player.SetWindow(Handle);
            player.Play();
        }

        private void SetStatus(int newStatus)
        {
            if (newStatus == status)
            {
                return;
            }
            var old = status;
            status = newStatus;
            var handler = OnStatusChange;
            if (handler != null)
            {
                handler(this, new _IAxisMediaControlEvents_OnStatusChangeEvent(old, newStatus));
            }
        }

        private void Post(MethodInvoker action)
        {
            if (IsHandleCreated && !IsDisposed)
            {
                BeginInvoke((MethodInvoker)(() =>
                {
                    if (!IsDisposed)
                    {
                        action();
                    }
                }));
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                player.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
