/*
 * Plays a media file through a DirectShow filter graph and shows its video inside a WinForms
 * control. SetWindowsControl binds the control and subscribes to its move, resize and dispose
 * events, and to its window messages when it is an IVideoPlayerControl. OpenFile builds the graph,
 * decides whether the file has video, sends graph notifications to the control as WmGraphNotify
 * messages and parents the video window. Later file changes try to swap only the source filter
 * through the helper and then refresh the snapshot source. Graph events are drained in
 * HandleGraphEvent, which raises EndClip on completion, and teardown in CloseComInterfaces shares
 * lockObject with that drain. Play, the duration getters and the seek methods use the graph
 * interfaces directly, so they need a successful OpenFile first.
 */
using System;
using System.Runtime.InteropServices;
using System.Drawing.Imaging;
using System.Windows.Forms;
using System.Drawing;
using System.Management;
using log4net;
using Brarovo.VideoUtils.DirectShow;
using Brarovo.VideoUtils.Player;
using VideoUtils.Properties;

namespace Brarovo.VideoUtils
{
    /// <summary>
    /// Управление видеоплеером напрямую через DirectShow (BroadCAT)
    /// </summary>
    public class VideoPlayerDS : IVideoPlayer
    {
        // Events

        /// <summary>
        /// Событие плеера
        /// </summary>
        public event VideoPlayerEventHandler PlayerEvent;

        /// <summary>
        /// Событие окончания воспроизведения клипа
        /// </summary>
        public event VideoPlayerEndClip EndClip;

        /// <summary>
        /// Message id passed to SetNotifyWindow in OpenFile; VideoPlayerDsMsgEvent compares each
        /// incoming window message with it to know when the graph has events queued.
        /// </summary>
        private const int WmGraphNotify = 0x040D;
        /// <summary>
        /// ToggleMute switches currentVolume between these two values: a read volume equal to
        /// VolumeFull becomes VolumeSilence, and any other value, e.g. -3000, becomes VolumeFull.
        /// </summary>
        private const int VolumeFull = 0;
        private const int VolumeSilence = -10000;

        /// <summary>
        /// Коэффициент текущей скорости воспроизведения видео.
        /// По умолчанию 1.
        /// </summary>
        private double currentPlaybackRate = 1.0;
        
        #region Data members

        /// <summary>
        /// Held by CloseComInterfaces and HandleGraphEvent, so mediaEventEx cannot be cleared and
        /// the graph released while the event queue is being drained.
        /// </summary>
        private readonly object lockObject = new object();

        private static readonly ILog Log = LogManager.GetLogger(typeof(VideoPlayerDS));

        #endregion

        #region Local data

        /// <summary>
        /// Builds the graph in CreateGraph, replaces the source in ChangeSourceFilter and is
        /// released first in CloseComInterfaces.
        /// </summary>
        private readonly GraphBuilderHelper helper = new GraphBuilderHelper();
        /// <summary>
        /// Set by SetWindowsControl; OpenFile refuses to run while it is null, its handle receives
        /// graph notifications and owns the video window, and its size drives MoveVideoWindow.
        /// </summary>
        private Control wnd;

        /// <summary>
        /// The one graph COM object; the interface fields below are casts of it made in
        /// CreateComInterfaces, so only it and mediaDet go through ReleaseComObject. IsOpened
        /// reports whether it is set.
        /// </summary>
        private IGraphBuilder graphBuilder;
        private IMediaControl mediaControl;
        private IMediaEventEx mediaEventEx;
        private IVideoWindow videoWindow;
        private IBasicAudio basicAudio;
        private IBasicVideo basicVideo;
        private IMediaSeeking mediaSeeking;
        private IMediaPosition mediaPosition;
        /// <summary>
        /// A separate COM object opened on the current file, used only for frame grabs in
        /// CreateSnapshort and recreated for every new file.
        /// </summary>
        private IMediaDet mediaDet;

        // State management
        private PlayState currentState;

        /// <summary>
        /// Set by CheckVisibility; when true, window setup, the snapshot source, move and resize
        /// handling and full-screen switching are all skipped.
        /// </summary>
        private bool isAudioOnly;
        /// <summary>
        /// Name of the file the graph holds: OpenFile returns early when asked for it again,
        /// OnFreeMedia empties it, and Reload briefly sets it to null.
        /// </summary>
        private string filename;

