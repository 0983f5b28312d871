/*
 * Builds a DirectShow graph that plays ASF files and can later swap in a new file without
 * rebuilding the decoders. A WM ASF Reader feeds its raw video pin, and its raw audio pin if it
 * has one, into decoders chosen by trial. Each decoder's output is then connected to the pins
 * Helper supplies. CreateGraph tries the Axis DMO decoders in a fixed order through TryFilter and
 * falls back to ffdshow when none connects. It keeps the chosen decoder input pins in fields, so
 * ReopenGraph can replace only the reader, which means CreateGraph must have succeeded first.
 */
using System;
using System.Windows.Forms;
using log4net;
using Brarovo.VideoUtils.DirectShow;
using Brarovo.VideoUtils.Protocol;
using VideoUtils.Properties;

namespace Brarovo.VideoUtils.Player
{
    /// <summary>
    /// Класс, управляющий deshowgraph для проигрывания ASF(Axis)
    /// </summary>
    class AsfAxisPlayerGraph : IPlayerGraph
    {
        const string AxisMp4Dmo = "@device:dmo:{C32FE9F1-A857-48B0-B7BF-065B5792F28D}{4A69B442-28BE-4991-969C-B500ADF5D8A8}";
        const string AxisMjpegDmo = "@device:dmo:{29020FE0-3833-4BE2-A7F0-42841D4B45F0}{4A69B442-28BE-4991-969C-B500ADF5D8A8}";
        const string AxisAacDmo = "@device:dmo:{BA7A56EB-D1B9-443B-96E9-086532A378F1}{57F2DB8B-E6BB-4513-9D43-DCD2A6593125}";
        const string AxisH264Dmo = "@device:dmo:{7340F0E4-AEDA-47C6-8971-9DB314030BD7}{4A69B442-28BE-4991-969C-B500ADF5D8A8}";

        private IBaseFilter asfReader;
        /// <summary>
        /// Holds whichever Axis video decoder was created last, since the MP4, H.264 and MJPEG
        /// attempts all store their filter here.
        /// </summary>
        private IBaseFilter axisMp4Decoder;
        private IBaseFilter axisAacDecoder;

        private IPin srcOutVideo;
        private IPin srcOutAudio;
        
        /// <summary>
        /// Input pin of the video decoder in use, Axis or ffdshow; ReopenGraph connects each new
        /// reader's video pin straight to it.
        /// </summary>
        private IPin videoDecoderIn;
        private IPin videoDecoderOut; // autodetected

        private IPin audioDecoderIn;
        private IPin audioDecoderOut; // autodetected

        private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(typeof(AxisFilterHelper));

