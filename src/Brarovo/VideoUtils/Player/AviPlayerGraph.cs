/*
 * Plays AVI files through a graph that RenderFile builds automatically, and can swap in a new file
 * without rebuilding the decoders. ReopenGraph first calls ClearSourceFilter. That method walks
 * the current graph, notes the class of its file source and removes it. It also records the filter
 * named "avi splitter" and the video and audio filters and input pin names wired to the splitter's
 * outputs. ReopenGraph then creates a new source of the recorded class, loads the new file and
 * reconnects source to splitter and splitter to the recorded decoder pins. The static helpers pick
 * a filter's video or audio output pin by name, falling back to a pin index.
 */
using System;
using System.Collections.Generic;
using log4net;
using Brarovo.VideoUtils.DirectShow;
using Brarovo.VideoUtils.Protocol;
using Brarovo.VideoUtils.Protocol.Utility;
using VideoUtils.Properties;

namespace Brarovo.VideoUtils.Player
{
    /// <summary>
    /// Класс, управляющий dshowgraph для проигрывания AVI стримов
    /// </summary>
    class AviPlayerGraph : IPlayerGraph
    {
        private static readonly ILog LOG = LogManager.GetLogger(typeof(AviPlayerGraph));
        /// <summary>
        /// Class ID of the file source filter found in the current graph; ReopenGraph creates the
        /// replacement source from it.
        /// </summary>
        private Guid sourceFilterGuid;
        private string aviSpliterName = "avi splitter";
        private IBaseFilter aviSpliterFilter;
        /// <summary>
        /// Input pin names on the filters that were connected to the splitter's video and audio
        /// outputs; a null video name makes ReopenGraph give up, while a null audio name only skips
        /// audio.
        /// </summary>
        private string videoFilterPinName;
        private string audioFilterPinName;
        private IBaseFilter videoFilter;
        private IBaseFilter audioFilter;
        private IBaseFilter source;

        /// <summary>
        ///Создает граф
        /// </summary>
        public override bool CreateGraph(string fileName)
        {
            try
            {
                // RenderFile lets the graph builder choose source, splitter and decoders; this
                // class holds none of them until ClearSourceFilter finds them in the graph.
                DsError.ThrowExceptionForHR(graphBuilder.RenderFile(fileName, null));
                LOG.Info("Graph created");
                return true;
            }
            catch (Exception e)
            {
                LOG.Error("BuildGraph error", e);
                return false;
            }
        }

        /// <summary>
        ///Заново инициализирует AVI граф (для циклической перемотки)
        /// </summary>
        public override bool ReopenGraph(string fileName, Func<int> f)
        {
            try
            {
                // получаем перечень исходных фильтров (обычно 1-2 фильтра)
                ClearSourceFilter(graphBuilder);

                // если изменилось расщирение т.е. либа не определена - выходим
                if (sourceFilterGuid == Guid.Empty || aviSpliterFilter == null || videoFilterPinName == null)
                {
                    LOG.Error("Failed parse avi filter");
                    return false;
                }

                // The callback runs once the old source is out of the graph and before the new one
                // is created; its result is ignored.
                if (f != null) f();

                // создадим новый фильтр и коннекты
                source = (IBaseFilter)Activator.CreateInstance(Type.GetTypeFromCLSID(sourceFilterGuid));
                DsError.ThrowExceptionForHR(((IFileSourceFilter)source).Load(fileName, null));
                DsError.ThrowExceptionForHR(graphBuilder.AddFilter(source, "source"));

                var srcOut = DsFindPin.ByDirection(source, PinDirection.Output, 0);
                var splitIn = DsFindPin.ByDirection(aviSpliterFilter, PinDirection.Input, 0);
                DsError.ThrowExceptionForHR(graphBuilder.Connect(srcOut, splitIn));

                // The splitter's first pin offering video is wired straight to the recorded
                // decoder input by name, so the new file's video must suit the decoder kept from
                // the old graph.
                var splitOut = DsFindPin.ByMajorType(aviSpliterFilter, GraphUtil.MajorType.MEDIATYPE_Video, 0);
                var decoderIn = DsFindPin.ByName(videoFilter, videoFilterPinName);
                DsError.ThrowExceptionForHR(graphBuilder.ConnectDirect(splitOut, decoderIn, null));

                // Audio is best effort: each missing piece skips it, and the HRESULT of this
                // Connect is not checked, so a failed audio link still returns true.
                if (audioFilterPinName != null)
                {
                    var splitOutAudio = DsFindPin.ByMajorType(aviSpliterFilter, GraphUtil.MajorType.MEDIATYPE_Audio, 0);
                    if (splitOutAudio != null)
                    {
                        var decoderInAudio = DsFindPin.ByName(audioFilter, audioFilterPinName);
                        if (decoderInAudio != null)
                        {
                            graphBuilder.Connect(splitOutAudio, decoderInAudio);
                        }
                    }
                }
                return true;
            }
            catch (Exception e)
            {
                // Only the new source is released on failure; splitter and decoder references stay
                // in their fields until the next ClearSourceFilter or DoRelease.
                ReleaseComObject(ref source);
                LOG.Error("ChangeSourceFilter error: " + (e == null ? null : e.ToString()), e);
                return false;
            }
        }

