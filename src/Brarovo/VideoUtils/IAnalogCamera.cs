using Brarovo.VideoUtils.Protocol;

namespace Brarovo.VideoUtils
{
	/// <summary>
	/// Интерфейс драйвера аналоговой камеры
	/// </summary>
	public interface IAnalogCamera : ICameraDriver
	{
		#region Методы
		
		// Инициализация драйвера камеры
		bool Init(VideoDriverSettings config);
		
		#endregion
	}
}