        /// <summary>
        /// Last volume read or written by ToggleMute.
        /// </summary>
        private int currentVolume;
        /// <summary>
        /// Native video size read by InitVideoWindow; used for the aspect ratio in MoveVideoWindow
        /// and as the requested snapshot size. While both are 0, MoveVideoWindow falls back to 4:3.
        /// </summary>
        private int videoHeight;
        private int videoWidth;

        /// <summary>
        /// Message drain that was in effect before SetFullScreen redirected it to wnd;
        /// SetWindowedState puts it back.
        /// </summary>
        private IntPtr hDrain = IntPtr.Zero;
        
        #endregion

        /// <summary>
        /// Block copy used by GetSnapshot to move the DIB pixel bytes into the locked Bitmap.
        /// </summary>
        [DllImport("kernel32.dll", EntryPoint = "RtlMoveMemory")]
        private static extern void CopyMemory(IntPtr destination, IntPtr source, int length);

        /// <summary>
        /// Связывание с управляемым объектом.
        /// Вывод видео будет сделан в полный размер этого окна.
        /// </summary>
        /// <param name="control">Управляемый объект, на котором будет отображаться видео</param>
        public void SetWindowsControl(Control control)
        {
            // Only the last bound control is kept in wnd; RemoveWindowsControl must get the same
            // control to undo these subscriptions.
            wnd = control;
            wnd.Resize += WndResize;
            wnd.Move += WndMove;
            wnd.Disposed += WndDisposed;

            // Without this forwarding the WmGraphNotify messages never reach HandleGraphEvent, so
            // EndClip is not raised and the video window gets no owner messages.
            if (control is IVideoPlayerControl)
            {
                ((IVideoPlayerControl) control).MsgEvent += VideoPlayerDsMsgEvent;
            }
        }

        /// <summary>
        /// Media is released first, then the handlers are detached; wnd keeps its reference.
        /// </summary>
        public void RemoveWindowsControl(Control control)
        {
            OnFreeMedia();
            control.Resize -= WndResize;
            control.Move -= WndMove;
            control.Disposed -= WndDisposed;
            if (control is IVideoPlayerControl)
            {
                ((IVideoPlayerControl) control).MsgEvent -= VideoPlayerDsMsgEvent;
            }
        }

        /// <summary>
        /// Stops a running graph with failures only logged, releases every COM interface and
        /// empties filename, so the next OpenFile builds a new graph and Pause treats the Init
        /// state as nothing to pause.
        /// </summary>
        private void OnFreeMedia()
        {
            if (mediaControl != null)
            {
                var hr = mediaControl.Stop();
                if (hr != DsHResult.S_Ok)
                {
                    Log.Info($"mediaControl.Stop: {hr.ToString()}");
                }                
            }
            currentState = PlayState.Stopped;
            // With isAudioOnly true, WndMove and WndResize skip MoveVideoWindow while no graph
            // exists, until CheckVisibility runs again.
            isAudioOnly = true;

            CloseComInterfaces();
            filename = string.Empty;

            currentState = PlayState.Init;
        }

