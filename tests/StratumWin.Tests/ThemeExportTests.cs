/*
 * Checks the image export helpers by reading their output back with decoders written here. A
 * little-endian TIFF reader walks the first IFD to fetch tags, then rebuilds each strip with an
 * MSB-first LZW decoder and compares the result with the source pixels; a second test pushes many
 * input lengths through TiffEncoder.LzwCompress and back. The PNG test builds a minimal chunk
 * stream and checks where PngResolution places pHYs. The last test checks the Analyses catalogue:
 * lookups by key and name, uniqueness, chart family order and the Analyze menu.
 */
using System.Buffers.Binary;
using StratumWin.Export;
using StratumWin.Model;
using Xunit;

namespace StratumWin.Tests;

public class ThemeExportTests
{
    /// <summary>A TIFF LZW decoder after the specification (MSB-first codes, early change).</summary>
    private static byte[] LzwDecode(byte[] packed)
    {
        var output = new List<byte>();
        var table = new List<byte[]>();
        // bitPos counts bits from the start of packed; width starts at 9 because codes 0-255 plus
        // clear (256) and end (257) need more than 8 bits.
        int bitPos = 0, width = 9;
        int Read()
        {
            int code = 0;
            for (int i = 0; i < width; i++, bitPos++)
                code = (code << 1) | ((packed[bitPos >> 3] >> (7 - (bitPos & 7))) & 1);
            return code;
        }
        void Reset()
        {
            table.Clear();
            for (int i = 0; i < 256; i++) table.Add(new[] { (byte)i });
            // Two null placeholders fill slots 256 and 257, so the first learned string lands at
            // 258.
            table.Add(null); table.Add(null);
            width = 9;
        }
        Reset();
        byte[] old = null;
        while (true)
        {
            int code = Read();
            // 257 ends the stream and 256 clears the table; after a clear, old is null, so the
            // next code adds no entry.
            if (code == 257) break;
            if (code == 256) { Reset(); old = null; continue; }
            // A code equal to the next free slot names a string not yet in the table; it can only
            // be the previous string plus that string's own first byte.
            byte[] entry = code < table.Count ? table[code] : old.Append(old[0]).ToArray();
            output.AddRange(entry);
            if (old != null)
            {
                table.Add(old.Append(entry[0]).ToArray());
                // Width grows one entry early: at 511 entries the encoder already writes 10 bits,
                // and likewise at 1023 and 2047. There is no step past 12 bits, so decoding works
                // only if a clear code arrives before the table fills.
                if (table.Count == 511) width = 10;
                else if (table.Count == 1023) width = 11;
                else if (table.Count == 2047) width = 12;
            }
            old = entry;
        }
        return output.ToArray();
    }

    private static Dictionary<int, (int Type, uint Count, uint Value)> Tags(byte[] tiff)
    {
        var tags = new Dictionary<int, (int, uint, uint)>();
        // Bytes 4-7 hold the offset of the first IFD. The IFD starts with a 16-bit entry count,
        // and each entry is 12 bytes: tag, type, count and a value-or-offset field.
        int ifd = (int)BinaryPrimitives.ReadUInt32LittleEndian(tiff.AsSpan(4));
        int n = BinaryPrimitives.ReadUInt16LittleEndian(tiff.AsSpan(ifd));
        for (int i = 0; i < n; i++)
        {
            var e = tiff.AsSpan(ifd + 2 + 12 * i);
            // The last field is read as 32 bits even for SHORT values; in little-endian a short
            // sits in the low bytes, so this gives the value when the padding is zero.
            tags[BinaryPrimitives.ReadUInt16LittleEndian(e)] = (BinaryPrimitives.ReadUInt16LittleEndian(e[2..]),
                BinaryPrimitives.ReadUInt32LittleEndian(e[4..]), BinaryPrimitives.ReadUInt32LittleEndian(e[8..]));
        }
        return tags;
    }

    private static uint U32(byte[] b, uint at) => BinaryPrimitives.ReadUInt32LittleEndian(b.AsSpan((int)at));

