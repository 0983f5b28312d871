// Stands in for the COM interop assembly WISVIEWERLib of the D-Link DCS-950 viewer ActiveX
// control: its event source interface, implemented by AxWisViewerEventMulticaster.
namespace WISVIEWERLib
{
    public interface _DWisViewerEvents
    {
        void MDClick(short index);
        void AVIPath(short index);
        void LBtnDown(short stepx, short stepy);
        void ConnStatus(short status);
        void RxVideoFrame(ref int pHeader, ref int pBody);
        void RxAudioFrame(ref int pHeader, ref int pBody);
    }
}
