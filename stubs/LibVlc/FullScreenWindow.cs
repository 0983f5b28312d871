// Stand-in support: the window over the whole screen that the player stand-ins (DirectShow's
// full-screen mode, the VLC and Axis controls' full-screen property) show their video in. Not a
// stand-in itself.
using System;
using System.Drawing;
using System.Windows.Forms;

namespace LibVlc
{
    /// <summary>
    /// A borderless black window covering the primary screen.
    /// </summary>
    internal class FullScreenWindow : Form
    {
        private readonly Action<Message> input;
        private readonly Control video;
        private readonly Control parent;
        private readonly Rectangle bounds;

        /// <summary>
        /// A window for a player to draw into; its keyboard and mouse messages go to input.
        /// </summary>
        public FullScreenWindow(Action<Message> input)
        {
            this.input = input;
            FormBorderStyle = FormBorderStyle.None;
            StartPosition = FormStartPosition.Manual;
            Bounds = Screen.PrimaryScreen.Bounds;
            BackColor = Color.Black;
            ShowInTaskbar = false;
        }

        /// <summary>
        /// Fills the window with a control. Its X window moves along with the player's video inside
        /// it, so playback goes on undisturbed; Dispose puts the control back where it was. Its bounds
        /// are set, not its Dock: Mono gives a control leaving Dock its old bounds without resizing
        /// its X window, and the video would stay screen-sized.
        /// </summary>
        private FullScreenWindow(Control video) : this((Action<Message>)null)
        {
            this.video = video;
            parent = video.Parent;
            bounds = video.Bounds;
            Controls.Add(video);
            video.Bounds = ClientRectangle;
        }

        /// <summary>
        /// Shows the control over the whole screen, or back in its place: returns the window that
        /// shows it, or null.
        /// </summary>
        public static FullScreenWindow Switch(FullScreenWindow window, Control video, bool fullScreen)
        {
            if (fullScreen && window == null)
            {
                window = new FullScreenWindow(video);
                window.Show();
            }
            else if (!fullScreen && window != null)
            {
                window.Dispose();
                window = null;
            }
            return window;
        }

        protected override void WndProc(ref Message m)
        {
            if (input != null && ((m.Msg >= 0x0100 && m.Msg <= 0x0109) || (m.Msg >= 0x0200 && m.Msg <= 0x020E)))
            {
                input(m);
            }
            base.WndProc(ref m);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && video != null)
            {
                parent.Controls.Add(video);
                video.Bounds = bounds;
            }
            base.Dispose(disposing);
        }
    }
}
