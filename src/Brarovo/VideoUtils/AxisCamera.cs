using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using AxAXISMEDIACONTROLLib;
using Brarovo.VideoUtils.Install;
using Brarovo.VideoUtils.Protocol;
using log4net;

namespace Brarovo.VideoUtils
{
    /// <summary>
    /// IP Camera Axis: live view and recording through the Axis Media Control.
    /// </summary>
    public class AxisCamera : IIPCamera, ICameraDriver, IDisposable, ICameraViewControl
    {
        private static readonly ILog LOG = LogManager.GetLogger(typeof(AxisCamera));

        private const int PLAYWIDTH = 640;
        private const int PLAYHEIGHT = 480;

        private AxAxisMediaControl ax;
        private Form stubForm;

        private IPCameraSettings config;
        private bool viewOpened;
        private string recordFile;

        private Control tmp;

        #region ICameraViewControl

        public event NewFileEventHandler NewFileEvent;
        public event ErrorEventHandler ErrorEvent;

        /// <summary>
        /// Builds the media control and places it either inside a fill-docked wrapper in the
        /// parent or, with no parent, on a hidden stub form that is never shown.
        /// </summary>
        public void CreateAx(Control parent, IPCameraSettings config)
        {
            // check Axis Media Control registration.
            if (!InstallHelper.IsExistCLSID("CLSID\\{745395C8-D0E1-4227-8586-624CA9A10A8D}"))
            {
                throw new Exception(global::VideoUtils.Properties.Resources.AxisCameraUnregisteredComponentAxisMediaControl);
            }

            try
            {
                this.config = config;

                ax = new AxAxisMediaControl();
                ((System.ComponentModel.ISupportInitialize)(ax)).BeginInit();
                ax.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
                ax.Enabled = true;
                ax.Location = new Point(0, 0);
                ax.Name = "ax";
                System.ComponentModel.ComponentResourceManager resources =
                    new System.ComponentModel.ComponentResourceManager(typeof(AxisCamera));
                // VideoPlayerAxis reads the same key, so it must stay "ax.OcxState".
                ax.OcxState = ((System.Windows.Forms.AxHost.State)(resources.GetObject("ax.OcxState")));
                ax.Size = parent != null ? parent.Size : new Size(PLAYWIDTH, PLAYHEIGHT);

                if (parent != null)
                {
                    tmp = new Control();
                    tmp.Location = parent.Location;
                    tmp.Size = parent.Size;
                    tmp.Name = "tmp";
                    tmp.Dock = DockStyle.Fill;
                    parent.Controls.Add(tmp);
                    tmp.Controls.Add(ax);
                }
                else
                {
                    stubForm = new Form();
                    stubForm.Controls.Add(ax);
                }

                ((System.ComponentModel.ISupportInitialize)(ax)).EndInit();

                ax.ShowStatusBar = false;
                ax.ShowToolbar = false;
                ax.OnError += ax_OnError;
            }
            catch (Exception ex)
            {
                LOG.Error("failed create Ax", ex);
                throw;
            }
        }

        public double? GetFps()
        {
            return null;
        }

        public bool IsSupportSound()
        {
            return true;
        }

        public void SetSound(bool on)
        {
            config.WriteAudio = on;
            ax.Mute = !on;
        }

        /// <summary>
        /// When the control already exists, only the parent is refreshed; config is ignored in
        /// that case.
        /// </summary>
        public bool CreateView(Control parent, IPCameraSettings config)
        {
            if (ax == null)
            {
                CreateAx(parent, config);
                Init(config);
            }
            return true;
        }

        public Control GetControl()
        {
            return tmp;
        }

        public void Start()
        {
            StartView();
        }

        public void Stop()
        {
            StopView();
        }

        public void SetSize(Size newSize)
        {
            ax.Size = newSize;
            ax.Invalidate();
        }

        #endregion

        public bool Visible
        {
            set
            {
                tmp.Visible = value;
            }
        }

        public double GetEncodingTime(string fileName)
        {
            // encodingTime in seconds, read from the AVI header of the recording
            return IPCameraUtils.GetAviFileLength(fileName);
        }

        /// <summary>
        /// Creates a parentless control when none exists and gives it the stream address of the
        /// model's stream type with the camera's credentials.
        /// </summary>
        public bool Init(IPCameraSettings config)
        {
            this.config = config;

            if (ax == null)
            {
                CreateAx(null, config);
            }

            ax.MediaUsername = config.Login;
            ax.MediaPassword = config.Password;
            ax.MediaURL = IPCameraUtils.GetCameraUrl(config);
            ax.Mute = !config.WriteAudio;

            viewOpened = false;
            return true;
        }

        public void Close()
        {
            StopView();
            StopSaveFile();
        }

        /// <summary>
        /// True while the control does not report playing (status bit 0x02).
        /// </summary>
        public bool IsCameraStopped()
        {
            return (ax.Status & AxAxisMediaControl.StatusPlaying) == 0;
        }

        public void Dispose()
        {
            Close();
        }

        private bool StartView()
        {
            ax.Play();
            viewOpened = true;
            return true;
        }

        private void StopView()
        {
            if (viewOpened)
            {
                ax.Stop();
                viewOpened = false;
            }
        }

        private void ax_OnError(object sender, _IAxisMediaControlEvents_OnErrorEvent e)
        {
            LOG.Error("Axis Media Control: " + e.theErrorInfo);
            if (ErrorEvent != null)
            {
                ErrorEvent(new Guid(config.Id), new ErrorArg(e.theErrorInfo, ErrorArg.ErrorActionEnum.RestartDriver));
            }
        }

        #region save file

        /// <summary>
        /// Records the camera stream into a new AVI file in path and reports it by NewFileEvent.
        /// </summary>
        public string StartSaveFile(string path, string fileName)
        {
            // create path.
            if (!Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }

            recordFile = Path.Combine(path, Guid.NewGuid() + ".avi");
            ax.StartRecordMedia(recordFile);
            viewOpened = true;

            if (NewFileEvent != null)
            {
                NewFileEvent(new Guid(config.Id), new NewFileArg(recordFile, IPCameraUtils.ToUnixTime(DateTime.Now)));
            }
            return recordFile;
        }

        /// <summary>
        /// stop save video file; the view goes on when it was open.
        /// </summary>
        public void StopSaveFile()
        {
            if (recordFile != null)
            {
                ax.StopRecordMedia();
                recordFile = null;
            }
        }

        #endregion
    }
}
