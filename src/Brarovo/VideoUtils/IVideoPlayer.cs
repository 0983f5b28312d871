/*
 * Common contract of the players: attach video to a WinForms control, open and close a file, play,
 * pause and stop, read and seek position either as long values or as seconds, set rate and full
 * screen, and report through the player and clip-end events.
 */
using System.Windows.Forms;

namespace Brarovo.VideoUtils
{
    /// <summary>
    /// Интерфейс видеоплеера: общие члены VideoPlayerDS, VideoPlayerVlc и VideoPlayerAxis
    /// </summary>
    public interface IVideoPlayer
    {
        event VideoPlayerEventHandler PlayerEvent;
        event VideoPlayerEndClip EndClip;

        void SetWindowsControl(Control control);
        void RemoveWindowsControl(Control control);

        bool OpenFile(string newFileName);
        void CloseFile();

        void Play();
        void Stop(string newFileName);
        void Pause();

        long GetDuration();
        long GetCurrentPosition();
        bool SetCurrentPosition(long pos);

        double GetDurationSec();
        double GetCurrentPositionSec();
        bool SetCurrentPositionSec(double offset, double pos, string newFileName);

        void SetRate(double rate);
        bool FullScreen { get; set; }
    }
}
