namespace Brarovo.VideoUtils
{
    /// <summary>
    /// Состояние проигрывания плеера
    /// </summary>
    public enum PlayState
    {
        Init,
        Stopped,
        Paused,
        Running
    }
}
