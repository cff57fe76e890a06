/*
 * Decodes a fixed set of strings from one shared UTF-8 byte array on demand and keeps each decoded
 * string for reuse. Every GetStringN accessor first reads its own slot in Cache. When that slot is
 * null, it passes a hard-coded slot index, byte offset and byte length to DecodeAndCache, which
 * decodes that slice, stores the string in the slot and returns it. Later calls get the stored
 * instance back without decoding. EncodedBytes and Cache are static state that every accessor
 * shares, and both must be assigned before the first accessor runs. The slices lie back to back:
 * each accessor's offset equals the previous accessor's offset plus its length, from 0 up to byte
 * 9125.
 */
using System.Text;
using System.Runtime.InteropServices;
namespace App.Strings
{
[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
internal partial class StringTable
{
/// <summary>
/// Holds the concatenated UTF-8 bytes of every entry. The accessors' slices cover it without gaps
/// or overlap from offset 0, and the last slice (slot 353, 62 bytes at 9063) ends at 9125. The
/// array therefore needs at least 9125 bytes, or decoding the highest slots throws
/// ArgumentOutOfRangeException. Nothing in these members assigns it, and if it is still null when a
/// slot is first decoded, Encoding.GetString throws ArgumentNullException.
/// </summary>
static internal byte[] EncodedBytes;
/// <summary>
/// Has one slot per accessor, indexed 0 through 353, so it needs at least 354 elements; with fewer,
/// the higher accessors throw IndexOutOfRangeException. A null element means the entry has not been
/// decoded yet. The array must therefore start out filled with nulls: any non-null value already in
/// a slot is returned as is, and its bytes are never read.
/// </summary>
static internal string[] Cache;
/// <summary>
/// Decodes length bytes of EncodedBytes starting at offset and writes the result into Cache[index]
/// before returning it. The caller's slot index and byte slice must therefore belong to the same
/// entry; pairing an index with another entry's offset would store the wrong text for every later
/// call to that accessor. It does not check the slot first, so each call decodes again and
/// overwrites what was stored.
/// </summary>
private static string DecodeAndCache(int index, int offset, int length)
{
// Length counts bytes, not characters, so a slice holding multi-byte sequences yields a string
// shorter than its byte count. Bytes that are not valid UTF-8 come back as U+FFFD replacement
// characters instead of raising an exception, because Encoding.UTF8 uses a replacement fallback.
string value = System.Text.Encoding.UTF8.GetString(StringTable.EncodedBytes, offset, length);
// The string is stored before returning so that the accessor's next call finds a non-null slot and
// skips decoding. If two threads miss the same slot at the same moment, both decode the same
// bytes, and the later write replaces the earlier string with equal text.
StringTable.Cache[index] = value;
// Returns the instance just stored, so the first caller and all later callers of this slot get the
// same reference.
return value;
}
/// <summary>
/// Slot 0 covers bytes 0x0 through 0x11, which is 18 bytes (decimal 0 to 17). Its end, 0x0 + 0x12 =
/// 0x12, is exactly where slot 1 starts, and every accessor below follows this chain.
/// </summary>
public static string GetString0()
{
// Reading the slot first is what limits decoding to once per slot, as long as only one thread runs
// and nothing resets the slot to null. If Cache itself is null, this read throws
// NullReferenceException.
string value = StringTable.Cache[0x0];
// The test is for null, not for empty text, so an entry whose decoded text is empty is still
// cached and not decoded again.
if (value is null)
return DecodeAndCache(0x0, 0x0, 0x12);
// On a cache hit, the stored string is returned without touching EncodedBytes.
return value;
}
/// <summary>
/// Starts at 0x12 (18) and spans 0x64 (100) bytes, ending at 0x76 (118), which is slot 2's offset.
/// Changing this length without moving every later offset by the same amount would make slices
/// overlap or leave gaps.
/// </summary>
public static string GetString1()
{
string value = StringTable.Cache[0x1];
if (value is null)
return DecodeAndCache(0x1, 0x12, 0x64);
return value;
}
/// <summary>
/// 0x76 + 0x36 = 0xac, that is, 118 + 54 = 172, the start of slot 3.
/// </summary>
public static string GetString2()
{
string value = StringTable.Cache[0x2];
if (value is null)
return DecodeAndCache(0x2, 0x76, 0x36);
return value;
}
/// <summary>
/// 31 bytes from 172 (0xac), ending at 203 (0xcb), where slot 4 begins.
/// </summary>
public static string GetString3()
{
string value = StringTable.Cache[0x3];
if (value is null)
return DecodeAndCache(0x3, 0xac, 0x1f);
return value;
}
/// <summary>
/// 0xcb is 203 and 0x1e is 30, so this slice ends at 233 (0xe9), the first byte of slot 5.
/// </summary>
public static string GetString4()
{
string value = StringTable.Cache[0x4];
if (value is null)
return DecodeAndCache(0x4, 0xcb, 0x1e);
return value;
}
/// <summary>
/// 0x20 = 32 bytes from 0xe9 (233) to 0x109 (265).
/// </summary>
public static string GetString5()
{
string value = StringTable.Cache[0x5];
if (value is null)
return DecodeAndCache(0x5, 0xe9, 0x20);
return value;
}
public static string GetString6()
{
string value = StringTable.Cache[0x6];
if (value is null)
return DecodeAndCache(0x6, 0x109, 0x1d);
return value;
}
/// <summary>
/// 0x126 (294) plus 0x43 (67) gives 0x169 (361), slot 8's offset.
/// </summary>
public static string GetString7()
{
string value = StringTable.Cache[0x7];
if (value is null)
return DecodeAndCache(0x7, 0x126, 0x43);
return value;
}
public static string GetString8()
{
string value = StringTable.Cache[0x8];
if (value is null)
return DecodeAndCache(0x8, 0x169, 0x3c);
return value;
}
/// <summary>
/// 84 bytes from 421 (0x1a5) to 505 (0x1f9).
/// </summary>
public static string GetString9()
{
string value = StringTable.Cache[0x9];
if (value is null)
return DecodeAndCache(0x9, 0x1a5, 0x54);
return value;
}
/// <summary>
/// 22 bytes, 0x1f9 + 0x16 = 0x20f (527), the start of the largest slice.
/// </summary>
public static string GetString10()
{
string value = StringTable.Cache[0xa];
if (value is null)
return DecodeAndCache(0xa, 0x1f9, 0x16);
return value;
}
/// <summary>
/// This is the largest slice in the table: 0x435 = 1077 bytes from 0x20f (527), ending at 0x644
/// (1604), where slot 12 begins. Because length counts bytes, the decoded string can hold fewer
/// than 1077 characters.
/// </summary>
public static string GetString11()
{
string value = StringTable.Cache[0xb];
if (value is null)
return DecodeAndCache(0xb, 0x20f, 0x435);
return value;
}
/// <summary>
/// 64 bytes, from 1604 (0x644) to 1668 (0x684).
/// </summary>
public static string GetString12()
{
string value = StringTable.Cache[0xc];
if (value is null)
return DecodeAndCache(0xc, 0x644, 0x40);
return value;
}
public static string GetString13()
{
string value = StringTable.Cache[0xd];
if (value is null)
return DecodeAndCache(0xd, 0x684, 0x3a);
return value;
}
public static string GetString14()
{
string value = StringTable.Cache[0xe];
if (value is null)
return DecodeAndCache(0xe, 0x6be, 0x1c);
return value;
}
/// <summary>
/// 88 bytes from 1754 (0x6da), ending at 1842 (0x732) for slot 16.
/// </summary>
public static string GetString15()
{
string value = StringTable.Cache[0xf];
if (value is null)
return DecodeAndCache(0xf, 0x6da, 0x58);
return value;
}
public static string GetString16()
{
string value = StringTable.Cache[0x10];
if (value is null)
return DecodeAndCache(0x10, 0x732, 0x23);
return value;
}
public static string GetString17()
{
string value = StringTable.Cache[0x11];
if (value is null)
return DecodeAndCache(0x11, 0x755, 0x41);
return value;
}
/// <summary>
/// 0x42 = 66 bytes, 1942 + 66 = 2008 (0x7d8), slot 19's start.
/// </summary>
public static string GetString18()
{
string value = StringTable.Cache[0x12];
if (value is null)
return DecodeAndCache(0x12, 0x796, 0x42);
return value;
}
/// <summary>
/// 0xaa = 170 bytes, from 0x7d8 (2008) to 0x882 (2178).
/// </summary>
public static string GetString19()
{
string value = StringTable.Cache[0x13];
if (value is null)
return DecodeAndCache(0x13, 0x7d8, 0xaa);
return value;
}
public static string GetString20()
{
string value = StringTable.Cache[0x14];
if (value is null)
return DecodeAndCache(0x14, 0x882, 0x1a);
return value;
}
public static string GetString21()
{
string value = StringTable.Cache[0x15];
if (value is null)
return DecodeAndCache(0x15, 0x89c, 0x24);
return value;
}
/// <summary>
/// 40 bytes from 0x8c0 (2240), ending at 0x8e8 (2280).
/// </summary>
public static string GetString22()
{
string value = StringTable.Cache[0x16];
if (value is null)
return DecodeAndCache(0x16, 0x8c0, 0x28);
return value;
}
public static string GetString23()
{
string value = StringTable.Cache[0x17];
if (value is null)
return DecodeAndCache(0x17, 0x8e8, 0x1e);
return value;
}
public static string GetString24()
{
string value = StringTable.Cache[0x18];
if (value is null)
return DecodeAndCache(0x18, 0x906, 0x26);
return value;
}
public static string GetString25()
{
string value = StringTable.Cache[0x19];
if (value is null)
return DecodeAndCache(0x19, 0x92c, 0x24);
return value;
}
/// <summary>
/// 54 bytes: 0x950 (2384) + 0x36 = 0x986 (2438), slot 27's offset.
/// </summary>
public static string GetString26()
{
string value = StringTable.Cache[0x1a];
if (value is null)
return DecodeAndCache(0x1a, 0x950, 0x36);
return value;
}
public static string GetString27()
{
string value = StringTable.Cache[0x1b];
if (value is null)
return DecodeAndCache(0x1b, 0x986, 0x26);
return value;
}
/// <summary>
/// Slots 28 through 30 are 4 bytes each, so their offsets step by 4: 0x9ac, 0x9b0, 0x9b4. Slot 31
/// follows at 0x9b8.
/// </summary>
public static string GetString28()
{
string value = StringTable.Cache[0x1c];
if (value is null)
return DecodeAndCache(0x1c, 0x9ac, 0x4);
return value;
}
public static string GetString29()
{
string value = StringTable.Cache[0x1d];
if (value is null)
return DecodeAndCache(0x1d, 0x9b0, 0x4);
return value;
}
public static string GetString30()
{
string value = StringTable.Cache[0x1e];
if (value is null)
return DecodeAndCache(0x1e, 0x9b4, 0x4);
return value;
}
/// <summary>
/// Opens a run of eight 7-byte slices, slots 31 through 38, at 0x9b8, 0x9bf and so on up to 0x9e9.
/// Slot 39 follows at 0x9e9 + 7 = 0x9f0.
/// </summary>
public static string GetString31()
{
string value = StringTable.Cache[0x1f];
if (value is null)
return DecodeAndCache(0x1f, 0x9b8, 0x7);
return value;
}
public static string GetString32()
{
string value = StringTable.Cache[0x20];
if (value is null)
return DecodeAndCache(0x20, 0x9bf, 0x7);
return value;
}
public static string GetString33()
{
string value = StringTable.Cache[0x21];
if (value is null)
return DecodeAndCache(0x21, 0x9c6, 0x7);
return value;
}
public static string GetString34()
{
string value = StringTable.Cache[0x22];
if (value is null)
return DecodeAndCache(0x22, 0x9cd, 0x7);
return value;
}
public static string GetString35()
{
string value = StringTable.Cache[0x23];
if (value is null)
return DecodeAndCache(0x23, 0x9d4, 0x7);
return value;
}
public static string GetString36()
{
string value = StringTable.Cache[0x24];
if (value is null)
return DecodeAndCache(0x24, 0x9db, 0x7);
return value;
}
public static string GetString37()
{
string value = StringTable.Cache[0x25];
if (value is null)
return DecodeAndCache(0x25, 0x9e2, 0x7);
return value;
}
public static string GetString38()
{
string value = StringTable.Cache[0x26];
if (value is null)
return DecodeAndCache(0x26, 0x9e9, 0x7);
return value;
}
/// <summary>
/// Six 11-byte (0xb) slices, slots 39 through 44, run from 0x9f0. Since 6 × 0xb = 0x42 and 0x9f0 +
/// 0x42 = 0xa32, the run ends at slot 45's offset.
/// </summary>
public static string GetString39()
{
string value = StringTable.Cache[0x27];
if (value is null)
return DecodeAndCache(0x27, 0x9f0, 0xb);
return value;
}
public static string GetString40()
{
string value = StringTable.Cache[0x28];
if (value is null)
return DecodeAndCache(0x28, 0x9fb, 0xb);
return value;
}
public static string GetString41()
{
string value = StringTable.Cache[0x29];
if (value is null)
return DecodeAndCache(0x29, 0xa06, 0xb);
return value;
}
public static string GetString42()
{
string value = StringTable.Cache[0x2a];
if (value is null)
return DecodeAndCache(0x2a, 0xa11, 0xb);
return value;
}
public static string GetString43()
{
string value = StringTable.Cache[0x2b];
if (value is null)
return DecodeAndCache(0x2b, 0xa1c, 0xb);
return value;
}
public static string GetString44()
{
string value = StringTable.Cache[0x2c];
if (value is null)
return DecodeAndCache(0x2c, 0xa27, 0xb);
return value;
}
/// <summary>
/// Four 9-byte slices, slots 45 to 48, end at 0xa32 + 4 × 9 = 2610 + 36 = 2646 (0xa56), where slot
/// 49 starts.
/// </summary>
public static string GetString45()
{
string value = StringTable.Cache[0x2d];
if (value is null)
return DecodeAndCache(0x2d, 0xa32, 0x9);
return value;
}
public static string GetString46()
{
string value = StringTable.Cache[0x2e];
if (value is null)
return DecodeAndCache(0x2e, 0xa3b, 0x9);
return value;
}
public static string GetString47()
{
string value = StringTable.Cache[0x2f];
if (value is null)
return DecodeAndCache(0x2f, 0xa44, 0x9);
return value;
}
public static string GetString48()
{
string value = StringTable.Cache[0x30];
if (value is null)
return DecodeAndCache(0x30, 0xa4d, 0x9);
return value;
}
/// <summary>
/// Five 10-byte slices, slots 49 to 53, end at 0xa56 + 5 × 0xa = 0xa88, slot 54's offset.
/// </summary>
public static string GetString49()
{
string value = StringTable.Cache[0x31];
if (value is null)
return DecodeAndCache(0x31, 0xa56, 0xa);
return value;
}
public static string GetString50()
{
string value = StringTable.Cache[0x32];
if (value is null)
return DecodeAndCache(0x32, 0xa60, 0xa);
return value;
}
public static string GetString51()
{
string value = StringTable.Cache[0x33];
if (value is null)
return DecodeAndCache(0x33, 0xa6a, 0xa);
return value;
}

public static string GetString52()
{
string value = StringTable.Cache[0x34];
if (value is null)
return DecodeAndCache(0x34, 0xa74, 0xa);
return value;
}
public static string GetString53()
{
string value = StringTable.Cache[0x35];
if (value is null)
return DecodeAndCache(0x35, 0xa7e, 0xa);
return value;
}

/// <summary>
/// Ten 6-byte slices, slots 54 through 63, cover 0xa88 up to 0xac4: 10 × 6 = 60 = 0x3c, and 0xa88 +
/// 0x3c = 0xac4.
/// </summary>
public static string GetString54()
{
string value = StringTable.Cache[0x36];
if (value is null)
return DecodeAndCache(0x36, 0xa88, 0x6);
return value;
}
public static string GetString55()
{
string value = StringTable.Cache[0x37];
if (value is null)
return DecodeAndCache(0x37, 0xa8e, 0x6);
return value;
}

public static string GetString56()
{
string value = StringTable.Cache[0x38];
if (value is null)
return DecodeAndCache(0x38, 0xa94, 0x6);
return value;
}
public static string GetString57()
{
string value = StringTable.Cache[0x39];
if (value is null)
return DecodeAndCache(0x39, 0xa9a, 0x6);
return value;
}
public static string GetString58()
{
string value = StringTable.Cache[0x3a];
if (value is null)
return DecodeAndCache(0x3a, 0xaa0, 0x6);
return value;
}
public static string GetString59()
{
string value = StringTable.Cache[0x3b];
if (value is null)
return DecodeAndCache(0x3b, 0xaa6, 0x6);
return value;
}
public static string GetString60()
{
string value = StringTable.Cache[0x3c];
if (value is null)
return DecodeAndCache(0x3c, 0xaac, 0x6);
return value;
}
public static string GetString61()
{
string value = StringTable.Cache[0x3d];
if (value is null)
return DecodeAndCache(0x3d, 0xab2, 0x6);
return value;
}
public static string GetString62()
{
string value = StringTable.Cache[0x3e];
if (value is null)
return DecodeAndCache(0x3e, 0xab8, 0x6);
return value;
}
public static string GetString63()
{
string value = StringTable.Cache[0x3f];
if (value is null)
return DecodeAndCache(0x3f, 0xabe, 0x6);
return value;
}

/// <summary>
/// Four 8-byte slices, slots 64 to 67, end at 0xac4 + 0x20 = 0xae4.
/// </summary>
public static string GetString64()
{
string value = StringTable.Cache[0x40];
if (value is null)
return DecodeAndCache(0x40, 0xac4, 0x8);
return value;
}
public static string GetString65()
{
string value = StringTable.Cache[0x41];
if (value is null)
return DecodeAndCache(0x41, 0xacc, 0x8);
return value;
}

public static string GetString66()
{
string value = StringTable.Cache[0x42];
if (value is null)
return DecodeAndCache(0x42, 0xad4, 0x8);
return value;
}
public static string GetString67()
{
string value = StringTable.Cache[0x43];
if (value is null)
return DecodeAndCache(0x43, 0xadc, 0x8);
return value;
}

/// <summary>
/// 3 bytes from 0xae4. Slot 69 has the same length at 0xae7, so slot 70 starts at 0xaea.
/// </summary>
public static string GetString68()
{
string value = StringTable.Cache[0x44];
if (value is null)
return DecodeAndCache(0x44, 0xae4, 0x3);
return value;
}
public static string GetString69()
{
string value = StringTable.Cache[0x45];
if (value is null)
return DecodeAndCache(0x45, 0xae7, 0x3);
return value;
}

/// <summary>
/// Four 12-byte (0xc) slices, slots 70 to 73, end at 0xaea + 0x30 = 0xb1a.
/// </summary>
public static string GetString70()
{
string value = StringTable.Cache[0x46];
if (value is null)
return DecodeAndCache(0x46, 0xaea, 0xc);
return value;
}
public static string GetString71()
{
string value = StringTable.Cache[0x47];
if (value is null)
return DecodeAndCache(0x47, 0xaf6, 0xc);
return value;
}
public static string GetString72()
{
string value = StringTable.Cache[0x48];
if (value is null)
return DecodeAndCache(0x48, 0xb02, 0xc);
return value;
}
public static string GetString73()
{
string value = StringTable.Cache[0x49];
if (value is null)
return DecodeAndCache(0x49, 0xb0e, 0xc);
return value;
}

/// <summary>
/// Three 5-byte slices, slots 74 to 76, sit at 0xb1a, 0xb1f and 0xb24, and slot 77 follows at
/// 0xb29.
/// </summary>
public static string GetString74()
{
string value = StringTable.Cache[0x4a];
if (value is null)
return DecodeAndCache(0x4a, 0xb1a, 0x5);
return value;
}
public static string GetString75()
{
string value = StringTable.Cache[0x4b];
if (value is null)
return DecodeAndCache(0x4b, 0xb1f, 0x5);
return value;
}
public static string GetString76()
{
string value = StringTable.Cache[0x4c];
if (value is null)
return DecodeAndCache(0x4c, 0xb24, 0x5);
return value;
}

/// <summary>
/// Slots 77 and 78 are 17 bytes (0x11) each, ending at 0xb29 + 0x22 = 0xb4b. The lengths then drop
/// by one per group: slots 79 and 80 use 16 bytes, 81 and 82 use 15, and 83 to 85 use 14.
/// </summary>
public static string GetString77()
{
string value = StringTable.Cache[0x4d];
if (value is null)
return DecodeAndCache(0x4d, 0xb29, 0x11);
return value;
}
public static string GetString78()
{
string value = StringTable.Cache[0x4e];
if (value is null)
return DecodeAndCache(0x4e, 0xb3a, 0x11);
return value;
}

public static string GetString79()
{
string value = StringTable.Cache[0x4f];
if (value is null)
return DecodeAndCache(0x4f, 0xb4b, 0x10);
return value;
}
public static string GetString80()
{
string value = StringTable.Cache[0x50];
if (value is null)
return DecodeAndCache(0x50, 0xb5b, 0x10);
return value;
}

public static string GetString81()
{
string value = StringTable.Cache[0x51];
if (value is null)
return DecodeAndCache(0x51, 0xb6b, 0xf);
return value;
}
public static string GetString82()
{
string value = StringTable.Cache[0x52];
if (value is null)
return DecodeAndCache(0x52, 0xb7a, 0xf);
return value;
}

public static string GetString83()
{
string value = StringTable.Cache[0x53];
if (value is null)
return DecodeAndCache(0x53, 0xb89, 0xe);
return value;
}
public static string GetString84()
{
string value = StringTable.Cache[0x54];
if (value is null)
return DecodeAndCache(0x54, 0xb97, 0xe);
return value;
}

public static string GetString85()
{
string value = StringTable.Cache[0x55];
if (value is null)
return DecodeAndCache(0x55, 0xba5, 0xe);
return value;
}
/// <summary>
/// 4 bytes from 0xbb3, ending at 0xbb7, where slot 87's 0x83-byte slice begins.
/// </summary>
public static string GetString86()
{
string value = StringTable.Cache[0x56];
if (value is null)
return DecodeAndCache(0x56, 0xbb3, 0x4);
return value;
}

/// <summary>
/// 131 bytes, from 0xbb7 (2999) to 0xc3a (3130).
/// </summary>
public static string GetString87()
{
string value = StringTable.Cache[0x57];
if (value is null)
return DecodeAndCache(0x57, 0xbb7, 0x83);
return value;
}

public static string GetString88()
{
string value = StringTable.Cache[0x58];
if (value is null)
return DecodeAndCache(0x58, 0xc3a, 0xc);
return value;
}
public static string GetString89()
{
string value = StringTable.Cache[0x59];
if (value is null)
return DecodeAndCache(0x59, 0xc46, 0x3);
return value;
}
public static string GetString90()
{
string value = StringTable.Cache[0x5a];
if (value is null)
return DecodeAndCache(0x5a, 0xc49, 0xf);
return value;
}
public static string GetString91()
{
string value = StringTable.Cache[0x5b];
if (value is null)
return DecodeAndCache(0x5b, 0xc58, 0xc);
return value;
}
public static string GetString92()
{
string value = StringTable.Cache[0x5c];
if (value is null)
return DecodeAndCache(0x5c, 0xc64, 0x4);
return value;
}
public static string GetString93()
{
string value = StringTable.Cache[0x5d];
if (value is null)
return DecodeAndCache(0x5d, 0xc68, 0x12);
return value;
}
public static string GetString94()
{
string value = StringTable.Cache[0x5e];
if (value is null)
return DecodeAndCache(0x5e, 0xc7a, 0x7);
return value;
}

/// <summary>
/// A length of 0 decodes to an empty string. That string is non-null, so after one call it is
/// cached like any other entry. No bytes are consumed, so slot 96 starts at the same offset, 0xc81.
/// </summary>
public static string GetString95()
{
string value = StringTable.Cache[0x5f];
if (value is null)
return DecodeAndCache(0x5f, 0xc81, 0x0);
return value;
}
/// <summary>
/// Shares offset 0xc81 with slot 95 because that slot is zero bytes long. Its own 2 bytes end at
/// 0xc83, slot 97's offset.
/// </summary>
public static string GetString96()
{
string value = StringTable.Cache[0x60];
if (value is null)
return DecodeAndCache(0x60, 0xc81, 0x2);
return value;
}
public static string GetString97()
{
string value = StringTable.Cache[0x61];
if (value is null)
return DecodeAndCache(0x61, 0xc83, 0x10);
return value;
}
public static string GetString98()
{
string value = StringTable.Cache[0x62];
if (value is null)
return DecodeAndCache(0x62, 0xc93, 0x12);
return value;
}
/// <summary>
/// Slots 98, 99 and 100 are 0x12 (18) bytes each, at 0xc93, 0xca5 and 0xcb7, and slot 101 follows
/// at 0xcc9.
/// </summary>
public static string GetString99()
{
string value = StringTable.Cache[0x63];
if (value is null)
return DecodeAndCache(0x63, 0xca5, 0x12);
return value;
}
public static string GetString100()
{
string value = StringTable.Cache[0x64];
if (value is null)
return DecodeAndCache(0x64, 0xcb7, 0x12);
return value;
}
public static string GetString101()
{
string value = StringTable.Cache[0x65];
if (value is null)
return DecodeAndCache(0x65, 0xcc9, 0xd);
return value;
}
public static string GetString102()
{
string value = StringTable.Cache[0x66];
if (value is null)
return DecodeAndCache(0x66, 0xcd6, 0xf);
return value;
}
/// <summary>
/// 22 bytes from 3301 (0xce5) to 3323 (0xcfb).
/// </summary>
public static string GetString103()
{
string value = StringTable.Cache[0x67];
if (value is null)
return DecodeAndCache(0x67, 0xce5, 0x16);
return value;
}

public static string GetString104()
{
string value = StringTable.Cache[0x68];
if (value is null)
return DecodeAndCache(0x68, 0xcfb, 0xc);
return value;
}
public static string GetString105()
{
string value = StringTable.Cache[0x69];
if (value is null)
return DecodeAndCache(0x69, 0xd07, 0xe);
return value;
}
public static string GetString106()
{
string value = StringTable.Cache[0x6a];
if (value is null)
return DecodeAndCache(0x6a, 0xd15, 0x9);
return value;
}
public static string GetString107()
{
string value = StringTable.Cache[0x6b];
if (value is null)
return DecodeAndCache(0x6b, 0xd1e, 0xe);
return value;
}
public static string GetString108()
{
string value = StringTable.Cache[0x6c];
if (value is null)
return DecodeAndCache(0x6c, 0xd2c, 0x11);
return value;
}
public static string GetString109()
{
string value = StringTable.Cache[0x6d];
if (value is null)
return DecodeAndCache(0x6d, 0xd3d, 0xb);
return value;
}
public static string GetString110()
{
string value = StringTable.Cache[0x6e];
if (value is null)
return DecodeAndCache(0x6e, 0xd48, 0xe);
return value;
}
public static string GetString111()
{
string value = StringTable.Cache[0x6f];
if (value is null)
return DecodeAndCache(0x6f, 0xd56, 0xd);
return value;
}
public static string GetString112()
{
string value = StringTable.Cache[0x70];
if (value is null)
return DecodeAndCache(0x70, 0xd63, 0xe);
return value;
}
public static string GetString113()
{
string value = StringTable.Cache[0x71];
if (value is null)
return DecodeAndCache(0x71, 0xd71, 0xb);
return value;
}
public static string GetString114()
{
string value = StringTable.Cache[0x72];
if (value is null)
return DecodeAndCache(0x72, 0xd7c, 0x6);
return value;
}
public static string GetString115()
{
string value = StringTable.Cache[0x73];
if (value is null)
return DecodeAndCache(0x73, 0xd82, 0xe);
return value;
}
public static string GetString116()
{
string value = StringTable.Cache[0x74];
if (value is null)
return DecodeAndCache(0x74, 0xd90, 0x11);
return value;
}
public static string GetString117()
{
string value = StringTable.Cache[0x75];
if (value is null)
return DecodeAndCache(0x75, 0xda1, 0xc);
return value;
}
public static string GetString118()
{
string value = StringTable.Cache[0x76];
if (value is null)
return DecodeAndCache(0x76, 0xdad, 0x10);
return value;
}
public static string GetString119()
{
string value = StringTable.Cache[0x77];
if (value is null)
return DecodeAndCache(0x77, 0xdbd, 0x11);
return value;
}
public static string GetString120()
{
string value = StringTable.Cache[0x78];
if (value is null)
return DecodeAndCache(0x78, 0xdce, 0x11);
return value;
}
public static string GetString121()
{
string value = StringTable.Cache[0x79];
if (value is null)
return DecodeAndCache(0x79, 0xddf, 0x13);
return value;
}
public static string GetString122()
{
string value = StringTable.Cache[0x7a];
if (value is null)
return DecodeAndCache(0x7a, 0xdf2, 0xc);
return value;
}
public static string GetString123()
{
string value = StringTable.Cache[0x7b];
if (value is null)
return DecodeAndCache(0x7b, 0xdfe, 0x10);
return value;
}
public static string GetString124()
{
string value = StringTable.Cache[0x7c];
if (value is null)
return DecodeAndCache(0x7c, 0xe0e, 0x8);
return value;
}
public static string GetString125()
{
string value = StringTable.Cache[0x7d];
if (value is null)
return DecodeAndCache(0x7d, 0xe16, 0x10);
return value;
}
public static string GetString126()
{
string value = StringTable.Cache[0x7e];
if (value is null)
return DecodeAndCache(0x7e, 0xe26, 0x8);
return value;
}
public static string GetString127()
{
string value = StringTable.Cache[0x7f];
if (value is null)
return DecodeAndCache(0x7f, 0xe2e, 0xf);
return value;
}
public static string GetString128()
{
string value = StringTable.Cache[0x80];
if (value is null)
return DecodeAndCache(0x80, 0xe3d, 0xd);
return value;
}
/// <summary>
/// 0x17 = 23 bytes, 3658 (0xe4a) + 23 = 3681 (0xe61).
/// </summary>
public static string GetString129()
{
string value = StringTable.Cache[0x81];
if (value is null)
return DecodeAndCache(0x81, 0xe4a, 0x17);
return value;
}
public static string GetString130()
{
string value = StringTable.Cache[0x82];
if (value is null)
return DecodeAndCache(0x82, 0xe61, 0xf);
return value;
}
public static string GetString131()
{
string value = StringTable.Cache[0x83];
if (value is null)
return DecodeAndCache(0x83, 0xe70, 0xc);
return value;
}
public static string GetString132()
{
string value = StringTable.Cache[0x84];
if (value is null)
return DecodeAndCache(0x84, 0xe7c, 0x7);
return value;
}
public static string GetString133()
{
string value = StringTable.Cache[0x85];
if (value is null)
return DecodeAndCache(0x85, 0xe83, 0x4);
return value;
}
public static string GetString134()
{
string value = StringTable.Cache[0x86];
if (value is null)
return DecodeAndCache(0x86, 0xe87, 0x9);
return value;
}
/// <summary>
/// 24 bytes from 0xe90 (3728), ending at 0xea8 (3752), where a one-byte slice begins.
/// </summary>
public static string GetString135()
{
string value = StringTable.Cache[0x87];
if (value is null)
return DecodeAndCache(0x87, 0xe90, 0x18);
return value;
}
/// <summary>
/// A single byte at 0xea8 decodes to one character: the ASCII character itself, or U+FFFD if the
/// byte is not ASCII.
/// </summary>
public static string GetString136()
{
string value = StringTable.Cache[0x88];
if (value is null)
return DecodeAndCache(0x88, 0xea8, 0x1);
return value;
}
public static string GetString137()
{
string value = StringTable.Cache[0x89];
if (value is null)
return DecodeAndCache(0x89, 0xea9, 0x5);
return value;
}
public static string GetString138()
{
string value = StringTable.Cache[0x8a];
if (value is null)
return DecodeAndCache(0x8a, 0xeae, 0x8);
return value;
}
public static string GetString139()
{
string value = StringTable.Cache[0x8b];
if (value is null)
return DecodeAndCache(0x8b, 0xeb6, 0x11);
return value;
}
public static string GetString140()
{
string value = StringTable.Cache[0x8c];
if (value is null)
return DecodeAndCache(0x8c, 0xec7, 0x9);
return value;
}
public static string GetString141()
{
string value = StringTable.Cache[0x8d];
if (value is null)
return DecodeAndCache(0x8d, 0xed0, 0xa);
return value;
}
public static string GetString142()
{
string value = StringTable.Cache[0x8e];
if (value is null)
return DecodeAndCache(0x8e, 0xeda, 0xc);
return value;
}
public static string GetString143()
{
string value = StringTable.Cache[0x8f];
if (value is null)
return DecodeAndCache(0x8f, 0xee6, 0xc);
return value;
}
public static string GetString144()
{
string value = StringTable.Cache[0x90];
if (value is null)
return DecodeAndCache(0x90, 0xef2, 0xf);
return value;
}
public static string GetString145()
{
string value = StringTable.Cache[0x91];
if (value is null)
return DecodeAndCache(0x91, 0xf01, 0x11);
return value;
}
public static string GetString146()
{
string value = StringTable.Cache[0x92];
if (value is null)
return DecodeAndCache(0x92, 0xf12, 0xf);
return value;
}
public static string GetString147()
{
string value = StringTable.Cache[0x93];
if (value is null)
return DecodeAndCache(0x93, 0xf21, 0xb);
return value;
}
/// <summary>
/// 20 bytes, 0xf2c (3884) to 0xf40 (3904).
/// </summary>
public static string GetString148()
{
string value = StringTable.Cache[0x94];
if (value is null)
return DecodeAndCache(0x94, 0xf2c, 0x14);
return value;
}
public static string GetString149()
{
string value = StringTable.Cache[0x95];
if (value is null)
return DecodeAndCache(0x95, 0xf40, 0x5);
return value;
}
public static string GetString150()
{
string value = StringTable.Cache[0x96];
if (value is null)
return DecodeAndCache(0x96, 0xf45, 0x8);
return value;
}
public static string GetString151()
{
string value = StringTable.Cache[0x97];
if (value is null)
return DecodeAndCache(0x97, 0xf4d, 0xc);
return value;
}
/// <summary>
/// 0x32 = 50 bytes, from 0xf59 (3929) to 0xf8b (3979).
/// </summary>
public static string GetString152()
{
string value = StringTable.Cache[0x98];
if (value is null)
return DecodeAndCache(0x98, 0xf59, 0x32);
return value;
}
/// <summary>
/// 44 bytes, ending at 0xfb7 (4023), where two 7-byte slices start.
/// </summary>
public static string GetString153()
{
string value = StringTable.Cache[0x99];
if (value is null)
return DecodeAndCache(0x99, 0xf8b, 0x2c);
return value;
}
public static string GetString154()
{
string value = StringTable.Cache[0x9a];
if (value is null)
return DecodeAndCache(0x9a, 0xfb7, 0x7);
return value;
}
/// <summary>
/// This is the last accessor written with hex literals. Its end, 0xfbe + 7 = 4030 + 7 = 4037, is
/// the decimal offset used for slot 156, so the change of notation keeps the chain unbroken.
/// </summary>
public static string GetString155()
{
string value = StringTable.Cache[0x9b];
if (value is null)
return DecodeAndCache(0x9b, 0xfbe, 0x7);
return value;
}
/// <summary>
/// From here on, index, offset and length are written in decimal: 156 is 0x9c, 4037 is 0xfc5 and 23
/// is 0x17.
/// </summary>
public static string GetString156()
{
// Each accessor's slot index equals the number in its name, here 156, so the name, the index and
// the Cache length of 354 stay in step.
string value = StringTable.Cache[156];
if (value is null)
return DecodeAndCache(156, 4037, 23);
return value;
}

/// <summary>
/// 48 bytes, 4060 to 4108, then slot 158's 60 bytes reach 4168.
/// </summary>
public static string GetString157()
{
string value = StringTable.Cache[157];
if (value is null)
return DecodeAndCache(157, 4060, 48);
return value;
}
public static string GetString158()
{
string value = StringTable.Cache[158];
if (value is null)
return DecodeAndCache(158, 4108, 60);
return value;
}
public static string GetString159()
{
string value = StringTable.Cache[159];
if (value is null)
return DecodeAndCache(159, 4168, 19);
return value;
}
/// <summary>
/// One byte at 4187, reached as 4168 + 19 from slot 159. Slot 161 starts at 4188.
/// </summary>
public static string GetString160()
{
string value = StringTable.Cache[160];
if (value is null)
return DecodeAndCache(160, 4187, 1);
return value;
}
public static string GetString161()
{
string value = StringTable.Cache[161];
if (value is null)
return DecodeAndCache(161, 4188, 40);
return value;
}
/// <summary>
/// Has the same 40-byte length as slot 161, so the offsets differ by exactly 40: 4188, 4228, and
/// 4268 for slot 163.
/// </summary>
public static string GetString162()
{
string value = StringTable.Cache[162];
if (value is null)
return DecodeAndCache(162, 4228, 40);
return value;
}
public static string GetString163()
{
string value = StringTable.Cache[163];
if (value is null)
return DecodeAndCache(163, 4268, 13);
return value;
}
public static string GetString164()
{
string value = StringTable.Cache[164];
if (value is null)
return DecodeAndCache(164, 4281, 30);
return value;
}
public static string GetString165()
{
string value = StringTable.Cache[165];
if (value is null)
return DecodeAndCache(165, 4311, 31);
return value;
}
/// <summary>
/// 46 bytes from 4342, then slot 167's 43 bytes begin at 4388.
/// </summary>
public static string GetString166()
{
string value = StringTable.Cache[166];
if (value is null)
return DecodeAndCache(166, 4342, 46);
return value;
}
public static string GetString167()
{
string value = StringTable.Cache[167];
if (value is null)
return DecodeAndCache(167, 4388, 43);
return value;
}
public static string GetString168()
{
string value = StringTable.Cache[168];
if (value is null)
return DecodeAndCache(168, 4431, 2);
return value;
}
public static string GetString169()
{
string value = StringTable.Cache[169];
if (value is null)
return DecodeAndCache(169, 4433, 26);
return value;
}
public static string GetString170()
{
string value = StringTable.Cache[170];
if (value is null)
return DecodeAndCache(170, 4459, 37);
return value;
}
public static string GetString171()
{
string value = StringTable.Cache[171];
if (value is null)
return DecodeAndCache(171, 4496, 13);
return value;
}
public static string GetString172()
{
string value = StringTable.Cache[172];
if (value is null)
return DecodeAndCache(172, 4509, 27);
return value;
}
/// <summary>
/// Slots 173 to 175 are 1, 2 and 1 bytes long at 4536, 4537 and 4539, so this short run moves the
/// next offset only to 4540.
/// </summary>
public static string GetString173()
{
string value = StringTable.Cache[173];
if (value is null)
return DecodeAndCache(173, 4536, 1);
return value;
}
public static string GetString174()
{
string value = StringTable.Cache[174];
if (value is null)
return DecodeAndCache(174, 4537, 2);
return value;
}
public static string GetString175()
{
string value = StringTable.Cache[175];
if (value is null)
return DecodeAndCache(175, 4539, 1);
return value;
}
public static string GetString176()
{
string value = StringTable.Cache[176];
if (value is null)
return DecodeAndCache(176, 4540, 17);
return value;
}
/// <summary>
/// 36 bytes, 4557 + 36 = 4593.
/// </summary>
public static string GetString177()
{
string value = StringTable.Cache[177];
if (value is null)
return DecodeAndCache(177, 4557, 36);
return value;
}
public static string GetString178()
{
string value = StringTable.Cache[178];
if (value is null)
return DecodeAndCache(178, 4593, 11);
return value;
}
public static string GetString179()
{
string value = StringTable.Cache[179];
if (value is null)
return DecodeAndCache(179, 4604, 21);
return value;
}
public static string GetString180()
{
string value = StringTable.Cache[180];
if (value is null)
return DecodeAndCache(180, 4625, 25);
return value;
}
public static string GetString181()
{
string value = StringTable.Cache[181];
if (value is null)
return DecodeAndCache(181, 4650, 7);
return value;
}
public static string GetString182()
{
string value = StringTable.Cache[182];
if (value is null)
return DecodeAndCache(182, 4657, 18);
return value;
}
public static string GetString183()
{
string value = StringTable.Cache[183];
if (value is null)
return DecodeAndCache(183, 4675, 2);
return value;
}
/// <summary>
/// Slots 184 and 185 are one byte each, at 4677 and 4678, followed by 5 bytes at 4679 for slot 186.
/// </summary>
public static string GetString184()
{
string value = StringTable.Cache[184];
if (value is null)
return DecodeAndCache(184, 4677, 1);
return value;
}
public static string GetString185()
{
string value = StringTable.Cache[185];
if (value is null)
return DecodeAndCache(185, 4678, 1);
return value;
}
public static string GetString186()
{
string value = StringTable.Cache[186];
if (value is null)
return DecodeAndCache(186, 4679, 5);
return value;
}
public static string GetString187()
{
string value = StringTable.Cache[187];
if (value is null)
return DecodeAndCache(187, 4684, 2);
return value;
}
/// <summary>
/// Three 4-byte slices, slots 188 to 190, sit at 4686, 4690 and 4694, and slot 191 starts at 4698.
/// </summary>
public static string GetString188()
{
string value = StringTable.Cache[188];
if (value is null)
return DecodeAndCache(188, 4686, 4);
return value;
}
public static string GetString189()
{
string value = StringTable.Cache[189];
if (value is null)
return DecodeAndCache(189, 4690, 4);
return value;
}
public static string GetString190()
{
string value = StringTable.Cache[190];
if (value is null)
return DecodeAndCache(190, 4694, 4);
return value;
}
public static string GetString191()
{
string value = StringTable.Cache[191];
if (value is null)
return DecodeAndCache(191, 4698, 15);
return value;
}
public static string GetString192()
{
string value = StringTable.Cache[192];
if (value is null)
return DecodeAndCache(192, 4713, 20);
return value;
}
public static string GetString193()
{
string value = StringTable.Cache[193];
if (value is null)
return DecodeAndCache(193, 4733, 18);
return value;
}
public static string GetString194()
{
string value = StringTable.Cache[194];
if (value is null)
return DecodeAndCache(194, 4751, 22);
return value;
}
public static string GetString195()
{
string value = StringTable.Cache[195];
if (value is null)
return DecodeAndCache(195, 4773, 23);
return value;
}
public static string GetString196()
{
string value = StringTable.Cache[196];
if (value is null)
return DecodeAndCache(196, 4796, 21);
return value;
}
public static string GetString197()
{
string value = StringTable.Cache[197];
if (value is null)
return DecodeAndCache(197, 4817, 17);
return value;
}
public static string GetString198()
{
string value = StringTable.Cache[198];
if (value is null)
return DecodeAndCache(198, 4834, 12);
return value;
}
public static string GetString199()
{
string value = StringTable.Cache[199];
if (value is null)
return DecodeAndCache(199, 4846, 16);
return value;
}
public static string GetString200()
{
string value = StringTable.Cache[200];
if (value is null)
return DecodeAndCache(200, 4862, 22);
return value;
}
/// <summary>
/// 26 bytes, from 4884 to 4910.
/// </summary>
public static string GetString201()
{
string value = StringTable.Cache[201];
if (value is null)
return DecodeAndCache(201, 4884, 26);
return value;
}
public static string GetString202()
{
string value = StringTable.Cache[202];
if (value is null)
return DecodeAndCache(202, 4910, 25);
return value;
}
public static string GetString203()
{
string value = StringTable.Cache[203];
if (value is null)
return DecodeAndCache(203, 4935, 22);
return value;
}
public static string GetString204()
{
string value = StringTable.Cache[204];
if (value is null)
return DecodeAndCache(204, 4957, 20);
return value;
}
public static string GetString205()
{
string value = StringTable.Cache[205];
if (value is null)
return DecodeAndCache(205, 4977, 20);
return value;
}
public static string GetString206()
{
string value = StringTable.Cache[206];
if (value is null)
return DecodeAndCache(206, 4997, 27);
return value;
}
public static string GetString207()
{
string value = StringTable.Cache[207];
if (value is null)
return DecodeAndCache(207, 5024, 17);
return value;
}
public static string GetString208()
{
string value = StringTable.Cache[208];
if (value is null)
return DecodeAndCache(208, 5041, 18);
return value;
}
public static string GetString209()
{
string value = StringTable.Cache[209];
if (value is null)
return DecodeAndCache(209, 5059, 12);
return value;
}
public static string GetString210()
{
string value = StringTable.Cache[210];
if (value is null)
return DecodeAndCache(210, 5071, 20);
return value;
}
public static string GetString211()
{
string value = StringTable.Cache[211];
if (value is null)
return DecodeAndCache(211, 5091, 22);
return value;
}
public static string GetString212()
{
string value = StringTable.Cache[212];
if (value is null)
return DecodeAndCache(212, 5113, 11);
return value;
}
public static string GetString213()
{
string value = StringTable.Cache[213];
if (value is null)
return DecodeAndCache(213, 5124, 18);
return value;
}
public static string GetString214()
{
string value = StringTable.Cache[214];
if (value is null)
return DecodeAndCache(214, 5142, 22);
return value;
}
public static string GetString215()
{
string value = StringTable.Cache[215];
if (value is null)
return DecodeAndCache(215, 5164, 21);
return value;
}
public static string GetString216()
{
string value = StringTable.Cache[216];
if (value is null)
return DecodeAndCache(216, 5185, 18);
return value;
}
public static string GetString217()
{
string value = StringTable.Cache[217];
if (value is null)
return DecodeAndCache(217, 5203, 19);
return value;
}
public static string GetString218()
{
string value = StringTable.Cache[218];
if (value is null)
return DecodeAndCache(218, 5222, 18);
return value;
}
public static string GetString219()
{
string value = StringTable.Cache[219];
if (value is null)
return DecodeAndCache(219, 5240, 15);
return value;
}
public static string GetString220()
{
string value = StringTable.Cache[220];
if (value is null)
return DecodeAndCache(220, 5255, 20);
return value;
}
public static string GetString221()
{
string value = StringTable.Cache[221];
if (value is null)
return DecodeAndCache(221, 5275, 17);
return value;
}
public static string GetString222()
{
string value = StringTable.Cache[222];
if (value is null)
return DecodeAndCache(222, 5292, 18);
return value;
}
public static string GetString223()
{
string value = StringTable.Cache[223];
if (value is null)
return DecodeAndCache(223, 5310, 17);
return value;
}
public static string GetString224()
{
string value = StringTable.Cache[224];
if (value is null)
return DecodeAndCache(224, 5327, 14);
return value;
}
public static string GetString225()
{
string value = StringTable.Cache[225];
if (value is null)
return DecodeAndCache(225, 5341, 19);
return value;
}
public static string GetString226()
{
string value = StringTable.Cache[226];
if (value is null)
return DecodeAndCache(226, 5360, 17);
return value;
}
public static string GetString227()
{
string value = StringTable.Cache[227];
if (value is null)
return DecodeAndCache(227, 5377, 16);
return value;
}
public static string GetString228()
{
string value = StringTable.Cache[228];
if (value is null)
return DecodeAndCache(228, 5393, 11);
return value;
}
public static string GetString229()
{
string value = StringTable.Cache[229];
if (value is null)
return DecodeAndCache(229, 5404, 19);
return value;
}
public static string GetString230()
{
string value = StringTable.Cache[230];
if (value is null)
return DecodeAndCache(230, 5423, 17);
return value;
}
public static string GetString231()
{
string value = StringTable.Cache[231];
if (value is null)
return DecodeAndCache(231, 5440, 19);
return value;
}
public static string GetString232()
{
string value = StringTable.Cache[232];
if (value is null)
return DecodeAndCache(232, 5459, 22);
return value;
}
public static string GetString233()
{
string value = StringTable.Cache[233];
if (value is null)
return DecodeAndCache(233, 5481, 21);
return value;
}
public static string GetString234()
{
string value = StringTable.Cache[234];
if (value is null)
return DecodeAndCache(234, 5502, 21);
return value;
}
/// <summary>
/// 15 bytes at 5523, ending at 5538.
/// </summary>
public static string GetString235()
{
string value = StringTable.Cache[235];
if (value is null)
return DecodeAndCache(235, 5523, 15);
return value;
}
public static string GetString236()
{
string value = StringTable.Cache[236];
if (value is null)
return DecodeAndCache(236, 5538, 17);
return value;
}
public static string GetString237()
{
string value = StringTable.Cache[237];
if (value is null)
return DecodeAndCache(237, 5555, 12);
return value;
}
public static string GetString238()
{
string value = StringTable.Cache[238];
if (value is null)
return DecodeAndCache(238, 5567, 16);
return value;
}
public static string GetString239()
{
string value = StringTable.Cache[239];
if (value is null)
return DecodeAndCache(239, 5583, 11);
return value;
}
public static string GetString240()
{
string value = StringTable.Cache[240];
if (value is null)
return DecodeAndCache(240, 5594, 19);
return value;
}
public static string GetString241()
{
string value = StringTable.Cache[241];
if (value is null)
return DecodeAndCache(241, 5613, 20);
return value;
}
public static string GetString242()
{
string value = StringTable.Cache[242];
if (value is null)
return DecodeAndCache(242, 5633, 19);
return value;
}
public static string GetString243()
{
string value = StringTable.Cache[243];
if (value is null)
return DecodeAndCache(243, 5652, 10);
return value;
}
public static string GetString244()
{
string value = StringTable.Cache[244];
if (value is null)
return DecodeAndCache(244, 5662, 15);
return value;
}
public static string GetString245()
{
string value = StringTable.Cache[245];
if (value is null)
return DecodeAndCache(245, 5677, 9);
return value;
}
public static string GetString246()
{
string value = StringTable.Cache[246];
if (value is null)
return DecodeAndCache(246, 5686, 25);
return value;
}
public static string GetString247()
{
string value = StringTable.Cache[247];
if (value is null)
return DecodeAndCache(247, 5711, 19);
return value;
}
public static string GetString248()
{
string value = StringTable.Cache[248];
if (value is null)
return DecodeAndCache(248, 5730, 12);
return value;
}
public static string GetString249()
{
string value = StringTable.Cache[249];
if (value is null)
return DecodeAndCache(249, 5742, 9);
return value;
}
public static string GetString250()
{
string value = StringTable.Cache[250];
if (value is null)
return DecodeAndCache(250, 5751, 11);
return value;
}
public static string GetString251()
{
string value = StringTable.Cache[251];
if (value is null)
return DecodeAndCache(251, 5762, 15);
return value;
}
public static string GetString252()
{
string value = StringTable.Cache[252];
if (value is null)
return DecodeAndCache(252, 5777, 8);
return value;
}
public static string GetString253()
{
string value = StringTable.Cache[253];
if (value is null)
return DecodeAndCache(253, 5785, 8);
return value;
}
/// <summary>
/// 82 bytes: 5793 + 82 = 5875, slot 255's start.
/// </summary>
public static string GetString254()
{
string value = StringTable.Cache[254];
if (value is null)
return DecodeAndCache(254, 5793, 82);
return value;
}
public static string GetString255()
{
string value = StringTable.Cache[255];
if (value is null)
return DecodeAndCache(255, 5875, 29);
return value;
}
public static string GetString256()
{
string value = StringTable.Cache[256];
if (value is null)
return DecodeAndCache(256, 5904, 15);
return value;
}
/// <summary>
/// 50 bytes, 5919 to 5969, followed by slot 258's 57 bytes, which end at 6026.
/// </summary>
public static string GetString257()
{
string value = StringTable.Cache[257];
if (value is null)
return DecodeAndCache(257, 5919, 50);
return value;
}
public static string GetString258()
{
string value = StringTable.Cache[258];
if (value is null)
return DecodeAndCache(258, 5969, 57);
return value;
}
public static string GetString259()
{
string value = StringTable.Cache[259];
if (value is null)
return DecodeAndCache(259, 6026, 14);
return value;
}
public static string GetString260()
{
string value = StringTable.Cache[260];
if (value is null)
return DecodeAndCache(260, 6040, 16);
return value;
}
/// <summary>
/// 44 bytes, from 6056 to 6100.
/// </summary>
public static string GetString261()
{
string value = StringTable.Cache[261];
if (value is null)
return DecodeAndCache(261, 6056, 44);
return value;
}
public static string GetString262()
{
string value = StringTable.Cache[262];
if (value is null)
return DecodeAndCache(262, 6100, 28);
return value;
}
public static string GetString263()
{
string value = StringTable.Cache[263];
if (value is null)
return DecodeAndCache(263, 6128, 7);
return value;
}
public static string GetString264()
{
string value = StringTable.Cache[264];
if (value is null)
return DecodeAndCache(264, 6135, 20);
return value;
}
public static string GetString265()
{
string value = StringTable.Cache[265];
if (value is null)
return DecodeAndCache(265, 6155, 34);
return value;
}
/// <summary>
/// 91 bytes: 6189 + 91 = 6280.
/// </summary>
public static string GetString266()
{
string value = StringTable.Cache[266];
if (value is null)
return DecodeAndCache(266, 6189, 91);
return value;
}
public static string GetString267()
{
string value = StringTable.Cache[267];
if (value is null)
return DecodeAndCache(267, 6280, 72);
return value;
}
public static string GetString268()
{
string value = StringTable.Cache[268];
if (value is null)
return DecodeAndCache(268, 6352, 27);
return value;
}
/// <summary>
/// 89 bytes, from 6379 to 6468.
/// </summary>
public static string GetString269()
{
string value = StringTable.Cache[269];
if (value is null)
return DecodeAndCache(269, 6379, 89);
return value;
}
public static string GetString270()
{
string value = StringTable.Cache[270];
if (value is null)
return DecodeAndCache(270, 6468, 18);
return value;
}
public static string GetString271()
{
string value = StringTable.Cache[271];
if (value is null)
return DecodeAndCache(271, 6486, 38);
return value;
}
/// <summary>
/// 129 bytes at 6524, and 6524 + 129 = 6653, slot 273's offset.
/// </summary>
public static string GetString272()
{
string value = StringTable.Cache[272];
if (value is null)
return DecodeAndCache(272, 6524, 129);
return value;
}
public static string GetString273()
{
string value = StringTable.Cache[273];
if (value is null)
return DecodeAndCache(273, 6653, 57);
return value;
}
public static string GetString274()
{
string value = StringTable.Cache[274];
if (value is null)
return DecodeAndCache(274, 6710, 9);
return value;
}
public static string GetString275()
{
string value = StringTable.Cache[275];
if (value is null)
return DecodeAndCache(275, 6719, 19);
return value;
}
public static string GetString276()
{
string value = StringTable.Cache[276];
if (value is null)
return DecodeAndCache(276, 6738, 17);
return value;
}
/// <summary>
/// 85 bytes, from 6755 to 6840.
/// </summary>
public static string GetString277()
{
string value = StringTable.Cache[277];
if (value is null)
return DecodeAndCache(277, 6755, 85);
return value;
}
public static string GetString278()
{
string value = StringTable.Cache[278];
if (value is null)
return DecodeAndCache(278, 6840, 29);
return value;
}
public static string GetString279()
{
string value = StringTable.Cache[279];
if (value is null)
return DecodeAndCache(279, 6869, 3);
return value;
}
public static string GetString280()
{
string value = StringTable.Cache[280];
if (value is null)
return DecodeAndCache(280, 6872, 26);
return value;
}
public static string GetString281()
{
string value = StringTable.Cache[281];
if (value is null)
return DecodeAndCache(281, 6898, 11);
return value;
}
public static string GetString282()
{
string value = StringTable.Cache[282];
if (value is null)
return DecodeAndCache(282, 6909, 4);
return value;
}
public static string GetString283()
{
string value = StringTable.Cache[283];
if (value is null)
return DecodeAndCache(283, 6913, 7);
return value;
}
public static string GetString284()
{
string value = StringTable.Cache[284];
if (value is null)
return DecodeAndCache(284, 6920, 12);
return value;
}
public static string GetString285()
{
string value = StringTable.Cache[285];
if (value is null)
return DecodeAndCache(285, 6932, 6);
return value;
}
public static string GetString286()
{
string value = StringTable.Cache[286];
if (value is null)
return DecodeAndCache(286, 6938, 7);
return value;
}
public static string GetString287()
{
string value = StringTable.Cache[287];
if (value is null)
return DecodeAndCache(287, 6945, 4);
return value;
}
public static string GetString288()
{
string value = StringTable.Cache[288];
if (value is null)
return DecodeAndCache(288, 6949, 6);
return value;
}
public static string GetString289()
{
string value = StringTable.Cache[289];
if (value is null)
return DecodeAndCache(289, 6955, 7);
return value;
}
public static string GetString290()
{
string value = StringTable.Cache[290];
if (value is null)
return DecodeAndCache(290, 6962, 5);
return value;
}
public static string GetString291()
{
string value = StringTable.Cache[291];
if (value is null)
return DecodeAndCache(291, 6967, 16);
return value;
}
public static string GetString292()
{
string value = StringTable.Cache[292];
if (value is null)
return DecodeAndCache(292, 6983, 7);
return value;
}
public static string GetString293()
{
string value = StringTable.Cache[293];
if (value is null)
return DecodeAndCache(293, 6990, 11);
return value;
}
public static string GetString294()
{
string value = StringTable.Cache[294];
if (value is null)
return DecodeAndCache(294, 7001, 10);
return value;
}
public static string GetString295()
{
string value = StringTable.Cache[295];
if (value is null)
return DecodeAndCache(295, 7011, 11);
return value;
}
public static string GetString296()
{
string value = StringTable.Cache[296];
if (value is null)
return DecodeAndCache(296, 7022, 7);
return value;
}
public static string GetString297()
{
string value = StringTable.Cache[297];
if (value is null)
return DecodeAndCache(297, 7029, 16);
return value;
}
public static string GetString298()
{
string value = StringTable.Cache[298];
if (value is null)
return DecodeAndCache(298, 7045, 17);
return value;
}
/// <summary>
/// 67 bytes, 7062 to 7129.
/// </summary>
public static string GetString299()
{
string value = StringTable.Cache[299];
if (value is null)
return DecodeAndCache(299, 7062, 67);
return value;
}
public static string GetString300()
{
string value = StringTable.Cache[300];
if (value is null)
return DecodeAndCache(300, 7129, 16);
return value;
}
public static string GetString301()
{
string value = StringTable.Cache[301];
if (value is null)
return DecodeAndCache(301, 7145, 7);
return value;
}
public static string GetString302()
{
string value = StringTable.Cache[302];
if (value is null)
return DecodeAndCache(302, 7152, 6);
return value;
}
public static string GetString303()
{
string value = StringTable.Cache[303];
if (value is null)
return DecodeAndCache(303, 7158, 13);
return value;
}
public static string GetString304()
{
string value = StringTable.Cache[304];
if (value is null)
return DecodeAndCache(304, 7171, 24);
return value;
}
public static string GetString305()
{
string value = StringTable.Cache[305];
if (value is null)
return DecodeAndCache(305, 7195, 22);
return value;
}
public static string GetString306()
{
string value = StringTable.Cache[306];
if (value is null)
return DecodeAndCache(306, 7217, 16);
return value;
}
public static string GetString307()
{
string value = StringTable.Cache[307];
if (value is null)
return DecodeAndCache(307, 7233, 2);
return value;
}
/// <summary>
/// 78 bytes, 7235 + 78 = 7313.
/// </summary>
public static string GetString308()
{
string value = StringTable.Cache[308];
if (value is null)
return DecodeAndCache(308, 7235, 78);
return value;
}
public static string GetString309()
{
string value = StringTable.Cache[309];
if (value is null)
return DecodeAndCache(309, 7313, 16);
return value;
}
public static string GetString310()
{
string value = StringTable.Cache[310];
if (value is null)
return DecodeAndCache(310, 7329, 8);
return value;
}
public static string GetString311()
{
string value = StringTable.Cache[311];
if (value is null)
return DecodeAndCache(311, 7337, 10);
return value;
}
public static string GetString312()
{
string value = StringTable.Cache[312];
if (value is null)
return DecodeAndCache(312, 7347, 17);
return value;
}
public static string GetString313()
{
string value = StringTable.Cache[313];
if (value is null)
return DecodeAndCache(313, 7364, 22);
return value;
}
public static string GetString314()
{
string value = StringTable.Cache[314];
if (value is null)
return DecodeAndCache(314, 7386, 30);
return value;
}
public static string GetString315()
{
string value = StringTable.Cache[315];
if (value is null)
return DecodeAndCache(315, 7416, 14);
return value;
}
public static string GetString316()
{
string value = StringTable.Cache[316];
if (value is null)
return DecodeAndCache(316, 7430, 21);
return value;
}
public static string GetString317()
{
string value = StringTable.Cache[317];
if (value is null)
return DecodeAndCache(317, 7451, 4);
return value;
}
public static string GetString318()
{
string value = StringTable.Cache[318];
if (value is null)
return DecodeAndCache(318, 7455, 20);
return value;
}
/// <summary>
/// 136 bytes at 7475, ending at 7611, where slot 320's one-byte slice begins.
/// </summary>
public static string GetString319()
{
string value = StringTable.Cache[319];
if (value is null)
return DecodeAndCache(319, 7475, 136);
return value;
}
public static string GetString320()
{
string value = StringTable.Cache[320];
if (value is null)
return DecodeAndCache(320, 7611, 1);
return value;
}
/// <summary>
/// 76 bytes, from 7612 to 7688.
/// </summary>
public static string GetString321()
{
string value = StringTable.Cache[321];
if (value is null)
return DecodeAndCache(321, 7612, 76);
return value;
}
public static string GetString322()
{
string value = StringTable.Cache[322];
if (value is null)
return DecodeAndCache(322, 7688, 19);
return value;
}
public static string GetString323()
{
string value = StringTable.Cache[323];
if (value is null)
return DecodeAndCache(323, 7707, 7);
return value;
}
public static string GetString324()
{
string value = StringTable.Cache[324];
if (value is null)
return DecodeAndCache(324, 7714, 1);
return value;
}
public static string GetString325()
{
string value = StringTable.Cache[325];
if (value is null)
return DecodeAndCache(325, 7715, 33);
return value;
}
/// <summary>
/// This is the second-largest slice, 242 bytes from 7748 to 7990. Because the length counts bytes,
/// the decoded string may have fewer than 242 characters.
/// </summary>
public static string GetString326()
{
string value = StringTable.Cache[326];
if (value is null)
return DecodeAndCache(326, 7748, 242);
return value;
}
public static string GetString327()
{
string value = StringTable.Cache[327];
if (value is null)
return DecodeAndCache(327, 7990, 6);
return value;
}
public static string GetString328()
{
string value = StringTable.Cache[328];
if (value is null)
return DecodeAndCache(328, 7996, 18);
return value;
}
public static string GetString329()
{
string value = StringTable.Cache[329];
if (value is null)
return DecodeAndCache(329, 8014, 18);
return value;
}
public static string GetString330()
{
string value = StringTable.Cache[330];
if (value is null)
return DecodeAndCache(330, 8032, 34);
return value;
}
public static string GetString331()
{
string value = StringTable.Cache[331];
if (value is null)
return DecodeAndCache(331, 8066, 11);
return value;
}
public static string GetString332()
{
string value = StringTable.Cache[332];
if (value is null)
return DecodeAndCache(332, 8077, 11);
return value;
}
public static string GetString333()
{
string value = StringTable.Cache[333];
if (value is null)
return DecodeAndCache(333, 8088, 17);
return value;
}
public static string GetString334()
{
string value = StringTable.Cache[334];
if (value is null)
return DecodeAndCache(334, 8105, 5);
return value;
}
/// <summary>
/// 88 bytes, from 8110 to 8198.
/// </summary>
public static string GetString335()
{
string value = StringTable.Cache[335];
if (value is null)
return DecodeAndCache(335, 8110, 88);
return value;
}
public static string GetString336()
{
string value = StringTable.Cache[336];
if (value is null)
return DecodeAndCache(336, 8198, 40);
return value;
}
/// <summary>
/// 96 bytes, from 8238 to 8334. Slot 342 has the same length, from 8583 to 8679.
/// </summary>
public static string GetString337()
{
string value = StringTable.Cache[337];
if (value is null)
return DecodeAndCache(337, 8238, 96);
return value;
}
public static string GetString338()
{
string value = StringTable.Cache[338];
if (value is null)
return DecodeAndCache(338, 8334, 66);
return value;
}
/// <summary>
/// Slots 339 and 340 are 3 bytes each, at 8400 and 8403. Slot 341 then spans 177 bytes, from 8406
/// to 8583.
/// </summary>
public static string GetString339()
{
string value = StringTable.Cache[339];
if (value is null)
return DecodeAndCache(339, 8400, 3);
return value;
}
public static string GetString340()
{
string value = StringTable.Cache[340];
if (value is null)
return DecodeAndCache(340, 8403, 3);
return value;
}
public static string GetString341()
{
string value = StringTable.Cache[341];
if (value is null)
return DecodeAndCache(341, 8406, 177);
return value;
}
public static string GetString342()
{
string value = StringTable.Cache[342];
if (value is null)
return DecodeAndCache(342, 8583, 96);
return value;
}
/// <summary>
/// 51 bytes, 8679 + 51 = 8730.
/// </summary>
public static string GetString343()
{
string value = StringTable.Cache[343];
if (value is null)
return DecodeAndCache(343, 8679, 51);
return value;
}
public static string GetString344()
{
string value = StringTable.Cache[344];
if (value is null)
return DecodeAndCache(344, 8730, 19);
return value;
}
public static string GetString345()
{
string value = StringTable.Cache[345];
if (value is null)
return DecodeAndCache(345, 8749, 8);
return value;
}
public static string GetString346()
{
string value = StringTable.Cache[346];
if (value is null)
return DecodeAndCache(346, 8757, 4);
return value;
}
/// <summary>
/// 118 bytes from 8761, and 8761 + 118 = 8879, slot 348's start.
/// </summary>
public static string GetString347()
{
string value = StringTable.Cache[347];
if (value is null)
return DecodeAndCache(347, 8761, 118);
return value;
}

public static string GetString348()
{
string value = StringTable.Cache[348];
if (value is null)
return DecodeAndCache(348, 8879, 24);
return value;
}
public static string GetString349()
{
string value = StringTable.Cache[349];
if (value is null)
return DecodeAndCache(349, 8903, 28);
return value;
}
/// <summary>
/// 116 bytes, from 8931 to 9047.
/// </summary>
public static string GetString350()
{
string value = StringTable.Cache[350];
if (value is null)
return DecodeAndCache(350, 8931, 116);
return value;
}
public static string GetString351()
{
string value = StringTable.Cache[351];
if (value is null)
return DecodeAndCache(351, 9047, 11);
return value;
}

public static string GetString352()
{
string value = StringTable.Cache[352];
if (value is null)
return DecodeAndCache(352, 9058, 5);
return value;
}
/// <summary>
/// This is the highest slot index, 353, which is why Cache needs 354 elements. Its slice, 9063 + 62
/// = 9125, is the last byte range the table reads. An added entry would take index 354 and offset
/// 9125, and Cache would have to grow by one.
/// </summary>
public static string GetString353()
{
// Index 353 is read before any byte access, so a Cache shorter than 354 elements fails here even
// when EncodedBytes is long enough.
string value = StringTable.Cache[353];
if (value is null)
return DecodeAndCache(353, 9063, 62);
return value;
}
}
}