        /// <summary>
        ///Освобождает ресурсы(фильтры и пины)
        /// </summary>
        public override void DoRelease()
        {
            ReleaseComObject(ref aviSpliterFilter);
            ReleaseComObject(ref videoFilter);
            ReleaseComObject(ref audioFilter);
        }

        /// <summary>
        /// Пройтись по всем filter
        /// </summary>
        private void ClearSourceFilter(IGraphBuilder graphBuilder)
        {
            // State from an earlier call is reset first, so afterwards every field describes only
            // the current graph; a graph without a file source leaves sourceFilterGuid empty.
            sourceFilterGuid = Guid.Empty;
            ReleaseComObject(ref aviSpliterFilter);
            videoFilterPinName = null;
            audioFilterPinName = null;
            ReleaseComObject(ref videoFilter);
            ReleaseComObject(ref audioFilter);

            // список найденных фильтров (их может быть несколько) которые не нужны в новом графе
            var removeFilterList = new List<IBaseFilter>();

            IEnumFilters enumFilters = null;
            try
            {
                // Filters are fetched one at a time; the loop stops once the fetched slot comes
                // back null.
                DsError.ThrowExceptionForHR(graphBuilder.EnumFilters(out enumFilters));
                var fetches = 1; var index = IntPtr.Zero;
                var filterItem = new IBaseFilter[fetches];
                while (true)
                {
                    DsError.ThrowExceptionForHR(enumFilters.Next(fetches, filterItem, index));
                    if (filterItem[0] == null)
                    {
                        break;
                    }

                    var filter = filterItem[0];
                    var nextFilter = false;
                    // Any filter exposing IFileSourceFilter is treated as the source; if several
                    // exist, the class of the last one enumerated is kept.
                    if (filter is IFileSourceFilter)
                    {
                        // это filter чтения файла
                        Guid guid;
                        filter.GetClassID(out guid);
                        sourceFilterGuid = guid;
                        // Removal waits until enumeration is over, since changing the graph puts
                        // an open filter enumerator out of sync.
                        removeFilterList.Add(filter);
                    }
                    else
                    {
                        FilterInfo info;
                        filter.QueryFilterInfo(out info);
                        // The splitter's reference is kept in aviSpliterFilter rather than
                        // released, while every other non-source filter is released at once.
                        if (info.achName.ToLower() == aviSpliterName)
                        {
                            // nextFilter is reused here to mean "keep inspecting pins"; once both
                            // pin names are known it turns false and the remaining pins are only
                            // released.
                            nextFilter = true;
                            aviSpliterFilter = filter;
                            var fetches1 = 1; var index1 = IntPtr.Zero;
                            IEnumPins enumPins;
                            DsError.ThrowExceptionForHR(filter.EnumPins(out enumPins));
                            var pinItem = new IPin[fetches1];
                            while (true)
                            {
                                DsError.ThrowExceptionForHR(enumPins.Next(fetches1, pinItem, index1));
                                var pin = pinItem[0];
                                if (pin == null)
                                {
                                    break;
                                }
                                // The splitter's pins are examined until both a video and an audio
                                // peer are found. A pin's connected peer sets the video or audio
                                // fields, depending on the media types the pin offers; the fields
                                // keep the peer's filter reference.
                                if (nextFilter)
                                {
                                    var mediaTypes = GraphUtil.GetMediaTypes(pin);
                                    var isVideo = mediaTypes.Find((p) => p.majorType == GraphUtil.MajorType.MEDIATYPE_Video) != null;
                                    var isAudio = mediaTypes.Find((p) => p.majorType == GraphUtil.MajorType.MEDIATYPE_Audio) != null;

                                    IPin otherPin;
                                    pin.ConnectedTo(out otherPin);
                                    if (otherPin != null)
                                    {
                                        PinInfo pinInfo;
                                        otherPin.QueryPinInfo(out pinInfo);
                                        if (isVideo)
                                        {
                                            videoFilter = pinInfo.filter;
                                            videoFilterPinName = pinInfo.name;
                                        }
                                        if (isAudio)
                                        {
                                            audioFilter = pinInfo.filter;
                                            audioFilterPinName = pinInfo.name;
                                        }
                                        if (!isVideo && !isAudio)
                                        {
                                            DsUtils.FreePinInfo(pinInfo);
                                        }
                                    }
                                    // Example: with pins A offering neither type, V offering video
                                    // and S offering audio, A changes nothing, V sets the video
                                    // fields and scanning goes on, and S sets the audio fields and
                                    // stops it; with no audio the flag stays true to the last pin.
                                    nextFilter = videoFilterPinName == null || audioFilterPinName == null;
                                }
                                System.Runtime.InteropServices.Marshal.ReleaseComObject(pin);
                            }
                            System.Runtime.InteropServices.Marshal.ReleaseComObject(enumPins);
                        }
                        else
                        {
                            System.Runtime.InteropServices.Marshal.ReleaseComObject(filter);
                        }
                    }
                }
                foreach (var f in removeFilterList)
                {
                    graphBuilder.RemoveFilter(f);
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(f);
                }
            }
            finally
            {
                System.Runtime.InteropServices.Marshal.ReleaseComObject(enumFilters);
            }
        }

