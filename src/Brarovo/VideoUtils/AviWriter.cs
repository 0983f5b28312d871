/*
 * The constructor writes a 224-byte placeholder header; AddFrame appends one padded '00dc' chunk
 * per frame and records its offset and length. Close writes 'idx1' from those pairs, seeks back to
 * byte 0 and overwrites the placeholder with the real sizes, frame count and measured rate. The
 * overwrite only fits because WriteHeaders always writes exactly 224 bytes. Calls must go:
 * constructor, any number of AddFrame, then Close once, which also closes the file.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;

namespace Brarovo.VideoUtils
{
    /// <summary>
    /// Writes JPEG frames as they come into an AVI file with one MJPG video stream ('00dc' chunks
    /// in 'movi', then 'idx1'). The frame rate is measured: Close rewrites the headers with the
    /// frame count and the rate of the frames received, so the length in the header is the
    /// recording's real length.
    /// </summary>
    internal class AviWriter
    {
        /// <summary>
        /// 12 (RIFF) + 12 (LIST hdrl) + 64 (avih) + 12 (LIST strl) + 64 (strh) + 48 (strf) + 12
        /// (LIST movi) = 224.
        /// </summary>
        private const int HeaderSize = 224;
        /// <summary>
        /// AVIIF_KEYFRAME; every MJPG frame is marked as a key frame in idx1.
        /// </summary>
        private const int KeyFrame = 0x10;

        private readonly BinaryWriter writer;
        private readonly int width;
        private readonly int height;
        /// <summary>
        /// Flat pairs: even slots hold a chunk offset, odd slots its data length, so frames = Count
        /// / 2.
        /// </summary>
        private readonly List<int> index = new List<int>();
        private readonly Stopwatch watch = Stopwatch.StartNew();
        private int maxFrameSize;

        public AviWriter(string fileName, int width, int height)
        {
            this.width = width;
            this.height = height;
            writer = new BinaryWriter(new FileStream(fileName, FileMode.Create, FileAccess.Write, FileShare.Read));
            WriteHeaders(0, 4, 1);
        }

        public void AddFrame(byte[] data, int offset, int length)
        {
            // Offsets are relative to the 'movi' fourcc at byte 220; the first frame starts at
            // byte 224, giving offset 4.
            index.Add((int)writer.BaseStream.Position - (HeaderSize - 4));
            index.Add(length);
            WriteChunk("00dc", length);
            writer.Write(data, offset, length);
            // RIFF chunks are word-aligned; a 1001-byte frame takes 1002 bytes, but its size and
            // index entry still say 1001.
            if (length % 2 == 1)
            {
                writer.Write((byte)0);
            }
            maxFrameSize = Math.Max(maxFrameSize, length);
        }

        public void Close()
        {
            int frames = index.Count / 2;
            // Elapsed time is floored at 1 ms to avoid dividing by zero; 250 frames over 10 s give
            // 25 fps.
            double fps = frames / Math.Max(watch.Elapsed.TotalSeconds, 0.001);
            // A LIST size counts its fourcc; one 1000-byte frame ends at byte 1232, so moviSize =
            // 1232 − 220 = 1012.
            int moviSize = (int)writer.BaseStream.Position - (HeaderSize - 4);

            // Each idx1 entry is 16 bytes: fourcc, flags, offset, length.
            WriteChunk("idx1", frames * 16);
            for (int i = 0; i < index.Count; i += 2)
            {
                WriteFourCC("00dc");
                writer.Write(KeyFrame);
                writer.Write(index[i]);
                writer.Write(index[i + 1]);
            }
            int fileSize = (int)writer.BaseStream.Position;

            writer.Seek(0, SeekOrigin.Begin);
            // RIFF size excludes the 8 bytes of the 'RIFF' tag and size field themselves.
            WriteHeaders(fileSize - 8, moviSize, fps);
            writer.Close();
        }

        /// <summary>
        /// RIFF 'AVI ', LIST 'hdrl' (avih, LIST 'strl' (strh, strf)) and LIST 'movi', 224 bytes.
        /// </summary>
        private void WriteHeaders(int riffSize, int moviSize, double fps)
        {
            // Zero in the constructor's call, the real count when Close calls it.
            int frames = index.Count / 2;
            WriteFourCC("RIFF");
            writer.Write(riffSize);
            WriteFourCC("AVI ");
            WriteList("hdrl", 192);

            WriteChunk("avih", 56);
            // 25 fps gives 40000 µs per frame.
            writer.Write((int)Math.Round(1000000 / fps)); // dwMicroSecPerFrame
            writer.Write((int)(maxFrameSize * fps));      // dwMaxBytesPerSec
            writer.Write(0);                              // dwPaddingGranularity
            writer.Write(0x10);                           // dwFlags: AVIF_HASINDEX
            writer.Write(frames);                         // dwTotalFrames
            writer.Write(0);                              // dwInitialFrames
            writer.Write(1);                              // dwStreams
            writer.Write(maxFrameSize);                   // dwSuggestedBufferSize
            writer.Write(width);
            writer.Write(height);
            writer.Write(new byte[16]);                   // dwReserved

            WriteList("strl", 116);
            WriteChunk("strh", 56);
            WriteFourCC("vids");
            WriteFourCC("MJPG");
            writer.Write(0);                              // dwFlags
            writer.Write(0);                              // wPriority, wLanguage
            writer.Write(0);                              // dwInitialFrames
            writer.Write(1000);                           // dwScale
            // dwRate / dwScale is the rate; 29.97 fps is stored as 29970 / 1000, keeping three
            // decimals.
            writer.Write((int)Math.Round(fps * 1000));    // dwRate: frames per dwScale seconds
            writer.Write(0);                              // dwStart
            writer.Write(frames);                         // dwLength
            writer.Write(maxFrameSize);                   // dwSuggestedBufferSize
            writer.Write(-1);                             // dwQuality
            writer.Write(0);                              // dwSampleSize
            writer.Write((short)0);                       // rcFrame
            writer.Write((short)0);
            writer.Write((short)width);
            writer.Write((short)height);

            WriteChunk("strf", 40);                       // BitmapInfoHeader
            writer.Write(40);
            writer.Write(width);
            writer.Write(height);
            writer.Write((short)1);
            writer.Write((short)24);
            WriteFourCC("MJPG");
            // Sized as an uncompressed 24-bit image: 640×480 gives 921600.
            writer.Write(width * height * 3);
            writer.Write(new byte[16]);

            WriteList("movi", moviSize);
        }

        private void WriteList(string type, int size)
        {
            WriteChunk("LIST", size);
            WriteFourCC(type);
        }

        private void WriteChunk(string fourCC, int size)
        {
            WriteFourCC(fourCC);
            writer.Write(size);
        }

        private void WriteFourCC(string fourCC)
        {
            // Each fourCC must be exactly four ASCII characters, or every later field shifts.
            writer.Write(Encoding.ASCII.GetBytes(fourCC));
        }
    }
}
