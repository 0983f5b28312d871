/*
 * Hosts a COM streaming control inside a Windows Forms AxHost so .NET code can read and set its
 * connection, recording, proxy and motion-detection settings, call its stream, view and camera
 * commands, and receive its two notifications as ordinary .NET events. AxHost creates the COM
 * object from the class id passed to the constructor, and AttachInterfaces then stores its
 * IDCSStrmControl interface in ocx. Every property and method forwards to ocx and throws
 * InvalidActiveXStateException while ocx is null. CreateSink registers an
 * AxDCSStrmControlEventMulticaster with the object's connection point. Each callback is wrapped in
 * an event object and passed to this control's Raise method, which fires the public event.
 * DetachSink ends that registration.
 */
namespace AxDcsCliCtrlLib
{
    using System;
    using System.ComponentModel;
    using System.Reflection;
    using System.Runtime.InteropServices;
    using System.Windows.Forms;

    /// <summary>
    /// DefaultEvent makes OnStreamOutNotify the event the Forms designer offers first for this
    /// control. The ClsidAttribute names the same COM class as the string given to the base
    /// constructor, so the two must be changed together.
    /// </summary>
    [DefaultEvent("OnStreamOutNotify"), ClsidAttribute("{721700fe-7f0e-49c5-bded-ca92b7cb1245}"), DesignTimeVisible(true)]
    public class AxDCSStrmControl : AxHost
    {
        /// <summary>
        /// Typed view of the hosted COM object. It is null until AttachInterfaces succeeds and
        /// stays null if the cast there fails. Every member below checks it before forwarding.
        /// </summary>
        private DcsCliCtrlLib.IDCSStrmControl ocx;
        /// <summary>
        /// Sink object built in CreateSink that receives the COM callbacks and routes them back to
        /// this control's Raise methods.
        /// </summary>
        private AxDCSStrmControlEventMulticaster eventMulticaster;
        /// <summary>
        /// Registration handle returned when the sink is advised on the control's connection point.
        /// DetachSink disconnects through it. It stays null if CreateSink failed before or while
        /// creating it.
        /// </summary>
        private ConnectionPointCookie cookie;

        /// <summary>
        /// Raised through RaiseOnOnStreamOutNotify when the COM object calls OnStreamOutNotify on
        /// the sink. The sender is this wrapper control, not the COM object.
        /// </summary>
        public event _IDCSStrmControlEvents_OnStreamOutNotifyEventHandler OnStreamOutNotify;

        /// <summary>
        /// Raised through RaiseOnOnNotifyMotionAreaChanged when the COM object calls
        /// OnNotifyMotionAreaChanged on the sink. The sender is again this wrapper control.
        /// </summary>
        public event _IDCSStrmControlEvents_OnNotifyMotionAreaChangedEventHandler OnNotifyMotionAreaChanged;

        /// <summary>
        /// Passes the class id, without braces, to AxHost, which uses it to create the COM
        /// instance. Nothing is attached here, so ocx stays null until AxHost later calls
        /// AttachInterfaces.
        /// </summary>
        public AxDCSStrmControl() : base("721700fe-7f0e-49c5-bded-ca92b7cb1245")
        {
        }

        /// <summary>
        /// DispId -515 is the standard COM dispatch id for a control's window handle. The property
        /// is read-only, kept out of the property browser and never written to designer code. It
        /// returns the handle as a 32-bit int exactly as the COM object reports it.
        /// </summary>
        [Browsable(false), Bindable(true), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), DispId(-515), ComAliasName("System.Int32")]
        public virtual int HWND
        {
            get
            {
                // Shared guard used by every member. Before the COM object is attached, or when
                // attaching failed, the call throws InvalidActiveXStateException. The exception
                // names the member and says whether it was a get, a set or a method call, rather
                // than surfacing a NullReferenceException from ocx.
                if (this.ocx == null)
                {
                    throw new AxHost.InvalidActiveXStateException("HWND", AxHost.ActiveXInvokeKind.PropertyGet);
                }
                return this.ocx.HWND;
            }
        }

