/*
 * Declares the handler type for raw camera events, which receives the sender and a
 * CameraRawEventArgs argument.
 */
namespace Brarovo.VideoUtils
{
    public delegate void CameraRawEventHandler(object sender, CameraRawEventArgs e);
}
