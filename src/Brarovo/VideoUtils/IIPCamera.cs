using Brarovo.VideoUtils.Protocol;

namespace Brarovo.VideoUtils
{
	/// <summary>
	/// Интерфейс драйвера IP камеры: драйвер и контрол просмотра в одном объекте
	/// </summary>
	public interface IIPCamera : ICameraDriver, ICameraViewControl
	{
		// Инициализация драйвера камеры
		bool Init(IPCameraSettings config);
	}
}