        /// <summary>
        /// Like every property here, RemotePort is hidden from designer serialization, so a value
        /// typed in the designer is not saved into form code. Set it from runtime code after the
        /// control exists, because the setter throws while ocx is null.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), DispId(2)]
        public virtual int RemotePort
        {
            get
            {
                if (this.ocx == null)
                {
                    throw new AxHost.InvalidActiveXStateException("RemotePort", AxHost.ActiveXInvokeKind.PropertyGet);
                }
                return this.ocx.RemotePort;
            }
            set
            {
                if (this.ocx == null)
                {
                    throw new AxHost.InvalidActiveXStateException("RemotePort", AxHost.ActiveXInvokeKind.PropertySet);
                }
                // The port is handed over without any range check, so any int, including zero or a
                // negative value, reaches the COM object.
                this.ocx.RemotePort = value;
            }
        }

        /// <summary>
        /// RemoteHost is forwarded as given, and this wrapper does no trimming or format check.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), DispId(1)]
        public virtual string RemoteHost
        {
            get
            {
                if (this.ocx == null)
                {
                    throw new AxHost.InvalidActiveXStateException("RemoteHost", AxHost.ActiveXInvokeKind.PropertyGet);
                }
                return this.ocx.RemoteHost;
            }
            set
            {
                if (this.ocx == null)
                {
                    throw new AxHost.InvalidActiveXStateException("RemoteHost", AxHost.ActiveXInvokeKind.PropertySet);
                }
                this.ocx.RemoteHost = value;
            }
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), DispId(3)]
        public virtual string Username
        {
            get
            {
                if (this.ocx == null)
                {
                    throw new AxHost.InvalidActiveXStateException("Username", AxHost.ActiveXInvokeKind.PropertyGet);
                }
                return this.ocx.Username;
            }
            set
            {
                if (this.ocx == null)
                {
                    throw new AxHost.InvalidActiveXStateException("Username", AxHost.ActiveXInvokeKind.PropertySet);
                }
                this.ocx.Username = value;
            }
        }

        /// <summary>
        /// Password can be read back as well as written. The getter returns whatever string the COM
        /// object currently holds.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), DispId(4)]
        public virtual string Password
        {
            get
            {
                if (this.ocx == null)
                {
                    throw new AxHost.InvalidActiveXStateException("Password", AxHost.ActiveXInvokeKind.PropertyGet);
                }
                return this.ocx.Password;
            }
            set
            {
                if (this.ocx == null)
                {
                    throw new AxHost.InvalidActiveXStateException("Password", AxHost.ActiveXInvokeKind.PropertySet);
                }
                this.ocx.Password = value;
            }
        }

        /// <summary>
        /// A flag carried as int rather than bool. Any int value is passed through unchanged, and
        /// how it is interpreted is left to the COM object.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), DispId(9)]
        public virtual int AllowDblClickFullScreen
        {
            get
            {
                if (this.ocx == null)
                {
                    throw new AxHost.InvalidActiveXStateException("AllowDblClickFullScreen", AxHost.ActiveXInvokeKind.PropertyGet);
                }
                return this.ocx.AllowDblClickFullScreen;
            }
            set
            {
                if (this.ocx == null)
                {
                    throw new AxHost.InvalidActiveXStateException("AllowDblClickFullScreen", AxHost.ActiveXInvokeKind.PropertySet);
                }
                this.ocx.AllowDblClickFullScreen = value;
            }
        }

        /// <summary>
        /// ShowSanpshot keeps the spelling of the matching IDCSStrmControl member it forwards to,
        /// so renaming it here alone would break the call.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), DispId(10)]
        public virtual int ShowSanpshot
        {
            get
            {
                if (this.ocx == null)
                {
                    throw new AxHost.InvalidActiveXStateException("ShowSanpshot", AxHost.ActiveXInvokeKind.PropertyGet);
                }
                return this.ocx.ShowSanpshot;
            }
            set
            {
                if (this.ocx == null)
                {
                    throw new AxHost.InvalidActiveXStateException("ShowSanpshot", AxHost.ActiveXInvokeKind.PropertySet);
                }
                this.ocx.ShowSanpshot = value;
            }
        }

        /// <summary>
        /// StoringPath, SetSubFolder and both SelectDirectory overloads all reach the COM object
        /// independently. This wrapper keeps no copy of any path.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), DispId(11)]
        public virtual string StoringPath
        {
            get
            {
                if (this.ocx == null)
                {
                    throw new AxHost.InvalidActiveXStateException("StoringPath", AxHost.ActiveXInvokeKind.PropertyGet);
                }
                return this.ocx.StoringPath;
            }
            set
            {
                if (this.ocx == null)
                {
                    throw new AxHost.InvalidActiveXStateException("StoringPath", AxHost.ActiveXInvokeKind.PropertySet);
                }
                this.ocx.StoringPath = value;
            }
        }

        /// <summary>
        /// DispIds mix hex and decimal. 0x1a is 26 and 0x1b is 27, then 30, and 0x1f is 31, so
        /// RecordLoop, PreserveFreeSpace, RecordingFileInterval and IntervalType use 26, 27, 30 and
        /// 31. Each must match the dispatch id of the COM member it mirrors.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), DispId(0x1a)]
        public virtual int RecordLoop
        {
            get
            {
                if (this.ocx == null)
                {
                    throw new AxHost.InvalidActiveXStateException("RecordLoop", AxHost.ActiveXInvokeKind.PropertyGet);
                }
                return this.ocx.RecordLoop;
            }
            set
            {
                if (this.ocx == null)
                {
                    throw new AxHost.InvalidActiveXStateException("RecordLoop", AxHost.ActiveXInvokeKind.PropertySet);
                }
                this.ocx.RecordLoop = value;
            }
        }

        /// <summary>
        /// The only 64-bit property. The full long value is passed in both directions with no
        /// narrowing here.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), DispId(0x1b)]
        public virtual long PreserveFreeSpace
        {
            get
            {
                if (this.ocx == null)
                {
                    throw new AxHost.InvalidActiveXStateException("PreserveFreeSpace", AxHost.ActiveXInvokeKind.PropertyGet);
                }
                return this.ocx.PreserveFreeSpace;
            }
            set
            {
                if (this.ocx == null)
                {
                    throw new AxHost.InvalidActiveXStateException("PreserveFreeSpace", AxHost.ActiveXInvokeKind.PropertySet);
                }
                this.ocx.PreserveFreeSpace = value;
            }
        }

        /// <summary>
        /// RecordingFileInterval and IntervalType are separate properties with separate dispatch
        /// ids. Setting one does not touch the other in this wrapper.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), DispId(30)]
        public virtual int RecordingFileInterval
        {
            get
            {
                if (this.ocx == null)
                {
                    throw new AxHost.InvalidActiveXStateException("RecordingFileInterval", AxHost.ActiveXInvokeKind.PropertyGet);
                }
                return this.ocx.RecordingFileInterval;
            }
            set
            {
                if (this.ocx == null)
                {
                    throw new AxHost.InvalidActiveXStateException("RecordingFileInterval", AxHost.ActiveXInvokeKind.PropertySet);
                }
                this.ocx.RecordingFileInterval = value;
            }
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), DispId(0x1f)]
        public virtual int IntervalType
        {
            get
            {
                if (this.ocx == null)
                {
                    throw new AxHost.InvalidActiveXStateException("IntervalType", AxHost.ActiveXInvokeKind.PropertyGet);
                }
                return this.ocx.IntervalType;
            }
            set
            {
                if (this.ocx == null)
                {
                    throw new AxHost.InvalidActiveXStateException("IntervalType", AxHost.ActiveXInvokeKind.PropertySet);
                }
                this.ocx.IntervalType = value;
            }
        }

        /// <summary>
        /// A read-only property, distinct from the IsAudioStreamOut method. The two forward to
        /// different COM members, so their results are not tied together by this code.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), DispId(0x20)]
        public virtual int IsOnAudioStreamOut
        {
            get
            {
                if (this.ocx == null)
                {
                    throw new AxHost.InvalidActiveXStateException("IsOnAudioStreamOut", AxHost.ActiveXInvokeKind.PropertyGet);
                }
                return this.ocx.IsOnAudioStreamOut;
            }
        }

        /// <summary>
        /// Proxy, ProxyPort and UseProxy set the control's own proxy. The GetIEProxy methods only
        /// read values and do not feed these properties.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), DispId(0x25)]
        public virtual string Proxy
        {
            get
            {
                if (this.ocx == null)
                {
                    throw new AxHost.InvalidActiveXStateException("Proxy", AxHost.ActiveXInvokeKind.PropertyGet);
                }
                return this.ocx.Proxy;
            }
            set
            {
                if (this.ocx == null)
                {
                    throw new AxHost.InvalidActiveXStateException("Proxy", AxHost.ActiveXInvokeKind.PropertySet);
                }
                this.ocx.Proxy = value;
            }
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), DispId(0x26)]
        public virtual int ProxyPort
        {
            get
            {
                if (this.ocx == null)
                {
                    throw new AxHost.InvalidActiveXStateException("ProxyPort", AxHost.ActiveXInvokeKind.PropertyGet);
                }
                return this.ocx.ProxyPort;
            }
            set
            {
                if (this.ocx == null)
                {
                    throw new AxHost.InvalidActiveXStateException("ProxyPort", AxHost.ActiveXInvokeKind.PropertySet);
                }
                this.ocx.ProxyPort = value;
            }
        }

        /// <summary>
        /// MDWidth and MDHeight are forwarded independently as ints. Any relation to the
        /// motion-detection data strings is handled by the COM object.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), DispId(0x27)]
        public virtual int MDWidth
        {
            get
            {
                if (this.ocx == null)
                {
                    throw new AxHost.InvalidActiveXStateException("MDWidth", AxHost.ActiveXInvokeKind.PropertyGet);
                }
                return this.ocx.MDWidth;
            }
            set
            {
                if (this.ocx == null)
                {
                    throw new AxHost.InvalidActiveXStateException("MDWidth", AxHost.ActiveXInvokeKind.PropertySet);
                }
                this.ocx.MDWidth = value;
            }
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), DispId(40)]
        public virtual int MDHeight
        {
            get
            {
                if (this.ocx == null)
                {
                    throw new AxHost.InvalidActiveXStateException("MDHeight", AxHost.ActiveXInvokeKind.PropertyGet);
                }
                return this.ocx.MDHeight;
            }
            set
            {
                if (this.ocx == null)
                {
                    throw new AxHost.InvalidActiveXStateException("MDHeight", AxHost.ActiveXInvokeKind.PropertySet);
                }
                this.ocx.MDHeight = value;
            }
        }

        /// <summary>
        /// ProfileID is stored on the COM object, while DynamicProfile is a separate method call.
        /// This wrapper does not link the two.
        /// </summary>
        [DispId(0x2d), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public virtual int ProfileID
        {
            get
            {
                if (this.ocx == null)
                {
                    throw new AxHost.InvalidActiveXStateException("ProfileID", AxHost.ActiveXInvokeKind.PropertyGet);
                }
                return this.ocx.ProfileID;
            }
            set
            {
                if (this.ocx == null)
                {
                    throw new AxHost.InvalidActiveXStateException("ProfileID", AxHost.ActiveXInvokeKind.PropertySet);
                }
                this.ocx.ProfileID = value;
            }
        }

        [DispId(0x30), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public virtual string ModelName
        {
            get
            {
                if (this.ocx == null)
                {
                    throw new AxHost.InvalidActiveXStateException("ModelName", AxHost.ActiveXInvokeKind.PropertyGet);
                }
                return this.ocx.ModelName;
            }
            set
            {
                if (this.ocx == null)
                {
                    throw new AxHost.InvalidActiveXStateException("ModelName", AxHost.ActiveXInvokeKind.PropertySet);
                }
                this.ocx.ModelName = value;
            }
        }

        /// <summary>
        /// Returns the COM method's int result unchanged, and this wrapper attaches no meaning to
        /// particular values. The same holds for every int-returning method below.
        /// </summary>
        public virtual int ClearAllMDMatrix()
        {
            if (this.ocx == null)
            {
                throw new AxHost.InvalidActiveXStateException("ClearAllMDMatrix", AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            return this.ocx.ClearAllMDMatrix();
        }

        /// <summary>
        /// bDynamic is an int flag passed through as is, with no mapping from bool.
        /// </summary>
        public virtual int DynamicProfile(int bDynamic)
        {
            if (this.ocx == null)
            {
                throw new AxHost.InvalidActiveXStateException("DynamicProfile", AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            return this.ocx.DynamicProfile(bDynamic);
        }

        public virtual int EnableDigitalZoom(int newVal)
        {
            if (this.ocx == null)
            {
                throw new AxHost.InvalidActiveXStateException("EnableDigitalZoom", AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            return this.ocx.EnableDigitalZoom(newVal);
        }

        /// <summary>
        /// The explicit cast fixes the .NET return type as float. GetCurFPSStr is a separate COM
        /// call, so the two readings are taken at different moments.
        /// </summary>
        public virtual float GetCurFPS()
        {
            if (this.ocx == null)
            {
                throw new AxHost.InvalidActiveXStateException("GetCurFPS", AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            return (float) this.ocx.GetCurFPS();
        }

        public virtual string GetCurFPSStr()
        {
            if (this.ocx == null)
            {
                throw new AxHost.InvalidActiveXStateException("GetCurFPSStr", AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            return this.ocx.GetCurFPSStr();
        }

        /// <summary>
        /// These three getters return the proxy settings as reported by the COM object. Each is its
        /// own call, with no caching here.
        /// </summary>
        public virtual int GetIEProxyEnable()
        {
            if (this.ocx == null)
            {
                throw new AxHost.InvalidActiveXStateException("GetIEProxyEnable", AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            return this.ocx.GetIEProxyEnable();
        }

        public virtual string GetIEProxy()
        {
            if (this.ocx == null)
            {
                throw new AxHost.InvalidActiveXStateException("GetIEProxy", AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            return this.ocx.GetIEProxy();
        }

        public virtual int GetIEProxyPort()
        {
            if (this.ocx == null)
            {
                throw new AxHost.InvalidActiveXStateException("GetIEProxyPort", AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            return this.ocx.GetIEProxyPort();
        }

        /// <summary>
        /// Pairs with SetZoomRatio. The value read back is whatever the COM object reports after
        /// its own handling, not necessarily the last value set.
        /// </summary>
        public virtual double GetZoomRatio()
        {
            if (this.ocx == null)
            {
                throw new AxHost.InvalidActiveXStateException("GetZoomRatio", AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            return (double) this.ocx.GetZoomRatio();
        }

        public virtual int IsAudioStreamOut()
        {
            if (this.ocx == null)
            {
                throw new AxHost.InvalidActiveXStateException("IsAudioStreamOut", AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            return this.ocx.IsAudioStreamOut();
        }

        public virtual int IsFullScreen()
        {
            if (this.ocx == null)
            {
                throw new AxHost.InvalidActiveXStateException("IsFullScreen", AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            return this.ocx.IsFullScreen();
        }

        /// <summary>
        /// aVOption is passed straight through. The same value space is used by LiveStreamIn,
        /// RecordStreamIn and their Stop counterparts, and this wrapper checks none of it.
        /// </summary>
        public virtual int IsOnLiveStreamIn(int aVOption)
        {
            if (this.ocx == null)
            {
                throw new AxHost.InvalidActiveXStateException("IsOnLiveStreamIn", AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            return this.ocx.IsOnLiveStreamIn(aVOption);
        }

        public virtual int IsOnRecordStreamIn(int aVOption)
        {
            if (this.ocx == null)
            {
                throw new AxHost.InvalidActiveXStateException("IsOnRecordStreamIn", AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            return this.ocx.IsOnRecordStreamIn(aVOption);
        }

        /// <summary>
        /// Starts live input for the given option and returns the COM object's int result.
        /// StopLiveStreamIn is the matching stop call and returns nothing.
        /// </summary>
        public virtual int LiveStreamIn(int aVOption)
        {
            if (this.ocx == null)
            {
                throw new AxHost.InvalidActiveXStateException("LiveStreamIn", AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            return this.ocx.LiveStreamIn(aVOption);
        }

        /// <summary>
        /// PTCalibration and PTHome take no arguments and return the COM object's int result
        /// unchanged.
        /// </summary>
        public virtual int PTCalibration()
        {
            if (this.ocx == null)
            {
                throw new AxHost.InvalidActiveXStateException("PTCalibration", AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            return this.ocx.PTCalibration();
        }

        public virtual int PTHome()
        {
            if (this.ocx == null)
            {
                throw new AxHost.InvalidActiveXStateException("PTHome", AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            return this.ocx.PTHome();
        }

        /// <summary>
        /// Play returns an int, whereas Stop returns nothing, so only the start of playback reports
        /// a result through this wrapper.
        /// </summary>
        public virtual int Play()
        {
            if (this.ocx == null)
            {
                throw new AxHost.InvalidActiveXStateException("Play", AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            return this.ocx.Play();
        }

        /// <summary>
        /// Starts recorded input for the given option. StopRecordStreamIn is the matching stop call
        /// and returns nothing.
        /// </summary>
        public virtual int RecordStreamIn(int aVOption)
        {
            if (this.ocx == null)
            {
                throw new AxHost.InvalidActiveXStateException("RecordStreamIn", AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            return this.ocx.RecordStreamIn(aVOption);
        }

        /// <summary>
        /// Called by AxHost to hook up COM events. Any exception is swallowed, so if the connection
        /// point cannot be found the control keeps working but neither public event ever fires.
        /// </summary>
        protected override void CreateSink()
        {
            try
            {
                // The sink must exist before the cookie is created, because the cookie constructor
                // advises that object on the connection point.
                this.eventMulticaster = new AxDCSStrmControlEventMulticaster(this);
                // ConnectionPointCookie looks up the connection point for the
                // _IDCSStrmControlEvents interface on ocx and registers the sink there. It relies
                // on AttachInterfaces having already set ocx.
                this.cookie = new ConnectionPointCookie(this.ocx, this.eventMulticaster, typeof(DcsCliCtrlLib._IDCSStrmControlEvents));
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Called by AxHost to stop receiving COM events. Exceptions are swallowed so that teardown
        /// continues.
        /// </summary>
        protected override void DetachSink()
        {
            try
            {
                // If CreateSink never produced a cookie, this line throws on the null field. The
                // catch below absorbs that, so detaching without a sink has no effect.
                this.cookie.Disconnect();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Called by AxHost once the COM object exists. GetOcx returns it and the cast selects the
        /// IDCSStrmControl interface. If the cast fails, the exception is swallowed and ocx stays
        /// null, so every later member call throws InvalidActiveXStateException.
        /// </summary>
        protected override void AttachInterfaces()
        {
            try
            {
                this.ocx = (DcsCliCtrlLib.IDCSStrmControl) this.GetOcx();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Called only from the sink. It forwards the sender and event object to subscribers
        /// unchanged.
        /// </summary>
        internal void RaiseOnOnNotifyMotionAreaChanged(object sender, _IDCSStrmControlEvents_OnNotifyMotionAreaChangedEvent e)
        {
            // When nothing is subscribed, the callback is dropped silently.
            if (this.OnNotifyMotionAreaChanged != null)
            {
                this.OnNotifyMotionAreaChanged(sender, e);
            }
        }

        internal void RaiseOnOnStreamOutNotify(object sender, _IDCSStrmControlEvents_OnStreamOutNotifyEvent e)
        {
            if (this.OnStreamOutNotify != null)
            {
                this.OnStreamOutNotify(sender, e);
            }
        }

        /// <summary>
        /// UseProxy returns void, so this wrapper cannot report whether the proxy switch took
        /// effect.
        /// </summary>
        public virtual void UseProxy(int bUse)
        {
            if (this.ocx == null)
            {
                throw new AxHost.InvalidActiveXStateException("UseProxy", AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            this.ocx.UseProxy(bUse);
        }

        /// <summary>
        /// The authentication string is forwarded as given. This wrapper neither builds nor encodes
        /// it.
        /// </summary>
        public virtual void SetAuthentication(string szAuth)
        {
            if (this.ocx == null)
            {
                throw new AxHost.InvalidActiveXStateException("SetAuthentication", AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            this.ocx.SetAuthentication(szAuth);
        }

        /// <summary>
        /// Pairs with IsFullScreen. Both take or return the state as an int, not a bool.
        /// </summary>
        public virtual int SetFullScreen(int newVal)
        {
            if (this.ocx == null)
            {
                throw new AxHost.InvalidActiveXStateException("SetFullScreen", AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            return this.ocx.SetFullScreen(newVal);
        }

        public virtual void SetMDMouseState(int lMouseState)
        {
            if (this.ocx == null)
            {
                throw new AxHost.InvalidActiveXStateException("SetMDMouseState", AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            this.ocx.SetMDMouseState(lMouseState);
        }

        /// <summary>
        /// Writes a motion-detection position string at index nIndex. GetMotionDetectionData reads
        /// back a single string with no index, and any parsing of these strings is done by the COM
        /// object.
        /// </summary>
        public virtual void SetMotionDetectionData(string mdPosition, int nIndex)
        {
            if (this.ocx == null)
            {
                throw new AxHost.InvalidActiveXStateException("SetMotionDetectionData", AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            this.ocx.SetMotionDetectionData(mdPosition, nIndex);
        }

        public virtual string GetMotionDetectionData()
        {
            if (this.ocx == null)
            {
                throw new AxHost.InvalidActiveXStateException("GetMotionDetectionData", AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            return this.ocx.GetMotionDetectionData();
        }

        public virtual void SetMotionDetectionMode(int mode)
        {
            if (this.ocx == null)
            {
                throw new AxHost.InvalidActiveXStateException("SetMotionDetectionMode", AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            this.ocx.SetMotionDetectionMode(mode);
        }

        /// <summary>
        /// Takes a window handle as a 32-bit int, in the same form as the HWND property returns
        /// one.
        /// </summary>
        public virtual void SetMsgDrainedWnd(int drainedWnd)
        {
            if (this.ocx == null)
            {
                throw new AxHost.InvalidActiveXStateException("SetMsgDrainedWnd", AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            this.ocx.SetMsgDrainedWnd(drainedWnd);
        }

        public virtual int SetStreamType(int nStreamType)
        {
            if (this.ocx == null)
            {
                throw new AxHost.InvalidActiveXStateException("SetStreamType", AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            return this.ocx.SetStreamType(nStreamType);
        }

        public virtual void SetSubFolder(string sSubFolder)
        {
            if (this.ocx == null)
            {
                throw new AxHost.InvalidActiveXStateException("SetSubFolder", AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            this.ocx.SetSubFolder(sSubFolder);
        }

        /// <summary>
        /// Also takes the owner window as an int handle and returns the COM object's int result.
        /// </summary>
        public virtual int SetVideoWindowOwner(int owner)
        {
            if (this.ocx == null)
            {
                throw new AxHost.InvalidActiveXStateException("SetVideoWindowOwner", AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            return this.ocx.SetVideoWindowOwner(owner);
        }

        public virtual int SetZoomRatio(double dbRatio)
        {
            if (this.ocx == null)
            {
                throw new AxHost.InvalidActiveXStateException("SetZoomRatio", AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            return this.ocx.SetZoomRatio(dbRatio);
        }

        public virtual void ShowMotionDetectionInput()
        {
            if (this.ocx == null)
            {
                throw new AxHost.InvalidActiveXStateException("ShowMotionDetectionInput", AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            this.ocx.ShowMotionDetectionInput();
        }

        /// <summary>
        /// Snapshot returns the COM object's int result. Where the image goes is up to the COM
        /// object, and this wrapper passes no path.
        /// </summary>
        public virtual int Snapshot()
        {
            if (this.ocx == null)
            {
                throw new AxHost.InvalidActiveXStateException("Snapshot", AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            return this.ocx.Snapshot();
        }

        /// <summary>
        /// StartStreamOut and StopStreamOut are the outgoing-stream pair. Results from the COM
        /// object arrive both as these return values and, asynchronously, through the
        /// OnStreamOutNotify event.
        /// </summary>
        public virtual int StartStreamOut()
        {
            if (this.ocx == null)
            {
                throw new AxHost.InvalidActiveXStateException("StartStreamOut", AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            return this.ocx.StartStreamOut();
        }

        public virtual int StopStreamOut()
        {
            if (this.ocx == null)
            {
                throw new AxHost.InvalidActiveXStateException("StopStreamOut", AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            return this.ocx.StopStreamOut();
        }

        /// <summary>
        /// The option given should match the one used with LiveStreamIn. The wrapper only forwards
        /// it.
        /// </summary>
        public virtual void StopLiveStreamIn(int aVOption)
        {
            if (this.ocx == null)
            {
                throw new AxHost.InvalidActiveXStateException("StopLiveStreamIn", AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            this.ocx.StopLiveStreamIn(aVOption);
        }

        public virtual void StopRecordStreamIn(int aVOption)
        {
            if (this.ocx == null)
            {
                throw new AxHost.InvalidActiveXStateException("StopRecordStreamIn", AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            this.ocx.StopRecordStreamIn(aVOption);
        }

        /// <summary>
        /// Stop returns void, so failures are not reported back through this wrapper.
        /// </summary>
        public virtual void Stop()
        {
            if (this.ocx == null)
            {
                throw new AxHost.InvalidActiveXStateException("Stop", AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            this.ocx.Stop();
        }

        /// <summary>
        /// AmplifyAduio keeps the spelling of the COM member it calls. The double ratio is passed
        /// unchanged, and EnableAmplify is a separate int-flag call.
        /// </summary>
        public virtual void AmplifyAduio(double dbRatio)
        {
            if (this.ocx == null)
            {
                throw new AxHost.InvalidActiveXStateException("AmplifyAduio", AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            this.ocx.AmplifyAduio(dbRatio);
        }

        public virtual void EnableAmplify(int bAmplify)
        {
            if (this.ocx == null)
            {
                throw new AxHost.InvalidActiveXStateException("EnableAmplify", AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            this.ocx.EnableAmplify(bAmplify);
        }

        public virtual int EnablePTWnd(int newVal)
        {
            if (this.ocx == null)
            {
                throw new AxHost.InvalidActiveXStateException("EnablePTWnd", AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            return this.ocx.EnablePTWnd(newVal);
        }

        /// <summary>
        /// Overload for callers with no default path to supply.
        /// </summary>
        public virtual string SelectDirectory()
        {
            if (this.ocx == null)
            {
                throw new AxHost.InvalidActiveXStateException("SelectDirectory", AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            // Missing.Value is what COM interop sends as an omitted optional argument, so the COM
            // object sees the parameter as not supplied rather than as null.
            object[] parameters = new object[] { Missing.Value };
            // Going through reflection means an exception thrown by the COM method arrives wrapped
            // in TargetInvocationException, unlike the direct call in the other overload. The
            // object result is cast to string.
            return (string) typeof(DcsCliCtrlLib.IDCSStrmControl).GetMethod("SelectDirectory").Invoke(this.ocx, parameters);
        }

        /// <summary>
        /// varDefPath is passed as an untyped object, so any value the COM interop layer can
        /// marshal reaches the control.
        /// </summary>
        public virtual string SelectDirectory(object varDefPath)
        {
            if (this.ocx == null)
            {
                throw new AxHost.InvalidActiveXStateException("SelectDirectory", AxHost.ActiveXInvokeKind.MethodInvoke);
            }
            return this.ocx.SelectDirectory(varDefPath);
        }
    }

    /// <summary>
    /// Carries the single int supplied by the OnStreamOutNotify callback to .NET subscribers.
    /// </summary>
    public class _IDCSStrmControlEvents_OnStreamOutNotifyEvent
    {
        /// <summary>
        /// Public and writable, so a handler can change the value seen by handlers that run after
        /// it on the same event.
        /// </summary>
        public int lResult;
        public _IDCSStrmControlEvents_OnStreamOutNotifyEvent(int lResult)
        {
            this.lResult = lResult;
        }
    }
    /// <summary>
    /// Carries the single int supplied by the OnNotifyMotionAreaChanged callback to .NET
    /// subscribers.
    /// </summary>
    public class _IDCSStrmControlEvents_OnNotifyMotionAreaChangedEvent
    {
        public int lResult;
        public _IDCSStrmControlEvents_OnNotifyMotionAreaChangedEvent(int lResult)
        {
            this.lResult = lResult;
        }
    }

    /// <summary>
    /// ClassInterfaceType.None means no class interface is exposed to COM. The object is reachable
    /// from COM only through the _IDCSStrmControlEvents interface it implements, which is what the
    /// connection point calls.
    /// </summary>
    [ClassInterface(ClassInterfaceType.None)]
    public class AxDCSStrmControlEventMulticaster : DcsCliCtrlLib._IDCSStrmControlEvents
    {
        /// <summary>
        /// The wrapper control whose Raise methods receive the forwarded callbacks. It is set once
        /// in the constructor.
        /// </summary>
        private AxDCSStrmControl parent;
        public AxDCSStrmControlEventMulticaster(AxDCSStrmControl parent)
        {
            this.parent = parent;
        }
        /// <summary>
        /// Called by the COM object through the event interface. It wraps lResult in an event
        /// object and passes it on synchronously, so handlers run on the thread on which COM
        /// delivers the callback.
        /// </summary>
        public virtual void OnStreamOutNotify(int lResult)
        {
            _IDCSStrmControlEvents_OnStreamOutNotifyEvent e = new _IDCSStrmControlEvents_OnStreamOutNotifyEvent(lResult);
            // The parent control, not this sink, is given as the sender, so subscribers see the
            // control they attached to.
            this.parent.RaiseOnOnStreamOutNotify(this.parent, e);
        }
        public virtual void OnNotifyMotionAreaChanged(int lResult)
        {
            // Same routing as OnStreamOutNotify: lResult is wrapped and handed to the parent,
            // which raises OnNotifyMotionAreaChanged with itself as the sender.
            _IDCSStrmControlEvents_OnNotifyMotionAreaChangedEvent e = new _IDCSStrmControlEvents_OnNotifyMotionAreaChangedEvent(lResult);
            this.parent.RaiseOnOnNotifyMotionAreaChanged(this.parent, e);
        }
    }
}
