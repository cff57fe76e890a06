using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;

namespace StratumWin.Export;

/// <summary>
/// Reading and writing the density a PNG carries in its own <c>pHYs</c> chunk,
/// which states pixels per metre.
/// </summary>
public static class PngResolution
{
    public const double MetersPerInch = 0.0254;

    private const int SignatureLength = 8;

    /// <summary>
    /// Pixels per metre for a dots-per-inch, rounded and clamped to the 32-bit
    /// unsigned field.
    /// </summary>
    public static uint PixelsPerMeter(double dpi)
    {
        // Example: 300 dpi / 0.0254 = 11811.02, stored as 11811.
        var value = Math.Round(dpi / MetersPerInch);
        // Floor of 1 keeps a zero or negative dpi from writing a zero density.
        return (uint)Math.Max(1, Math.Min(uint.MaxValue, value));
    }

    /// <summary>
    /// The inverse: 11811 pixels per metre reads back as about 299.999 dpi, not exactly 300.
    /// </summary>
    public static double DpiFromPixelsPerMeter(uint pixelsPerMeter) => pixelsPerMeter * MetersPerInch;

    /// <summary>
    /// The PNG with one pHYs chunk for the density, right after IHDR; a pHYs already there is
    /// dropped.
    /// </summary>
    public static byte[] WithResolution(byte[] png, double dpiX, double dpiY)
    {
        var phys = PhysChunk(PixelsPerMeter(dpiX), PixelsPerMeter(dpiY));
        var output = new MemoryStream(png.Length + phys.Length);
        output.Write(png, 0, SignatureLength);
        var at = SignatureLength;
        while (at + 8 <= png.Length)
        {
            // A chunk is its length, its type, the data and a 4-byte CRC.
            var size = 12 + ReadInt32(png, at);
            var isPhys = png[at + 4] == 'p' && png[at + 5] == 'H' && png[at + 6] == 'Y' && png[at + 7] == 's';
            var isHeader = png[at + 4] == 'I' && png[at + 5] == 'H' && png[at + 6] == 'D' && png[at + 7] == 'R';
            if (!isPhys)
            {
                output.Write(png, at, size);
            }

            if (isHeader)
            {
                output.Write(phys, 0, phys.Length);
            }

            at += size;
        }

        return output.ToArray();
    }

    // pHYs: big-endian uint32 x per metre, uint32 y per metre, byte unit
    // (1 = metre). Byte-identical across axes is the square-pixel convention.
    private static byte[] PhysChunk(uint xPerMeter, uint yPerMeter)
    {
        var data = new byte[9];
        WriteUInt32(data, 0, xPerMeter);
        WriteUInt32(data, 4, yPerMeter);
        data[8] = 1;

        // Chunk is 4 length bytes, 4 type bytes, the data, then a 4-byte CRC.
        var chunk = new byte[12 + data.Length];
        WriteUInt32(chunk, 0, (uint)data.Length);
        chunk[4] = (byte)'p';
        chunk[5] = (byte)'H';
        chunk[6] = (byte)'Y';
        chunk[7] = (byte)'s';
        Array.Copy(data, 0, chunk, 8, data.Length);
        // CRC covers the type and data, not the length field, as PNG requires.
        WriteUInt32(chunk, 8 + data.Length, Crc32(chunk, 4, 4 + data.Length));
        return chunk;
    }

    private static int ReadInt32(byte[] b, int at) =>
        (b[at] << 24) | (b[at + 1] << 16) | (b[at + 2] << 8) | b[at + 3];

    private static void WriteUInt32(byte[] b, int at, uint v)
    {
        b[at] = (byte)(v >> 24);
        b[at + 1] = (byte)(v >> 16);
        b[at + 2] = (byte)(v >> 8);
        b[at + 3] = (byte)v;
    }

    private static readonly uint[] CrcTable = BuildCrcTable();

    private static uint[] BuildCrcTable()
    {
        var table = new uint[256];
        for (uint n = 0; n < 256; n++)
        {
            var c = n;
            for (var k = 0; k < 8; k++)
            {
                // Reflected CRC-32 polynomial, the one PNG chunks use.
                c = (c & 1) != 0 ? 0xedb88320 ^ (c >> 1) : c >> 1;
            }

            table[n] = c;
        }

        return table;
    }

    public static uint Crc32(IReadOnlyList<byte> bytes, int at, int count)
    {
        var c = 0xffffffffu;
        for (var i = at; i < at + count; i++)
        {
            c = CrcTable[(int)((c ^ bytes[i]) & 0xff)] ^ (c >> 8);
        }

        return c ^ 0xffffffff;
    }
}