        /// <summary>
        /// Открытие файла
        /// </summary>
        public bool OpenFile(string newFileName)
        {
            // With no window there is nowhere to place video or post notifications; this is
            // reported as a FatalError event instead of an exception.
            if (wnd == null)
            {
                PlayerEvent?.Invoke(this, new VideoPlayerEventArgs(VideoPlayerEventArgs.EvType.FatalError, Resources.VideoPlayerDSNoWindow));
                return false;
            }

            // Also true when both names are empty, for example OpenFile("") right after CloseFile.
            if (newFileName == filename)
            {
                return true;
            }
            // With a file already loaded the graph is stopped and reused by swapping only the
            // source filter; on success it rewinds and refreshes the snapshot source. If the swap
            // fails the whole graph is closed and rebuilt below.
            if (!string.IsNullOrEmpty(filename))
            {
                mediaControl.Stop();
                if (helper.ChangeSourceFilter(graphBuilder, newFileName))
                {
                    SetCurrentPosition(0);
                    filename = newFileName;
                    InitSnapshotSource();
                    return true;
                }
                CloseFile();
            }

            // Must be set before CreateComInterfaces, which builds the graph from this name.
            filename = newFileName;
            CreateComInterfaces();
            // Runs after the interfaces exist, because it decides isAudioOnly from whether
            // videoWindow and basicVideo were obtained and answer.
            CheckVisibility();

            // Graph events are posted to wnd; they come back through the control's MsgEvent to
            // HandleGraphEvent.
            DsError.ThrowExceptionForHR(mediaEventEx.SetNotifyWindow(wnd.Handle, WmGraphNotify, IntPtr.Zero));

            if (!isAudioOnly)
            {
                // Making the video a clipped child of wnd keeps it inside the control's client
                // area; MoveVideoWindow positions it inside that area on Play.
                DsError.ThrowExceptionForHR(videoWindow.put_Owner(wnd.Handle));
                DsError.ThrowExceptionForHR(videoWindow.put_WindowStyle(WindowStyle.Child
                        | WindowStyle.ClipSiblings | WindowStyle.ClipChildren));
                // Multiplier 1 and divider 1 keep the native size.
                DsError.ThrowExceptionForHR(InitVideoWindow(1, 1));

                // The previous MediaDet is released before a new one is opened on this file.
                if (mediaDet != null)
                {
                    Marshal.ReleaseComObject(mediaDet);
                }
                mediaDet = null;
                mediaDet = (IMediaDet)new MediaDet();
                mediaDet.put_Filename(filename);
            }
            // A fresh graph always starts at position 0.
            SetCurrentPosition(0);
            return true;
        }

        public void CloseFile()
        {
            OnFreeMedia();
        }

        /// <summary>
        /// Начать воспроизведение
        /// </summary>
        public void Play()
        {
            // The video window is fitted before the graph runs; Run failures throw, so the state
            // becomes Running only on success.
            MoveVideoWindow();
            DsError.ThrowExceptionForHR(mediaControl.Run());
            currentState = PlayState.Running;
        }

        /// <summary>
        /// Остановка воспроизведения
        /// </summary>
        public void Stop(string newFileName)
        {
            // Zero position used for the rewind below.
            DsLong pos = new DsLong(0);
            // Without an open graph Stop does nothing.
            if (graphBuilder == null || mediaControl == null || mediaSeeking == null)
            {
                return;
            }

            // In the Stopped or Init state nothing happens, so a newFileName passed then is not
            // loaded.
            if ((currentState == PlayState.Paused) || (currentState == PlayState.Running))
            {
                mediaControl.Stop();
                currentState = PlayState.Stopped;

                //Перемотка в начало в момент остановки
                // The name is taken only once the graph holds the new file; after a failed swap
                // OpenFile of that name still loads it.
                if (!string.IsNullOrEmpty(newFileName) && (filename != newFileName))
                {
                    // After a successful swap the graph is left paused at the start of the new
                    // file, with the state still Stopped.
                    if (helper.ChangeSourceFilter(graphBuilder, newFileName))
                    {
                        filename = newFileName;
                        InitSnapshotSource();
                        SetCurrentPosition(0);
                        mediaControl.Pause();
                        return;
                    }
                }                
                // Otherwise the current file rewinds to 0 as an absolute position, with the stop
                // position left as it is.
                mediaSeeking.SetPositions(pos, AMSeekingSeekingFlags.AbsolutePositioning,
                                          null, AMSeekingSeekingFlags.NoPositioning);

                // Display first frame of video
                mediaControl.Pause();
            }
        }

        /// <summary>
        /// Пауза
        /// </summary>
        public void Pause()
        {
            // With no open graph there is nothing to pause.
            if (graphBuilder == null || mediaControl == null)
            {
                return;
            }

            // Paused and Init return; Stopped and Running go on, so pausing a stopped graph cues
            // its current frame.
            if ((currentState == PlayState.Paused) || (currentState == PlayState.Init))
            {
                return;
            }

            // Any success code counts, since Pause can report success with a value above zero
            // while the transition completes.
            if (mediaControl.Pause() >= 0)
            {
                currentState = PlayState.Paused;
            }
        }