        /// <summary>
        ///Создает граф
        /// </summary>
        public override bool CreateGraph(string fileName)
        {
            try
            {
                asfReader = new WMAsfReader() as IBaseFilter;
                int hr = graphBuilder.AddFilter(asfReader, "WM ASF Reader");
                if (hr < 0)
                {
                    ReleaseComObject(ref asfReader);
                    DsError.ThrowExceptionForHR(hr);
                    return false;
                }
                // A Load failure returns false without throwing, after taking the reader back out
                // of the graph; an AddFilter failure above throws through ThrowExceptionForHR and
                // ends in the catch.
                hr = ((IFileSourceFilter)asfReader).Load(fileName, null);
                if (hr < 0)
                { 
                    graphBuilder.RemoveFilter(asfReader);
                    ReleaseComObject(ref asfReader);
                    return false;
                }

                // DsFindPin.ByName gives null for an absent name, so a file with no pin named "Raw
                // Audio 1" skips the audio branch below.
                srcOutVideo = DsFindPin.ByName(asfReader, "Raw Video 0");
                srcOutAudio = DsFindPin.ByName(asfReader, "Raw Audio 1");

                // Short-circuit evaluation stops at the first decoder that connects: for an H.264
                // stream the MP4 decoder is added, fails ConnectDirect and is removed, then the
                // H.264 decoder connects and MJPEG is never tried.
                if (!TryAxisMp4Video() && !TryAxisH264Video() && !TryAxisMjpegVideo())
                {
                    // Reached only when all three Axis decoders failed; the ffdshow pins replace
                    // whatever TryFilter left in the video decoder pin fields.
                    BuildFfdshowVideoDecoder(srcOutVideo);
                    videoDecoderIn = ffdshowVideoIn;
                    videoDecoderOut = ffdshowVideoOut;
                    Log.Info("Create axisMjpegDecoder");
                }
                hr = graphBuilder.Connect(videoDecoderOut, Helper.GetVideoPin());
                DsError.ThrowExceptionForHR(hr);
                if (srcOutAudio != null)
                {
                    // Falls back to ffdshow audio, whose input is the pin the source now feeds. If
                    // that also fails, audio is dropped by setting srcOutAudio to null.
                    if (!TryAxisAacAudio())
                    {
                        if (TryBuildFfdshowAudioDecoder(srcOutAudio))
                        {
                            // ReopenGraph reconnects new readers to audioDecoderIn, so it must
                            // hold the ffdshow input pin here.
                            srcOutAudio.ConnectedTo(out audioDecoderIn);
                        }
                        else
                        {
                            srcOutAudio = null;
                        }
                        audioDecoderOut = ffdshowAudioOut;
                    }
                    // Checked again because the fallback above may have cleared srcOutAudio; audio
                    // that no decoder accepted leaves a video-only graph.
                    if (srcOutAudio != null )
                    {
                        hr = graphBuilder.Connect(audioDecoderOut, Helper.GetAudioPin());
                        DsError.ThrowExceptionForHR(hr);
                    }
                }
                Log.Info("Graph created");
                return true;
            }
            catch (Exception e)
            {
                Log.Error("BuildGraph error", e);
                return false;
            }
        }

        /// <summary>
        ///Заново инициализирует ASF граф (для циклической перемотки)
        /// </summary>
        public override bool ReopenGraph(string fileName, Func<int> f)
        {
            try
            {
                // Разорвем связи
                DsError.ThrowExceptionForHR(graphBuilder.Disconnect(srcOutVideo));
                // IFilterGraph.Disconnect breaks only the given end of a connection, so each link
                // is released at both its output and input pin before the reader is removed.
                DsError.ThrowExceptionForHR(graphBuilder.Disconnect(videoDecoderIn));
                if (srcOutAudio != null)
                {
                    DsError.ThrowExceptionForHR(graphBuilder.Disconnect(srcOutAudio));
                    DsError.ThrowExceptionForHR(graphBuilder.Disconnect(audioDecoderIn));
                }
                DsError.ThrowExceptionForHR(graphBuilder.RemoveFilter(asfReader));
                ReleaseComObject(ref asfReader);

                // The callback runs after the old reader is gone and before the new one exists;
                // its int result is ignored.
                if (f != null) f();

                asfReader = new WMAsfReader() as IBaseFilter;
                DsError.ThrowExceptionForHR(graphBuilder.AddFilter(asfReader, "WM ASF Reader"));
                DsError.ThrowExceptionForHR(((IFileSourceFilter)asfReader).Load(fileName, null));

                srcOutVideo = DsFindPin.ByName(asfReader, "Raw Video 0");
                // ConnectDirect lets no intermediate filter in, so the new file's video must suit
                // the decoder chosen for the first file; audio uses Connect, which may insert
                // filters.
                DsError.ThrowExceptionForHR(graphBuilder.ConnectDirect(srcOutVideo, videoDecoderIn, null));
                srcOutAudio = DsFindPin.ByName(asfReader, "Raw Audio 1");
                if (srcOutAudio != null)
                {
                    DsError.ThrowExceptionForHR(graphBuilder.Connect(srcOutAudio, audioDecoderIn));
                }
                return true;
            }
            catch (Exception e)
            {
                Log.Error("BuildGraph error", e);
                return false;
            }
        }

