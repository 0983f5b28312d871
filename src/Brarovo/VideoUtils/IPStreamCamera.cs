/*
 * Records a camera's MJPEG stream into an AVI file without re-encoding. Init builds an MJPEGSource
 * from the settings, and StartSaveFile names the file and starts that source. Each raw frame then
 * arrives on the source's worker thread and is written under lockFile, which also guards the
 * writer and savingFile against StartSaveFile and StopSaveFile on the caller's thread. Source
 * errors and write failures go out through ErrorEvent with the device Guid. The view members do
 * nothing.
 */
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using log4net;
using Brarovo.VideoUtils.Protocol;

namespace Brarovo.VideoUtils
{
    /// <summary>
    /// Driver of cameras giving an MJPEG stream over HTTP (D-Link DCS-910/2130, TRENDnet TV-IP110,
    /// generic MJPEG cameras): records the JPEG frames unchanged into an MJPG AVI file. It has no
    /// view of its own; IPCameraStreamViewControl shows these cameras.
    /// </summary>
    public class IPStreamCamera : IIPCamera
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(IPStreamCamera));

        /// <summary>
        /// Shared by the worker thread's frame handler and the start and stop calls; while
        /// savingFile is null, frames are dropped.
        /// </summary>
        private readonly object lockFile = new object();
        private readonly FPSCounter fpsCounter = new FPSCounter();
        private IPCameraSettings config;
        private Guid deviceId;
        private MJPEGSource source;
        private AviWriter writer;
        private string savingFile;

        public event NewFileEventHandler NewFileEvent;
        public event ErrorEventHandler ErrorEvent;

        public bool Init(IPCameraSettings newConfig)
        {
            // Close stops any previous source and closes its file before the source is replaced.
            Close();
            config = newConfig;
            // config.Id must be a Guid string, or the Guid constructor throws before any source is
            // made.
            deviceId = new Guid(config.Id);
            source = new MJPEGSource(IPCameraUtils.GetCameraUrl(config), config.Login, config.Password);
            source.NewRawFrame += source_NewRawFrame;
            source.CameraError += source_CameraError;
            fpsCounter.Reset();
            return true;
        }

        #region ICameraDriver

        /// <summary>
        /// Connects to the camera and records into path\fileName.avi (a new Guid name when fileName
        /// is empty). The file is created, and NewFileEvent raised, when its first frame comes.
        /// </summary>
        public string StartSaveFile(string path, string fileName)
        {
            if (!Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }
            lock (lockFile)
            {
                // A new file while recording closes the current one.
                if (writer != null)
                {
                    writer.Close();
                    writer = null;
                }
                // The extension is forced, so "cam1" and "cam1.mp4" both become path\cam1.avi.
                savingFile = Path.Combine(path, Path.ChangeExtension(string.IsNullOrEmpty(fileName) ? Guid.NewGuid().ToString() : fileName, "avi"));
            }
            Log.Info("StartSaveFile " + savingFile);
            // Start does nothing when the source is already running. Starting a new file while
            // recording therefore keeps the connection, and the next frame opens the new file.
            source.Start();
            return savingFile;
        }

        /// <summary>
        /// Disconnects first, so the file is closed after its last frame.
        /// </summary>
        public void StopSaveFile()
        {
            if (source != null)
            {
                // Stop aborts the request and waits for the worker thread, so the frame handler
                // has normally finished before the writer is closed below.
                source.Stop();
            }
            lock (lockFile)
            {
                if (writer != null)
                {
                    writer.Close();
                    writer = null;
                }
                savingFile = null;
            }
        }

        public double GetEncodingTime(string fileName)
        {
            return IPCameraUtils.GetAviFileLength(fileName);
        }

        public bool IsCameraStopped()
        {
            // True before Init, and once the worker thread has ended, whether through Stop or a
            // lost connection.
            return source == null || !source.IsRunning;
        }

        public void Close()
        {
            StopSaveFile();
        }

        public void Dispose()
        {
            Close();
        }

        #endregion

        private void source_NewRawFrame(object sender, CameraRawEventArgs e)
        {
            lock (lockFile)
            {
                // Not recording, or a write has failed since the last StartSaveFile.
                if (savingFile == null)
                {
                    return;
                }
                try
                {
                    // The file is made lazily: its size comes from decoding the first frame, which
                    // is then written unchanged like every later one.
                    if (writer == null)
                    {
                        using (var bmp = new Bitmap(new MemoryStream(e.data, e.offset, e.length)))
                        {
                            writer = new AviWriter(savingFile, bmp.Width, bmp.Height);
                        }
                        NewFileEvent?.Invoke(deviceId, new NewFileArg(savingFile));
                    }
                    // e.data is the source's read buffer and is valid only during this call, so
                    // the frame has to be written before the handler returns.
                    writer.AddFrame(e.data, e.offset, e.length);
                }
                catch (Exception ex)
                {
                    Log.Error("Failed to write " + savingFile, ex);
                    // Clearing savingFile drops later frames until StartSaveFile names a new file;
                    // the driver restart is requested through ErrorEvent.
                    savingFile = null;
                    ErrorEvent?.Invoke(deviceId, new ErrorArg(global::VideoUtils.Properties.Resources.IPStreamCameraError + ": " + ex.Message,
                                                              ErrorArg.ErrorActionEnum.RestartDriver));
                }
            }
        }

        private void source_CameraError(object sender, CameraErrorEventArgs e)
        {
            // MJPEGSource raises all its errors with BStop true, so each of them asks for a driver
            // restart.
            ErrorEvent?.Invoke(deviceId, new ErrorArg(e.ErrorMessage,
                                                      e.BStop ? ErrorArg.ErrorActionEnum.RestartDriver : ErrorArg.ErrorActionEnum.Nothing));
        }

        #region ICameraViewControl: IPCameraFactory.CreateView shows these cameras through IPCameraStreamViewControl

        public bool CreateView(Control parent, IPCameraSettings newConfig)
        {
            return false;
        }

        public void Start()
        {
        }

        public void Stop()
        {
        }

        public void SetSize(Size newSize)
        {
        }

        public Control GetControl()
        {
            return null;
        }

        public bool Visible
        {
            set { }
        }

        public bool IsSupportSound()
        {
            return false;
        }

        public void SetSound(bool on)
        {
        }

        public double? GetFps()
        {
            // Null before Init; otherwise computed from the source's running frame total.
            return source == null ? (double?)null : fpsCounter.GetFps(source.FramesReceived);
        }

        #endregion
    }
}
