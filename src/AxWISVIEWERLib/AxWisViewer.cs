/*
 * Wraps a COM ActiveX viewer control for Windows Forms: AxWisViewer hosts the control through
 * AxHost, exposes its properties and methods as guarded pass-through calls, and turns its COM
 * callbacks into .NET events. Calls flow out through the ocx field, which AttachInterfaces fills
 * from GetOcx, and every public member throws InvalidActiveXStateException while ocx is still
 * null. Callbacks flow back in through AxWisViewerEventMulticaster, which CreateSink registers on
 * the control's connection point. Each callback packs its arguments into one of the small event
 * classes and hands it to the matching RaiseOn method. DetachSink ends that registration through
 * the stored cookie.
 */
namespace AxWISVIEWERLib
{
    using System;
    using System.ComponentModel;
    using System.Runtime.InteropServices;
    using System.Windows.Forms;

    /// <summary>
    /// Carries the single argument of the control's MDClick callback to .NET handlers; the public
    /// field is its only state, set by the constructor.
    /// </summary>
    public class _DWisViewerEvents_MDClickEvent
    {
       public short index;

       public _DWisViewerEvents_MDClickEvent(short index)
		{
			this.index = index;
		}
    }

    /// <summary>
    /// Carries the short index passed by the control's AVIPath callback, unchanged.
    /// </summary>
    public class _DWisViewerEvents_AVIPathEvent
    {
        public short index;

        public _DWisViewerEvents_AVIPathEvent(short index)
        {
            this.index = index;
        }
    }


    /// <summary>
    /// Holds the two short values of an LBtnDown callback in the order the control passed them,
    /// stepx then stepy.
    /// </summary>
    public class _DWisViewerEvents_LBtnDownEvent
    {
        public short stepx;
        public short stepy;
        public _DWisViewerEvents_LBtnDownEvent(short stepx, short stepy)
        {
            this.stepx = stepx;
            this.stepy = stepy;
        }
    }

    /// <summary>
    /// Holds the status code exactly as the control reported it; nothing in this wrapper interprets
    /// its value.
    /// </summary>
    public class _DWisViewerEvents_ConnStatusEvent
    {
        public short status;

        public _DWisViewerEvents_ConnStatusEvent(short status)
        {
            this.status = status;
        }
    }

    /// <summary>
    /// Unlike the other event classes, its fields are read back after the handlers run. A handler
    /// that assigns pHeader or pBody therefore changes what RxVideoFrame returns to the control
    /// through its ref parameters.
    /// </summary>
    public class _DWisViewerEvents_RxVideoFrameEvent
    {
        public int pHeader;
        public int pBody;

        public _DWisViewerEvents_RxVideoFrameEvent(int pHeader, int pBody)
        {
            this.pHeader = pHeader;
            this.pBody = pBody;
        }
    }

    /// <summary>
    /// Same two-way role as the video frame event class, for audio callbacks.
    /// </summary>
    public class _DWisViewerEvents_RxAudioFrameEvent
    {
        public int pHeader;
        public int pBody;

        public _DWisViewerEvents_RxAudioFrameEvent(int pHeader, int pBody) 
        {
           this.pHeader = pHeader;
           this.pBody = pBody;
        }
    }

    /// <summary>
    /// Implements the control's COM event interface so that the control can call into .NET.
    /// ClassInterfaceType.None means no class interface is generated, so COM reaches this object
    /// only through the implemented event interface.
    /// </summary>
    [ClassInterface(ClassInterfaceType.None)]
    public class AxWisViewerEventMulticaster : WISVIEWERLib._DWisViewerEvents
    {

        /// <summary>
        /// Back-reference to the host whose RaiseOn methods receive every callback; each event is
        /// raised with this host as sender, not with the multicaster itself.
        /// </summary>
        private AxWisViewer parent;

        public AxWisViewerEventMulticaster(AxWisViewer parent) 
        {
            this.parent = parent;
        }

        /// <summary>
        /// Each callback allocates a fresh event object per call, so handlers never share one
        /// argument object across calls.
        /// </summary>
        public virtual void MDClick(short index)
        {
            _DWisViewerEvents_MDClickEvent e = new _DWisViewerEvents_MDClickEvent(index);
            parent.RaiseOnMDClick(parent, e);
        }

        public virtual void AVIPath(short index)
        {
            _DWisViewerEvents_AVIPathEvent e = new _DWisViewerEvents_AVIPathEvent(index);
            parent.RaiseOnAVIPath(parent, e);
        }

