// Stand-in support: plays media through Debian's libvlc (libvlc5, vlc-plugin-base,
// vlc-plugin-video-output) for the stand-ins of the Windows players (the VLC and Axis ActiveX
// controls, DirectShow). Not a stand-in itself: the one binding they share.
using System;
using System.Runtime.InteropServices;

namespace LibVlc
{
    /// <summary>
    /// One libvlc media player. Events come on a libvlc thread: handlers must not call back into
    /// this player there, but marshal to their own thread first.
    /// </summary>
    public class VlcPlayer : IDisposable
    {
        private const string Lib = "libvlc.so.5";

        private const int MediaPlayerPlaying = 0x104;
        private const int MediaPlayerPaused = 0x105;
        private const int MediaPlayerStopped = 0x106;
        private const int MediaPlayerEndReached = 0x109;
        private const int MediaPlayerEncounteredError = 0x10A;

        public const int StatePlaying = 3;
        public const int StatePaused = 4;
        public const int StateEnded = 6;
        public const int StateError = 7;

        private delegate void EventCallback(IntPtr libvlcEvent, IntPtr userData);

        private static IntPtr instance;
        private readonly EventCallback callback;
        private IntPtr player;

        public event EventHandler Playing;
        public event EventHandler Paused;
        public event EventHandler Stopped;
        public event EventHandler EndReached;
        public event EventHandler Error;

        public VlcPlayer()
        {
            lock (typeof(VlcPlayer))
            {
                if (instance == IntPtr.Zero)
                {
                    // --aout=adummy sends audio to libvlc's dummy output, so no sound is heard and
                    // Mute changes nothing audible, unlike in the Windows players these classes
                    // stand in for.
                    instance = libvlc_new(3, new[] { "--quiet", "--no-video-title-show", "--aout=adummy" });
                    if (instance == IntPtr.Zero)
                    {
                        throw new InvalidOperationException("libvlc could not be started");
                    }
                }
            }
            player = libvlc_media_player_new(instance);
            callback = OnEvent;
            var events = libvlc_media_player_event_manager(player);
            foreach (var type in new[] { MediaPlayerPlaying, MediaPlayerPaused, MediaPlayerStopped, MediaPlayerEndReached, MediaPlayerEncounteredError })
            {
                libvlc_event_attach(events, type, callback, IntPtr.Zero);
            }
        }

        /// <summary>
        /// Sets the media: a local file or an address such as http:// or rtsp://, with libvlc
        /// media options (":sout=..."). False when libvlc refuses it.
        /// </summary>
        public bool Open(string location, params string[] options)
        {
            var media = location.Contains("://")
                ? libvlc_media_new_location(instance, location)
                : libvlc_media_new_path(instance, location);
            if (media == IntPtr.Zero)
            {
                return false;
            }
            foreach (var option in options)
            {
                libvlc_media_add_option(media, option);
            }
            libvlc_media_player_set_media(player, media);
            libvlc_media_release(media);
            return true;
        }

        /// <summary>
        /// Draws the video into this X window (a control's Handle under Mono).
        /// </summary>
        public void SetWindow(IntPtr window)
        {
            libvlc_media_player_set_xwindow(player, (uint)window.ToInt64());
        }

        public bool Play() { return libvlc_media_player_play(player) == 0; }
        public void SetPause(bool pause) { libvlc_media_player_set_pause(player, pause ? 1 : 0); }
        public void Stop() { libvlc_media_player_stop(player); }

        public bool IsPlaying { get { return libvlc_media_player_is_playing(player) != 0; } }
        public int State { get { return libvlc_media_player_get_state(player); } }

        /// <summary>Milliseconds; -1 when unknown.</summary>
        public long Length { get { return libvlc_media_player_get_length(player); } }

        /// <summary>Milliseconds from the start.</summary>
        public long Time
        {
            get { return libvlc_media_player_get_time(player); }
            set { libvlc_media_player_set_time(player, value); }
        }

        public float Position
        {
            get { return libvlc_media_player_get_position(player); }
            set { libvlc_media_player_set_position(player, value); }
        }