        /// <summary>
        /// Получение длительности видео 
        /// </summary>
        public long GetDuration()
        {
            // Duration in the graph's seeking time format (100-ns units by default); 0 on failure,
            // so a failure looks like an empty file.
            long ret;
            if (mediaSeeking.GetDuration(out ret) != 0)
            {
                return 0;
            }
            return ret;
        }

        public bool CanNavigate()
        {
            // True only when the call itself returns 0 and reports that forward seeking is
            // possible.
            OABool value;
            return mediaPosition.CanSeekForward(out value) == 0 && value == OABool.True;
        }

        /// <summary>
        /// Получение текущей позиции воспроизведения
        /// </summary>
        public long GetCurrentPosition()
        {
            // Returns -1 on failure, unlike GetDuration, which returns 0.
            long ret;
            if (mediaSeeking.GetCurrentPosition(out ret) == 0)
            {
                return ret;
            }
            return -1;
        }

        /// <summary>
        /// Установка временной позиции
        /// </summary>
        public bool SetCurrentPosition(long pos)
        {
            // Absolute seek in the seeking time format with the stop position left alone; only a
            // result of exactly 0 counts as success.
            DsLong dpos = new DsLong(pos);
            return mediaSeeking.SetPositions(dpos, AMSeekingSeekingFlags.AbsolutePositioning,
                                          null, AMSeekingSeekingFlags.NoPositioning) == 0;
        }

        /// <summary>
        /// Duration in seconds through IMediaPosition; 0 on failure.
        /// </summary>
        public double GetDurationSec()
        {
            double ret;
            if (mediaPosition.get_Duration(out ret) != 0)
            {
                return 0;
            }
            return ret;
        }

        /// <summary>
        /// Получение текущей временной позиции
        /// </summary>
        public double GetCurrentPositionSec()
        {
            // 0 when no file is open or the call fails, which looks the same as the start
            // position.
            if (mediaPosition == null)
            {
                return 0;
            }

            double ret;
            if (mediaPosition.get_CurrentPosition(out ret) != 0)
            {
                return 0;
            }

            return ret;
        }

        /// <summary>
        /// Проверка, открыт ли файл
        /// </summary>
        public bool IsOpened()
        {
            // graphBuilder is set from CreateComInterfaces until CloseComInterfaces.
            return graphBuilder != null;
        }

        /// <summary>
        /// Clearing filename makes the seek below treat newFileName as a change, so the source
        /// filter is swapped even for the same name; a failed swap puts the name back. The graph
        /// ends paused at the old position in seconds and runs only when play is set;
        /// currentState is left unchanged.
        /// </summary>
        public void Reload(Func<int> func, string newFileName, bool play)
        {
            // Null reloads the current file. Example: filename "a.avi" at 12.5 s with Reload(f,
            // null, true): filename becomes null, SetCurrentPositionSec(12.5, "a.avi", f) sees a
            // change, swaps the source, pauses at 12.5 s, then Run starts it.
            if (newFileName == null)
            {
                newFileName = filename;
            }
            // Read before the swap, since the swap loses the position.
            var pos = GetCurrentPositionSec();
            var current = filename;
            filename = null;
            SetCurrentPositionSec(pos, newFileName, func);
            // Still null means the swap failed or no graph is open, so the old name is restored.
            if (filename == null)
            {
                filename = current;
            }
            if (play)
            {
                // Run failures are only logged.
                var hr = mediaControl.Run();
                if (hr != DsHResult.S_Ok)
                {
                    Log.Warn($"mediaControl.Run: {hr.ToString()}");
                }
            }
        }

        /// <summary>
        /// Passes pos and newFileName on with no callback for the helper.
        /// </summary>
        public bool SetCurrentPositionSec(double offset, double pos, string newFileName)
        {
            return SetCurrentPositionSec(pos, newFileName, null);
        }

