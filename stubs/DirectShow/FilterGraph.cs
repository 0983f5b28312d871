// Stands in for the DirectShow Filter Graph Manager (CLSID_FilterGraph): a graph of the filters
// in Filters.cs that renders a real file. The reader whose pins reach a renderer is played through
// Debian's libvlc (the shared binding LibVlc.VlcPlayer) in the owner window: duration and frame
// size come from the file, position, rate and the end of the clip from the player, and the end
// is queued as EC_COMPLETE and posted to the SetNotifyWindow window. Its last release stops it.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Windows.Forms;
using LibVlc;

namespace Brarovo.VideoUtils.DirectShow
{
    public class FilterGraph : ComClass
    {
        static FilterGraph()
        {
            ComActivation.Register(() => new FilterGraphImpl());
        }
    }

    internal class FilterGraphImpl : IGraphBuilder, IMediaControl, IMediaEventEx, IMediaSeeking, IMediaPosition,
        IVideoWindow, IBasicVideo, IBasicAudio, IDisposable
    {
        private enum State
        {
            Stopped,
            Paused,
            Running
        }

        private readonly List<Filter> filters = new List<Filter>();
        private readonly BlockingCollection<EventCode> events = new BlockingCollection<EventCode>();
        private VlcPlayer player;
        private State state;
        private volatile bool ended;
        private long position;
        private double rate = 1;
        private IntPtr notifyWindow;
        private int notifyMessage;
        private IntPtr notifyData;
        private IntPtr owner;
        private IntPtr drain;
        private bool visible = true;
        private FullScreenWindow fullScreen;
        private int volume;

        #region IFilterGraph, IGraphBuilder

        public int AddFilter(IBaseFilter filter, string name)
        {
            var f = filter as Filter;
            if (f == null)
            {
                return HResult.Of(HResult.E_POINTER);
            }
            f.Graph = this;
            f.Name = name ?? string.Empty;
            filters.Add(f);
            return HResult.S_OK;
        }

        public int RemoveFilter(IBaseFilter filter)
        {
            var f = filter as Filter;
            if (f == null || !filters.Remove(f))
            {
                return HResult.Of(HResult.E_INVALIDARG);
            }
            foreach (var pin in f.Pins)
            {
                if (pin.Peer != null && pin.Peer.Peer == pin)
                {
                    pin.Peer.Peer = null;
                }
                pin.Peer = null;
            }
            f.Graph = null;
            return HResult.S_OK;
        }

        public int EnumFilters(out IEnumFilters enumFilters)
        {
            enumFilters = new Enumerator(filters.ToArray());
            return HResult.S_OK;
        }

        /// <summary>
        /// Pins connect when their major types match, and a given media type's major type must
        /// match too; no format is negotiated with the pins as in a real connection.
        /// </summary>
        public int ConnectDirect(IPin pinOut, IPin pinIn, AMMediaType mediaType)
        {
            var from = pinOut as Pin;
            var to = pinIn as Pin;
            if (from == null || to == null)
            {
                return HResult.Of(HResult.E_POINTER);
            }
            if (from.Direction != PinDirection.Output || to.Direction != PinDirection.Input)
            {
                return HResult.Of(HResult.VFW_E_INVALID_DIRECTION);
            }
            if (from.Peer != null || to.Peer != null)
            {
                return HResult.Of(HResult.VFW_E_ALREADY_CONNECTED);
            }
            if (from.MajorType != to.MajorType || (mediaType != null && mediaType.majorType != from.MajorType))
            {
                return HResult.Of(HResult.VFW_E_NO_ACCEPTABLE_TYPES);
            }
            from.Peer = to;
            to.Peer = from;
            return HResult.S_OK;
        }

        public int Disconnect(IPin pin)
        {
            return pin == null ? HResult.Of(HResult.E_POINTER) : pin.Disconnect();
        }

        /// <summary>
        /// No decoders exist here (the player decodes), so an intelligent connect is a direct one.
        /// </summary>
        public int Connect(IPin pinOut, IPin pinIn)
        {
            return ConnectDirect(pinOut, pinIn, null);
        }

        /// <summary>
        /// Each pin of the reader gets its own renderer: a video renderer for a video pin and a
        /// DirectSound renderer for any other. No decoder or splitter is put between them as the
        /// real manager would, and playList is not read.
        /// </summary>
        public int RenderFile(string file, string playList)
        {
            var source = new AsyncReader();
            var hr = source.Load(file, null);
            if (hr < 0)
            {
                return hr;
            }
            AddFilter(source, file);
            foreach (var pin in source.Pins)
            {
                var video = pin.MajorType == Pin.Video;
                var renderer = video ? (Renderer)new VideoRendererDefault() : new DSoundRender();
                AddFilter(renderer, video ? "Video Renderer" : "Default DirectSound Device");
                ConnectDirect(pin, renderer.Pins[0], null);
            }
            return HResult.S_OK;
        }

        #endregion

        #region IMediaControl

        /// <summary>
        /// A player still opening is started again rather than resumed, which it might miss.
        /// </summary>
        public int Run()
        {
            if (state == State.Paused && player != null && player.State == VlcPlayer.StatePaused)
            {
                player.SetPause(false);
            }
            else if (state != State.Running && !ended)
            {
                RestartPlayer(false);
            }
            state = State.Running;
            return HResult.S_OK;
        }

        public int Pause()
        {
            if (state == State.Running && player != null && player.State == VlcPlayer.StatePlaying)
            {
                position = CurrentPosition();
                player.SetPause(true);
            }
            else if (state != State.Paused && !ended)
            {
                position = CurrentPosition();
                RestartPlayer(true);
            }
            state = State.Paused;
            return HResult.S_OK;
        }

        public int Stop()
        {
            position = CurrentPosition();
            ended = false;
            StopPlayer();
            state = State.Stopped;
            return HResult.S_OK;
        }

        #endregion

        #region IMediaEventEx

        /// <summary>
        /// EC_COMPLETE, added by OnEndReached at the end of the clip, is the only event this queue
        /// ever receives, where the real manager reports many more.
        /// </summary>
        public int GetEvent(out EventCode code, out IntPtr param1, out IntPtr param2, int timeout)
        {
            param1 = IntPtr.Zero;
            param2 = IntPtr.Zero;
            return events.TryTake(out code, timeout) ? HResult.S_OK : HResult.Of(HResult.E_ABORT);
        }

        public int FreeEventParams(EventCode code, IntPtr param1, IntPtr param2)
        {
            return HResult.S_OK;
        }

        public int SetNotifyWindow(IntPtr window, int message, IntPtr instanceData)
        {
            notifyWindow = window;
            notifyMessage = message;
            notifyData = instanceData;
            return HResult.S_OK;
        }

        #endregion

        #region IMediaSeeking, IMediaPosition (100 ns units and seconds)

        public int GetDuration(out long duration)
        {
            duration = Duration;
            return Rendered == null ? HResult.Of(HResult.E_FAIL) : HResult.S_OK;
        }

        public int GetCurrentPosition(out long current)
        {
            current = CurrentPosition();
            return Rendered == null ? HResult.Of(HResult.E_FAIL) : HResult.S_OK;
        }

        /// <summary>
        /// A seek restarts the player at the new position in the state the graph is in.
        /// </summary>
        public int SetPositions(DsLong current, AMSeekingSeekingFlags currentFlags, DsLong stop, AMSeekingSeekingFlags stopFlags)
        {
            if (Rendered == null)
            {
                return HResult.Of(HResult.E_FAIL);
            }
            // Only an absolute current position is applied, clamped to 0..Duration, so asking 12 s
            // of a 10 s clip gives 100,000,000. Relative or incremental seeks and any stop
            // position are ignored, though the real interface honors them.
            if (current != null && (currentFlags & AMSeekingSeekingFlags.AbsolutePositioning) != 0)
            {
                position = Math.Max(0, Math.Min(current.ToInt64(), Duration));
                ended = false;
                if (player != null)
                {
                    RestartPlayer(state == State.Paused);
                }
            }
            return HResult.S_OK;
        }

        public int get_Duration(out double seconds)
        {
            long duration;
            var hr = GetDuration(out duration);
            seconds = duration / 1e7;
            return hr;
        }

        public int get_CurrentPosition(out double seconds)
        {
            long current;
            var hr = GetCurrentPosition(out current);
            seconds = current / 1e7;
            return hr;
        }

        public int put_CurrentPosition(double seconds)
        {
            return SetPositions(new DsLong((long)(seconds * 1e7)), AMSeekingSeekingFlags.AbsolutePositioning, null, AMSeekingSeekingFlags.NoPositioning);
        }

        public int put_Rate(double newRate)
        {
            if (newRate <= 0)
            {
                return HResult.Of(HResult.E_INVALIDARG);
            }
            rate = newRate;
            if (player != null && state == State.Paused)
            {
                // A paused libvlc player given a new rate jumps ahead by the time it was paused
                // when resumed, so a player started paused at the new rate holds the frame.
                RestartPlayer(true);
            }
            else if (player != null)
            {
                player.Rate = (float)rate;
            }
            return HResult.S_OK;
        }

        public int CanSeekForward(out OABool canSeek)
        {
            canSeek = Rendered != null ? OABool.True : OABool.False;
            return HResult.S_OK;
        }

        #endregion

        #region IVideoWindow, IBasicVideo, IBasicAudio

        /// <summary>
        /// The style is not applied; the result says only whether a video pin is rendered.
        /// </summary>
        public int put_WindowStyle(WindowStyle style)
        {
            return VideoWindow;
        }

        /// <summary>
        /// Hiding the video leaves full screen.
        /// </summary>
        public int put_Visible(OABool value)
        {
            visible = value == OABool.True;
            // A hidden video only leaves full screen here; the player keeps drawing into the owner
            // window, which the real video window would hide.
            return visible ? VideoWindow : put_FullScreenMode(OABool.False);
        }

        public int get_Visible(out OABool value)
        {
            value = visible ? OABool.True : OABool.False;
            return VideoWindow;
        }

        /// <summary>
        /// The player draws into the owner from the next Run or Pause on.
        /// </summary>
        public int put_Owner(IntPtr window)
        {
            owner = window;
            return VideoWindow;
        }

        public int put_MessageDrain(IntPtr window)
        {
            drain = window;
            return VideoWindow;
        }

        public int get_MessageDrain(out IntPtr window)
        {
            window = drain;
            return VideoWindow;
        }

        /// <summary>
        /// Full screen the player draws into a window covering the screen, whose input goes to
        /// the message drain.
        /// </summary>
        public int put_FullScreenMode(OABool value)
        {
            var hr = VideoWindow;
            if (hr < 0 || (value == OABool.True) == (fullScreen != null))
            {
                return hr;
            }
            if (fullScreen == null)
            {
                fullScreen = new FullScreenWindow(m =>
                {
                    if (drain != IntPtr.Zero)
                    {
                        PostMessage(drain, m.Msg, m.WParam, m.LParam);
                    }
                });
                fullScreen.Show();
            }
            else
            {
                fullScreen.Dispose();
                fullScreen = null;
            }
            // Changing the mode recreates the player at the current position so that it draws into
            // the other window, where the real manager keeps the same stream playing.
            if (player != null)
            {
                position = CurrentPosition();
                RestartPlayer(state == State.Paused);
            }
            return hr;
        }

        public int get_FullScreenMode(out OABool value)
        {
            value = fullScreen != null ? OABool.True : OABool.False;
            return VideoWindow;
        }

        /// <summary>
        /// Focus and window order are left unchanged.
        /// </summary>
        public int SetWindowForeground(OABool focus)
        {
            return VideoWindow;
        }

        /// <summary>
        /// The player's window needs none of the owner's messages.
        /// </summary>
        public int NotifyOwnerMessage(IntPtr window, int message, IntPtr wParam, IntPtr lParam)
        {
            return VideoWindow;
        }

        /// <summary>
        /// The player fills the owner window keeping the aspect ratio, as the caller's letterbox
        /// rectangle does.
        /// </summary>
        public int SetWindowPosition(int left, int top, int width, int height)
        {
            return VideoWindow;
        }

        public int GetVideoSize(out int width, out int height)
        {
            var hr = VideoWindow;
            width = hr == 0 ? Rendered.Media.Width : 0;
            height = hr == 0 ? Rendered.Media.Height : 0;
            return hr;
        }

        public int put_Volume(int value)
        {
            // Every value above -10000 plays at full loudness and -10000 or below mutes.
            // DirectShow instead attenuates by value / 100 dB, so -1000 would be 10 dB quieter.
            volume = value;
            if (player != null)
            {
                player.Mute = volume <= -10000;
            }
            return HResult.S_OK;
        }

        public int get_Volume(out int value)
        {
            value = volume;
            return HResult.S_OK;
        }

        #endregion

        /// <summary>
        /// The reader whose output reaches a renderer, or null.
        /// </summary>
        private FileSource Rendered
        {
            get { return filters.Find(f => f is FileSource && f.Pins.Exists(p => p.IsRendered)) as FileSource; }
        }

        private bool Renders(Guid majorType)
        {
            var source = Rendered;
            return source != null && source.Pins.Exists(p => p.IsRendered && p.MajorType == majorType);
        }

        private int VideoWindow
        {
            get { return Renders(Pin.Video) ? HResult.S_OK : HResult.Of(HResult.E_NOINTERFACE); }
        }

        private long Duration
        {
            get { return Rendered == null ? 0 : (long)(Rendered.Media.Duration * 1e7); }
        }

        private long CurrentPosition()
        {
            if (ended)
            {
                return Duration;
            }
            if (state == State.Running && player != null && player.State == VlcPlayer.StatePlaying && player.Time >= 0)
            {
                return Math.Min(player.Time * 10000, Duration);
            }
            return position;
        }

        /// <summary>
        /// Plays from position, or shows its frame paused.
        /// </summary>
        private void RestartPlayer(bool paused)
        {
            StopPlayer();
            var source = Rendered;
            if (source == null)
            {
                return;
            }
            // libvlc draws a paused player's frame only after a seek, so a paused start seeks to 1 ms at least.
            var start = paused ? Math.Max(position, 10000) : position;
            var options = new List<string> { ":start-time=" + (start / 1e7).ToString(CultureInfo.InvariantCulture) };
            if (!Renders(Pin.Video))
            {
                options.Add(":no-video");
            }
            if (!Renders(Pin.Audio))
            {
                options.Add(":no-audio");
            }
            if (paused)
            {
                options.Add(":start-paused");
            }
            player = new VlcPlayer();
            player.EndReached += OnEndReached;
            player.Open(source.FileName, options.ToArray());
            if (fullScreen != null || owner != IntPtr.Zero)
            {
                player.SetWindow(fullScreen != null ? fullScreen.Handle : owner);
            }
            player.Rate = (float)rate;
            player.Mute = volume <= -10000;
            player.Play();
        }

        public void Dispose()
        {
            StopPlayer();
        }

        private void StopPlayer()
        {
            var stopping = player;
            player = null;
            if (stopping != null)
            {
                stopping.EndReached -= OnEndReached;
                stopping.Dispose();
            }
        }

        /// <summary>
        /// On a libvlc thread: queues the event and posts the notify message, touching nothing of
        /// the player.
        /// </summary>
        private void OnEndReached(object sender, EventArgs e)
        {
            if (sender != player)
            {
                return;
            }
            ended = true;
            events.Add(EventCode.Complete);
            if (notifyWindow != IntPtr.Zero)
            {
                PostMessage(notifyWindow, notifyMessage, IntPtr.Zero, notifyData);
            }
        }

        /// <summary>
        /// Win32 PostMessage: Mono's Windows Forms has it as the internal XplatUI.PostMessage, which
        /// queues the message to the window's thread from any thread.
        /// </summary>
        private static void PostMessage(IntPtr window, int message, IntPtr wParam, IntPtr lParam)
        {
            var forms = typeof(Control).Assembly;
            var msg = forms.GetType("System.Windows.Forms.Msg");
            forms.GetType("System.Windows.Forms.XplatUI")
                .GetMethod("PostMessage", BindingFlags.NonPublic | BindingFlags.Static, null, new[] { typeof(IntPtr), msg, typeof(IntPtr), typeof(IntPtr) }, null)
                .Invoke(null, new object[] { window, Enum.ToObject(msg, message), wParam, lParam });
        }
    }
}