        public float Rate
        {
            get { return libvlc_media_player_get_rate(player); }
            set { libvlc_media_player_set_rate(player, value); }
        }

        public float Fps { get { return libvlc_media_player_get_fps(player); } }

        public bool Mute
        {
            get { return libvlc_audio_get_mute(player) == 1; }
            set { libvlc_audio_set_mute(player, value ? 1 : 0); }
        }

        /// <summary>Frame size of the playing video; 0 x 0 before the first frame.</summary>
        public void GetVideoSize(out int width, out int height)
        {
            uint x, y;
            if (libvlc_video_get_size(player, 0, out x, out y) != 0)
            {
                x = y = 0;
            }
            width = (int)x;
            height = (int)y;
        }

        public void Dispose()
        {
            if (player != IntPtr.Zero)
            {
                libvlc_media_player_stop(player);
                libvlc_media_player_release(player);
                player = IntPtr.Zero;
            }
        }

        private void OnEvent(IntPtr libvlcEvent, IntPtr userData)
        {
            EventHandler handler;
            switch (Marshal.ReadInt32(libvlcEvent))
            {
                case MediaPlayerPlaying: handler = Playing; break;
                case MediaPlayerPaused: handler = Paused; break;
                case MediaPlayerStopped: handler = Stopped; break;
                case MediaPlayerEndReached: handler = EndReached; break;
                default: handler = Error; break;
            }
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        [DllImport(Lib)] private static extern IntPtr libvlc_new(int argc, string[] argv);
        [DllImport(Lib)] private static extern IntPtr libvlc_media_new_path(IntPtr instance, string path);
        [DllImport(Lib)] private static extern IntPtr libvlc_media_new_location(IntPtr instance, string mrl);
        [DllImport(Lib)] private static extern void libvlc_media_add_option(IntPtr media, string option);
        [DllImport(Lib)] private static extern void libvlc_media_release(IntPtr media);
        [DllImport(Lib)] private static extern IntPtr libvlc_media_player_new(IntPtr instance);
        [DllImport(Lib)] private static extern void libvlc_media_player_release(IntPtr player);
        [DllImport(Lib)] private static extern void libvlc_media_player_set_media(IntPtr player, IntPtr media);
        [DllImport(Lib)] private static extern void libvlc_media_player_set_xwindow(IntPtr player, uint window);
        [DllImport(Lib)] private static extern int libvlc_media_player_play(IntPtr player);
        [DllImport(Lib)] private static extern void libvlc_media_player_set_pause(IntPtr player, int pause);
        [DllImport(Lib)] private static extern void libvlc_media_player_stop(IntPtr player);
        [DllImport(Lib)] private static extern int libvlc_media_player_is_playing(IntPtr player);
        [DllImport(Lib)] private static extern int libvlc_media_player_get_state(IntPtr player);
        [DllImport(Lib)] private static extern long libvlc_media_player_get_length(IntPtr player);
        [DllImport(Lib)] private static extern long libvlc_media_player_get_time(IntPtr player);
        [DllImport(Lib)] private static extern void libvlc_media_player_set_time(IntPtr player, long time);
        [DllImport(Lib)] private static extern float libvlc_media_player_get_position(IntPtr player);
        [DllImport(Lib)] private static extern void libvlc_media_player_set_position(IntPtr player, float position);
        [DllImport(Lib)] private static extern float libvlc_media_player_get_rate(IntPtr player);
        [DllImport(Lib)] private static extern int libvlc_media_player_set_rate(IntPtr player, float rate);
        [DllImport(Lib)] private static extern float libvlc_media_player_get_fps(IntPtr player);
        [DllImport(Lib)] private static extern int libvlc_audio_get_mute(IntPtr player);
        [DllImport(Lib)] private static extern void libvlc_audio_set_mute(IntPtr player, int mute);
        [DllImport(Lib)] private static extern int libvlc_video_get_size(IntPtr player, uint num, out uint width, out uint height);
        [DllImport(Lib)] private static extern IntPtr libvlc_media_player_event_manager(IntPtr player);
        [DllImport(Lib)] private static extern int libvlc_event_attach(IntPtr eventManager, int type, EventCallback callback, IntPtr userData);
    }
}
