// Stands in for the COM interop assembly WISVIEWERLib of the D-Link DCS-950 viewer ActiveX
// control (WisViewer). Only the members AxWISVIEWERLib.AxWisViewer forwards to; Mono cannot
// attach an ActiveX control, so nothing implements this interface here.
namespace WISVIEWERLib
{
    public interface _DWisViewer
    {
        string SetID { get; set; }
        string SetNewPwd { get; set; }
        string SetPwd { get; set; }

        short GetResolution();
        void SetFirmwareVer(string verString);
        void SetModelID(string id);
        string GetAVIPath();
        void OpenMDD(short index, string szMDDName);
        void OpenMSD();
        void SetAVIPath();
        void SetIEMax();
        void SetMDDName(short index, string szMDDName);
        void SetMDDPosition(short index, string szName, short x1, short y1, short x2, short y2);
        void SnapVideo();
        short GetSelMD();
        void ViewerOpen();
        void ViewerClose();
        void SetRemoteIP(string pCameraIP);
        void StartVideoRecord();
        void StopVideoRecord();
        void SetFilePath(string pFilePath);
        bool AudioStart();
        void AudioStop();
        short GetConnectStatus();
        string encode();
        void SetImageSize(short width, short height);
        int Status(ref int inBufferPtr);
        string GetMDDRect(short mdCount, short per1, short per2, short per3);
        short SetClientCookie(string cookieBuf);
        bool SetBasePortNumber(string portStr);
        bool SetStreamPortNumber(string portStr);
        void SetMDPage();
        void SetPTLocation(short x, short y);
        void PanTilt(short status);
        void ZoomIn(short status);
        void UpsideDown(short status);
        void Mirrored(short status);
        void SetVideoFormat(short format);
        void SetDisplayOn(short on);
        void SetFileName(string pFileName);
        int GetImageRawData(ref int pBuf, int bufLen);
    }
}
