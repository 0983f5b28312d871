/*
 * Declares the handler type for camera errors, which receives the sender and a
 * CameraErrorEventArgs argument.
 */
namespace Brarovo.VideoUtils
{
    public delegate void CameraErrorEventHandler(object sender, CameraErrorEventArgs e);
}