        public virtual void LBtnDown(short stepx, short stepy)
        {
            _DWisViewerEvents_LBtnDownEvent e = new _DWisViewerEvents_LBtnDownEvent(stepx, stepy);
            parent.RaiseOnLBtnDown(parent, e);
        }


        public virtual void ConnStatus(short status)
        {
            _DWisViewerEvents_ConnStatusEvent e = new _DWisViewerEvents_ConnStatusEvent(status);
            parent.RaiseOnConnStatus(parent, e);
        }


        /// <summary>
        /// The ref parameters make this a two-way call. The values go out in the event object, and
        /// whatever the handlers leave in e.pHeader and e.pBody is copied back. For example, a
        /// handler that sets e.pBody to 0 makes the control see 0 on return. With no subscribers,
        /// the original values come back unchanged.
        /// </summary>
        public virtual void RxVideoFrame(ref int pHeader, ref int pBody)
        {
            _DWisViewerEvents_RxVideoFrameEvent e = new _DWisViewerEvents_RxVideoFrameEvent(pHeader, pBody);
            parent.RaiseOnRxVideoFrame(parent, e);
            pHeader = e.pHeader;
            pBody = e.pBody;
        }


        /// <summary>
        /// Same round trip as RxVideoFrame: handler changes to e are written back into the caller's
        /// ref arguments.
        /// </summary>
        public virtual void RxAudioFrame(ref int pHeader, ref int pBody)
        {
            _DWisViewerEvents_RxAudioFrameEvent e = new _DWisViewerEvents_RxAudioFrameEvent(pHeader, pBody);
            parent.RaiseOnRxAudioFrame(parent, e);
            pHeader = e.pHeader;
            pBody = e.pBody;
        }


    }

    /// <summary>
    /// DefaultEvent makes MDClick the event a designer wires up by default. The ClsidAttribute
    /// names the COM class and carries the same class id string that the constructor passes to
    /// AxHost.
    /// </summary>
    [DefaultEvent("MDClick"), AxHost.ClsidAttribute("{effdeeec-f9e1-4461-91d2-daeb8cc595f1}"), DesignTimeVisible(true
)]
public class AxWisViewer : AxHost
    {
        /// <summary>
        /// Typed view of the hosted control. It is null until AttachInterfaces succeeds, and the
        /// null check in every member below depends on that.
        /// </summary>
        private WISVIEWERLib._DWisViewer ocx;
        /// <summary>
        /// Holds the sink object that CreateSink registers with the control.
        /// </summary>
        private AxWisViewerEventMulticaster eventMulticaster;
        /// <summary>
        /// Token from the connection-point registration; DetachSink needs it to disconnect, and it
        /// stays null if registration failed.
        /// </summary>
        private ConnectionPointCookie cookie;

        /// <summary>
        /// Passes the class id to AxHost, which uses it to create the underlying ActiveX control.
        /// </summary>
        public AxWisViewer()
            : base("effdeeec-f9e1-4461-91d2-daeb8cc595f1")
        {
        }

        /// <summary>
        /// Hidden serialization keeps the designer from writing this value into generated code, so
        /// it has to be set at run time once the control is attached. DispId(1) gives the
        /// property's dispatch id. Access before attachment throws, with PropertyGet or PropertySet
        /// as the kind.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), DispId(1)]
        public virtual string SetID
        {
             get { 
            if (ocx == null) 
            {
                throw new AxHost.InvalidActiveXStateException("SetID", AxHost.ActiveXInvokeKind.PropertyGet);
            }
                return ocx.SetID;
            }
             set
            {
                 if (ocx == null) 
            {
                throw new AxHost.InvalidActiveXStateException("SetID", AxHost.ActiveXInvokeKind.PropertySet);
            }
                 ocx.SetID = value;
            }
        }

        /// <summary>
        /// Same guarded pass-through as SetID, under dispatch id 2; the getter returns whatever the
        /// control reports.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), DispId(2)]
        public virtual string SetNewPwd
        {
             get { 
            if (ocx == null) 
            {
                throw new AxHost.InvalidActiveXStateException("SetNewPwd", AxHost.ActiveXInvokeKind.PropertyGet);
            }
                return ocx.SetNewPwd;
            }
             set
            {
                 if (ocx == null) 
            {
                throw new AxHost.InvalidActiveXStateException("SetNewPwd", AxHost.ActiveXInvokeKind.PropertySet);
            }
                 ocx.SetNewPwd = value;
            }
        }

