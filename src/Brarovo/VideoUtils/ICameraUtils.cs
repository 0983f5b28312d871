using System;
using Brarovo.VideoUtils.Protocol;

namespace Brarovo.VideoUtils
{
    /// <summary>
    /// Camera maintenance operations. Every call is passed its own IPCameraSettings.
    /// </summary>
    public interface ICameraUtils
    {

        // синхронизировать время зафиксированное камерой с временем на терминале
        // accuracyTime - точность синхронизации
        void DoSynchronizeTime(IPCameraSettings config, TimeSpan accuracyTime);

        // перезагрузка камеры
        // возвращает Log действий, производимых драйвером при перезагрузке камеры
        string DoRestart(IPCameraSettings config);

    }
}