        /// <summary>
        /// When newFileName differs, the graph is stopped, the source filter swapped with f passed
        /// to the helper, and the graph left paused on the frame at pos, in seconds. If the swap
        /// fails, the seek is applied to the graph as it stands and filename keeps its file.
        /// </summary>
        private bool SetCurrentPositionSec(double pos, string newFileName, Func<int> f)
        {
            // Without a graph there is nothing to seek and the result is false.
            if (graphBuilder == null)
            {
                return false;
            }
            
            // A null, empty or unchanged name means only a seek in the current file.
            if (!string.IsNullOrEmpty(newFileName) && (filename != newFileName))
            {
                // The graph is stopped before its source filter is replaced.
                mediaControl.Stop();
                if (helper.ChangeSourceFilter(graphBuilder, newFileName, f))
                {
                    filename = newFileName;
                    InitSnapshotSource();
                    // Stopped again after InitSnapshotSource, then seeked while stopped and paused
                    // so the frame at pos is shown; the result reflects only the seek.
                    mediaControl.Stop();
                    var ret = mediaPosition.put_CurrentPosition(pos) == 0;
                    mediaControl.Pause();
                    return ret;
                }
            }
            // Position in seconds; true only for a result of exactly 0.
            return mediaPosition.put_CurrentPosition(pos) == 0;
        }

        public void SetRate(double rate)
        {
            // Stays 0 when there is no mediaPosition, so no error event is raised then.
            int hResult = 0;
            if (mediaPosition != null)
            {
                hResult = mediaPosition.put_Rate(rate);
                // The rate is kept for any success code.
                if (hResult >= 0)
                {
                    currentPlaybackRate = rate;
                }
            }
            // Raised for any non-zero code, positive success codes included; the rate is passed
            // times 100, e.g. 150 for 1.5.
            if (hResult != 0 && PlayerEvent != null)
            {
                PlayerEvent.Invoke(this, new VideoPlayerEventArgs(VideoPlayerEventArgs.EvType.Error, string.Format(Resources.VideoPlayerDSFailedToSetPlaySpeed, filename, rate * 100)));
            }
        }

        /// <summary>
        /// Grabs a frame from the current file at its native size; null for audio-only files or
        /// before a file is opened.
        /// </summary>
        public Bitmap CreateSnapshort(double position)
        {            
            return GetSnapshot(mediaDet, videoWidth, videoHeight, position);
        }

        /// <summary>
        /// After a source swap snapshots follow the new file: its native size is read again and it
        /// gets a MediaDet of its own, since one MediaDet serves one file only.
        /// </summary>
        private void InitSnapshotSource()
        {
            // Audio-only files have no video size or frames to grab.
            if (isAudioOnly)
            {
                return;
            }
            // Reads the native size of the new file again.
            DsError.ThrowExceptionForHR(InitVideoWindow(1, 1));
            if (mediaDet != null)
            {
                Marshal.ReleaseComObject(mediaDet);
            }
            mediaDet = (IMediaDet)new MediaDet();
            mediaDet.put_Filename(filename);
        }

        /// <summary>
        /// Переключение звука (0/выключено)
        /// </summary>
        private int ToggleMute()
        {
            int hr = 0;

            // No graph or no audio interface means nothing to toggle, reported as 0.
            if (graphBuilder == null || basicAudio == null)
            {
                return 0;
            }

            hr = basicAudio.get_Volume(out currentVolume);

            // A result of -1 is treated as nothing to toggle and reported as 0; other failure
            // codes are returned.
            if (hr == -1)
            {
                return 0;
            }
            if (hr < 0)
            {
                return hr;
            }

            currentVolume = (currentVolume == VolumeFull) ? VolumeSilence : VolumeFull;
            hr = basicAudio.put_Volume(currentVolume);

            return hr;
        }

        /// <summary>
        /// Создание кодеков
        /// </summary>
        private void CreateComInterfaces()
        {
            // The helper's own graph is tried first; if it returns false, RenderFile builds the
            // default graph and a failure there throws.
            Log.Info("CreateComInterfaces");
            graphBuilder = (IGraphBuilder)new FilterGraph();
            if (!helper.CreateGraph(graphBuilder, filename))
            {
                DsError.ThrowExceptionForHR(graphBuilder.RenderFile(filename, null));
            }
            // Hard casts for the interfaces every call needs; the video and audio ones use as and
            // may be null, and a null videoWindow or basicVideo makes CheckVisibility mark the
            // file audio-only.
            mediaControl = (IMediaControl)graphBuilder;
            mediaEventEx = (IMediaEventEx)graphBuilder;
            mediaSeeking = (IMediaSeeking)graphBuilder;
            mediaPosition = (IMediaPosition)graphBuilder;
            videoWindow = graphBuilder as IVideoWindow;
            basicVideo = graphBuilder as IBasicVideo;
            basicAudio = graphBuilder as IBasicAudio;
        }

