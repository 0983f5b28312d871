// Stands in for the Windows DirectShow interfaces, structures and constants (strmif.h, control.h,
// qedit.h) as .NET callers declare them: only the members the library calls, with the signatures
// it calls. COM interfaces, so that the classes in ComClass.cs can hand them out through COM
// wrappers as DirectShow does.
using System;
using System.Runtime.InteropServices;

namespace Brarovo.VideoUtils.DirectShow
{
    public enum PinDirection
    {
        Input,
        Output
    }

    public enum OABool
    {
        False = 0,
        True = -1
    }

    [Flags]
    public enum WindowStyle
    {
        ClipChildren = 0x02000000,
        ClipSiblings = 0x04000000,
        Child = 0x40000000
    }

    [Flags]
    public enum AMSeekingSeekingFlags
    {
        NoPositioning = 0,
        AbsolutePositioning = 1
    }

    public enum EventCode
    {
        Complete = 1
    }

    public static class DsHResult
    {
        public const int S_Ok = 0;
    }

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct PinInfo
    {
        public IBaseFilter filter;
        public PinDirection dir;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
        public string name;
    }

    /// <summary>
    /// Windows' FILTER_INFO also holds the filter graph the filter belongs to after the name, so
    /// QueryFilterInfo here can return the name only.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct FilterInfo
    {
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
        public string achName;
    }

    /// <summary>
    /// Only majortype is declared. Windows' AM_MEDIA_TYPE also holds the subtype, sample flags,
    /// sample size, format type, an IUnknown and a format block, so this layout is smaller.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public class AMMediaType
    {
        public Guid majorType;
    }

    /// <summary>
    /// A REFERENCE_TIME passed by pointer: 100 ns units.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public class DsLong
    {
        private long value;

        public DsLong(long value)
        {
            this.value = value;
        }

        public long ToInt64()
        {
            return value;
        }
    }