    [Fact]
    public void TiffCarriesSizeResolutionAndDecodableStrips()
    {
        // (3, 2) is tiny, while 20000 x 3 gives long rows, so the strip checks cover whatever
        // strip split the encoder chooses.
        foreach (var (width, height) in new[] { (3, 2), (20000, 3) })
        {
            var pixels = new byte[width * height * TiffEncoder.BytesPerPixel];
            for (int i = 0; i < pixels.Length; i++) pixels[i] = (byte)(i * 7 % 251);
            var tiff = TiffEncoder.Encode(pixels, width, height, 300, 150.5);

            // II followed by 42 marks a little-endian TIFF, which Tags and U32 assume.
            Assert.Equal(new byte[] { (byte)'I', (byte)'I', 42, 0 }, tiff[..4]);
            var tags = Tags(tiff);
            Assert.Equal((uint)width, tags[256].Value);
            Assert.Equal((uint)height, tags[257].Value);
            Assert.Equal((uint)TiffEncoder.LzwCompression, tags[259].Value);
            Assert.Equal((uint)TiffEncoder.ResolutionUnitInch, tags[296].Value);
            // Type 5 is RATIONAL, so the entry holds an offset to a numerator and denominator
            // pair; 300 dpi is written as 300/1.
            Assert.Equal((5, 300u, 1u), (tags[282].Type, U32(tiff, tags[282].Value), U32(tiff, tags[282].Value + 4)));
            // 150.5 dpi comes out as 1505000/10000, so here the fraction survives with a
            // denominator of 10000.
            Assert.Equal((5, 1_505_000u, 10_000u), (tags[283].Type, U32(tiff, tags[283].Value), U32(tiff, tags[283].Value + 4)));

            // One strip keeps its offset and count in the entry; several point to arrays.
            uint strips = tags[273].Count;
            Assert.Equal((uint)Math.Ceiling(height / (double)tags[278].Value), strips);
            var decoded = new List<byte>();
            for (uint s = 0; s < strips; s++)
            {
                uint offset = strips == 1 ? tags[273].Value : U32(tiff, tags[273].Value + 4 * s);
                uint count = strips == 1 ? tags[279].Value : U32(tiff, tags[279].Value + 4 * s);
                // Each strip is decoded from a fresh table, so the encoder must restart its table
                // for every strip; the pieces joined in order must equal the pixels.
                decoded.AddRange(LzwDecode(tiff[(int)offset..(int)(offset + count)]));
            }
            Assert.Equal(pixels, decoded.ToArray());
        }
    }

    [Fact]
    public void LzwOutputDecodesAtEveryCodeWidthBoundary()
    {
        // Incompressible-ish input of every length up to past the 12-bit table reset, so the
        // final code and the end code land on each width change.
        var random = new Random(1);
        var data = new byte[6000];
        random.NextBytes(data);
        // Every length up to 1200 is tried, then every seventh length, which keeps the run short
        // while still crossing the later width changes.
        for (int length = 0; length <= data.Length; length += length < 1200 ? 1 : 7)
        {
            var input = data[..length];
            // Length 0 checks that even an empty input yields a stream whose end code the decoder
            // reaches.
            Assert.Equal(input, LzwDecode(TiffEncoder.LzwCompress(input)));
        }
    }

