/*
 * Builds and later rewires a DirectShow filter graph that plays a recorded file, trying an ASF
 * reader first and an AVI source second. BuildGraph calls OpenFile, which picks the source and
 * connects a video decoder to it. BuildGraph then attaches a video renderer and, when an audio
 * output pin exists, a DirectSound renderer. The filter and pin fields keep the live graph between
 * calls, so BuildGraph must run before ChangeSourceFilter. ChangeSourceFilter swaps only the
 * source for a new file and reconnects it to the decoder pins those fields kept, and
 * FreeInterfaces releases the stored filters at the end.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using log4net;
using Brarovo.VideoUtils.DirectShow;
using VideoUtils.Properties;

namespace Brarovo.VideoUtils.Player
{
    /// <summary>
    /// Holds the filters and pins of one graph in instance fields; every open and change method
    /// overwrites them, so one instance serves one graph.
    /// </summary>
    public class AxisFilterHelper
    {
        private static readonly ILog LOG = LogManager.GetLogger(typeof(AxisFilterHelper));

        private static readonly Guid CLSID_VideoRender = new Guid("{B87BEB7B-8D29-423F-AE4D-6582C10175AC}");

        /// <summary>
        /// Set by OpenAsfFile and replaced by ChangeAsfFilter; when non-null, ChangeSourceFilter
        /// first tries the ASF swap.
        /// </summary>
        private IBaseFilter asfReader;

        /// <summary>
        /// Set by OpenAviFile and replaced by ChangeAviFilter; when non-null, ChangeSourceFilter
        /// tries the AVI swap.
        /// </summary>
        private IBaseFilter aviFileSource;

        private IBaseFilter aviSpliter;

        /// <summary>
        /// Holds whichever DMO video decoder connected in ConnectAxisDecoder, either the MP4 one or
        /// the MJPEG fallback.
        /// </summary>
        private IBaseFilter axisMP4Decoder;

        /// <summary>
        /// In ChangeAsfFilter a non-null value means the audio chain already exists and only the
        /// new source pin needs connecting.
        /// </summary>
        private IBaseFilter defaultDirectSoundDevice;

        private IBaseFilter axisAACDecoder;

        private static readonly Guid CLSID_ffdshowVideoDecoder = new Guid("{04FE9017-F873-410E-871E-AB91661A4EF7}");

        private IBaseFilter ffdshowDecoder;

        private IBaseFilter videoRender;

        /// <summary>
        /// Output pin of the current source that feeds the video decoder; the change methods
        /// replace it after each swap.
        /// </summary>
        private IPin pinSrcOutVideo;

        private IPin pinSrcOutAudio;

        /// <summary>
        /// Decoder input pin that survives source swaps; each new source is connected straight to
        /// it again.
        /// </summary>
        private IPin pinVideoDecoderIn;

        /// <summary>
        /// In BuildGraph this is set to the sound renderer's input pin; ChangeAviFilter treats a
        /// non-null value as "AVI audio is connected".
        /// </summary>
        private IPin pinAudioDecoderIn;

        /// <summary>
        /// The ASF reader seen through IFileSourceFilter, used to load the file.
        /// </summary>
        private IFileSourceFilter sourceFilter;

        /// <summary>
        /// Input pin of the AAC decoder, found when ChangeAsfFilter first builds the audio chain
        /// and reused for later ASF files.
        /// </summary>
        private IPin pinAxisAacIn;

        private IPin pinAxisAacOut;

        private IPin pinSoundIn;

        /// <summary>
        /// Device moniker string handed to GraphBuilderHelper.CreateFilter to create the MP4 DMO
        /// decoder.
        /// </summary>
        private static readonly string axisMp4Dmo = @"@device:dmo:{C32FE9F1-A857-48B0-B7BF-065B5792F28D}{4A69B442-28BE-4991-969C-B500ADF5D8A8}";

        /// <summary>
        /// Moniker for the MJPEG DMO decoder, the last fallback in ConnectAxisDecoder.
        /// </summary>
        private static readonly string axisMjpegDmo = @"@device:dmo:{29020FE0-3833-4BE2-A7F0-42841D4B45F0}{4A69B442-28BE-4991-969C-B500ADF5D8A8}";

        private static readonly Guid CLSID_LegacyAmFilterCategory = new Guid("083863F1-70DE-11D0-BD40-00A0C911CE86");

        /// <summary>
        /// Construct the graph that renders the given file
        /// </summary>
        private IFilterGraph BuildRenderGraph(IGraphBuilder graphBuilder, string sFileName)
        {
            int hr = 0;
            IBaseFilter pSourceFilter = null;
            IBaseFilter pRendererFilter = null;
            IPin pOutputPin = null;
            IPin pInputPin = null;                    
            try
            {
                // Loads the file into an AsyncReader and connects its first output pin to the
                // first input pin of a default video renderer.
                pSourceFilter = new AsyncReader() as IBaseFilter;
                hr = graphBuilder.AddFilter(pSourceFilter, "Ds.NET AsyncReader");
                Marshal.ThrowExceptionForHR(hr);
                hr = (pSourceFilter as IFileSourceFilter).Load(sFileName, null);
                Marshal.ThrowExceptionForHR(hr);
                pOutputPin = DsFindPin.ByDirection(pSourceFilter, PinDirection.Output, 0);
                pRendererFilter = (IBaseFilter)new VideoRendererDefault();
                hr = graphBuilder.AddFilter(pRendererFilter, "Ds.NET VideoRendererDefault");
                Marshal.ThrowExceptionForHR(hr);
                pInputPin = DsFindPin.ByDirection(pRendererFilter, PinDirection.Input, 0);
                // Connect, unlike ConnectDirect, lets the graph builder insert whatever
                // intermediate filters are needed between the reader and the renderer.
                hr = graphBuilder.Connect(pOutputPin, pInputPin);                
                DsError.GetErrorText(hr);
                Marshal.ThrowExceptionForHR(hr);
            }
            catch
            {
                // Any failure makes this method return null instead of throwing; hr holds the last
                // HRESULT seen.
                DsError.GetErrorText(hr);
                return null;
            }
            finally
            {
                // Runs on success and failure alike and drops only this method's references; the
                // filters stay in the graph, which holds its own references to them.
                if (pSourceFilter != null) Marshal.ReleaseComObject(pSourceFilter); pSourceFilter = null;
                if (pRendererFilter != null) Marshal.ReleaseComObject(pRendererFilter); pRendererFilter = null;
                if (pInputPin != null) Marshal.ReleaseComObject(pInputPin); pInputPin = null;
                if (pOutputPin != null) Marshal.ReleaseComObject(pOutputPin); pOutputPin = null;
            }
            return graphBuilder;
        }


        /// <summary>
        /// Returns false when no source and decoder could be opened or when the video renderer
        /// fails. An audio failure is only logged, and the graph still plays video.
        /// </summary>
        public bool BuildGraph(IGraphBuilder pGraph, string srcFile1)
        {
            try
            {
                LOG.Info("Open file: " + srcFile1);
                IPin videoDecoderOut = null;
                IPin audioDecoderOut = null;
                // pinSrcOutVideo and pinSrcOutAudio are passed by ref, so OpenAviFile writes the
                // found pins straight into the fields that the decoder methods read.
                if (OpenFile(pGraph, srcFile1, ref pinSrcOutVideo, ref pinSrcOutAudio, ref videoDecoderOut, ref audioDecoderOut) == null)
                {
                    return false;
                }

                // Add the Video Renderer to the graph (uses the IVideoRenderer interface)
                videoRender = (IBaseFilter)Activator.CreateInstance(Type.GetTypeFromCLSID(CLSID_VideoRender));
                // DsError.ThrowExceptionForHR throws on a negative HRESULT, and the outer catch
                // turns that into false.
                DsError.ThrowExceptionForHR(pGraph.AddFilter(videoRender, "VideoRender"));
                // Looks up the renderer pin by its name; if no pin has that name the lookup yields
                // null, Connect fails and BuildGraph returns false.
                var pinVideoRenderIn = DsFindPin.ByName(videoRender, "VMR Input0");
                DsError.ThrowExceptionForHR(pGraph.Connect(videoDecoderOut, pinVideoRenderIn));

                // Only the AVI path fills audioDecoderOut, with the raw source audio pin; the ASF
                // path leaves it null, so ASF audio is first built in ChangeAsfFilter.
                if (audioDecoderOut != null)
                {
                    try
                    {
                        defaultDirectSoundDevice = (IBaseFilter)new DSoundRender();
                        int hr = pGraph.AddFilter(defaultDirectSoundDevice, "Default DirectSound Device");
                        pinSoundIn = DsFindPin.ByDirection(defaultDirectSoundDevice, PinDirection.Input, 0);
                        // If the renderer cannot be added or has no input pin, it is removed and
                        // audio is dropped, leaving a video-only graph.
                        if (hr < 0 || pinSoundIn == null)
                        {
                            pGraph.RemoveFilter(defaultDirectSoundDevice);
                            ReleaseComObject(ref defaultDirectSoundDevice);
                            Marshal.ReleaseComObject(audioDecoderOut); audioDecoderOut = null;
                            pinSrcOutAudio = null;
                        }
                        else if (pGraph.Connect(audioDecoderOut, pinSoundIn) < 0)
                        {
                            pGraph.RemoveFilter(defaultDirectSoundDevice);
                            ReleaseComObject(ref defaultDirectSoundDevice);
                            Marshal.ReleaseComObject(audioDecoderOut); audioDecoderOut = null;
                            pinSrcOutAudio = null;
                        }
                        else
                        {
                            // Keeps the renderer input pin; ChangeAviFilter disconnects it and
                            // uses it as the flag that audio is present.
                            pinAudioDecoderIn = pinSoundIn;
                        }
                    }
                    catch (Exception ex)
                    {
                        // Audio errors never fail the build; the video path set up above stays in
                        // place.
                        audioDecoderOut = null;
                        LOG.Error("Failed create sound", ex);
                    }
                }
                LOG.Info("Graph created");
                return true;
            }
            catch (Exception ex)
            {
                LOG.Error("BuildGraph error", ex);
                return false;
            }
        }

        /// <summary>
        /// Returns the opened source filter, or null when neither the ASF nor the AVI path produced
        /// a connected video decoder.
        /// </summary>
        private IBaseFilter OpenFile(IGraphBuilder pGraph, string srcFile, ref IPin srcVideo, ref IPin srcAudio, ref IPin videoDecoderOut, ref IPin audioDecoderOut)
        {
            IBaseFilter inputFilter = OpenAsfFile(pGraph, srcFile, ref srcVideo, ref srcAudio);
            if (inputFilter != null)
            {
                // If the ASF reader loaded the file but no decoder accepts its video, the reader
                // is removed and null is returned at once, without trying the AVI path.
                if (!ConnectAxisDecoder(pGraph, inputFilter, ref videoDecoderOut, ref audioDecoderOut))
                {
                    pGraph.RemoveFilter(asfReader);
                    ReleaseComObject(ref asfReader);
                    return null;
                }
                return inputFilter;
            }

            // The AVI path is tried only when the ASF reader could not be added or could not load
            // the file.
            inputFilter = OpenAviFile(pGraph, srcFile, ref srcVideo, ref srcAudio);
            if (inputFilter != null)
            {
                if (!ConnectAviDecoder(pGraph, inputFilter, ref videoDecoderOut, ref audioDecoderOut))
                {
                    pGraph.RemoveFilter(inputFilter);
                    ReleaseComObject(ref inputFilter);
                    return null;
                }
                // ConnectAviDecoder never sets the audio output, so the raw source audio pin is
                // passed on for BuildGraph to connect to the sound renderer.
                if (audioDecoderOut == null)
                {
                    audioDecoderOut = srcAudio;
                }
                return inputFilter;
            }

            return null;
        }

        /// <summary>
        /// Writes pinSrcOutVideo directly and clears pinSrcOutAudio, so a file opened as ASF starts
        /// with video only.
        /// </summary>
        private IBaseFilter OpenAsfFile(IGraphBuilder pGraph, string srcFile, ref IPin srcVideo, ref IPin srcAudio)
        {
            // Create a .NET WindowsMediaSource object using the IfileSource interface
            asfReader = (IBaseFilter)new WMAsfReader();
            // A negative HRESULT means failure; the reader is released so the AVI attempt starts
            // without it.
            if (pGraph.AddFilter(asfReader, "WM ASF Reader") < 0)
            {
                ReleaseComObject(ref asfReader);
                return null;
            }
            sourceFilter = asfReader as IFileSourceFilter;
            // A failed Load means this reader cannot read the file; it is removed from the graph
            // before OpenFile tries the AVI source.
            if (sourceFilter.Load(srcFile, null) < 0)
            {
                pGraph.RemoveFilter(asfReader);
                ReleaseComObject(ref asfReader);
                return null;
            }
            // Find the WM ASF output pin
            pinSrcOutVideo = DsFindPin.ByName(asfReader, "Raw Video 0");
            pinSrcOutAudio = null;
            return asfReader;
        }

        /// <summary>
        /// Adds the AVI source, loads the file and fills the ref pins from its video and audio
        /// outputs.
        /// </summary>
        private IBaseFilter OpenAviFile(IGraphBuilder pGraph, string srcFile, ref IPin srcVideo, ref IPin srcAudio)
        {
            aviFileSource = (IBaseFilter)new AVIDoc();
            if (pGraph.AddFilter(aviFileSource, "AVI/WAVE file") < 0)
            {
                ReleaseComObject(ref aviFileSource);
                return null;
            }
            IFileSourceFilter sourceFilter = aviFileSource as IFileSourceFilter;
            if (sourceFilter == null)
            {                
                ReleaseComObject(ref aviFileSource);
                return null;
            }
            if (sourceFilter.Load(srcFile, null) < 0)
            {
                pGraph.RemoveFilter(aviFileSource);
                ReleaseComObject(ref aviFileSource);
                return null;
            }

            // Each lookup searches pin names first and then falls back to an output pin index; see
            // GetAviInputVideoPin and GetAviInputAudioPin.
            srcVideo = GetAviInputVideoPin(aviFileSource);
            srcAudio = GetAviInputAudioPin(aviFileSource);

            return aviFileSource;
        }

        /// <summary>
        /// Tries three video decoders in a fixed order: the MP4 DMO, then ffdshow, then the MJPEG
        /// DMO. Each is tried with ConnectDirect, so no intermediate filter is inserted. The first
        /// one to accept the source pin stays in the graph, and the method returns false only when
        /// all fail or one cannot be added.
        /// </summary>
        private bool ConnectAxisDecoder(IGraphBuilder pGraph, IBaseFilter inputFilter, ref IPin videoDecoderOut, ref IPin audioDecoderOut)
        {
            // Find the DMO input pin
            axisMP4Decoder = GraphBuilderHelper.CreateFilter(axisMp4Dmo);
            if (pGraph.AddFilter(axisMP4Decoder, "Axis MP4 Decoder") < 0)
            {
                ReleaseComObject(ref axisMP4Decoder);
                return false;
            }
            pinVideoDecoderIn = DsFindPin.ByName(axisMP4Decoder, "in0");
            // The output pin is fetched before connecting, so when the MP4 DMO succeeds
            // videoDecoderOut is already set.
            videoDecoderOut = DsFindPin.ByName(axisMP4Decoder, "out0");
            if (pGraph.ConnectDirect(pinSrcOutVideo, pinVideoDecoderIn, null) < 0)
            {
                pGraph.RemoveFilter(axisMP4Decoder);
                ReleaseComObject(ref axisMP4Decoder);
                // Second choice: the MP4 DMO is removed first, so at most one decoder is in the
                // graph at a time.
                ffdshowDecoder = (IBaseFilter)Activator.CreateInstance(Type.GetTypeFromCLSID(CLSID_ffdshowVideoDecoder));
                if (pGraph.AddFilter(ffdshowDecoder, "ffdshow Video Decoder") < 0)
                {
                    pGraph.RemoveFilter(ffdshowDecoder);
                    ReleaseComObject(ref ffdshowDecoder);
                    return false;
                }
                pinVideoDecoderIn = DsFindPin.ByDirection(ffdshowDecoder, PinDirection.Input, 0);
                if (pGraph.ConnectDirect(pinSrcOutVideo, pinVideoDecoderIn, null) < 0)
                {
                    pGraph.RemoveFilter(ffdshowDecoder);
                    ReleaseComObject(ref ffdshowDecoder);

                    // The MJPEG DMO is stored in the same axisMP4Decoder field, so FreeInterfaces
                    // releases it through that field.
                    axisMP4Decoder = GraphBuilderHelper.CreateFilter(axisMjpegDmo);
                    if (pGraph.AddFilter(axisMP4Decoder, "Axis MJpeg Decoder") < 0)
                    {
                        ReleaseComObject(ref axisMP4Decoder);
                        return false;
                    }
                    pinVideoDecoderIn = DsFindPin.ByName(axisMP4Decoder, "in0");
                    videoDecoderOut = DsFindPin.ByName(axisMP4Decoder, "out0");
                    if (pGraph.ConnectDirect(pinSrcOutVideo, pinVideoDecoderIn, null) < 0)
                    {
                        pGraph.RemoveFilter(axisMP4Decoder);
                        ReleaseComObject(ref axisMP4Decoder);
                        return false;
                    }

                    return true;
                }
                // ffdshow accepted the stream, so its first output pin becomes the decoder output
                // handed to BuildGraph.
                videoDecoderOut = DsFindPin.ByDirection(ffdshowDecoder, PinDirection.Output, 0);
                LOG.Info("Create axisMjpegDecoder");
            }
            else
            {
                LOG.Info("Create axisMP4Decoder");
            }

            return true;
        }

        /// <summary>
        /// AVI video gets only ffdshow, with no fallback; if ConnectDirect fails the decoder is
        /// removed and OpenFile removes the AVI source too.
        /// </summary>
        private bool ConnectAviDecoder(IGraphBuilder pGraph, IBaseFilter inputFilter, ref IPin videoDecoderOut, ref IPin audioDecoderOut)
        {
            ffdshowDecoder = (IBaseFilter)Activator.CreateInstance(Type.GetTypeFromCLSID(CLSID_ffdshowVideoDecoder));
            int hr = pGraph.AddFilter(ffdshowDecoder, "ffdshow Video Decoder");
            if (hr < 0)
            {
                pGraph.RemoveFilter(ffdshowDecoder);
                ReleaseComObject(ref ffdshowDecoder);
                return false;
            }
            pinVideoDecoderIn = DsFindPin.ByDirection(ffdshowDecoder, PinDirection.Input, 0);
            hr = pGraph.ConnectDirect(pinSrcOutVideo, pinVideoDecoderIn, null);
            if (hr < 0)
            {
                DsError.GetErrorText(hr);
                pGraph.RemoveFilter(ffdshowDecoder);
                ReleaseComObject(ref ffdshowDecoder);
                return false;
            }

            // The first output pin of ffdshow feeds the video renderer in BuildGraph.
            videoDecoderOut = DsFindPin.ByDirection(ffdshowDecoder, PinDirection.Output, 0);
            LOG.Info("Create ffdshow Video Decoder");
            return true;
        }

        /// <summary>
        /// Adds a DirectSound renderer and the AAC DMO decoder without connecting them;
        /// ChangeAsfFilter wires their pins afterwards. Any failure throws.
        /// </summary>
        private void CreateAxisAacAudio(IGraphBuilder pGraph)
        {
            defaultDirectSoundDevice = (IBaseFilter)new DSoundRender();
            DsError.ThrowExceptionForHR(pGraph.AddFilter(defaultDirectSoundDevice, "Default DirectSound Device"));
            axisAACDecoder = GraphBuilderHelper.CreateFilter("@device:dmo:{BA7A56EB-D1B9-443B-96E9-086532A378F1}{57F2DB8B-E6BB-4513-9D43-DCD2A6593125}");
            DsError.ThrowExceptionForHR(pGraph.AddFilter(axisAACDecoder, "Axis AAC Decoder"));
        }

        /// <summary>
        /// Tries the ASF swap, then the AVI swap, then a generic swap that finds any file source in
        /// the graph. In each path f runs after the old source has left the graph and before the
        /// new one is added. Returns false on any error.
        /// </summary>
        public bool ChangeSourceFilter(IGraphBuilder pGraph, string srcFile, Func<int> f)
        {
            Console.WriteLine("ChangeSourceFilter :" + srcFile);

            // Find the existing source filter in the graph
            IBaseFilter iOldFilter = null;
            IBaseFilter iNewFilter = null;
            Dictionary<string, IPin> pins = new Dictionary<string, IPin>();
            List<IPin> outPins = new List<IPin>();

            try
            {
                // If a shortcut fails it may already have removed its reader, so control falls
                // through to the generic search with whatever sources remain.
                if (asfReader != null)
                {
                    if (ChangeAsfFilter(pGraph, srcFile, f))
                        return true;
                }

                if (aviFileSource != null)
                {
                    if (ChangeAviFilter(pGraph, srcFile, f))
                        return true;
                }

                IEnumFilters enumFilters;
                DsError.ThrowExceptionForHR(pGraph.EnumFilters(out enumFilters));
                // Asks the enumerator for one filter per call and passes IntPtr.Zero as the
                // fetched count; the loop stops at the first empty slot.
                int iMax = 1;
                IBaseFilter[] iFilters = new IBaseFilter[iMax];
                IntPtr iFetched = IntPtr.Zero;
                bool find = false;
                while (true)
                {
                    DsError.ThrowExceptionForHR(enumFilters.Next(iMax, iFilters, iFetched));
                    IBaseFilter filter = iFilters[0];
                    if (filter == null)
                        break;
                    if (filter is IFileSourceFilter)
                    {
                        iOldFilter = filter;

                        filter.GetClassID(out Guid CLSID_Source);
                        // A new instance of the old filter's own class is created, so the new file
                        // is read by the same kind of source filter.
                        iNewFilter = (IBaseFilter)Activator.CreateInstance(Type.GetTypeFromCLSID(CLSID_Source));
                        int iPinMax = 1;
                        IntPtr iPinFetched = IntPtr.Zero;
                        IEnumPins enumPins;
                        DsError.ThrowExceptionForHR(filter.EnumPins(out enumPins));
                        IPin[] pins1 = new IPin[iPinMax];

                        while (true)
                        {
                            // Walk through the pins of the first filter and disconnect everything
                            int hr1 = enumPins.Next(iPinMax, pins1, iPinFetched);
                            DsError.ThrowExceptionForHR(hr1);
                            IPin pin = pins1[0];
                            if (pin == null)
                                break;

                            DsError.ThrowExceptionForHR(pin.QueryPinInfo(out PinInfo pinInfo));

                            // Find the other end of the pin
                            int hr = pin.ConnectedTo(out IPin other);
                            if (other != null)
                            {
                                DsError.ThrowExceptionForHR(hr);

                                // Keyed by the old pin's name so that the new source's pin with
                                // the same name goes back to the same downstream pin. Two pins
                                // with the same name make Dictionary.Add throw, and the catch then
                                // returns false.
                                pins.Add(pinInfo.name, other); // Store the unconnected pin for later
                                                               // Disconnect the filter from the other pin
                                pGraph.Disconnect(other);
                            }
                            DsUtils.FreePinInfo(pinInfo);

                            pGraph.Disconnect(pin);
                            Marshal.ReleaseComObject(pin);
                        }
                        Marshal.ReleaseComObject(enumPins);
                        find = true;
                    }

                    // Only the first file source found is swapped; the enumerator is released
                    // after the loop.
                    if (find)
                        break;
                    Marshal.ReleaseComObject(filter);
                }

                Marshal.ReleaseComObject(enumFilters);
                if (iOldFilter == null)
                    return false;

                iOldFilter.Stop();

                foreach (var outPin in outPins)
                {
                    outPin.Disconnect();
                    pGraph.Disconnect(outPin);
                    Marshal.ReleaseComObject(outPin);
                }

                pGraph.RemoveFilter(iOldFilter);

                Marshal.ReleaseComObject(iOldFilter); iOldFilter = null;

                // Runs while the graph has no source, between removing the old filter and adding
                // the new one.
                if (f != null)
                {
                    f();
                }

                var fs = iNewFilter as IFileSourceFilter;
                if (fs == null)
                    return false;
                DsError.ThrowExceptionForHR(pGraph.AddFilter(iNewFilter, "Source"));

                // Load the file
                DsError.ThrowExceptionForHR(fs.Load(srcFile, null));
                foreach (var pin in pins)
                {
                    // If the new source has no pin named like the old one, for example when stream
                    // pin names differ between files, the AVI video pin lookup is used instead.
                    var source = DsFindPin.ByName(iNewFilter, pin.Key);
                    if (source == null)
                        source = GetAviInputVideoPin(iNewFilter);
                    // ConnectDirect needs the new pin to accept the downstream pin's media type as
                    // it is; a failure throws and the method returns false.
                    DsError.ThrowExceptionForHR(pGraph.ConnectDirect(source, pin.Value, null));
                    // Releases the downstream pin reference that ConnectedTo handed out.
                    Marshal.ReleaseComObject(pin.Value);
                }
                // A source none of whose pins was connected, such as a reader a failed shortcut
                // left behind, leaves nothing to play.
                return pins.Count > 0;
            }
            catch (Exception ex)
            {
                // A new filter created before the failure is released here; iOldFilter is not
                // touched in this path.
                if (iNewFilter != null)
                    Marshal.ReleaseComObject(iNewFilter);
                LOG.Error("ChangeSourceFilter error: " + ex, ex);
                return false;
            }
        }

        /// <summary>
        /// Depends on the fields left by an ASF build: it disconnects the reader from the kept
        /// decoder input, replaces the reader and reconnects. Audio is rebuilt, reused or torn down
        /// to match the new file.
        /// </summary>
        private bool ChangeAsfFilter(IGraphBuilder pGraph, string srcFile, Func<int> f)
        {
            try
            {
                // Both ends of each link are disconnected, because each Disconnect call affects
                // one pin only.
                DsError.ThrowExceptionForHR(pGraph.Disconnect(pinSrcOutVideo));
                DsError.ThrowExceptionForHR(pGraph.Disconnect(pinVideoDecoderIn));
                if (pinSrcOutAudio != null)
                {
                    DsError.ThrowExceptionForHR(pGraph.Disconnect(pinSrcOutAudio));
                    DsError.ThrowExceptionForHR(pGraph.Disconnect(pinAxisAacIn));
                }
                pGraph.RemoveFilter(asfReader);

                if (asfReader != null)
                {
                    Marshal.ReleaseComObject(asfReader);
                    asfReader = null;
                }

                if (f != null)
                {
                    f();
                }

                // Create a .NET WindowsMediaSource object using the IfileSource interface
                asfReader = (IBaseFilter)new WMAsfReader();
                DsError.ThrowExceptionForHR(pGraph.AddFilter(asfReader, "WM ASF Reader"));
                sourceFilter = asfReader as IFileSourceFilter;
                DsError.ThrowExceptionForHR(sourceFilter.Load(srcFile, null));

                // Find the WM ASF output pin
                pinSrcOutVideo = DsFindPin.ByName(asfReader, "Raw Video 0");
                // The new file's video must be accepted directly by the decoder already in the
                // graph; otherwise this throws, false is returned and ChangeSourceFilter falls
                // through to its generic path.
                DsError.ThrowExceptionForHR(pGraph.ConnectDirect(pinSrcOutVideo, pinVideoDecoderIn, null));

                pinSrcOutAudio = DsFindPin.ByName(asfReader, "Raw Audio 1");
                if (pinSrcOutAudio != null)
                {
                    // The first ASF file that carries audio builds the AAC decoder and sound
                    // renderer chain. Later files with audio reuse the chain through pinAxisAacIn.
                    if (defaultDirectSoundDevice == null)
                    {
                        CreateAxisAacAudio(pGraph);
                        pinAxisAacIn = DsFindPin.ByName(axisAACDecoder, "in0");
                        DsError.ThrowExceptionForHR(pGraph.ConnectDirect(pinSrcOutAudio, pinAxisAacIn, null));
                        pinSoundIn = DsFindPin.ByDirection(defaultDirectSoundDevice, PinDirection.Input, 0);
                        pinAxisAacOut = DsFindPin.ByName(axisAACDecoder, "out0");
                        DsError.ThrowExceptionForHR(pGraph.Connect(pinAxisAacOut, pinSoundIn));
                    }
                    else
                    {
                        // Connect, not ConnectDirect, so the graph builder may add filters between
                        // the new audio pin and the kept AAC decoder input.
                        DsError.ThrowExceptionForHR(pGraph.Connect(pinSrcOutAudio, pinAxisAacIn));
                    }
                }
                else if (defaultDirectSoundDevice != null)
                {
                    // The new file has no audio, so the AAC decoder and renderer are removed and
                    // their fields cleared; the next file with audio then builds the chain again.
                    pGraph.RemoveFilter(axisAACDecoder);
                    if (axisAACDecoder != null)
                    {
                        Marshal.ReleaseComObject(axisAACDecoder);
                        axisAACDecoder = null;
                    }
                    pGraph.RemoveFilter(defaultDirectSoundDevice);
                    if (defaultDirectSoundDevice != null)
                    {
                        Marshal.ReleaseComObject(defaultDirectSoundDevice);
                        defaultDirectSoundDevice = null;
                    }
                }

                return true;
            }
            catch (Exception ex)
            {
                LOG.Error("Fail ChangeAsfFilter", ex);
                return false;
            }
        }

        /// <summary>
        /// Same swap as the ASF version for an AVI source. Audio is handled only when BuildGraph
        /// connected it, which it marks with pinAudioDecoderIn.
        /// </summary>
        private bool ChangeAviFilter(IGraphBuilder pGraph, string srcFile, Func<int> f)
        {
            try
            {
                int hr = pGraph.Disconnect(pinSrcOutVideo);
                DsError.ThrowExceptionForHR(hr);
                hr = pGraph.Disconnect(pinVideoDecoderIn);
                DsError.ThrowExceptionForHR(hr);
                // The renderer input is disconnected first, then the source audio pin, so both
                // ends of the audio link are broken.
                if (pinAudioDecoderIn != null)
                {
                    hr = pGraph.Disconnect(pinAudioDecoderIn);
                    DsError.ThrowExceptionForHR(hr);
                    hr = pGraph.Disconnect(pinSrcOutAudio);
                    DsError.ThrowExceptionForHR(hr);
                }
                hr = pGraph.RemoveFilter(aviFileSource);

                if (aviFileSource != null)
                {
                    Marshal.ReleaseComObject(aviFileSource);
                    aviFileSource = null;
                }

                if (f != null)
                {
                    f();
                }

                aviFileSource = (IBaseFilter)new AVIDoc();
                hr = pGraph.AddFilter(aviFileSource, "AVI/WAVE file");
                DsError.ThrowExceptionForHR(hr);
                hr = (aviFileSource as IFileSourceFilter).Load(srcFile, null);
                DsError.ThrowExceptionForHR(hr);

                // Uses the same name-then-index lookup as OpenAviFile, so the new file's pin order
                // can differ from the old one's.
                pinSrcOutVideo = GetAviInputVideoPin(aviFileSource);
                hr = pGraph.ConnectDirect(pinSrcOutVideo, pinVideoDecoderIn, null);
                DsError.GetErrorText(hr);
                DsError.ThrowExceptionForHR(hr);

                if (pinAudioDecoderIn != null)
                {
                    pinSrcOutAudio = GetAviInputAudioPin(aviFileSource);
                    // Connect may insert an audio decoder between the new source pin and the kept
                    // sound renderer input.
                    hr = pGraph.Connect(pinSrcOutAudio, pinSoundIn);
                    // If the new file's audio cannot reach the renderer, the renderer is removed
                    // and pinAudioDecoderIn is cleared, so later swaps skip audio altogether.
                    if (hr < 0)
                    {
                        DsError.GetErrorText(hr);
                        pGraph.RemoveFilter(defaultDirectSoundDevice);
                        ReleaseComObject(ref defaultDirectSoundDevice);
                        Marshal.ReleaseComObject(pinAudioDecoderIn);
                        pinAudioDecoderIn = null;
                        if (pinSrcOutAudio != null)
                            Marshal.ReleaseComObject(pinSrcOutAudio);
                        pinSrcOutAudio = null;
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                LOG.Error("Fail ChangeAviFilter", ex);
                return false;
            }
        }

        /// <summary>
        /// Searches pin names for video and falls back to output pin index 0, for example on a
        /// source whose pin names contain no such word.
        /// </summary>
        private IPin GetAviInputVideoPin(IBaseFilter filter)
        {
            IPin filePin = GetAviInputPinByName(filter, true);
            if (filePin != null)
                return filePin;
            return DsFindPin.ByDirection(filter, PinDirection.Output, 0);
        }

        /// <summary>
        /// Same search for audio, falling back to output pin index 1; on a source with a single
        /// output pin that fallback finds no pin.
        /// </summary>
        private IPin GetAviInputAudioPin(IBaseFilter filter)
        {
            IPin filePin = GetAviInputPinByName(filter, false);
            if (filePin != null)
                return filePin;
            return DsFindPin.ByDirection(filter, PinDirection.Output, 1);
        }

        /// <summary>
        /// Walks the filter's pins one at a time and returns the first whose name contains the
        /// keyword or its resource-string form. The returned pin stays referenced and the caller
        /// owns it; null is returned when nothing matches or the filter is null.
        /// </summary>
        private IPin GetAviInputPinByName(IBaseFilter filter, bool video)
        {
            if (filter == null)
            {
                return null;
            }
            IEnumPins enumPins;
            DsError.ThrowExceptionForHR(filter.EnumPins(out enumPins));
            IPin[] pins = new IPin[1];
            PinInfo pinInfo;
            IPin inputPin = null;
            try
            {
                // The loop ends as soon as Next returns anything other than S_OK, which includes
                // reaching the end of the pins.
                while (enumPins.Next(1, pins, System.IntPtr.Zero) == DsHResult.S_Ok)
                {
                    DsError.ThrowExceptionForHR(pins[0].QueryPinInfo(out pinInfo));
                    if (video == true)
                    {
                        // IndexOf must be greater than 0, so the word has to appear after the
                        // first character: "Stream 00 Video" matches at 10, while a name starting
                        // with "Video" gives 0 and does not match.
                        if (pinInfo.name.IndexOf("Video") > 0 || pinInfo.name.IndexOf(Resources.AviPlayerGraphVideo) > 0)
                        {
                            DsUtils.FreePinInfo(pinInfo);
                            inputPin = pins[0];
                            break;
                        }
                    }
                    else
                    {
                        if (pinInfo.name.IndexOf("Audio") > 0 || pinInfo.name.IndexOf(Resources.AviPlayerGraphAudio) > 0)
                        {
                            DsUtils.FreePinInfo(pinInfo);
                            inputPin = pins[0];
                            break;
                        }
                    }
                    // Pins that do not match are released, and their PinInfo freed, before the
                    // next one is fetched.
                    Marshal.ReleaseComObject(pins[0]);
                    DsUtils.FreePinInfo(pinInfo);
                }
            }
            finally
            {
                // The enumerator is released even when QueryPinInfo throws inside the loop.
                Marshal.ReleaseComObject(enumPins);
            }
            return inputPin;
        }


        /// <summary>
        /// Takes the field by ref and nulls it after releasing, so later null checks see it as gone
        /// and it is never released twice.
        /// </summary>
        private void ReleaseComObject(ref IBaseFilter obj)
        {
            if (obj != null)
            {
                Marshal.ReleaseComObject(obj);
                obj = null;
            }
        }

        /// <summary>
        /// Releases every stored filter field through ReleaseComObject; fields already null are
        /// skipped, so a second call does nothing.
        /// </summary>
        public void FreeInterfaces()
        {
            ReleaseComObject(ref aviFileSource);
            ReleaseComObject(ref asfReader);
            ReleaseComObject(ref videoRender);
            ReleaseComObject(ref axisMP4Decoder);
            ReleaseComObject(ref axisAACDecoder);
            ReleaseComObject(ref defaultDirectSoundDevice);
            ReleaseComObject(ref ffdshowDecoder);
            ReleaseComObject(ref aviSpliter);
        }
    }
}