        /// <summary>
        /// Отключение кодеков
        /// </summary>
        private void CloseComInterfaces()
        {
            // An exception from any step ends the teardown at that step; it is logged and not
            // rethrown.
            try
            {
                lock( lockObject )
                {
                    Log.Info("CloseComInterfaces");
                    helper.Release();
                    // Relinquish ownership (IMPORTANT!) after hiding video window

                    if (videoWindow != null && !isAudioOnly)
                    {
                        DsError.ThrowExceptionForHR(videoWindow.put_Visible(OABool.False));
                        DsError.ThrowExceptionForHR(videoWindow.put_Owner(IntPtr.Zero));
                    }
                    if (mediaEventEx != null)
                    {
                        // Stops the graph from posting WmGraphNotify messages to wnd.
                        DsError.ThrowExceptionForHR(mediaEventEx.SetNotifyWindow(IntPtr.Zero, 0, IntPtr.Zero));
                    }

                    // These fields are casts of graphBuilder and are only cleared; the graph
                    // itself is released once, below.
                    if (mediaEventEx != null)
                    {
                        mediaEventEx = null;
                    }
                    if (mediaSeeking != null)
                    {
                        mediaSeeking = null;
                    }
                    if (mediaPosition != null)
                    {
                        mediaPosition = null;
                    }
                    if (mediaControl != null)
                    {
                        mediaControl = null;
                    }
                    if (basicAudio != null)
                    {
                        basicAudio = null;
                    }
                    if (basicVideo != null)
                    {
                        basicVideo = null;
                    }
                    if (videoWindow != null)
                    {
                        videoWindow = null;
                    }
                    if (mediaDet != null)
                    {
                        // MediaDet is a separate COM object and is released on its own.
                        Marshal.ReleaseComObject(mediaDet);
                        mediaDet = null;
                    }
                    if (graphBuilder != null)
                    {
                        Marshal.ReleaseComObject(graphBuilder);
                        graphBuilder = null;
                    }
                }
            }
            catch(Exception e)
            {
                Log.Error("CloseComInterfaces exception", e);
            }
        }

        /// <summary>
        /// Reads the native size into the fields, then scales it multiplying first in integer math;
        /// 720x576 with (1, 2) gives 360x288, and (1, 1) keeps it. With no basicVideo the result is
        /// 0 and the fields are left alone.
        /// </summary>
        private int InitVideoWindow(int nMultiplier, int nDivider)
        {
            int hr = 0;

            if (basicVideo == null)
            {
                return 0;
            }

            hr = basicVideo.GetVideoSize(out videoWidth, out videoHeight);

            // This one failure code is reported as success and skips the scaling; other codes are
            // returned after scaling.
            if (hr == -2147220971)
            {
                return 0;
            }

            videoWidth *= nMultiplier;
            videoWidth /= nDivider;
            videoHeight *= nMultiplier;
            videoHeight /= nDivider;

            return hr;
        }

        /// <summary>
        /// Стартовое расположение окна видеоплеера:: опреляет коэф-ты, сдвиги
        /// </summary>
        private void MoveVideoWindow()
        {
            if (videoWindow == null)
                return;

            // Used while the video size is unknown (0).
            const double defaultRatio = 4.0 / 3.0;
            var videoRatio = videoWidth != 0 && videoHeight != 0 ? ((double)videoWidth / (double)videoHeight) : defaultRatio;
            // A window of zero height counts as very wide, so the height branch below is taken.
            var boundsRatio = wnd.Height > 0 ? ((double)wnd.Width / (double)wnd.Height) : 100;
                
            Size size;
            Point loc;
            // Example: window 800x450 and video 640x480: bounds ratio 1.78 is above 1.33, so
            // height stays 450, width round(450*1.333)=600 and x=(800-600)/2=100. A 400x400 window
            // instead gives 400x300 at y=50.
            if (boundsRatio > videoRatio)
            {
                var scaledWidth = (int)Math.Round(wnd.Height * videoRatio);
                size = new Size(scaledWidth, wnd.Height);
                loc = new Point((wnd.Width - scaledWidth) / 2, 0);
            }
            else
            {
                var scaledHeight = (int)Math.Round(wnd.Width / videoRatio);
                size = new Size(wnd.Width, scaledHeight);
                loc = new Point(0, (wnd.Height - scaledHeight) / 2);
            }

            // Position video window in client rect of owner window
            videoWindow.SetWindowPosition(loc.X, loc.Y, size.Width, size.Height);
        }


