using System;

namespace Brarovo.VideoUtils
{
	/// <summary>
    /// Интерфейс драйверов видеокамеры
	/// </summary>
    public interface ICameraDriver : IDisposable
	{
        #region Methods
        // закрытие устройства
        void Close();

        // метод возвращает время кодирования видео в секундах для файла fileName  в
        // соответствии с установленными параметрами качества изображения.
        // в случае, если работа с этим файлом невозможна возвращает NaN
        double GetEncodingTime(string fileName);

        // запуск сохранения файла с видео в base
        string StartSaveFile(string path, string fileName);

        // остановка сохранения файла с видео
        void StopSaveFile();

        // метод проверяет состояние драйвера, возвращает true, если драйвер не запушен
        // в противном случае возвращает false
        bool IsCameraStopped();
        
        #endregion

        #region Events

        /// <summary>
        /// Every driver must expose this alongside ErrorEvent, even one that never creates files.
        /// </summary>
        event NewFileEventHandler NewFileEvent;
        /// <summary>
        /// Errors come with a Guid sender id instead of the driver object. A subscriber shared by
        /// several drivers can tell them apart only by that id.
        /// </summary>
        event ErrorEventHandler ErrorEvent;

        #endregion
    }
}