        /// <summary>
        /// Получить выходной пин AVI потока
        /// </summary>
        /// <param name="filter">фильтр</param>
        /// <returns>Выходной пин или null</returns>
        public static IPin GetAviInputVideoPin(IBaseFilter filter)
        {
            // A pin found by name has not been released, so the caller owns that reference.
            var pin = GetAviInputPinByName(filter, true);
            if (pin != null)
                return pin;
            // Для AVI графов надежнее выбирать первый значащий пин
            return DsFindPin.ByDirection(filter, PinDirection.Output, 0);
        }

        /// <summary>
        /// Audio counterpart of GetAviInputVideoPin; without a name match it takes the output pin
        /// at index 1, the second output.
        /// </summary>
        public static IPin GetAviInputAudioPin(IBaseFilter filter)
        {
            var pin = GetAviInputPinByName(filter, false);
            if (pin != null)
                return pin;
            // Для AVI графов надежнее выбирать первый значащий пин
            return DsFindPin.ByDirection(filter, PinDirection.Output, 1);
        }

        /// <summary>
        /// Получить выходной пин AVI потока
        /// </summary>
        /// <param name="filter">фильтр</param>
        /// <returns>Выходной пин или null</returns>
        private static IPin GetAviInputPinByName(IBaseFilter filter, bool video)
        {
            // Returns the first pin whose name IsAviVideoPin or IsAviAudioPin accepts, depending
            // on video; every other pin is released and every PinInfo freed, while the returned
            // pin keeps its reference. Gives null for a null filter or when no pin matches.
            IPin rez = null;
            if (filter == null)
                return null;
            IEnumPins pPinEnum;
            PinInfo pinInfo;
            var pPins = new IPin[1];
            DsError.ThrowExceptionForHR(filter.EnumPins(out pPinEnum));
            try
            {
                // The loop ends on any result other than S_Ok, including the end of the list.
                while (pPinEnum.Next(1, pPins, IntPtr.Zero) == DsHResult.S_Ok)
                {
                    DsError.ThrowExceptionForHR(pPins[0].QueryPinInfo(out pinInfo));
                    // In video mode every pin either continues or breaks inside this block, so the
                    // audio test below runs only when video is false.
                    if (video)
                    {
                        if (IsAviVideoPin(pinInfo.name) == false)
                        {
                            System.Runtime.InteropServices.Marshal.ReleaseComObject(pPins[0]);
                            DsUtils.FreePinInfo(pinInfo);
                            continue;
                        }
                        DsUtils.FreePinInfo(pinInfo);
                        rez = pPins[0];
                        break;
                    }
                    if (IsAviAudioPin(pinInfo.name))
                    {
                        DsUtils.FreePinInfo(pinInfo);
                        rez = pPins[0];
                        break;
                    }
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(pPins[0]);
                    DsUtils.FreePinInfo(pinInfo);
                }
            }
            finally
            {
                System.Runtime.InteropServices.Marshal.ReleaseComObject(pPinEnum);
            }
            return rez;
        }

        /// <summary>
        /// Пробует определить что пин является выходным видеопотоком avi
        /// </summary>
        /// <param name="pinName"></param>
        /// <returns></returns>
        public static bool IsAviVideoPin(string pinName)
        {
            // IndexOf greater than zero means the text must appear after the first character: "Raw
            // Video" gives 4 and matches, "Video" alone gives 0 and does not; a null name throws.
            return (pinName.IndexOf("Video") > 0 ||  // DirectShow Avi video pin
                    pinName.IndexOf(Resources.AviPlayerGraphVideo) > 0); // ffdshow
        }


        /// <summary>
        /// Пробует определить что пин является выходным аудиопотоком avi
        /// </summary>
        /// <param name="pinName"></param>
        /// <returns></returns>
        public static bool IsAviAudioPin(string pinName)
        {
            // Same rule as IsAviVideoPin: a name that begins with "Audio" gives 0 and is not
            // matched.
            return (pinName.IndexOf("Audio") > 0 ||  // DirectShow Avi audio pin
                    pinName.IndexOf(Resources.AviPlayerGraphAudio) > 0); // ffdshow
        }


    }
}
