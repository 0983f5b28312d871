/*
 * Drives one camera model through an ActiveX viewer control (ax). The control shows live video,
 * toggles audio and zoom, and records to disk. CreateAx builds the control and hosts it in a
 * fill-docked wrapper inside a given parent, or in a hidden stub form when there is no parent.
 * Init creates the control itself if needed, feeds it credentials, ports, header values and the
 * camera address, and posts a login carrying the random cookie made in CreateAx. StartView and
 * StopView open and close the viewer and keep viewOpened in step with it. StartSaveFile and
 * StopSaveFile start and stop recording together with a file watcher that raises NewFileEvent for
 * each new .sub file.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Threading;
using System.Drawing;
using System.IO;
using System.Security.Cryptography;
using Brarovo.Framework.Common;
using Brarovo.VideoUtils.Install;
using Brarovo.VideoUtils.Protocol;
using log4net;
using System.Net;
using AxWISVIEWERLib;

namespace Brarovo.VideoUtils
{
    /// <summary>
    /// IP Camera D-Link DCS-950
    /// </summary>
    public class DLink950: IIPCamera, ICameraDriver, IDisposable, ICameraViewControl
    {
        private static readonly ILog LOG = LogManager.GetLogger(typeof(DLink950));

        /// <summary>
        /// Size that SetSize restores the viewer to before centring it; Init sets its own 640 by
        /// 460 instead.
        /// </summary>
        private const int PLAYWIDTH = 640;
        private const int PLAYHEIGHT = 480;

        /// <summary>
        /// Null until CreateAx runs and again after Dispose; every viewer, audio and recording call
        /// goes through it.
        /// </summary>
        private AxWisViewer ax;
        /// <summary>
        /// Hidden host form, created only when CreateAx gets a null parent, so the control still
        /// has a container.
        /// </summary>
        private Form stubForm;
        private FileSystemWatcher fileWatcher;

        private IPCameraSettings config;
        /// <summary>
        /// True between StartView and StopView. StopView closes nothing while it is false,
        /// StartSaveFile opens the view first when it is false, and Init clears it.
        /// </summary>
        private bool viewOpened;

        /// <summary>
        /// Set by CreateView; InitContextMenu builds the menu only when this is non-null.
        /// </summary>
        private Control parent;
        /// <summary>
        /// Zoom state shown by the check mark of menu item 1; reset to false whenever the menu is
        /// rebuilt.
        /// </summary>
        private bool zoomin;
        /// <summary>
        /// Fill-docked wrapper in the parent that holds ax. It is null when the viewer lives on the
        /// stub form, in which case GetControl returns null and Visible and SetSize cannot work.
        /// </summary>
        private Control tmp;
        /// <summary>
        /// Replaced by a fresh random value in CreateAx.
        /// </summary>
        private string rndCookie = "121221112344123";
        private EventWaitHandle initWaitHandle = new EventWaitHandle(false, EventResetMode.AutoReset);

        #region ICameraViewControl

        public event NewFileEventHandler NewFileEvent;
        public event ErrorEventHandler ErrorEvent;

        /// <summary>
        /// Throws before config or the cookie is touched when the viewer's class id is not
        /// registered. It then draws 15 random bytes and keeps each one modulo 9 as a digit, so the
        /// cookie is 15 digits from 0 to 8; a byte of 200 gives 200 % 9 = 2. The control is sized
        /// 640 by 480 and its OcxState is loaded from this class's resources. Any failure is logged
        /// and thrown again.
        /// </summary>
        public void CreateAx(Control parent, IPCameraSettings config)
        {
            // check wisport registration.
            if (!InstallHelper.IsExistCLSID("CLSID\\{EFFDEEEC-F9E1-4461-91D2-DAEB8CC595F1}"))
            {
                throw new Exception(global::VideoUtils.Properties.Resources.DLink950UnregisteredComponentCSViewer);
            }

            try
            {
                this.config = config;

                var cookieBuffer = new System.Text.StringBuilder(15);
                var rndBytes = new byte[15];
                using (var rnd = RandomNumberGenerator.Create())
                {
                    rnd.GetBytes(rndBytes);
                }
                for (int i = 0; i < 15; i++)
                {
                    cookieBuffer.Append(rndBytes[i] % 9);
                }
                // This must run before Init, which sends rndCookie both as the client cookie and
                // in the login post.
                rndCookie = cookieBuffer.ToString();

                ax = new AxWisViewer();
                ((System.ComponentModel.ISupportInitialize)(ax)).BeginInit();
                ax.Enabled = true;
                ax.Location = new System.Drawing.Point(3, 3);
                ax.Name = "ax";
                System.ComponentModel.ComponentResourceManager resources = 
                    new System.ComponentModel.ComponentResourceManager(typeof(DLink950));
                ax.OcxState = ((System.Windows.Forms.AxHost.State)(resources.GetObject("ax.OcxState")));
                ax.Size = new System.Drawing.Size(PLAYWIDTH, PLAYHEIGHT);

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
            }
            catch (Exception ex)
            {
                LOG.Error("failed create Ax", ex);
                throw ex;
            }
        }

        /// <summary>
        /// No frame rate is reported for this camera.
        /// </summary>
        public double? GetFps()
        {
            return null;
        }

        private void ContextMenu_Popup(object sender, EventArgs e)
        {
        }

        public bool IsSupportSound()
        {
            return true;
        }

        /// <summary>
        /// The sound item at index 0 of the context menu is ticked here when the menu exists; that
        /// is only so after CreateView with a non-null parent.
        /// </summary>
        public void SetSound(bool on)
        {
            // The setting is stored first so that a later StartView turns audio back on when it is
            // set; the viewer is then told at once.
            config.WriteAudio = on;
            if (config.WriteAudio)
            {
                ax.AudioStart();
            }
            else
            {
                ax.AudioStop();
            }
            if (tmp?.ContextMenu != null)
            {
                tmp.ContextMenu.MenuItems[0].Checked = config.WriteAudio;
            }
        }

        /// <summary>
        /// Rebuilds the menu on the wrapper each time it runs: item 0 toggles sound and item 1
        /// toggles zoom. SetSound relies on sound staying at index 0. Without a parent there is no
        /// wrapper, so nothing is built.
        /// </summary>
        private void InitContextMenu()
        {
            if (parent != null)
            {
                zoomin = false;
                tmp.ContextMenu = new ContextMenu();
                tmp.MouseClick += tmp_MouseClick;
                // Acts on the current value before flipping it: with audio on, it stops audio,
                // then stores off and unticks the item.
                tmp.ContextMenu.MenuItems.Add(global::VideoUtils.Properties.Resources.DLink2121Sound, (a, b) =>
                {
                    if (config.WriteAudio)
                    {
                        ax.AudioStop();
                    }
                    else
                    {
                        ax.AudioStart();
                    }
                    config.WriteAudio = !config.WriteAudio;
                    tmp.ContextMenu.MenuItems[0].Checked = config.WriteAudio;
                });
                // From normal view it holds pan and tilt at 0 and calls ZoomIn(1); from zoomed
                // view it calls ZoomIn(0). The flag then flips, and item 1 is ticked or unticked
                // to match.
                tmp.ContextMenu.MenuItems.Add(global::VideoUtils.Properties.Resources.DLink2121Zooming, (a, b) =>
                {
                    if (zoomin)
                    {
                        ax.ZoomIn(0); // zoom to normal
                    }
                    else
                    {
                        ax.PanTilt(0); // Don't move
                        ax.ZoomIn(1);
                    }                 
                    zoomin = !zoomin;
                    tmp.ContextMenu.MenuItems[1].Checked = zoomin;
                });
            }
        }

        private void tmp_MouseClick(object sender, MouseEventArgs e)
        {
        }

        /// <summary>
        /// When the viewer already exists, only the parent and menu are refreshed (a viewer built
        /// by Init on the stub form moves into a wrapper in the parent); config is ignored in that
        /// case.
        /// </summary>
        public bool CreateView(Control parent, IPCameraSettings config)
        {
            // Stored before anything else so that InitContextMenu below sees the new parent.
            this.parent = parent;
            if (ax == null)
            {
                // CreateAx builds the wrapper in parent when one is given; Init then configures
                // the new viewer and posts the login.
                CreateAx(parent, config);
                Init(config);
            }
            else if (parent != null && tmp == null)
            {
                tmp = new Control { Location = parent.Location, Size = parent.Size, Name = "tmp", Dock = DockStyle.Fill };
                parent.Controls.Add(tmp);
                tmp.Controls.Add(ax);
            }
            if (parent != null)
            {
                // Runs on every call with a parent, replacing any earlier menu and resetting the
                // zoom flag.
                InitContextMenu();
            }
            return true;
        }

        /// <summary>
        /// Returns the wrapper, or null when the viewer is hosted on the stub form.
        /// </summary>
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

        /// <summary>
        /// Resets ax to 640 by 480 and centres it in newSize. For 800 by 600 the offsets are 160
        /// and 120, so ax sits at (80, 60). A smaller area gives negative offsets and crops equally
        /// on both sides. Needs tmp, so a parent must have been given.
        /// </summary>
        public void SetSize(Size newSize)
        {
            ax.Width = PLAYWIDTH;
            ax.Height = PLAYHEIGHT;

            int plusX = newSize.Width - ax.Size.Width;
            int plusY = newSize.Height - ax.Size.Height;

            ax.Location = new Point(plusX / 2, plusY / 2);
            ax.Invalidate();

            tmp.Invalidate();
            tmp.Update();
        }

        #endregion

        /// <summary>
        /// Set-only, and works only once the wrapper exists.
        /// </summary>
        public bool Visible
        {
            set
            {
                tmp.Visible = value;
            }
        }

        public double GetEncodingTime(string fileName)
        {
            // encodingTime in seconds, but driver doesn't provide this
            return IPCameraUtils.GetAviFileLength(fileName);
        }

        /// <summary>
        /// Sets credentials, the base and stream ports and the client header values on the viewer.
        /// It then posts the login through SendPostAndCookies before setting the remote address.
        /// The viewer is sized 640 by 460 here, and viewOpened is cleared so that the next
        /// StartSaveFile opens the view.
        /// </summary>
        public bool Init(IPCameraSettings config)
        {
            this.config = config;

            if (ax == null)
            {
                // With no control yet, the viewer is built on the hidden stub form.
                CreateAx(null, config);
            }

            // set video attributes.
            ax.Width = 640;
            ax.Height = 460;

            // set IP camera information.
            ax.SetID = config.Login;
            ax.SetPwd = config.Password;
            ax.SetBasePortNumber("5000");
            ax.SetStreamPortNumber("5001");

            // set dummy header information.
            ax.SetClientCookie(rndCookie);
            ax.SetFirmwareVer("1.69.0407.2006");
            ax.SetModelID("1200");

            // add cookies id in HEADER
            SendPostAndCookies();

            ax.SetRemoteIP(config.CameraIP);

            viewOpened = false;
            return true;
        }

        /// <summary>
        /// Stops viewing before stopping recording, and does nothing when no viewer exists.
        /// </summary>
        public void Close()
        {
            if (ax != null)
            {
                StopView();
                StopSaveFile();
            }
        }

        /// <summary>
        /// Logs the viewer's status and returns false whatever the status is.
        /// </summary>
        public bool IsCameraStopped()
        {
            int status = 0;
            status = ax.Status(ref status);
            LOG.Info("Status: " + status);
            return false;
        }

        /// <summary>
        /// Close runs first because it still needs ax; the viewer and stub form are then disposed
        /// and set to null.
        /// </summary>
        public void Dispose()
        {
            Close();
            if (ax != null)
            {
                ax.Dispose();
                ax = null;
            }
            if (stubForm != null)
            {
                stubForm.Dispose();
                stubForm = null;
            }
            initWaitHandle.Close();
        }

        /// <summary>
        /// Opens the viewer, starts audio when config asks for it and marks the view open; it
        /// always returns true.
        /// </summary>
        private bool StartView()
        {
            ax.ViewerOpen();
            if (config.WriteAudio)
            {
                ax.AudioStart();
            }
            viewOpened = true;
            return true;
        }

        /// <summary>
        /// Acts only while viewOpened is set. Audio is stopped only when the viewer's status call
        /// returns 0, but the viewer is closed in either case.
        /// </summary>
        private void StopView()
        {
            if (viewOpened)
            {
                int status = 0;
                status = ax.Status(ref status);
                if (status == 0)
                {
                    ax.AudioStop();
                }
                ax.ViewerClose();
                viewOpened = false;
            }
        }

        private void ax_ConnStatus(object sender, _DWisViewerEvents_ConnStatusEvent e)
        {
        }

        #region fileWatcher;

        /// <summary>
        /// save file in path.
        /// </summary>
        /// <param name="path">destination for storing the video.</param>
        [STAThread]
        public string StartSaveFile(string path, string fileName)
        {
            // If no view is open, StartView opens one first, including audio when configured.
            if (!viewOpened)
            {
                StartView();
            }

            // create path.
            if (!Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }

            // starting file watcher.
            fileWatcher?.Dispose();
            // Any earlier watcher is disposed first, so only the current folder reports files;
            // each new .sub file in path calls fileWatcher_Created.
            fileWatcher = IPCameraUtils.CreateFileWatcher(path, "*.sub", fileWatcher_Created);

            // specify the destination for storing the video.
            ax.SetFilePath(path);

            Thread.Sleep(1000);
            // record video.
            ax.StartVideoRecord();
            // Returns null; recorded file names reach callers through NewFileEvent.
            return null;
        }

        private void WorkerThread()
        {
            ax.Invoke(new MethodInvoker(() =>
            {
                StartView();
            }));
        }

        /// <summary>
        /// stop save video file.
        /// </summary>
        public void StopSaveFile()
        {
            // Events are switched off before disposal, so the watcher reports no more files.
            if (fileWatcher != null)
            {
                fileWatcher.EnableRaisingEvents = false;
                fileWatcher.Dispose();
                fileWatcher = null;
            }
            int status = 0;
            // A failure to stop recording is logged with the viewer's status and not rethrown, so
            // Close and Dispose carry on.
            try
            {
                ax.StopVideoRecord();
            }
            catch (Exception ex)
            {
                status = ax.Status(ref status);
                LOG.Error("Failed StopVideoRecord, status=" + status, ex);
            }
        }

        /// <summary>
        /// event occures when file created.
        /// </summary>
        private void fileWatcher_Created(object sender, FileSystemEventArgs e)
        {
            // Reports the .avi name for each new .sub file, with the current time in Unix form as
            // its start; for example, rec1.sub becomes rec1.avi in the same folder. config.Id must
            // be a Guid string, or new Guid throws.
            if (NewFileEvent != null)
            {
                NewFileEvent(new Guid(config.Id), new NewFileArg(Path.ChangeExtension(e.FullPath, "avi"),
                                                                  IPCameraUtils.ToUnixTime(DateTime.Now)));
            }
        }

        #endregion

        #region Private functions
        /// <summary>
        /// Logs in over HTTP. The AGID cookie carries rndCookie for the login form path on the
        /// camera host. The body holds f_LOGIN with the viewer's encode() result and f_CookieValue
        /// with the same cookie value that Init passes to SetClientCookie.
        /// </summary>
        private void SendPostAndCookies()
        {
            List<Cookie> cookies = new List<Cookie>();
            cookies.Add(new Cookie("AGID", rndCookie, "/goform/formLogin", config.CameraIP));
            string postData = "f_LOGIN=" + ax.encode() + ";f_CookieValue=" + rndCookie;
            IPCameraUtils.SendPost("http://" + config.CameraIP, postData, config.Login, config.Password, cookies, false);
        }
        #endregion
    }
}
