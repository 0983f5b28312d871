using System.Windows.Forms;
using Brarovo.VideoUtils.Protocol;

namespace Brarovo.VideoUtils
{
	/// <summary>
    /// Интерфейс контрола для камер, например IPCameraStreamViewControl
    /// контрол для камер, данные которых можно вывести либо через плагин к IE
    /// либо через Media Player 8.0
	/// </summary>
    public interface ICameraViewControl
	{

        // Создание и разметка контрола
        bool CreateView(Control parent, IPCameraSettings config);

        // Управление ходом проигрывания
        void Start();
        /// <summary>
        /// Counterpart of Start. CreateView reports failure only through its bool result, so check
        /// that result before calling Start or Stop, because the interface offers no later state
        /// query.
        /// </summary>
        void Stop();

        // изменить размер контрола
        void SetSize(System.Drawing.Size newSize);

        // приватный контрол для родителя, чтобы менеджер драйверов мог менять свойство visible. 
        Control GetControl();

        // Управление свойством visible конрола
        bool Visible {set;}

        // Если камера поддерживает передачу звука, метод возвращает true, иначе возвращает false
        bool IsSupportSound();

        // Включить, выключить звук
        void SetSound(bool on);

        // Если метод поддерживает получение текущего FPS, возвращает FPS, иначе null
        double? GetFps();

	}
}