        /// <summary>
        /// Проверка или видимо окно видеопроигрывателя
        /// </summary>
        private void CheckVisibility()
        {
            // Probes the video window to choose between video and audio-only handling; other
            // failures throw.
            int hr = 0;
            if ((videoWindow == null) || (basicVideo == null))
            {
                // Audio-only files have no video interfaces.  This might also
                // be a file whose video component uses an unknown video codec.
                isAudioOnly = true;
                return;
            }
            isAudioOnly = false;
            OABool videoAvailable;
            hr = videoWindow.get_Visible(out videoAvailable);
            if (hr < 0)
            {
                // This failure code marks the file audio-only for now instead of throwing.
                if (hr == -2147467262)
                {
                    // Video currently has no video, so avoid seeming
                    // to be a video file for now.
                    isAudioOnly = true;
                    return;
                }
                else
                    DsError.ThrowExceptionForHR(hr);
            }
        }

        /// <summary>
        /// Событие: обработка сообщений вывода видео
        /// </summary>
        private void VideoPlayerDsMsgEvent(object sender, VideoPlayerMsg e)
        {
            // Graph notifications trigger a drain of the event queue; every message, this one
            // included, is then logged and passed to the video window through NotifyOwnerMessage.
            if (e.Message.Msg == WmGraphNotify)
            {
                HandleGraphEvent();
            }

            Log.DebugFormat("VideoPlayerDsMsgEvent hWND={0}, '{1}', params: {2}, {3} ", 
                e.Message.HWnd, e.Message.Msg, e.Message.WParam, e.Message.LParam);

            if (videoWindow != null)
            {
                videoWindow.NotifyOwnerMessage(e.Message.HWnd, e.Message.Msg, e.Message.WParam, e.Message.LParam);
            }
        }

        /// <summary>
        /// Обработка событий в графе
        /// </summary>
        private void HandleGraphEvent()
        {
            // The lock keeps CloseComInterfaces from clearing mediaEventEx during the drain.
            lock( lockObject )
            {
                if (mediaEventEx == null)
                {
                    return;
                }
                Log.Debug("HandleGraphEvent 3");
                EventCode evCode;
                IntPtr param1, param2;
                // A timeout of 0 makes GetEvent return at once, so the loop ends as soon as the
                // queue is empty.
                while (mediaEventEx.GetEvent(out evCode, out param1, out param2, 0) == 0)
                {
                    // Parameters are freed right after reading; afterwards they are only logged as
                    // raw values.
                    var hr = mediaEventEx.FreeEventParams(evCode, param1, param2);
                    if (hr < 0)
                    {
                        Log.Warn($"mediaEventEx.FreeEventParams: {hr.ToString()}");
                    }
                    Log.DebugFormat("HandleGraphEvent event code: {0:X}, param1: {1}, param2: {2}", evCode, param1, param2);
                    // On completion EndClip is raised inside the lock and draining stops; any
                    // later events wait for the next notification message.
                    if (evCode == EventCode.Complete)
                    {
                        Log.Debug("HandleGraphEvent EventCode.Complete");

                        if (EndClip != null)
                        {
                            EndClip(this, EventArgs.Empty);
                        }

                        return;
                    }
                }
            }
        }       

        // Event handlers

        private void WndMove(object sender, EventArgs e)
        {
            // Move and resize re-fit the video only when there is video.
            if (!isAudioOnly)
            {
                MoveVideoWindow();
            }
        }

        private void WndResize(object sender, EventArgs e)
        {
            if (!isAudioOnly)
            {
                MoveVideoWindow();
            }
        }

        private void WndDisposed(object sender, EventArgs e)
        {
            // Stop(null) rewinds without a file change, then the COM objects are released; the
            // control's handlers stay subscribed.
            Stop(null);
            CloseComInterfaces();
        }