        /// <summary>
        /// Dispatch id 3; the string is handed straight to the control with no check or
        /// transformation on this side.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), DispId(3)]
        public virtual string SetPwd
        {
             get { 
            if (ocx == null) 
            {
                throw new AxHost.InvalidActiveXStateException("SetPwd", AxHost.ActiveXInvokeKind.PropertyGet);
            }
                return ocx.SetPwd;
            }
             set
            {
                 if (ocx == null) 
            {
                throw new AxHost.InvalidActiveXStateException("SetPwd", AxHost.ActiveXInvokeKind.PropertySet);
            }
                 ocx.SetPwd = value;
            }
        }

        /// <summary>
        /// Raised only from the RaiseOn methods below; a callback that arrives with no subscriber
        /// is dropped.
        /// </summary>
        public event _DWisViewerEvents_MDClickEventHandler MDClick;
        public event _DWisViewerEvents_AVIPathEventHandler AVIPath;
        public event _DWisViewerEvents_LBtnDownEventHandler LBtnDown;
        public event _DWisViewerEvents_ConnStatusEventHandler ConnStatus;
        /// <summary>
        /// Handlers of the two frame events may change the event object's fields to alter the
        /// values returned to the control.
        /// </summary>
        public event _DWisViewerEvents_RxVideoFrameEventHandler RxVideoFrame;
        public event _DWisViewerEvents_RxAudioFrameEventHandler RxAudioFrame;


