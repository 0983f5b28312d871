using System;
using System.IO;
using System.Runtime.InteropServices;
using log4net;
using Brarovo.VideoUtils.DirectShow;

namespace Brarovo.VideoUtils.Player
{
    /// <summary>
    /// Строит граф проигрывания по типу файла (ASF с камеры Axis — AsfAxisPlayerGraph, AVI —
    /// AviPlayerGraph) и передаёт ему замену файла-источника. Для остальных файлов граф не
    /// строится, и вызывающий рендерит файл сам.
    /// </summary>
    public class GraphBuilderHelper
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(GraphBuilderHelper));

        private IGraphBuilder graphBuilder;
        private IPlayerGraph playerGraph;
        private IBaseFilter videoRenderer;
        private IBaseFilter audioRenderer;

        /// <summary>
        /// false when the file type has no graph of its own or building it failed; the graph may
        /// then hold the filters added before the failure.
        /// </summary>
        public bool CreateGraph(IGraphBuilder graphBuilder, string fileName)
        {
            Release();
            var extension = Path.GetExtension(fileName).ToLowerInvariant();
            if (extension == ".asf")
            {
                playerGraph = new AsfAxisPlayerGraph();
            }
            else if (extension == ".avi")
            {
                playerGraph = new AviPlayerGraph();
            }
            else
            {
                return false;
            }
            this.graphBuilder = graphBuilder;
            playerGraph.Init(this, graphBuilder);
            if (playerGraph.CreateGraph(fileName))
            {
                return true;
            }
            Release();
            return false;
        }

        public bool ChangeSourceFilter(IGraphBuilder graphBuilder, string fileName)
        {
            return ChangeSourceFilter(graphBuilder, fileName, null);
        }

        /// <summary>
        /// f is called once the old source has left the graph. false when no graph was built here
        /// for this graphBuilder or the swap failed.
        /// </summary>
        public bool ChangeSourceFilter(IGraphBuilder graphBuilder, string fileName, Func<int> f)
        {
            if (playerGraph == null || graphBuilder != this.graphBuilder)
            {
                return false;
            }
            return playerGraph.ReopenGraph(fileName, f);
        }

        public void Release()
        {
            if (playerGraph != null)
            {
                playerGraph.Release();
                playerGraph = null;
            }
            IPlayerGraph.ReleaseComObject(ref videoRenderer);
            IPlayerGraph.ReleaseComObject(ref audioRenderer);
            graphBuilder = null;
        }

        /// <summary>
        /// Creates a filter from its moniker display name (e.g. "@device:dmo:..."); null when it
        /// is not installed.
        /// </summary>
        public static IBaseFilter CreateFilter(string moniker)
        {
            try
            {
                return (IBaseFilter)Marshal.BindToMoniker(moniker);
            }
            catch (Exception e)
            {
                Log.Warn("CreateFilter " + moniker + ": " + e.Message);
                return null;
            }
        }

        /// <summary>
        /// Input pin of the video renderer, added to the graph on first use.
        /// </summary>
        public IPin GetVideoPin()
        {
            return GetRendererPin(ref videoRenderer, () => (IBaseFilter)new VideoRendererDefault(), "Video Renderer");
        }

        /// <summary>
        /// Input pin of the sound renderer, added to the graph on first use.
        /// </summary>
        public IPin GetAudioPin()
        {
            return GetRendererPin(ref audioRenderer, () => (IBaseFilter)new DSoundRender(), "Default DirectSound Device");
        }

        private IPin GetRendererPin(ref IBaseFilter renderer, Func<IBaseFilter> create, string name)
        {
            if (renderer == null)
            {
                renderer = create();
                DsError.ThrowExceptionForHR(graphBuilder.AddFilter(renderer, name));
            }
            return DsFindPin.ByDirection(renderer, PinDirection.Input, 0);
        }
    }
}