        public bool FullScreen
        {
            // False for audio-only files or when there is no video window.
            get => IsFullScreen() ?? false;
            set
            {
                // Each setter path does nothing when the window is already in the requested mode.
                if (value)
                {
                    SetFullScreen();
                }
                else
                {
                    SetWindowedState();
                }
            }
        }

        /// <summary>
        /// Null means there is no video window to ask.
        /// </summary>
        private bool? IsFullScreen()
        {
            if (isAudioOnly || videoWindow == null)
            {
                return null;
            }
            OABool bstate;
            DsError.ThrowExceptionForHR(videoWindow.get_FullScreenMode(out bstate));
            return bstate == OABool.True;
        }

        /// <summary>
        /// Переключиться в полноэкранный режим
        /// </summary>
        private void SetFullScreen()
        {
            var fs = IsFullScreen();
            if (!fs.HasValue || fs.Value)
            {
                return;
            }
            // The current drain is saved before mouse and keyboard messages from the full-screen
            // window are redirected to wnd.
            DsError.ThrowExceptionForHR(videoWindow.get_MessageDrain(out hDrain));
            DsError.ThrowExceptionForHR(videoWindow.put_MessageDrain(wnd.Handle));
            DsError.ThrowExceptionForHR(videoWindow.put_FullScreenMode(OABool.True));
        }

        /// <summary>
        /// Переключиться в оконный режим. Парный метод для SetFullScreen.
        /// </summary>
        private void SetWindowedState()
        {
            var fs = IsFullScreen();
            if (!fs.HasValue || !fs.Value)
            {
                return;
            }
            // Leaves full screen, then restores the saved drain and brings the video window
            // forward.
            DsError.ThrowExceptionForHR(videoWindow.put_FullScreenMode(OABool.False));
            DsError.ThrowExceptionForHR(videoWindow.put_MessageDrain(hDrain));
            DsError.ThrowExceptionForHR(videoWindow.SetWindowForeground(OABool.True));
            // The file is closed and opened again and playback restarts from position 0, whatever
            // the earlier position or state.
            var fn = filename;
            CloseFile();
            OpenFile(fn);
            Play();
        }

        /// <summary>
        /// Asks MediaDet twice: once for the buffer size, then for a BITMAPINFOHEADER followed by
        /// 24-bit pixels. A 320x240 frame copies 320*240*3 = 230400 bytes. Null when there is no
        /// MediaDet or the size query fails; the buffer is freed even on exceptions.
        /// </summary>
        private static Bitmap GetSnapshot(IMediaDet mediaDet, int width, int height, double position)
        {
            if (mediaDet == null)
            {
                return null;
            }

            Bitmap ret = null;
            var pBitmapInfo = IntPtr.Zero;
            try
            {
                var size = 0;
                if (mediaDet.GetBitmapBits(position, out size, IntPtr.Zero, width, height) ==  0)
                {
                    pBitmapInfo = Marshal.AllocCoTaskMem(size);
                    mediaDet.GetBitmapBits(position, out size, pBitmapInfo, width, height);
                    var bih = (BitmapInfoHeader)Marshal.PtrToStructure(pBitmapInfo, typeof(BitmapInfoHeader));
                    // The pixel data starts after the header, at the offset given by its own size
                    // field, added with pointer-sized arithmetic.
                    var pData = IntPtr.Size == 4
                        ? new IntPtr(pBitmapInfo.ToInt32() + bih.Size)
                        : new IntPtr(pBitmapInfo.ToInt64() + bih.Size);
                    ret = new Bitmap(bih.Width, bih.Height, PixelFormat.Format24bppRgb);

                    var bmpData = ret.LockBits(new Rectangle(0, 0, bih.Width, bih.Height), ImageLockMode.WriteOnly, PixelFormat.Format24bppRgb);
                    CopyMemory(bmpData.Scan0, pData, width * height * 3);
                    ret.UnlockBits(bmpData);
                    // DIB rows are stored bottom-up; Rotate180FlipX flips the image vertically so
                    // the top row comes first.
                    ret.RotateFlip(RotateFlipType.Rotate180FlipX);
                }
            }
            finally
            {
                if (pBitmapInfo != IntPtr.Zero)
                {
                    Marshal.FreeCoTaskMem(pBitmapInfo);
                }
            }
            return ret;
        }
    }
}
