// Stands in for the DirectShow filters the library creates: the file readers AVIDoc (AVI/WAVE
// file source), WMAsfReader (Windows Media ASF reader) and AsyncReader (file source), and the
// renderers VideoRendererDefault and DSoundRender. Filters with named pins; the readers learn a
// file's streams from ffprobe (Debian's ffmpeg). Decoding is left to the graph's player, so no
// decoder filters exist.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Runtime.InteropServices;

namespace Brarovo.VideoUtils.DirectShow
{
    internal class Pin : IPin
    {
        internal static readonly Guid Video = new Guid("73646976-0000-0010-8000-00AA00389B71");
        internal static readonly Guid Audio = new Guid("73647561-0000-0010-8000-00AA00389B71");

        internal readonly Filter Filter;
        internal readonly string Name;
        internal readonly PinDirection Direction;
        internal readonly Guid MajorType;
        internal Pin Peer;

        internal Pin(Filter filter, string name, PinDirection direction, Guid majorType)
        {
            Filter = filter;
            Name = name;
            Direction = direction;
            MajorType = majorType;
        }

        public int ConnectedTo(out IPin pin)
        {
            pin = Peer;
            return Peer == null ? HResult.Of(HResult.VFW_E_NOT_CONNECTED) : HResult.S_OK;
        }

        public int Disconnect()
        {
            var wasConnected = Peer != null;
            Peer = null;
            return wasConnected ? HResult.S_OK : HResult.S_FALSE;
        }

        public int QueryPinInfo(out PinInfo info)
        {
            info = new PinInfo { filter = Filter, dir = Direction, name = Name };
            return HResult.S_OK;
        }

        public int EnumMediaTypes(out IEnumMediaTypes enumMediaTypes)
        {
            // Only the major type is filled in; a DirectShow pin also gives the subtype, format
            // type and format block of each media type it offers.
            enumMediaTypes = new Enumerator(new[] { new AMMediaType { majorType = MajorType } });
            return HResult.S_OK;
        }

        /// <summary>
        /// Connected both ways to a renderer.
        /// </summary>
        internal bool IsRendered
        {
            get { return Peer != null && Peer.Peer == this && Peer.Filter is Renderer; }
        }
    }

    internal class Enumerator : IEnumPins, IEnumFilters, IEnumMediaTypes
    {
        private readonly IList items;
        private int next;

        internal Enumerator(IList items)
        {
            this.items = items;
        }

        public int Next(int count, IPin[] pins, IntPtr fetched)
        {
            return Fill(count, pins, fetched);
        }

        public int Next(int count, IBaseFilter[] filters, IntPtr fetched)
        {
            return Fill(count, filters, fetched);
        }

        public int Next(int count, AMMediaType[] types, IntPtr fetched)
        {
            return Fill(count, types, fetched);
        }

        /// <summary>
        /// Slots past the last item come back null, as the interop marshaller leaves them.
        /// </summary>
        private int Fill<T>(int count, T[] slots, IntPtr fetched) where T : class
        {
            // A null fetched pointer is accepted here for any count, while DirectShow's
            // enumerators refuse it when more than one item is asked for.
            var n = 0;
            for (var i = 0; i < count && i < slots.Length; i++)
            {
                slots[i] = next < items.Count ? (T)items[next++] : null;
                n += slots[i] == null ? 0 : 1;
            }
            if (fetched != IntPtr.Zero)
            {
                Marshal.WriteInt32(fetched, n);
            }
            return n == count ? HResult.S_OK : HResult.S_FALSE;
        }
    }

    public abstract class Filter : IBaseFilter
    {
        internal readonly List<Pin> Pins = new List<Pin>();
        internal FilterGraphImpl Graph;
        internal string Name = string.Empty;

        public int GetClassID(out Guid classId)
        {
            classId = GetType().GUID;
            return HResult.S_OK;
        }

        /// <summary>
        /// Stop only returns S_OK here; a DirectShow filter moves to the stopped state and ends its
        /// streaming.
        /// </summary>
        public int Stop()
        {
            return HResult.S_OK;
        }

