/*
 * Writes an uncompressed-header, LZW-compressed TIFF from a byte buffer of RGBA pixels. Encode
 * writes the header with an IFD offset of zero, then the compressed strips, then the tag values
 * too large for an IFD entry, then the IFD itself, and finally patches the real IFD offset at byte
 * 4. The out-of-line values must come before the IFD because its entries hold their positions.
 * LzwCompress turns each strip into codes, and BitWriter packs them into bytes.
 */
using System.Collections.Generic;
using System;
using System.IO;

namespace StratumWin.Export;

/// <summary>
/// A hand-written TIFF writer, with LZW, because SkiaSharp encodes no TIFF.
/// One IFD, chunky RGB with associated alpha, and its resolution in inches.
/// </summary>
public static class TiffEncoder
{
    private const int TagImageWidth = 256;
    private const int TagImageLength = 257;
    private const int TagBitsPerSample = 258;
    private const int TagCompression = 259;
    private const int TagPhotometric = 262;
    private const int TagStripOffsets = 273;
    private const int TagSamplesPerPixel = 277;
    private const int TagRowsPerStrip = 278;
    private const int TagStripByteCounts = 279;
    private const int TagXResolution = 282;
    private const int TagYResolution = 283;
    private const int TagPlanarConfiguration = 284;
    private const int TagResolutionUnit = 296;
    private const int TagExtraSamples = 338;

    private const int TypeShort = 3;
    private const int TypeLong = 4;
    private const int TypeRational = 5;

    public const int LzwCompression = 5;
    private const int PhotometricRgb = 2;
    private const int PlanarChunky = 1;
    public const int ResolutionUnitInch = 2;
    private const int ExtraSamplesAssociatedAlpha = 1;

    public const int BytesPerPixel = 4;
    private const int TargetStripBytes = 64 * 1024;

    private const int ClearCode = 256;
    private const int EndOfInformation = 257;
    private const int FirstFreeCode = 258;
    private const int MinCodeBits = 9;
    private const int MaxCodeBits = 12;
    private const int MaxTableSize = 4096;

    /// <summary>
    /// A little-endian TIFF of premultiplied RGBA pixels (<see cref="BytesPerPixel"/> bytes each,
    /// row after row): LZW strips of about 64 KB, then the tag values and the IFD.
    /// </summary>
    public static byte[] Encode(byte[] rgba, int width, int height, double dpiX, double dpiY)
    {
        var s = new MemoryStream();
        s.WriteByte((byte)'I');
        s.WriteByte((byte)'I');
        WriteUInt16(s, 42);
        WriteUInt32(s, 0); // IFD offset, filled in at the end

        var rowBytes = width * BytesPerPixel;
        // For example, width 1000 gives 4000 bytes per row and 65536 / 4000 = 16 rows per strip. A
        // row wider than 64 KB still gets one row per strip, and the inner Max guards the division
        // when width is 0.
        var rowsPerStrip = Math.Max(1, Math.Min(height, TargetStripBytes / Math.Max(1, rowBytes)));
        var offsets = new List<uint>();
        var counts = new List<uint>();
        for (var row = 0; row < height; row += rowsPerStrip)
        {
            // The last strip may be shorter: height 40 at 16 rows per strip gives strips of 16, 16
            // and 8 rows.
            var length = Math.Min(rowsPerStrip, height - row) * rowBytes;
            var strip = new byte[length];
            // The offset is computed as long so row times rowBytes cannot overflow int on a large
            // picture.
            Array.Copy(rgba, (long)row * rowBytes, strip, 0, length);
            var packed = LzwCompress(strip);
            offsets.Add((uint)s.Position);
            // The byte count is the compressed length, without the padding byte that may follow.
            counts.Add((uint)packed.Length);
            s.Write(packed, 0, packed.Length);
            // Keeps every later strip, value and the IFD starting at an even offset.
            PadToEven(s);
        }

        // Values longer than four bytes live outside the IFD, at the offsets noted here.
        var bitsAt = (uint)s.Position;
        // One 8 for each of R, G, B and A; four SHORTs take 8 bytes, more than an entry's 4-byte
        // value field, so they go out of line.
        for (var i = 0; i < BytesPerPixel; i++)
        {
            WriteUInt16(s, 8);
        }

        // Each RATIONAL is 8 bytes, so both resolutions are written here and referenced by offset.
        var xResAt = (uint)s.Position;
        WriteRational(s, dpiX);
        var yResAt = (uint)s.Position;
        WriteRational(s, dpiY);
        // A single LONG fits in the entry itself, so a one-strip picture stores its offset or
        // count inline. A longer list is written here and its position is returned.
        uint OutOfLine(List<uint> values)
        {
            if (values.Count == 1)
            {
                return values[0];
            }

            var at = (uint)s.Position;
            foreach (var v in values)
            {
                WriteUInt32(s, v);
            }

            return at;
        }

        var offsetsAt = OutOfLine(offsets);
        var countsAt = OutOfLine(counts);

        var ifdAt = (uint)s.Position;
        // The entries are listed in ascending tag order, the order TIFF requires in an IFD.
        var entries = new (int Tag, int Type, uint Count, uint Value)[]
        {
            (TagImageWidth, TypeLong, 1, (uint)width),
            (TagImageLength, TypeLong, 1, (uint)height),
            (TagBitsPerSample, TypeShort, BytesPerPixel, bitsAt),
            (TagCompression, TypeShort, 1, LzwCompression),
            (TagPhotometric, TypeShort, 1, PhotometricRgb),
            (TagStripOffsets, TypeLong, (uint)offsets.Count, offsetsAt),
            (TagSamplesPerPixel, TypeShort, 1, BytesPerPixel),
            (TagRowsPerStrip, TypeLong, 1, (uint)rowsPerStrip),
            (TagStripByteCounts, TypeLong, (uint)counts.Count, countsAt),
            (TagXResolution, TypeRational, 1, xResAt),
            (TagYResolution, TypeRational, 1, yResAt),
            (TagPlanarConfiguration, TypeShort, 1, PlanarChunky),
            (TagResolutionUnit, TypeShort, 1, ResolutionUnitInch),
            (TagExtraSamples, TypeShort, 1, ExtraSamplesAssociatedAlpha),
        };
        // The IFD is a count followed by 12-byte entries: tag, type, count and value or offset.
        WriteUInt16(s, (ushort)entries.Length);
        foreach (var (tag, type, count, value) in entries)
        {
            WriteUInt16(s, (ushort)tag);
            WriteUInt16(s, (ushort)type);
            WriteUInt32(s, count);
            // A single SHORT sits in the low half of the field, which little-endian order puts first.
            WriteUInt32(s, value);
        }

        WriteUInt32(s, 0); // no next IFD
        // Goes back to the placeholder written after the magic number and writes the real IFD
        // offset.
        s.Position = 4;
        WriteUInt32(s, ifdAt);
        return s.ToArray();
    }

