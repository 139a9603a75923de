/*
 * Writes an MP4 to a temporary file: an ftyp box, then a moov box holding an mvhd with a 1000
 * timescale and the duration in milliseconds, a video trak with the size, and one sound trak per
 * named audio track. Box frames each body with its big-endian size, 8 header bytes included; a
 * 4-byte body gives 12.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;

namespace BriteNex.Tests
{
    /// <summary>Writes the smallest MP4 header the video stand-in reads: size, duration and named tracks.</summary>
    static class Mp4
    {
        public static string Write(int width, int height, uint durationMs, params string[] audioTracks)
        {
            var tracks = new[] { Trak("vide", "", width, height) }.Concat(audioTracks.Select(n => Trak("soun", n, 0, 0)));
            byte[] moov = Box("moov", new[] { Box("mvhd", Zeros(12), U32(1000), U32(durationMs), Zeros(80)) }.Concat(tracks).ToArray());
            // A Guid in the name keeps tests from sharing a file; callers delete it.
            string path = Path.Combine(Path.GetTempPath(), "britenex-" + Guid.NewGuid().ToString("N") + ".mp4");
            File.WriteAllBytes(path, Box("ftyp", Encoding.ASCII.GetBytes("isom"), Zeros(4)).Concat(moov).ToArray());
            return path;
        }

        /// <summary>
        /// tkhd takes the width and height shifted left 16, as 16.16 fixed point. The hdlr track
        /// name ends with a zero byte.
        /// </summary>
        static byte[] Trak(string handler, string name, int width, int height) => Box("trak",
            Box("tkhd", Zeros(76), U32((uint)width << 16), U32((uint)height << 16)),
            Box("mdia", Box("mdhd", Zeros(12), U32(1000), U32(0), new byte[] { 0x15, 0xC7, 0, 0 }),
                Box("hdlr", Zeros(8), Encoding.ASCII.GetBytes(handler), Zeros(12), Encoding.UTF8.GetBytes(name + "\0"))));

        static byte[] Box(string type, params byte[][] body)
        {
            byte[] content = body.SelectMany(b => b).ToArray();
            return U32((uint)content.Length + 8).Concat(Encoding.ASCII.GetBytes(type)).Concat(content).ToArray();
        }

        static byte[] U32(uint v) => new[] { (byte)(v >> 24), (byte)(v >> 16), (byte)(v >> 8), (byte)v };
        static byte[] Zeros(int n) => new byte[n];
    }
}