        /// <summary>
        ///Освобождает ресурсы(фильтры и пины)
        /// </summary>
        public override void DoRelease()
        {
            // Releases the reader and the Axis decoder references held in fields; for video that
            // is whichever Axis attempt ran last.
            ReleaseComObject(ref asfReader);
            ReleaseComObject(ref axisMp4Decoder);
            ReleaseComObject(ref axisAacDecoder);
        }

        /// <summary>
        ///Создает фильтр и пытается соединиться
        /// </summary>
        /// <param name="baseFilter"> Фильтр которий пытаемся создать </param>
        /// <param name="filterName"> Имя фильтра (просто чтобы записать в лог)</param>
        /// <param name="outPin"> Пин для сединения</param>
        /// <param name="decoderIn"> Входной пин</param>
        /// <param name="decoderOut"> Выходной пин</param>
        private bool TryFilter(IBaseFilter baseFilter,string filterName, IPin outPin,
            out IPin decoderIn, out IPin decoderOut)
        {
            decoderIn = null;
            decoderOut = null;
            int hr = graphBuilder.AddFilter(baseFilter, filterName);
            if ( hr < 0 ) // если ошибка быстрее меняем фильтр на фильтр по умолчанию
            {
                graphBuilder.RemoveFilter(baseFilter);
                ReleaseComObject(ref baseFilter);
                return false;
            }
            decoderIn = DsFindPin.ByName(baseFilter, "in0");
            decoderOut = DsFindPin.ByName(baseFilter, "out0");

            // ConnectDirect requires the decoder to accept the source pin's media type with
            // nothing in between, so an unsuitable decoder fails here and the caller moves on to
            // the next candidate.
            hr = graphBuilder.ConnectDirect(outPin, decoderIn, null);

            if (hr < 0)
            {
                graphBuilder.RemoveFilter(baseFilter);
                ReleaseComObject(ref baseFilter);
                return false;
            }
            Log.Info("Created " + filterName);
            return true; 
        }

        /// <summary>
        ///Попытается создать фильтр для Axis Video MP4 потока
        /// </summary>
        private bool TryAxisMp4Video()
        {
            // Each attempt creates a fresh filter and writes the shared video decoder pin fields
            // through TryFilter's out parameters.
            axisMp4Decoder = GraphBuilderHelper.CreateFilter(AxisMp4Dmo);
            return TryFilter(axisMp4Decoder, "Axis MP4 Decoder", srcOutVideo, out videoDecoderIn, out videoDecoderOut);
            
        }

        /// <summary>
        ///Попытается создать фильтр для  H264 потока
        /// </summary>
        private bool TryAxisH264Video()
        {
            axisMp4Decoder = GraphBuilderHelper.CreateFilter(AxisH264Dmo);
            return TryFilter(axisMp4Decoder, "Axis H264 Decoder", srcOutVideo, out videoDecoderIn, out videoDecoderOut);

        }

        /// <summary>
        ///Попытается создать фильтр для Axis Video MJPEG потока
        /// </summary>
        private bool TryAxisMjpegVideo()
        {
            axisMp4Decoder = GraphBuilderHelper.CreateFilter(AxisMjpegDmo);
            return TryFilter(axisMp4Decoder, "Axis MJpeg Decoder", srcOutVideo, out videoDecoderIn, out videoDecoderOut);
        }

        /// <summary>
        ///Попытается создать фильтр для Axis ACC Audio потока
        /// </summary>
        private bool TryAxisAacAudio()
        {
            axisAacDecoder = GraphBuilderHelper.CreateFilter(AxisAacDmo);
            return TryFilter(axisAacDecoder, "Axis AAC Decoder", srcOutAudio, out audioDecoderIn, out audioDecoderOut);
        }
    }        
}
