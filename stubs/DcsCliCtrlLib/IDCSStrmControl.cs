// Stands in for the COM interop assembly DcsCliCtrlLib of the D-Link DCS-2121 client ActiveX
// control (dcsclictrl). Only the members AxDcsCliCtrlLib.AxDCSStrmControl forwards to; Mono cannot
// attach an ActiveX control, so nothing implements this interface here.
using System.Runtime.InteropServices;

namespace DcsCliCtrlLib
{
    public interface IDCSStrmControl
    {
        int HWND { get; }
        int RemotePort { get; set; }
        string RemoteHost { get; set; }
        string Username { get; set; }
        string Password { get; set; }
        int AllowDblClickFullScreen { get; set; }
        int ShowSanpshot { get; set; }
        string StoringPath { get; set; }
        int RecordLoop { get; set; }
        long PreserveFreeSpace { get; set; }
        int RecordingFileInterval { get; set; }
        int IntervalType { get; set; }
        int IsOnAudioStreamOut { get; }
        string Proxy { get; set; }
        int ProxyPort { get; set; }
        int MDWidth { get; set; }
        int MDHeight { get; set; }
        int ProfileID { get; set; }
        string ModelName { get; set; }

        int ClearAllMDMatrix();
        int DynamicProfile(int bDynamic);
        int EnableDigitalZoom(int newVal);
        float GetCurFPS();
        string GetCurFPSStr();
        int GetIEProxyEnable();
        string GetIEProxy();
        int GetIEProxyPort();
        double GetZoomRatio();
        int IsAudioStreamOut();
        int IsFullScreen();
        int IsOnLiveStreamIn(int aVOption);
        int IsOnRecordStreamIn(int aVOption);
        int LiveStreamIn(int aVOption);
        int PTCalibration();
        int PTHome();
        int Play();
        int RecordStreamIn(int aVOption);
        void UseProxy(int bUse);
        void SetAuthentication(string szAuth);
        int SetFullScreen(int newVal);
        void SetMDMouseState(int lMouseState);
        void SetMotionDetectionData(string mdPosition, int nIndex);
        string GetMotionDetectionData();
        void SetMotionDetectionMode(int mode);
        void SetMsgDrainedWnd(int drainedWnd);
        int SetStreamType(int nStreamType);
        void SetSubFolder(string sSubFolder);
        int SetVideoWindowOwner(int owner);
        int SetZoomRatio(double dbRatio);
        void ShowMotionDetectionInput();
        int Snapshot();
        int StartStreamOut();
        int StopStreamOut();
        void StopLiveStreamIn(int aVOption);
        void StopRecordStreamIn(int aVOption);
        void Stop();
        void AmplifyAduio(double dbRatio);
        void EnableAmplify(int bAmplify);
        int EnablePTWnd(int newVal);

        // Optional, so the wrapper's reflection call with Missing.Value means "omitted".
        string SelectDirectory([Optional] object varDefPath);
    }
}