    [Fact]
    public void PngGetsOnePhysChunkAfterTheHeader()
    {
        // Chunk writes length, type and data but leaves the CRC zero. The expected output keeps
        // those zero CRCs, so WithResolution must copy the other chunks unchanged.
        static byte[] Chunk(string type, params byte[] data)
        {
            var c = new byte[12 + data.Length];
            BinaryPrimitives.WriteUInt32BigEndian(c, (uint)data.Length);
            for (int i = 0; i < 4; i++) c[4 + i] = (byte)type[i];
            data.CopyTo(c, 8);
            return c;
        }
        var signature = new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G', 13, 10, 26, 10 };
        var header = Chunk("IHDR", new byte[13]);
        var idat = Chunk("IDAT", 1, 2, 3);
        var end = Chunk("IEND");
        // The input already carries a blank pHYs after IHDR, so the expected result shows it
        // replaced rather than joined by a second one.
        var png = signature.Concat(header).Concat(Chunk("pHYs", new byte[9])).Concat(idat).Concat(end).ToArray();

        var tagged = PngResolution.WithResolution(png, 300, 72);

        // The pHYs data holds X and Y pixels per metre as big-endian 32-bit values, then unit 1
        // (metre). 300 dpi is 300 / 0.0254 ≈ 11811 = 0x2E23, and 72 dpi ≈ 2835 = 0x0B13.
        var phys = Chunk("pHYs", 0, 0, 0x2E, 0x23, 0, 0, 0x0B, 0x13, 1);
        // Offset 17 lies just past the length (4), type (4) and 9 data bytes, where the chunk's
        // CRC goes.
        BinaryPrimitives.WriteUInt32BigEndian(phys.AsSpan(17), 0x99658D8E);
        Assert.Equal(signature.Concat(header).Concat(phys).Concat(idat).Concat(end).ToArray(), tagged);
    }

    [Fact]
    public void CatalogueResolvesEveryContentKeyAndTheNamesCallersUse()
    {
        var keys = ("grid summary correlation modelComparison results differences frequencies missingData reliability " +
            "contingencyTable twoSample pca correspondence processCapability regression regressionPlot anova anova2 " +
            "manova repeatedMeasures histogram boxWhisker violin density ecdf dotStrip scatter bubble qqPlot barChart " +
            "dotPlot dumbbell slopegraph parallelPlot trend mosaic pie treemap heatmap contourPlot pareto scree " +
            "reliabilityPlot biplot correspondenceMap decisionTree randomForest boostedTrees clustering clusterCenters " +
            "xbarChart imrChart pChart cChart ewmaChart cusumChart montage text").Split(' ');
        // ByKey must find each content key and return the mode carrying that same key; the ?.
        // turns a missing key into a null mismatch instead of a throw.
        Assert.All(keys, k => Assert.Equal(k, Analyses.ByKey(k)?.Key));
        var all = Analyses.AllModes().ToList();
        Assert.Equal(all.Count, all.Select(m => m.Key).Distinct().Count());
        // Keys and display names are each unique across AllModes, so a lookup by either finds at
        // most one mode.
        Assert.Equal(all.Count, all.Select(m => m.Name).Distinct().Count());

        var named = new Dictionary<string, string>
        {
            ["Scatter"] = "scatter", ["Box-Whisker"] = "boxWhisker", ["One-Way ANOVA"] = "anova",
            ["Reliability Plot"] = "reliabilityPlot", ["Contingency Table"] = "contingencyTable", ["Mosaic"] = "mosaic",
            ["PCA Biplot"] = "biplot", ["PCA Scree Plot"] = "scree", ["Correspondence Map"] = "correspondenceMap",
            ["Cluster Centers"] = "clusterCenters", ["Regression Plot"] = "regressionPlot",
            ["Random Forest"] = "randomForest", ["Boosted Trees"] = "boostedTrees",
        };
        Assert.All(named, p => Assert.Equal(p.Value, Analyses.ByName(p.Key)?.Key));
        // Name lookup is case-sensitive, so the lowercase spelling of One-Way ANOVA finds nothing.
        Assert.Null(Analyses.ByName("one-way anova"));

        Assert.Equal(new[] { "Comparison", "Distribution", "Relationship", "Counts & Composition", "Multivariate", "Control Charts" },
            Analyses.ChartFamilies.Select(f => f.Family));
        var menu = Analyses.AnalyzeMenu(m => m.Name).Select(m => m.Key).ToList();
        Assert.DoesNotContain("grid", menu);
        Assert.DoesNotContain("clusterCenters", menu);
        Assert.Equal(Analyses.AnalyzeTop.Length, menu.Count);
    }
}
