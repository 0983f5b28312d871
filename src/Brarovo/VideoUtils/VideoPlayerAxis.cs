/*
 * Hosts an Axis media ActiveX player behind IVideoPlayer. SetWindowsControl must run first: it
 * builds the player, nests it in a fill-docked wrapper inside the caller's control and hooks the
 * player's error and status events. Until then, the forwarding methods dereference a null player.
 * Setup and player errors reach callers as FatalError through PlayerEvent, and a finished clip is
 * reported through EndClip. RemoveWindowsControl takes the wrapper out and disposes it.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using AxAXISMEDIACONTROLLib;
using System.Resources;
using System.Drawing;

namespace Brarovo.VideoUtils
{
    public class VideoPlayerAxis : IVideoPlayer
    {
        /// <summary>
        /// Created by SetWindowsControl; every playback method forwards to it.
        /// </summary>
        AxAxisMediaControl axControl;
        /// <summary>
        /// Wrapper between the caller's control and the player, so one Remove and Dispose detaches
        /// both; null when nothing is attached.
        /// </summary>
        System.Windows.Forms.Control tmp;

        /// <summary>
        /// Raised with FatalError for exceptions during setup and for the player's own errors.
        /// </summary>
        public event VideoPlayerEventHandler PlayerEvent;
        /// <summary>
        /// Raised with null event args when a clip stops playing.
        /// </summary>
        public event VideoPlayerEndClip EndClip;

        #region IVideoPlayer implementation

        public void SetWindowsControl(System.Windows.Forms.Control control)
        {
            {
                try
                {
                    // Properties are set between BeginInit and EndInit, the usual AxHost order, so
                    // the saved OcxState is applied when initialization ends.
                    axControl = new AxAxisMediaControl();
                    ((System.ComponentModel.ISupportInitialize)(this.axControl)).BeginInit();
                    this.axControl.Anchor = ((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                                | System.Windows.Forms.AnchorStyles.Left)
                                | System.Windows.Forms.AnchorStyles.Right;
                    this.axControl.Enabled = true;
                    this.axControl.Location = new System.Drawing.Point(8, 8);
                    this.axControl.Name = "axControl";
                    System.Resources.ResourceManager resources = new ResourceManager(typeof(AxisCamera));
                    // The initial ActiveX state comes from the resources of the AxisCamera type,
                    // under the key ax.OcxState.
                    this.axControl.OcxState = (System.Windows.Forms.AxHost.State)(resources.GetObject("ax.OcxState"));
                    this.axControl.Size = new System.Drawing.Size(368, 312);
                    this.axControl.TabIndex = 0;
                    this.axControl.TabStop = false;

                    tmp = new System.Windows.Forms.Control();
                    tmp.Location = control.Location;
                    tmp.Size = control.Size;
                    tmp.Name = "tmp";
                    // Fill docking makes the wrapper follow the host's size, and the player's
                    // four-side anchors keep its edge distances fixed as the wrapper resizes.
                    tmp.Dock = DockStyle.Fill;
                    control.Controls.Add(tmp);

                    tmp.Controls.Add(this.axControl);

                    ((System.ComponentModel.ISupportInitialize)(this.axControl)).EndInit();

                    // Set only after EndInit and after the player has a parent, since AxHost needs
                    // the underlying ActiveX object created before its properties can be written.
                    axControl.ShowStatusBar = false;
                    axControl.ShowToolbar = false;

                    axControl.OnError += axControl_OnError;
                    axControl.OnStatusChange += axControl_OnStatusChange;
                }
                catch ( Exception exc)
                {
                    // A failure is reported, not rethrown; with no subscriber it is dropped
                    // silently.
                    if(this.PlayerEvent != null)
                        PlayerEvent(this, new VideoPlayerEventArgs(VideoPlayerEventArgs.EvType.FatalError, exc.Message));
                }
            }
        }

        public void RemoveWindowsControl(Control control)
        {
            if (tmp != null )
            {
                control.Controls.Remove(tmp);
                // Disposing the wrapper disposes the player in it.
                tmp.Dispose();
                tmp = null;
            }
        }

        void axControl_OnStatusChange( object sender, AxAXISMEDIACONTROLLib._IAxisMediaControlEvents_OnStatusChangeEvent e )
        {
            // Проверяем во время или после играния ролика
            bool Old = ( e.theOldStatus & 0x02 ) != 0;
            // EndClip fires only on the transition where bit 0x02 was set in the old status and is
            // clear in the new one; a status that keeps or gains the bit raises nothing.
            bool New = ( e.theNewStatus & 0x02 ) != 0;
            if( Old && !New )
            {
                // Ролик закончен и необходим перезапуск
                if( EndClip != null )
                    EndClip( this, null );
            }
        }
        private void axControl_OnError( object sender, AxAXISMEDIACONTROLLib._IAxisMediaControlEvents_OnErrorEvent e )
        {
            if(this.PlayerEvent != null)
                PlayerEvent(this, new VideoPlayerEventArgs(VideoPlayerEventArgs.EvType.FatalError, e.theErrorInfo));
        }

        public bool OpenFile(string newFileName)
        {
            axControl.MediaFile = newFileName;
            // Returns true whatever the player does with the path.
            return true;
        }

        public void CloseFile()
        {
        }

        public void Play()
        {
            axControl.Play();
        }

        /// <summary>
        /// newFileName is not used.
        /// </summary>
        public void Stop( string newFileName )
        {
            axControl.Stop();
        }
        public void Pause()
        {
            axControl.Pause();
        }

        public long GetDuration()
        {
            return axControl.Duration;
        }

        /// <summary>
        /// Always throws NotSupportedException.
        /// </summary>
        public bool CanNavigate()
        {
            throw new NotSupportedException();
        }

        public long GetCurrentPosition()
        {
            return axControl.CurrentPosition;
        }

        public bool SetCurrentPosition(long pos)
        {
            // The position is narrowed to int before it is handed to the player.
            axControl.CurrentPosition = (int) pos;
            return true;
        }

        public double GetDurationSec()
        {
            // Raw player units divided by 1000.0, so 2500 gives 2.5.
            return axControl.Duration / 1000.0;
        }

        public double GetCurrentPositionSec()
        {
            return axControl.CurrentPosition / 1000.0;
        }

        public bool SetCurrentPositionSec(double offset,double pos,string newFileName)
        {
            // Inverse of GetCurrentPositionSec: 2.5 becomes 2500, and the cast truncates, so
            // 1.2345 becomes 1234. offset and newFileName are not used.
            axControl.CurrentPosition = (int)(pos * 1000.0);
            return true;
        }

        public void SetRate(double rate)
        {
        }

        public Bitmap CreateSnapshort(double position)
        {
            throw new NotSupportedException();
        }
     
        public bool FullScreen
        {
            get
            {
                return axControl.FullScreen;
            }
            set
            {
                axControl.FullScreen = value;
            }
        }

        #endregion

    }
}
