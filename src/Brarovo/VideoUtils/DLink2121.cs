/*
 * Drives a network camera through a hosted ActiveX streaming control, for live viewing inside a
 * WinForms parent and for recording to AVI files. Init or CreateView first make sure the component
 * is installed and the control created (InstallComponent, CreateAx), then apply stream type,
 * proxy, host and credentials; CreateView also places the control in the caller's parent and
 * builds a context menu. StartSaveFile points recording at a fresh temporary folder and watches
 * it. FileWatcherCreated and StopSaveFile then move each finished file up into the target folder
 * under a GUID name, with lockLastSavedPath serializing that shared file state between caller and
 * watcher threads.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using log4net;
using Microsoft.Win32;

using Brarovo.VideoUtils.Install;
using Brarovo.VideoUtils.Protocol;

namespace Brarovo.VideoUtils
{
  public class DLink2121 : IIPCamera
  {
    private static readonly ILog Log = LogManager.GetLogger(typeof(DLink2121));

    /// <summary>
    /// Watches the current temporary recording folder and its subfolders for new .avi files;
    /// replaced on each StartSaveFile and disposed in StopSaveFile.
    /// </summary>
    private FileSystemWatcher fileWatcher;

    private IPCameraSettings config;
    private AxDcsCliCtrlLib.AxDCSStrmControl dcscontrol1;
    /// <summary>
    /// Wrapper control added to a caller's parent; it hosts the ActiveX control and is what
    /// GetControl returns, so it stays null when no parent was ever given.
    /// </summary>
    private Control tmp;
    /// <summary>
    /// Form that is never shown here, hosting the ActiveX control when it is created without a
    /// parent; disposed by Close.
    /// </summary>
    private Form stubForm;
    /// <summary>
    /// Static, so installation attempts from every instance of this class go through one lock.
    /// </summary>
    private static readonly object lockInstallCtrl = new object();
    /// <summary>
    /// Null means installation has not been checked yet; true or false caches the last outcome so
    /// later calls skip the install work.
    /// </summary>
    private bool? isInstalled;
    private const int InstallCtrlTimeoutMs = 800;
    /// <summary>
    /// StartSaveFile polls every 100 ms, so this allows about 100 checks for a live stream before
    /// giving up.
    /// </summary>
    private const int LiveStreamTimeoutMs = 10000;

    public event NewFileEventHandler NewFileEvent;
    public event ErrorEventHandler ErrorEvent;

    public double GetEncodingTime(string fileName)
    {
      return IPCameraUtils.GetAviFileLength(fileName);
    }

    /// <summary>
    /// Applies the settings to the ActiveX control, creating it on the hidden form first if no
    /// control exists yet, and throws NotSupportedException if it is still null. The Guid
    /// constructor throws when config.Id is not a GUID string; otherwise the method returns true.
    /// </summary>
    public bool Init(IPCameraSettings newConfig)
    {
      config = newConfig;
      deviceId = new Guid(config.Id);

      if (dcscontrol1 == null)
      {
        CreateAx(null);
      }

      if (dcscontrol1 == null)
      {
        throw new NotSupportedException("dcscontrol1 = null");
      }

      dcscontrol1.AllowDblClickFullScreen = 0;
      Log.Info("config.StreamType=" + config.StreamType);
      if (config.StreamType == VideoStreamType.MJpeg)
      {
        Log.Info("Create mjpg stream");
        dcscontrol1.SetStreamType(1);
      } else
      {
        Log.Info("Create mpeg4 stream");
        dcscontrol1.SetStreamType(0);
      }

      // Proxy ?
      var useProxy = dcscontrol1.GetIEProxyEnable();
      // The proxy flag, host and port are read from the system Internet Explorer settings through
      // the control and handed back to it; host and port are applied only when the flag is 1.
      string tmpProxy = dcscontrol1.GetIEProxy();
      int tmpProxyPort = dcscontrol1.GetIEProxyPort();

      dcscontrol1.UseProxy(useProxy);

      if (useProxy == 1)
      {
        dcscontrol1.Proxy = tmpProxy;
        dcscontrol1.ProxyPort = tmpProxyPort;
      }

      var uri = new Uri("http://" + config.CameraIP);
      dcscontrol1.RemoteHost = uri.Host;
      dcscontrol1.RemotePort = uri.Port > 0 ? uri.Port : 80;

      string login = config.Login;
      string pass = config.Password;
      // Null credentials become empty strings so the header below is always built; with neither
      // login nor password the encoded text is just ":".
      if (string.IsNullOrEmpty(login))
      {
        login = string.Empty;
      }

      if (string.IsNullOrEmpty(pass))
      {
        pass = string.Empty;
      }

      // Credentials go in as an HTTP Basic header value: "Basic " plus Base64 of the UTF-8 bytes
      // of "login:password".
      dcscontrol1.SetAuthentication("Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(login + ":" + pass)));

      dcscontrol1.ModelName = "DCS-2121";
      return true;
    }

    #region Implement ICameraDriver

    /// <summary>
    /// Starts recording into a new folder "&lt;path&gt;/&lt;guid&gt;-tmp" and returns string.Empty,
    /// or null after raising ErrorEvent with RestartDriver when no live stream appears within
    /// LiveStreamTimeoutMs. It holds lockLastSavedPath throughout, so FileWatcherCreated cannot
    /// change savingFile or currentTmpFileName until setup ends. It needs dcscontrol1, so Init or
    /// CreateView must run first.
    /// </summary>
    public string StartSaveFile(string path, string fileName)
    {
      lock (lockLastSavedPath)
      {
        Log.Info("StartSaveFile");
        lastSavedPath = path;
        // Clearing the tracked file makes the first .avi the watcher sees count as the start of
        // this session rather than a rollover.
        savingFile = string.Empty;
        currentTmpFileName = Guid.NewGuid().ToString();
        path = Path.Combine(path, currentTmpFileName + "-tmp");
        if (!Directory.Exists(path))
        {
          Directory.CreateDirectory(path);
        }

        // Disposes any watcher left from an earlier session before the new one takes over.
        fileWatcher?.Dispose();
        fileWatcher = IPCameraUtils.CreateFileWatcher(path, "*.avi", FileWatcherCreated);
        // The control may write its files into subfolders of the storing path, so the watcher
        // looks below the top folder too.
        fileWatcher.IncludeSubdirectories = true;


        dcscontrol1.MDHeight = 1;
        dcscontrol1.MDWidth = 1;

        dcscontrol1.Size = new Size(1, 1);

        dcscontrol1.RecordingFileInterval = 3600; //время записи одного файла (сек.)
        dcscontrol1.RecordLoop = 1;
        dcscontrol1.Play();
        var waitUntil = DateTime.Now.AddMilliseconds(LiveStreamTimeoutMs);
        // Polls stream 0 until the control reports it live; the storing path and recording are set
        // only after that.
        while (dcscontrol1.IsOnLiveStreamIn(0) == 0)
        {
          if (DateTime.Now > waitUntil)
          {
            Log.Error("No live stream from camera " + config.CameraIP);
            ErrorEvent?.Invoke(deviceId, new ErrorArg("No live stream from camera " + config.CameraIP, ErrorArg.ErrorActionEnum.RestartDriver));
            return null;
          }

          System.Threading.Thread.Sleep(100);
        }


        Log.InfoFormat("Status2: {0}, {1}", dcscontrol1.IsOnLiveStreamIn(0), dcscontrol1.IsOnLiveStreamIn(1));
        dcscontrol1.StoringPath = path; //same caps

        // Record mode 0 writes video with audio and mode 1 video only, per the constants below.
        dcscontrol1.RecordStreamIn(config.WriteAudio ? WriteVideoAudio : WriteVideo);
        dcscontrol1.EnableAmplify(1);
        dcscontrol1.AmplifyAduio(0.01);

        Log.Info("StartSaveFile finished");
      }

      return string.Empty;
    }

    private void dcscontrol1_OnStreamOutNotify(object sender, AxDcsCliCtrlLib._IDCSStrmControlEvents_OnStreamOutNotifyEvent e)
    {
      Log.InfoFormat("NewStatus: {0} of camera: {1}", e.lResult, config.CameraIP);
    }

    /// <summary>
    /// Stops recording and live streams on indexes 0 to 2 and the player, then moves the last
    /// recorded file into lastSavedPath and drops the watcher. It runs under the same lock as
    /// FileWatcherCreated, so a file event cannot interleave with the final copy. With no control,
    /// only the copy and watcher cleanup run.
    /// </summary>
    public void StopSaveFile()
    {
      Log.Debug("StopSaveFile entered");
      lock (lockLastSavedPath)
      {
        Log.Debug("StopSaveFile lock passed");
        if (dcscontrol1 != null)
        {
          dcscontrol1.StopRecordStreamIn(0);
          dcscontrol1.StopRecordStreamIn(1);
          dcscontrol1.StopRecordStreamIn(2);
          dcscontrol1.StopLiveStreamIn(0);
          dcscontrol1.StopLiveStreamIn(1);
          dcscontrol1.StopLiveStreamIn(2);
          dcscontrol1.Stop();
        }

        Log.Info("StopSaveFile");
        CopyLastFile();
        if (fileWatcher != null)
        {
          // Unhooking the handler before disposing means a late event no longer reaches
          // FileWatcherCreated.
          fileWatcher.Created -= FileWatcherCreated;
          fileWatcher.Dispose();
          fileWatcher = null;
        }

        Log.Debug("StopSaveFile finished");
      }
    }

    /// <summary>
    /// Tears down in order: unhooks the stream-out handler, finishes any recording through
    /// StopSaveFile, detaches and disposes the control, then disposes the hidden form if one was
    /// used. Does nothing when no control exists, so repeated calls, including through Dispose,
    /// have no further effect.
    /// </summary>
    public void Close()
    {
      if (dcscontrol1 != null)
      {
        dcscontrol1.OnStreamOutNotify -= dcscontrol1_OnStreamOutNotify;
        StopSaveFile();
        if (stubForm != null)
        {
          stubForm.Controls.Remove(dcscontrol1);
        }

        dcscontrol1.Dispose();
        dcscontrol1 = null;
        if (stubForm != null)
        {
          stubForm.Dispose();
          stubForm = null;
        }
      }
    }

    /// <summary>
    /// Reports stopped when there is no control or when record stream 0 is not active; the
    /// live-stream state is only logged.
    /// </summary>
    public bool IsCameraStopped()
    {
      if (dcscontrol1 == null)
      {
        return true;
      }

      Log.InfoFormat("RecordStream={0}, LiveStream={1}", dcscontrol1.IsOnRecordStreamIn(0), dcscontrol1.IsOnLiveStreamIn(0));
      return dcscontrol1.IsOnRecordStreamIn(0) == 0;
    }

    #endregion

    /// <summary>
    /// Ensures the ActiveX component is registered and caches the answer in isInstalled. With
    /// reinstall false and a cached answer it returns at once; otherwise it checks the registration
    /// and, if missing or reinstall is asked for, passes the camera's web root and a cab file name
    /// to InstallHelper. A timed-out lock or an install that still does not register leaves the
    /// previous value, so it returns false while isInstalled is null.
    /// </summary>
    private bool InstallComponent(bool reinstall = false)
    {
      //https://dlinkru.ru/fileadmin/Download/DataSheet_DCS/disk-2121.pdf
      //Задаем путь до компонента
      if (!isInstalled.HasValue || reinstall)
      {
        if (InstallHelper.IsDLink2121Installed() && !reinstall)
        {
          isInstalled = true;
        } else
        {

          //Если блокировка удержана в течение указанного времени, значением true, в противном случае — значением false.
          if (Monitor.TryEnter(lockInstallCtrl, InstallCtrlTimeoutMs))
          {
            try
            {
              new InstallHelper().DoInstallDLink2121("http://" + config.CameraIP + "/", "dcsclictrl.cab");

              // The registration is re-read only after a 400 ms pause.
              Thread.Sleep(400);
              if (InstallHelper.IsDLink2121Installed())
              {
                isInstalled = true;
              }
            } catch (Exception ex)
            {
              isInstalled = false;
              Log.Error("Failed to install component: ", ex);
            } finally
            {
              // Released in finally so a failing install cannot keep other instances waiting on
              // the static lock.
              Monitor.Exit(lockInstallCtrl);
            }
          } else
          {
            Log.Debug("Timed out waiting to install component");
          }
        }
      }
      return isInstalled.HasValue && isInstalled.Value;
    }

    /// <summary>
    /// Creates the ActiveX control and places it inside newParent, wrapped in the docked tmp
    /// control, or on the hidden stubForm when newParent is null. Throws when the component is not
    /// installed. If creation fails it logs, forces a reinstall for the next attempt and rethrows
    /// with the original exception as inner.
    /// </summary>
    public void CreateAx(Control newParent)
    {
      InstallComponent();

      if (!isInstalled.HasValue || !isInstalled.Value)
      {
        throw new Exception(global::VideoUtils.Properties.Resources.DLink2121UnregisteredComponentDcsCliCtrl);
      }

      try
      {
        dcscontrol1 = new AxDcsCliCtrlLib.AxDCSStrmControl();
        ((ISupportInitialize)(dcscontrol1)).BeginInit();

        //
        //dcscontrol1
        // 
        dcscontrol1.Enabled = true;
        dcscontrol1.Location = new Point(3, 3);
        dcscontrol1.Name = "dcscontrol1";
        ComponentResourceManager resources = new ComponentResourceManager(typeof(DLink2121));
        // The saved ActiveX state comes from this class's resource file under the key
        // "dcscontrol1.OcxState"; property setup sits between the ISupportInitialize BeginInit and
        // EndInit calls.
        dcscontrol1.OcxState = ((AxHost.State)(resources.GetObject("dcscontrol1.OcxState")));
        dcscontrol1.Size = new Size(640, 480);

        if (newParent != null)
        {
          tmp = new Control { Location = newParent.Location, Size = newParent.Size, Name = "tmp", Dock = DockStyle.Fill };
          newParent.Controls.Add(tmp);
          tmp.Controls.Add(dcscontrol1);
        } else
        {
          stubForm = new Form();
          stubForm.Controls.Add(dcscontrol1);
        }

        ((ISupportInitialize)(dcscontrol1)).EndInit();

        // Subscribed after EndInit; Close removes this handler.
        dcscontrol1.OnStreamOutNotify += dcscontrol1_OnStreamOutNotify;
      } catch (Exception ex)
      {
        Log.Error(string.Format(global::VideoUtils.Properties.Resources.DLink2121ErrorCreatingActiveX, ex.Message), ex);
        // The reinstall only helps a later CreateAx; this call still throws.
        InstallComponent(true);
        throw new Exception(string.Format(global::VideoUtils.Properties.Resources.DLink2121ErrorCreatingActiveX, ex.Message), ex);
      }
    }

    public bool IsSupportSound()
    {
      return true;
    }

    /// <summary>
    /// Updates the setting and starts or stops audio live stream 2 at once.
    /// </summary>
    public void SetSound(bool on)
    {
      config.WriteAudio = on;
      UpdateAudio();
    }

    /// <summary>
    /// Needs a created control; returns the frame rate the control currently reports.
    /// </summary>
    public double? GetFps()
    {
      return dcscontrol1.GetCurFPS();
    }

    /// <summary>
    /// Builds or moves the view into parent, then re-runs Init so the new settings reach the
    /// control. If Init already created the control on the hidden form, it is wrapped in a new tmp
    /// control inside parent; the hidden form remains until Close. The context menu is built only
    /// when a parent is given; the method returns true unless a step throws.
    /// </summary>
    public bool CreateView(Control parent, IPCameraSettings newConfig)
    {
      config = newConfig;
      if (dcscontrol1 == null)
      {
        CreateAx(parent);
      } else if (parent != null && tmp == null)
      {
        // контрол, созданный в Init на скрытой форме, переносим в родителя
        tmp = new Control { Location = parent.Location, Size = parent.Size, Name = "tmp", Dock = DockStyle.Fill };
        parent.Controls.Add(tmp);
        tmp.Controls.Add(dcscontrol1);
      }

      Init(config);

      if (parent != null)
      {
        InitContextMenu();
      }
      return true;
    }

    /// <summary>
    /// Resumes playback, then re-applies the audio setting to stream 2.
    /// </summary>
    public void Start()
    {
      dcscontrol1.Play();
      UpdateAudio();
    }

    /// <summary>
    /// Stops recording streams 2 and 0, then the player; only a failure from Stop itself is caught
    /// and logged.
    /// </summary>
    public void Stop()
    {
      dcscontrol1.StopRecordStreamIn(2);
      dcscontrol1.StopRecordStreamIn(0);
      try
      {
        dcscontrol1.Stop();
      } catch (Exception ex)
      {
        Log.Error("Failed to stop", ex);
      }
    }

    /// <summary>
    /// Fits the control inside newSize at 4:3, centred along the longer side, and pins it with
    /// equal minimum and maximum sizes. Example: 800×400 has ratio 2, so width becomes
    /// round(400×4/3)=533 and x=(800−533)/2=133; 400×600 has ratio 0.67, so height becomes
    /// round(400×3/4)=300 and y=(600−300)/2+8=158.
    /// </summary>
    public void SetSize(Size newSize)
    {
      // Соотношение сторон по умолчанию 4:3
      const double DefaultProportion = 4.0 / 3;

      // With zero height the ratio stays 100, so the first branch runs and yields width 0.
      double proportion = 100;
      if (newSize.Height > 0)
      {
        proportion = (double)newSize.Width / (double)newSize.Height;
      }

      if (proportion > DefaultProportion)
      {
        //высоту оставляем, ширину вычисляем
        var w = (int)Math.Round(newSize.Height * DefaultProportion);
        var nSize = new Size(w, newSize.Height);
        dcscontrol1.Size = nSize;
        dcscontrol1.MinimumSize = nSize;
        dcscontrol1.MaximumSize = nSize;
        dcscontrol1.Location = new Point((newSize.Width - w) / 2, 8);
      } else
      {
        //ширину оставляем, высоту вычисляем
        var h = (int)Math.Round(newSize.Width / DefaultProportion);
        var nSize = new Size(newSize.Width, h);
        dcscontrol1.Size = nSize;
        dcscontrol1.MinimumSize = nSize;
        dcscontrol1.MaximumSize = nSize;
        dcscontrol1.Location = new Point(0, (newSize.Height - h) / 2 + 8);
      }
    }

    /// <summary>
    /// Returns null if the control was created without a parent.
    /// </summary>
    public Control GetControl()
    {
      return tmp;
    }

    /// <summary>
    /// Needs a view created with a parent, since it sets the wrapper's visibility.
    /// </summary>
    public bool Visible
    {
      set
      {
        tmp.Visible = value;
      }
    }

    public void Dispose()
    {
      Close();
    }

    /// <summary>Инициализация меню.</summary>
    private void InitContextMenu()
    {
      // Items are added in a fixed order (sound, microphone, zoom, stream, screenshot), and the
      // microphone and zoom handlers set their check marks by index 1 and 2, so inserting an item
      // earlier would tick the wrong entry.
      tmp.ContextMenu = new ContextMenu();
      itemAudio = tmp.ContextMenu.MenuItems.Add(global::VideoUtils.Properties.Resources.DLink2121Sound, delegate
      {
        {
          config.WriteAudio = !config.WriteAudio;
          UpdateAudio();
        }
      });
      UpdateAudio();

      // Microphone state starts off on each menu build; the item toggles the control's stream-out
      // with StartStreamOut and StopStreamOut.
      microfon = false;
      tmp.ContextMenu.MenuItems.Add(global::VideoUtils.Properties.Resources.DLink2121Microphone, delegate
      {
        if (microfon)
        {
          dcscontrol1.StopStreamOut();
        } else
        {
          dcscontrol1.StartStreamOut();
        }

        microfon = !microfon;
        tmp.ContextMenu.MenuItems[1].Checked = microfon;
      }
        );

      zooming = false;
      tmp.ContextMenu.MenuItems.Add(global::VideoUtils.Properties.Resources.DLink2121Zooming, delegate
      {
        if (zooming)
        {
          // Turning zoom off also resets the ratio to 1.
          dcscontrol1.EnableDigitalZoom(0);
          dcscontrol1.SetZoomRatio(1);
        } else
        {
          dcscontrol1.EnableDigitalZoom(1);
        }

        zooming = !zooming;
        tmp.ContextMenu.MenuItems[2].Checked = zooming;
      }
        );

      tmp.ContextMenu.MenuItems[2].Checked = zooming;
      // The two stream items work as a pair: each stops playback, switches stream type (1 MJPEG, 0
      // MPEG-4, as in Init), restarts, re-applies audio and moves the check mark to itself.
      itemMJpeg = new MenuItem("MJpeg", delegate
      {
        dcscontrol1.Stop();
        dcscontrol1.SetStreamType(1);
        dcscontrol1.Play();
        UpdateAudio();
        itemMJpeg.Checked = true;
        itemMpeg4.Checked = false;
      }
        );

      itemMpeg4 = new MenuItem("Mpeg4", delegate
      {
        dcscontrol1.Stop();
        dcscontrol1.SetStreamType(0);
        dcscontrol1.Play();
        UpdateAudio();
        itemMJpeg.Checked = false;
        itemMpeg4.Checked = true;
      }
        );

      itemMJpeg.Checked = config.StreamType == VideoStreamType.StreamMJpeg.Id;
      itemMpeg4.Checked = !itemMJpeg.Checked;
      tmp.ContextMenu.MenuItems.Add(global::VideoUtils.Properties.Resources.DLink2121Stream, new[] { itemMJpeg, itemMpeg4 });

      tmp.ContextMenu.MenuItems.Add(global::VideoUtils.Properties.Resources.DLink2121SaveScreenshot, delegate
      {
        FolderBrowserDialog dial = new FolderBrowserDialog { Description = global::VideoUtils.Properties.Resources.DLink2121SelectWayToSave };
        // Only when a folder is chosen does it set StoringPath, the same property StartSaveFile
        // uses for recordings, and take a snapshot there.
        if (dial.ShowDialog(dcscontrol1) == DialogResult.OK)
        {
          dcscontrol1.StoringPath = dial.SelectedPath; //same caps
          dcscontrol1.ShowSanpshot = 0;
          dcscontrol1.Snapshot();
        }
      });
    }

    private MenuItem itemMJpeg;
    private MenuItem itemMpeg4;

    /// <summary>
    /// Stream 2 carries audio here: it is started when config.WriteAudio is true and stopped
    /// otherwise; the menu check follows once the menu exists.
    /// </summary>
    private void UpdateAudio()
    {
      if (config.WriteAudio)
      {
        dcscontrol1.LiveStreamIn(2);
      } else
      {
        dcscontrol1.StopLiveStreamIn(2);
      }

      if (itemAudio != null)
      {
        itemAudio.Checked = config.WriteAudio;
      }
    }

    /// <summary>
    /// Record modes passed to RecordStreamIn.
    /// </summary>
    private const int WriteVideoAudio = 0;
    private const int WriteVideo = 1;
    private const int WriteAudio = 2;

    /// <summary>
    /// Target folder for finished recordings; set by StartSaveFile and read by the copy and event
    /// code.
    /// </summary>
    private string lastSavedPath = string.Empty;
    /// <summary>
    /// Guards lastSavedPath, savingFile, currentTmpFileName and the watcher between caller threads
    /// and watcher callbacks.
    /// </summary>
    private readonly object lockLastSavedPath = new object();
    private bool zooming;
    private bool microfon;

    private MenuItem itemAudio;
    /// <summary>
    /// Full path of the .avi the control is currently writing; empty when none is tracked.
    /// </summary>
    private string savingFile;
    /// <summary>
    /// GUID name the tracked file will get in lastSavedPath; StartSaveFile also uses it for the
    /// "&lt;guid&gt;-tmp" folder, and each rollover renews it.
    /// </summary>
    private string currentTmpFileName;
    private Guid deviceId;

    /// <summary>
    /// Moves the tracked file to lastSavedPath/&lt;currentTmpFileName&gt;.avi by copy and delete,
    /// then removes its temp folder once no .avi is left under it. Any failure, such as the target
    /// name already existing, is logged and swallowed. savingFile is cleared in every case, so a
    /// second call does nothing until a new file is tracked.
    /// </summary>
    private void CopyLastFile()
    {
      try
      {
        if (!string.IsNullOrEmpty(savingFile) && !string.IsNullOrEmpty(lastSavedPath) && File.Exists(savingFile))
        {
          Log.DebugFormat("Copy file {0} to {1}", savingFile, currentTmpFileName);
          File.Copy(savingFile, Path.Combine(lastSavedPath, currentTmpFileName + ".avi"));
          File.Delete(savingFile);

          var dirToDelete = Path.GetDirectoryName(savingFile);
          // When the file sits in a subfolder, this climbs at most three levels to find the folder
          // directly under lastSavedPath. Example: lastSavedPath C:\rec and file
          // C:\rec\g-tmp\a\b\f.avi start at ...\a\b; on the third step the parent is C:\rec, so
          // dirToDelete becomes C:\rec\g-tmp. Deeper files keep their own folder.
          if (dirToDelete != lastSavedPath)
          {
            Log.InfoFormat("dirToDelete != lastSavedPath: {0}, {1}", dirToDelete, lastSavedPath);

            //на 3 уровня вверх
            string currentDir = dirToDelete;
            for (int i = 0; i < 3; i++)
            {
              var tmpDir = Path.GetDirectoryName(currentDir);
              if (string.IsNullOrEmpty(tmpDir))
              {
                break;
              }

              if (tmpDir == lastSavedPath)
              {
                dirToDelete = currentDir;
                break;
              }

              currentDir = tmpDir;
            }
          }

          // каталог, в котором пишется следующий файл, не удаляем
          if (Directory.GetFiles(dirToDelete, "*.avi", SearchOption.AllDirectories).Length == 0)
          {
            Log.Debug("Delete dir: " + dirToDelete);
            Directory.Delete(dirToDelete, true);
          }
        }
      } catch (Exception ex)
      {
        Log.Error("Failed CopyLastFile", ex);
      } finally
      {
        Log.DebugFormat("CopyLastFile finished, savingFile: {0}, lastSavedPath: {1}", savingFile, lastSavedPath);
        savingFile = string.Empty;
      }
    }

    /// <summary>
    /// Runs on the watcher thread for each new .avi. If a file is already tracked, this is a
    /// rollover: ErrorEvent reports it with no action, the earlier file is moved to lastSavedPath
    /// under the current GUID, and a fresh GUID is drawn. The new path becomes savingFile, and
    /// NewFileEvent announces the final name it will get once moved, stamped with the current Unix
    /// time. Exceptions are logged, not rethrown.
    /// </summary>
    private void FileWatcherCreated(object sender, FileSystemEventArgs e)
    {
      try
      {
        Log.Info("fileWatcher_Created: " + e.FullPath);

        lock (lockLastSavedPath)
        {
          if (!string.IsNullOrEmpty(savingFile))
          {
            ErrorEvent?.Invoke(deviceId, new ErrorArg("Find new file", ErrorArg.ErrorActionEnum.Nothing));
            CopyLastFile();
            // следующий файл записи получает своё имя
            currentTmpFileName = Guid.NewGuid().ToString();
          }

          CopyLastFile();
          savingFile = e.FullPath;
        }

        NewFileEvent?.Invoke(deviceId, new NewFileArg(Path.Combine(lastSavedPath, currentTmpFileName + ".avi"), IPCameraUtils.ToUnixTime(DateTime.Now)));
        Log.Debug("fileWatcher_Created finished");
      } catch (Exception ex)
      {
        Log.Error("Failed fileWatcher_Created", ex);
      }
    }
    #region overrides

    /// <summary>
    /// Needs config set by Init or CreateView.
    /// </summary>
    public override string ToString()
    {
      return string.Format("{0}:{1}({2})", config.ModelName, config.CameraIP, config.StreamType);
    }

    #endregion
  }
}