    /// <summary>
    /// Only the methods that are called are declared. Windows' IBaseFilter inherits IPersist and
    /// IMediaFilter and has Pause, Run, GetState, FindPin and more among these, so the method slots
    /// differ, as they do in the other interfaces here.
    /// </summary>
    [ComImport, Guid("0484301a-d77c-4222-bd7b-819de8e76833"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IBaseFilter
    {
        [PreserveSig] int GetClassID(out Guid classId);
        [PreserveSig] int Stop();
        [PreserveSig] int EnumPins(out IEnumPins enumPins);
        [PreserveSig] int QueryFilterInfo(out FilterInfo info);
    }

    [ComImport, Guid("60eaef50-7e50-46b6-b760-cdc26f604cfd"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IPin
    {
        [PreserveSig] int ConnectedTo(out IPin pin);
        [PreserveSig] int Disconnect();
        [PreserveSig] int QueryPinInfo(out PinInfo info);
        [PreserveSig] int EnumMediaTypes(out IEnumMediaTypes enumMediaTypes);
    }

    [ComImport, Guid("74bb1afd-b1c8-4890-9b1c-a67da06f7fe3"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IEnumPins
    {
        [PreserveSig] int Next(int count, [Out, MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 0)] IPin[] pins, IntPtr fetched);
    }

    [ComImport, Guid("12044d5c-7598-4ecf-8e0d-c845b92c826c"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IEnumFilters
    {
        [PreserveSig] int Next(int count, [Out, MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 0)] IBaseFilter[] filters, IntPtr fetched);
    }

    [ComImport, Guid("ab61ed7c-050f-464c-973f-ccdd4031a4d6"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IEnumMediaTypes
    {
        [PreserveSig] int Next(int count, [Out, MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 0)] AMMediaType[] types, IntPtr fetched);
    }

    [ComImport, Guid("4460d873-a426-4f52-9199-a289977996d9"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IFileSourceFilter
    {
        [PreserveSig] int Load([MarshalAs(UnmanagedType.LPWStr)] string fileName, AMMediaType mediaType);
    }

    [ComImport, Guid("9a7d9afe-da70-49ac-b792-62b9236269f3"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IFilterGraph
    {
        [PreserveSig] int AddFilter(IBaseFilter filter, [MarshalAs(UnmanagedType.LPWStr)] string name);
        [PreserveSig] int RemoveFilter(IBaseFilter filter);
        [PreserveSig] int EnumFilters(out IEnumFilters enumFilters);
        [PreserveSig] int ConnectDirect(IPin pinOut, IPin pinIn, AMMediaType mediaType);
        [PreserveSig] int Disconnect(IPin pin);
    }

    [ComImport, Guid("295c601c-ed25-4ea4-8981-c1f87a139df1"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IGraphBuilder : IFilterGraph
    {
        [PreserveSig] int Connect(IPin pinOut, IPin pinIn);
        [PreserveSig] int RenderFile([MarshalAs(UnmanagedType.LPWStr)] string file, [MarshalAs(UnmanagedType.LPWStr)] string playList);
    }

    /// <summary>
    /// Windows declares IMediaControl, IMediaEventEx, IMediaPosition, IVideoWindow, IBasicVideo and
    /// IBasicAudio as dual interfaces derived from IDispatch, while here they derive from IUnknown
    /// only.
    /// </summary>
    [ComImport, Guid("fcf20e0d-3133-479f-aec5-cc1f3576fedb"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IMediaControl
    {
        [PreserveSig] int Run();
        [PreserveSig] int Pause();
        [PreserveSig] int Stop();
    }

    [ComImport, Guid("ac8d901a-de1f-4832-a35b-9fa2974fd996"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IMediaEventEx
    {
        [PreserveSig] int GetEvent(out EventCode code, out IntPtr param1, out IntPtr param2, int timeout);
        [PreserveSig] int FreeEventParams(EventCode code, IntPtr param1, IntPtr param2);
        [PreserveSig] int SetNotifyWindow(IntPtr window, int message, IntPtr instanceData);
    }

    [ComImport, Guid("8745ac05-08c1-4fa6-b63e-4ef3b0571c9b"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IMediaSeeking
    {
        [PreserveSig] int GetDuration(out long duration);
        [PreserveSig] int GetCurrentPosition(out long position);
        [PreserveSig] int SetPositions(DsLong current, AMSeekingSeekingFlags currentFlags, DsLong stop, AMSeekingSeekingFlags stopFlags);
    }

    [ComImport, Guid("1fe07ef3-95e6-4ef1-aa72-7b23bbd3dcc0"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IMediaPosition
    {
        [PreserveSig] int get_Duration(out double seconds);
        [PreserveSig] int get_CurrentPosition(out double seconds);
        [PreserveSig] int put_CurrentPosition(double seconds);
        [PreserveSig] int put_Rate(double rate);
        [PreserveSig] int CanSeekForward(out OABool canSeek);
    }

    [ComImport, Guid("e57be501-5df8-49ef-8214-9c7b6136dbd6"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IVideoWindow
    {
        [PreserveSig] int put_WindowStyle(WindowStyle style);
        [PreserveSig] int put_Visible(OABool visible);
        [PreserveSig] int get_Visible(out OABool visible);
        [PreserveSig] int put_Owner(IntPtr owner);
        [PreserveSig] int put_MessageDrain(IntPtr drain);
        [PreserveSig] int get_MessageDrain(out IntPtr drain);
        [PreserveSig] int put_FullScreenMode(OABool fullScreen);
        [PreserveSig] int get_FullScreenMode(out OABool fullScreen);
        [PreserveSig] int SetWindowForeground(OABool focus);
        [PreserveSig] int NotifyOwnerMessage(IntPtr window, int message, IntPtr wParam, IntPtr lParam);
        [PreserveSig] int SetWindowPosition(int left, int top, int width, int height);
    }

    [ComImport, Guid("769a4f11-9e48-4d7d-8a72-b01815200076"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IBasicVideo
    {
        [PreserveSig] int GetVideoSize(out int width, out int height);
    }

    [ComImport, Guid("5e9ee910-d85b-4369-8679-002c6047a47b"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IBasicAudio
    {
        [PreserveSig] int put_Volume(int volume);
        [PreserveSig] int get_Volume(out int volume);
    }

    [ComImport, Guid("5affcaf1-5faa-4fe0-9de4-037ee7df8a2f"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IMediaDet
    {
        [PreserveSig] int put_Filename([MarshalAs(UnmanagedType.BStr)] string fileName);
        [PreserveSig] int GetBitmapBits(double streamTime, out int bufferSize, IntPtr buffer, int width, int height);
    }
}