    /// <summary>
    /// Code width grows as the table fills, and the table clears itself
    /// before the code width would pass 12 bits.
    /// </summary>
    internal static byte[] LzwCompress(byte[] data)
    {
        var output = new MemoryStream();
        var bits = new BitWriter(output);

        var table = new Dictionary<(int Prefix, byte Symbol), int>();
        var nextCode = FirstFreeCode;
        var codeBits = MinCodeBits;
        void ResetTable()
        {
            table.Clear();
            nextCode = FirstFreeCode;
            codeBits = MinCodeBits;
        }

        // The stream starts with a clear code at 9 bits.
        bits.Write(ClearCode, codeBits);
        // A prefix of -1 means no string is pending yet.
        var prefix = -1;

        foreach (var symbol in data)
        {
            if (prefix < 0)
            {
                prefix = symbol;
                continue;
            }

            // While the pending string plus this byte is in the table, the string grows and
            // nothing is written.
            if (table.TryGetValue((prefix, symbol), out var extended))
            {
                prefix = extended;
                continue;
            }

            // Writes the code of the longest known string and gives the string plus this byte the
            // next free code.
            bits.Write(prefix, codeBits);
            table[(prefix, symbol)] = nextCode++;

            // At 4093 codes the table is cleared; the clear code goes out at the current width, 12
            // bits, and then widths restart at 9.
            if (nextCode > MaxTableSize - 3)
            {
                bits.Write(ClearCode, codeBits);
                ResetTable();
            }
            else if (nextCode > (1 << codeBits) - 1 && codeBits < MaxCodeBits)
            {
                codeBits++;
            }

            prefix = symbol;
        }

        // Empty input leaves prefix at -1, so the output is just a clear code and an end code.
        if (prefix >= 0)
        {
            bits.Write(prefix, codeBits);
            // The decoder adds one more entry on reading that code and widens its codes when the
            // entry fills the width, so the end code must be written at the wider width too.
            if (nextCode == (1 << codeBits) - 1 && codeBits < MaxCodeBits)
            {
                codeBits++;
            }
        }

        bits.Write(EndOfInformation, codeBits);
        bits.Flush();
        return output.ToArray();
    }

    private static void WriteUInt16(Stream s, ushort v)
    {
        s.WriteByte((byte)(v & 0xff));
        s.WriteByte((byte)(v >> 8));
    }

    private static void WriteUInt32(Stream s, uint v)
    {
        s.WriteByte((byte)(v & 0xff));
        s.WriteByte((byte)((v >> 8) & 0xff));
        s.WriteByte((byte)((v >> 16) & 0xff));
        s.WriteByte((byte)((v >> 24) & 0xff));
    }

    /// <summary>
    /// A whole value such as 300 is written as 300/1; 72.5 becomes 725000/10000.
    /// </summary>
    private static void WriteRational(Stream s, double value)
    {
        var whole = Math.Round(value);
        if (Math.Abs(value - whole) < 1e-9 && whole > 0 && whole <= uint.MaxValue)
        {
            WriteUInt32(s, (uint)whole);
            WriteUInt32(s, 1);
            return;
        }

        WriteUInt32(s, (uint)Math.Min(Math.Round(value * 10_000), uint.MaxValue));
        WriteUInt32(s, 10_000);
    }

    private static void PadToEven(Stream s)
    {
        if ((s.Position & 1) != 0)
        {
            s.WriteByte(0);
        }
    }

    /// <summary>MSB-first variable-width code emitter, the bit order TIFF's
    /// LZW uses.</summary>
    private sealed class BitWriter
    {
        private readonly Stream _out;
        private int _buffer;
        private int _count;

        public BitWriter(Stream target) => _out = target;

        public void Write(int code, int width)
        {
            // Appends the code's low width bits to the pending bits. Only the low _count bits are
            // still pending, at most 7 + 12, so higher bits shifted out of the int have already
            // been written.
            _buffer = (_buffer << width) | (code & ((1 << width) - 1));
            _count += width;
            while (_count >= 8)
            {
                _count -= 8;
                // Writes each complete byte from the top of the pending bits, most significant bit
                // first.
                _out.WriteByte((byte)((_buffer >> _count) & 0xff));
            }
        }

        public void Flush()
        {
            if (_count > 0)
            {
                // The last partial byte is padded with zero bits on the right.
                _out.WriteByte((byte)((_buffer << (8 - _count)) & 0xff));
                _count = 0;
            }

            _buffer = 0;
        }
    }
}
