/*
 * Declares the handler type for general camera events, which receives the sender and a
 * CameraEventArgs argument.
 */
namespace Brarovo.VideoUtils
{
    public delegate void CameraEventHandler(object sender, CameraEventArgs e);
}
