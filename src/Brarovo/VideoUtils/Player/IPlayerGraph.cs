using System;
using System.Runtime.InteropServices;
using log4net;
using Brarovo.VideoUtils.DirectShow;

namespace Brarovo.VideoUtils.Player
{
    /// <summary>
    /// Граф DirectShow для проигрывания файлов одного типа: строится в графе, заданном
    /// GraphBuilderHelper, меняет файл-источник (ReopenGraph) и освобождает свои фильтры.
    /// Декодеры ffdshow служат запасным вариантом, когда своего декодера для потока нет.
    /// </summary>
    abstract class IPlayerGraph
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(IPlayerGraph));

        private static readonly Guid CLSID_ffdshowVideoDecoder = new Guid("{04FE9017-F873-410E-871E-AB91661A4EF7}");
        private static readonly Guid CLSID_ffdshowAudioDecoder = new Guid("{0F40E1E5-4F79-4988-B1A9-CC98794E6B55}");

        protected IGraphBuilder graphBuilder;

        private IBaseFilter ffdshowVideoDecoder;
        private IBaseFilter ffdshowAudioDecoder;

        protected IPin ffdshowVideoIn;
        protected IPin ffdshowVideoOut;
        protected IPin ffdshowAudioOut;

        /// <summary>
        /// Помощник, построивший граф: даёт входные пины рендереров.
        /// </summary>
        protected GraphBuilderHelper Helper { get; private set; }

        internal void Init(GraphBuilderHelper helper, IGraphBuilder graph)
        {
            Helper = helper;
            graphBuilder = graph;
        }

        /// <summary>
        ///Создает граф
        /// </summary>
        public abstract bool CreateGraph(string fileName);

        /// <summary>
        ///Заменяет файл-источник в построенном графе; f вызывается, когда старый источник уже убран
        /// </summary>
        public abstract bool ReopenGraph(string fileName, Func<int> f);

        /// <summary>
        ///Освобождает фильтры графа
        /// </summary>
        public abstract void DoRelease();

        public void Release()
        {
            DoRelease();
            ReleaseComObject(ref ffdshowVideoDecoder);
            ReleaseComObject(ref ffdshowAudioDecoder);
        }

        /// <summary>
        /// Only COM objects are released; the field is cleared either way, so a second call does
        /// nothing.
        /// </summary>
        protected internal static void ReleaseComObject(ref IBaseFilter obj)
        {
            if (obj != null && Marshal.IsComObject(obj))
            {
                Marshal.ReleaseComObject(obj);
            }
            obj = null;
        }

        /// <summary>
        /// Ставит декодер ffdshow за пином pin и заполняет ffdshowVideoIn/ffdshowVideoOut.
        /// Ошибка (в том числе отсутствие ffdshow) выбрасывается исключением.
        /// </summary>
        protected void BuildFfdshowVideoDecoder(IPin pin)
        {
            ffdshowVideoDecoder = (IBaseFilter)Activator.CreateInstance(Type.GetTypeFromCLSID(CLSID_ffdshowVideoDecoder));
            DsError.ThrowExceptionForHR(graphBuilder.AddFilter(ffdshowVideoDecoder, "ffdshow Video Decoder"));
            ffdshowVideoIn = DsFindPin.ByDirection(ffdshowVideoDecoder, PinDirection.Input, 0);
            DsError.ThrowExceptionForHR(graphBuilder.ConnectDirect(pin, ffdshowVideoIn, null));
            ffdshowVideoOut = DsFindPin.ByDirection(ffdshowVideoDecoder, PinDirection.Output, 0);
        }

        /// <summary>
        /// Ставит аудиодекодер ffdshow за пином pin; при неудаче убирает его из графа и
        /// возвращает false, ffdshowAudioOut остаётся null.
        /// </summary>
        protected bool TryBuildFfdshowAudioDecoder(IPin pin)
        {
            ffdshowAudioOut = null;
            try
            {
                ffdshowAudioDecoder = (IBaseFilter)Activator.CreateInstance(Type.GetTypeFromCLSID(CLSID_ffdshowAudioDecoder));
                DsError.ThrowExceptionForHR(graphBuilder.AddFilter(ffdshowAudioDecoder, "ffdshow Audio Decoder"));
                var decoderIn = DsFindPin.ByDirection(ffdshowAudioDecoder, PinDirection.Input, 0);
                DsError.ThrowExceptionForHR(graphBuilder.ConnectDirect(pin, decoderIn, null));
                ffdshowAudioOut = DsFindPin.ByDirection(ffdshowAudioDecoder, PinDirection.Output, 0);
                return true;
            }
            catch (Exception e)
            {
                Log.Warn("ffdshow Audio Decoder: " + e.Message);
                if (ffdshowAudioDecoder != null)
                {
                    graphBuilder.RemoveFilter(ffdshowAudioDecoder);
                    ReleaseComObject(ref ffdshowAudioDecoder);
                }
                return false;
            }
        }
    }
}
