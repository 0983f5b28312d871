using System.Windows.Forms;

namespace Brarovo.VideoUtils
{
    /// <summary>
    /// Пользовательский объект для отображения видео.
    /// Дальше перекидывает события в плеер, поэтому он наследуется от IVideoPlayerControl.
    /// </summary>
    public partial class VideoPlayerControl : UserControl, IVideoPlayerControl
    {
        public VideoPlayerControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Событие, в которое попадают все сообщения окна.
        /// </summary>
        public event VideoPlayerControlMsg MsgEvent;

        /// <summary>
        /// Перехват сообщений. Остальные обработчики отключены
        /// </summary>
        /// <param name="m">Полученное сообщение</param>
        protected override void WndProc(ref Message m)
        {
            // Every window message is raised to subscribers before default handling, so the player
            // can drain graph notifications and feed messages to its video window; normal
            // processing still follows.
            if (MsgEvent != null)
            {
                MsgEvent(this, new VideoPlayerMsg(m));
            }
            base.WndProc(ref m);
        }
    }
}