        /// <summary>
        /// Every method from here on follows one pattern. If the control is not attached, it throws
        /// InvalidActiveXStateException with MethodInvoke as the kind. Otherwise it forwards the
        /// arguments unchanged and returns the control's result.
        /// </summary>
        public virtual short GetResolution()
        {
            if (ocx == null) 
            {
                throw new AxHost.InvalidActiveXStateException("GetResolution", AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            return ocx.GetResolution();
        }

        public virtual void SetFirmwareVer(string verString)
        {
            if (ocx == null) 
            {
                throw new AxHost.InvalidActiveXStateException("SetFirmwareVer", AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            ocx.SetFirmwareVer(verString);
        }

        public virtual void SetModelID(string id)
        {
            if (ocx == null) 
            {
                throw new AxHost.InvalidActiveXStateException("SetModelID", AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            ocx.SetModelID(id);
        }

        public virtual string GetAVIPath()
        {
            if (ocx == null) 
            {
                throw new AxHost.InvalidActiveXStateException("GetAVIPath", AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            return ocx.GetAVIPath();
        }

        /// <summary>
        /// index and szMDDName are forwarded as given; no range or null checks happen in the
        /// wrapper.
        /// </summary>
        public virtual void OpenMDD(short index, string szMDDName) {
            if (ocx == null) 
            {
                throw new AxHost.InvalidActiveXStateException("OpenMDD", AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            ocx.OpenMDD(index, szMDDName);
        }

        public virtual void OpenMSD() {
            if (ocx == null) 
            {
                throw new AxHost.InvalidActiveXStateException("OpenMSD", AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            ocx.OpenMSD();
        }

        public virtual void SetAVIPath()
        {
            if (ocx == null) 
            {
                throw new AxHost.InvalidActiveXStateException("SetAVIPath", AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            ocx.SetAVIPath();
        }

        public virtual void SetIEMax()
        {
            if (ocx == null) 
            {
                throw new AxHost.InvalidActiveXStateException("SetIEMax", AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            ocx.SetIEMax();
        }

        public virtual void SetMDDName(short index, string szMDDName)
        {
            if (ocx == null) 
            {
                throw new AxHost.InvalidActiveXStateException("SetMDDName", AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            ocx.SetMDDName(index, szMDDName);
        }

        /// <summary>
        /// Coordinates are passed in the order x1, y1, x2, y2, with no check here that they form a
        /// non-empty rectangle.
        /// </summary>
        public virtual void SetMDDPosition(short index, string szName, short x1, short y1, short x2, short y2) 
        {
            if (ocx == null) 
            {
                throw new AxHost.InvalidActiveXStateException("SetMDDPosition", AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            ocx.SetMDDPosition(index, szName, x1, y1, x2, y2);
        }

        public virtual void SnapVideo()
        {
            if (ocx == null) 
            {
                throw new AxHost.InvalidActiveXStateException("SnapVideo", AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            ocx.SnapVideo();
        }

        public virtual short GetSelMD()
        {
            if (ocx == null) 
            {
                throw new AxHost.InvalidActiveXStateException("GetSelMD", AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            return ocx.GetSelMD();
        }

        public virtual void ViewerOpen()
        {
            if (ocx == null) 
            {
                throw new AxHost.InvalidActiveXStateException("ViewerOpen", AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            ocx.ViewerOpen();
        }

        public virtual void ViewerClose()
        {
            if (ocx == null) 
            {
                throw new AxHost.InvalidActiveXStateException("ViewerClose", AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            ocx.ViewerClose();
        }

        public virtual void SetRemoteIP(string pCameraIP)
        {
            if (ocx == null) 
            {
                throw new AxHost.InvalidActiveXStateException("SetRemoteIP", AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            ocx.SetRemoteIP(pCameraIP);
        }

        public virtual void StartVideoRecord()
        {
            if (ocx == null) 
            {
                throw new AxHost.InvalidActiveXStateException("StartVideoRecord", AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            ocx.StartVideoRecord();
        }

        public virtual void StopVideoRecord()
        {
            if (ocx == null) 
            {
                throw new AxHost.InvalidActiveXStateException("StopVideoRecord", AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            ocx.StopVideoRecord();
        }

        public virtual void SetFilePath(string pFilePath)
        {
            if (ocx == null) 
            {
                throw new AxHost.InvalidActiveXStateException("SetFilePath", AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            ocx.SetFilePath(pFilePath);
        }

        /// <summary>
        /// Returns the control's bool result directly; a false result is not turned into an
        /// exception.
        /// </summary>
        public virtual bool AudioStart()
        {
            if (ocx == null) 
            {
                throw new AxHost.InvalidActiveXStateException("AudioStart", AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            return ocx.AudioStart();
        }

        public virtual void AudioStop()
        {
            if (ocx == null) 
            {
                throw new AxHost.InvalidActiveXStateException("AudioStop", AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            ocx.AudioStop();
        }

        public virtual short GetConnectStatus()
        {
            if (ocx == null) 
            {
                throw new AxHost.InvalidActiveXStateException("GetConnectStatus", AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            return ocx.GetConnectStatus();
        }

        public virtual string encode()
        {
            if (ocx == null) 
            {
                throw new AxHost.InvalidActiveXStateException("encode", AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            return ocx.encode();
        }

        public virtual void SetImageSize(short width, short height)
        {
            if (ocx == null) 
            {
                throw new AxHost.InvalidActiveXStateException("SetImageSize", AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            ocx.SetImageSize(width, height);
        }

        /// <summary>
        /// inBufferPtr is passed by reference, so the control may overwrite the caller's variable;
        /// the int return value is the control's own result.
        /// </summary>
        public virtual int Status(ref int inBufferPtr)
        {
            if (ocx == null) 
            {
                throw new AxHost.InvalidActiveXStateException("Status", AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            return ocx.Status(ref inBufferPtr);
        }


        public virtual string GetMDDRect(short mdCount, short per1, short per2, short per3)
        {

            if (ocx == null) 
            {
                throw new AxHost.InvalidActiveXStateException("GetMDDRect", AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            return ocx.GetMDDRect(mdCount, per1, per2, per3);

        }

        /// <summary>
        /// The short result comes straight from the control and is not interpreted here.
        /// </summary>
        public virtual short SetClientCookie(string cookieBuf)
        {
            if (ocx == null) 
            {
                throw new AxHost.InvalidActiveXStateException("SetClientCookie", AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            return ocx.SetClientCookie(cookieBuf);
        }

        /// <summary>
        /// Port values travel as strings. Any parsing or range checking happens inside the control,
        /// which reports the outcome as the bool result.
        /// </summary>
        public virtual bool SetBasePortNumber(string portStr)
        {
            if (ocx == null) 
            {
                throw new AxHost.InvalidActiveXStateException("SetBasePortNumber", AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            return ocx.SetBasePortNumber(portStr);
        }

        public virtual bool SetStreamPortNumber(string portStr)
        {
            if (ocx == null) 
            {
                throw new AxHost.InvalidActiveXStateException("SetStreamPortNumber", AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            return ocx.SetStreamPortNumber(portStr);
        }

        public virtual void SetMDPage()
        {
            if (ocx == null) 
            {
                throw new AxHost.InvalidActiveXStateException("SetMDPage", AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            ocx.SetMDPage();
        }

        public virtual void SetPTLocation(short x, short y)
        {
            if (ocx == null) 
            {
                throw new AxHost.InvalidActiveXStateException("SetPTLocation", AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            ocx.SetPTLocation(x, y);
        }

        public virtual void PanTilt(short status)
        {
            if (ocx == null) 
            {
                throw new AxHost.InvalidActiveXStateException("PanTilt", AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            ocx.PanTilt(status);
        }

        public virtual void ZoomIn(short status)
        {
            if (ocx == null) 
            {
                throw new AxHost.InvalidActiveXStateException("ZoomIn", AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            ocx.ZoomIn(status);
        }

        public virtual void UpsideDown(short status)
        {
            if (ocx == null) 
            {
                throw new AxHost.InvalidActiveXStateException("UpsideDown", AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            ocx.UpsideDown(status);
        }


        public virtual void Mirrored(short status)
        {
            if (ocx == null) 
            {
                throw new AxHost.InvalidActiveXStateException("Mirrored", AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            ocx.Mirrored(status);
        }

        public virtual void SetVideoFormat(short format)
        {
            if (ocx == null) 
            {
                throw new AxHost.InvalidActiveXStateException("SetVideoFormat", AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            ocx.SetVideoFormat(format);
        }


        public virtual void SetDisplayOn(short on)
        {
            if (ocx == null) 
            {
                throw new AxHost.InvalidActiveXStateException("SetDisplayOn", AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            ocx.SetDisplayOn(on);
        }

        public virtual void SetFileName(string pFileName)
        {
            if (ocx == null) 
            {
                throw new AxHost.InvalidActiveXStateException("SetFileName", AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            ocx.SetFileName(pFileName);
        }

        /// <summary>
        /// pBuf is passed by reference together with bufLen, and the int result is returned
        /// unchanged; the wrapper does not compare bufLen with that result.
        /// </summary>
        public virtual int GetImageRawData(ref int pBuf, int bufLen)
        {
            if (ocx == null) 
            {
                throw new AxHost.InvalidActiveXStateException("GetImageRawData", AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            return ocx.GetImageRawData(ref pBuf, bufLen);

        }

        /// <summary>
        /// AxHost calls this to hook up events. It relies on AttachInterfaces having already set
        /// ocx, because the connection point is looked up on ocx. The multicaster is created first
        /// so that the cookie can register it against the _DWisViewerEvents interface.
        /// </summary>
        protected override void CreateSink()
        {
            // Any exception during registration is swallowed. The host keeps working, but no .NET
            // events fire and cookie may remain null.
            try
            {
                    eventMulticaster = new AxWisViewerEventMulticaster(this);
                    cookie = new ConnectionPointCookie(ocx, eventMulticaster, typeof(WISVIEWERLib._DWisViewerEvents));
            }
            catch(Exception) {}
        }

        /// <summary>
        /// Called by AxHost when releasing the control; disconnecting stops callbacks into the
        /// multicaster.
        /// </summary>
        protected override void DetachSink()
        {
            // If no cookie was stored, this call throws NullReferenceException, which the empty
            // catch absorbs along with any error from the disconnect itself.
            try
            {
                cookie.Disconnect();
            }
            catch (Exception) { }
        }

        /// <summary>
        /// AxHost calls this once the underlying control exists. The cast to _DWisViewer produces
        /// the reference that every guarded member relies on.
        /// </summary>
        protected override void AttachInterfaces()
        {
            // A failed cast or an error from GetOcx is swallowed, so ocx stays null and each later
            // member call throws InvalidActiveXStateException instead.
            try
            {
                ocx = (WISVIEWERLib._DWisViewer) GetOcx();
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Called only by the multicaster. It checks for subscribers first because invoking a null
        /// event field would throw.
        /// </summary>
        internal void RaiseOnMDClick(object sender, _DWisViewerEvents_MDClickEvent e)
        {

            if (MDClick != null)
            {
                MDClick(sender, e);
            }
        }

 
        internal void RaiseOnAVIPath(object sender, _DWisViewerEvents_AVIPathEvent e)
        {

            if (AVIPath != null) 
            {
                AVIPath(sender, e);
            }
        }


        internal void RaiseOnLBtnDown(object sender, _DWisViewerEvents_LBtnDownEvent e)
        {

            if (LBtnDown != null) 
            {
                LBtnDown(sender, e);
            }
        }


        internal void RaiseOnConnStatus(object sender, _DWisViewerEvents_ConnStatusEvent e)
        {

            if (ConnStatus != null) 
            {
                ConnStatus(sender, e);
            }
        }


        /// <summary>
        /// Handlers run synchronously here, so by the time this returns the multicaster can read
        /// back any changes they made to e.
        /// </summary>
        internal void RaiseOnRxVideoFrame(object sender, _DWisViewerEvents_RxVideoFrameEvent e)
        {

            if (RxVideoFrame != null) 
            {
                RxVideoFrame(sender, e);
            }
        }

        internal void RaiseOnRxAudioFrame(object sender, _DWisViewerEvents_RxAudioFrameEvent e)
        {

            if (RxAudioFrame != null) 
            {
                RxAudioFrame(sender, e);
            }
        }
    }
}
