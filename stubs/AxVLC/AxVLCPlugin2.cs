// Stands in for AxAXVLC.AxVLCPlugin2, the Windows Forms wrapper of the VLC ActiveX plug-in
// (axvlc.dll). Mono cannot show an ActiveX control, so this is a plain Control that plays through
// Debian's libvlc inside its own window: every figure and event comes from the real media. Only
// the members VideoPlayerVlc calls are here.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using LibVlc;

namespace AxAXVLC
{
    public class AxVLCPlugin2 : Control, ISupportInitialize
    {
        /// <summary>
        /// Credentials come only from the address, never from a desktop keyring, whose lookup
        /// blocks without a session bus when a camera refuses them.
        /// </summary>
        internal const string NoKeyring = ":keystore=memory";

        private readonly VlcPlayer player = new VlcPlayer();
        private FullScreenWindow fullScreen;

        public AxVLCPlugin2()
        {
            playlist = new VlcPlaylist(this, player);
            input = new VlcInput(player);
            video = new VlcVideo(this, player);
            audio = new VlcAudio(player);
            player.Playing += (s, e) => Raise(() => MediaPlayerPlaying);
            player.Paused += (s, e) => Raise(() => MediaPlayerPaused);
            player.EndReached += (s, e) => Raise(() => MediaPlayerEndReached);
        }

        /// <summary>Raised on the control's thread, like the plug-in's events.</summary>
        public event EventHandler MediaPlayerPlaying;
        public event EventHandler MediaPlayerPaused;
        public event EventHandler MediaPlayerEndReached;

        public void BeginInit()
        {
        }

        public void EndInit()
        {
        }

        /// <summary>The saved ActiveX state; this control has none to restore.</summary>
        public AxHost.State OcxState { get; set; }

        /// <summary>The plug-in's own control bar; the video here is always drawn without one.</summary>
        public bool Toolbar { get; set; }

        /// <summary>Starts an item as soon as it is added.</summary>
        public bool AutoPlay { get; set; }

        public VlcPlaylist playlist { get; private set; }
        public VlcInput input { get; private set; }
        public VlcVideo video { get; private set; }
        public VlcAudio audio { get; private set; }

        internal bool FullScreen
        {
            get { return fullScreen != null; }
            set { fullScreen = FullScreenWindow.Switch(fullScreen, this, value); }
        }

        internal void AttachWindow()
        {
            player.SetWindow(Handle);
        }

        private void Raise(Func<EventHandler> handler)
        {
            if (!IsHandleCreated || IsDisposed)
            {
                return;
            }
            BeginInvoke((MethodInvoker)(() =>
            {
                var h = handler();
                if (h != null && !IsDisposed)
                {
                    h(this, EventArgs.Empty);
                }
            }));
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

    public class VlcPlaylist
    {
        private readonly AxVLCPlugin2 owner;
        private readonly VlcPlayer player;
        private readonly List<string> items = new List<string>();

        internal VlcPlaylist(AxVLCPlugin2 owner, VlcPlayer player)
        {
            this.owner = owner;
            this.player = player;
        }

        /// <summary>Adds an address (file:// URI, http://, rtsp://); the first item is the one played.</summary>
        public int add(string mrl, object name, object options)
        {
            items.Add(mrl);
            if (items.Count == 1)
            {
                player.Open(mrl, AxVLCPlugin2.NoKeyring);
            }
            if (owner.AutoPlay)
            {
                play();
            }
            return items.Count - 1;
        }

        public void play()
        {
            if (items.Count == 0)
            {
                return;
            }
            var state = player.State;
            if (state == VlcPlayer.StatePaused)
            {
                player.SetPause(false);
                return;
            }
            if (state == VlcPlayer.StateEnded || state == VlcPlayer.StateError)
            {
                player.Stop();
            }
            owner.AttachWindow();
            player.Play();
        }

        public void pause()
        {
            player.SetPause(true);
        }

        public void stop()
        {
            player.Stop();
        }

        public void clear()
        {
            items.Clear();
        }

        public bool isPlaying
        {
            get { return player.IsPlaying; }
        }

        public int itemCount
        {
            get { return items.Count; }
        }
    }

    public class VlcInput
    {
        private readonly VlcPlayer player;

        internal VlcInput(VlcPlayer player)
        {
            this.player = player;
        }

        /// <summary>Milliseconds.</summary>
        public double Length
        {
            get { return player.Length; }
        }

        /// <summary>Milliseconds from the start.</summary>
        public double Time
        {
            get { return player.Time; }
            set { player.Time = (long)value; }
        }

        /// <summary>Fraction 0..1 of the length.</summary>
        public double Position
        {
            get { return player.Position; }
            set { player.Position = (float)value; }
        }

        public double rate
        {
            get { return player.Rate; }
            set { player.Rate = (float)value; }
        }

        public double fps
        {
            get { return player.Fps; }
        }

        /// <summary>0 idle, 1 opening, 2 buffering, 3 playing, 4 paused, 5 stopping, 6 ended, 7 error.</summary>
        public int state
        {
            get { return player.State; }
        }
    }

    public class VlcVideo
    {
        private readonly AxVLCPlugin2 owner;
        private readonly VlcPlayer player;

        internal VlcVideo(AxVLCPlugin2 owner, VlcPlayer player)
        {
            this.owner = owner;
            this.player = player;
        }

        /// <summary>Full screen the control's own window covers the screen, playing on.</summary>
        public bool fullscreen
        {
            get { return owner.FullScreen; }
        }

        public void toggleFullscreen()
        {
            owner.FullScreen = !owner.FullScreen;
        }

        public int width
        {
            get
            {
                int w, h;
                player.GetVideoSize(out w, out h);
                return w;
            }
        }

        public int height
        {
            get
            {
                int w, h;
                player.GetVideoSize(out w, out h);
                return h;
            }
        }
    }

    public class VlcAudio
    {
        private readonly VlcPlayer player;

        internal VlcAudio(VlcPlayer player)
        {
            this.player = player;
        }

        public bool mute
        {
            get { return player.Mute; }
            set { player.Mute = value; }
        }
    }
}