        public int EnumPins(out IEnumPins enumPins)
        {
            enumPins = new Enumerator(Pins.ToArray());
            return HResult.S_OK;
        }

        public int QueryFilterInfo(out FilterInfo info)
        {
            info = new FilterInfo { achName = Name };
            return HResult.S_OK;
        }
    }

    public abstract class Renderer : Filter
    {
        protected Renderer(string pinName, Guid majorType)
        {
            Pins.Add(new Pin(this, pinName, PinDirection.Input, majorType));
        }
    }

    public class VideoRendererDefault : Renderer
    {
        public VideoRendererDefault() : base("VMR Input0", Pin.Video)
        {
        }
    }

    public class DSoundRender : Renderer
    {
        public DSoundRender() : base("Audio Input pin (rendered)", Pin.Audio)
        {
        }
    }

    /// <summary>
    /// A file reader: Load gives it one output pin for each video or audio stream of the file.
    /// </summary>
    public abstract class FileSource : Filter, IFileSourceFilter
    {
        internal string FileName;
        internal MediaInfo Media;

        public int Load(string fileName, AMMediaType mediaType)
        {
            var media = MediaInfo.Probe(fileName);
            if (media == null || !Reads(media.Format))
            {
                return HResult.Of(HResult.VFW_E_UNSUPPORTED_STREAM);
            }
            FileName = fileName;
            Media = media;
            Pins.Clear();
            for (var i = 0; i < media.Streams.Count; i++)
            {
                Pins.Add(new Pin(this, PinName(media.Streams[i], i), PinDirection.Output, media.Streams[i]));
            }
            return HResult.S_OK;
        }

        protected abstract bool Reads(string format);

        protected virtual string PinName(Guid majorType, int stream)
        {
            return string.Format("Stream {0:00} {1}", stream, majorType == Pin.Video ? "Video" : "Audio");
        }
    }

    public class AVIDoc : FileSource
    {
        protected override bool Reads(string format)
        {
            return format == "avi" || format == "wav";
        }
    }

    public class WMAsfReader : FileSource
    {
        protected override bool Reads(string format)
        {
            return format == "asf";
        }

        protected override string PinName(Guid majorType, int stream)
        {
            return (majorType == Pin.Video ? "Raw Video " : "Raw Audio ") + stream;
        }
    }

    public class AsyncReader : FileSource
    {
        /// <summary>
        /// Any format that ffprobe reads is accepted, and Load then gives one output pin per video
        /// or audio stream, unlike the Windows File Source (Async), which has a single output pin
        /// carrying the file's bytes for a parser downstream to split.
        /// </summary>
        protected override bool Reads(string format)
        {
            return true;
        }
    }

    /// <summary>
    /// What ffprobe tells of a media file.
    /// </summary>
    internal class MediaInfo
    {
        public string Format;
        public double Duration;
        public int Width;
        public int Height;
        public readonly List<Guid> Streams = new List<Guid>();

        public static MediaInfo Probe(string fileName)
        {
            var info = new ProcessStartInfo("ffprobe", "-v error -show_entries format=format_name,duration:stream=codec_type,width,height -of default=nw=1 \"" + fileName + "\"")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true
            };
            var media = new MediaInfo();
            using (var process = Process.Start(info))
            {
                process.ErrorDataReceived += (s, e) => { };
                process.BeginErrorReadLine();
                string line;
                while ((line = process.StandardOutput.ReadLine()) != null)
                {
                    var pair = line.Split(new[] { '=' }, 2);
                    var value = pair.Length == 2 ? pair[1] : string.Empty;
                    switch (pair[0])
                    {
                        case "codec_type":
                            if (value == "video") media.Streams.Add(Pin.Video);
                            if (value == "audio") media.Streams.Add(Pin.Audio);
                            break;
                        case "width": int.TryParse(value, out media.Width); break;
                        case "height": int.TryParse(value, out media.Height); break;
                        case "format_name": media.Format = value.Split(',')[0]; break;
                        case "duration": double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out media.Duration); break;
                    }
                }
                process.WaitForExit();
                return process.ExitCode == 0 && media.Streams.Count > 0 ? media : null;
            }
        }
    }
}
