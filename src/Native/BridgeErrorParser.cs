using System;
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Text;

namespace StratumWin.Native;

/// <summary>
/// <para>The bridge's structured errors, and the one place they become words.
/// A bridge reply carries a message KEY and its arguments. Each argument may
/// itself be a message, and the KEY is this app's word list's own key
/// (AppWords.UiStr). Nothing here names a surface.</para>
/// </summary>
public static partial class BridgeError
{
    private const string Dll = "StratumBridge";

    [DllImport(Dll, EntryPoint = "stratum_last_error_json", CallingConvention = CallingConvention.Cdecl)]
    private static extern nint LastErrorJsonPtr();

    [DllImport(Dll, EntryPoint = "stratum_string_free", CallingConvention = CallingConvention.Cdecl)]
    private static extern void StringFree(nint ptr);

    /// <summary>Takes the thread's pending bridge error and renders it, or
    /// null when the call failed for a reason the envelope does not cover (a
    /// bad card id, an invalid handle) - the caller then falls back to its
    /// own word rather than showing nothing.</summary>
    public static string? Take(Func<string, string> translate)
    {
        // The bridge owns this buffer, and the finally block always hands it back through
        // StringFree, even if decoding throws. A zero pointer means no error is pending on this
        // thread.
        var ptr = LastErrorJsonPtr();
        if (ptr == IntPtr.Zero) return null;
        string? json;
        // PtrToStringUTF8 copies the text into a managed string, so that copy stays valid after
        // the buffer is freed.
        try { json = Marshal.PtrToStringUTF8(ptr); }
        finally { StringFree(ptr); }
        // Parsing and rendering run only after the native buffer is released, so neither step
        // holds native memory.
        return Render(Parse(json), translate);
    }

    /// <summary>
    /// None, and any kind this enum does not name, renders as null through the default branch.
    /// </summary>
    public enum Kind { None, Localized, Diagnostic }

    public sealed class Envelope
    {
        public Kind Kind;
        public Message? Message;
        public string? Text;
    }

    /// <summary>An argument that is itself a message becomes another Message
    /// alongside the string and integer arguments.</summary>
    public sealed class Message
    {
        public string Key = "";
        public List<Argument> Args = new();
    }

    public sealed class Argument
    {
        public long? Int;
        public string? Text;
        public Message? Message;
    }

    /// <summary>A localized envelope renders its message; a diagnostic one
    /// shows its own text when it has any. Anything else gives null.</summary>
    public static string? Render(Envelope? envelope, Func<string, string> translate)
    {
        if (envelope == null) return null;
        switch (envelope.Kind)
        {
            case Kind.Localized:
                return envelope.Message != null ? Render(envelope.Message, translate) : null;
            case Kind.Diagnostic:
                return !string.IsNullOrEmpty(envelope.Text) ? envelope.Text : null;
            default:
                return null;
        }
    }

    /// <summary>The seam the doc at AppWords.UiStr names: the key's word in
    /// the word list's English, with each argument rendered then substituted
    /// at its position. Rendering happens before substituting, so an
    /// argument that is itself a message renders with ITS OWN key.</summary>
    public static string Render(Message message, Func<string, string> translate)
    {
        // Every argument is rendered to a string before substitution, so nested messages are
        // already text when they are placed.
        var values = new List<string>(message.Args.Count);
        foreach (var argument in message.Args) values.Add(RenderArgument(argument, translate));
        // Only the key passes through translate; argument values go in as they are.
        return Substitute(translate(message.Key), values);
    }

    /// <summary>The invariant formatter comes first: an inherited culture
    /// must not turn an argument into a string the format cannot take.</summary>
    private static string RenderArgument(Argument argument, Func<string, string> translate) =>
        argument.Int is { } number ? number.ToString(CultureInfo.InvariantCulture)
        : argument.Message is { } nested ? Render(nested, translate)
        : argument.Text ?? "";

    /// <summary>The word list's printf-shaped notation: %@ and %lld each
    /// stand for the next argument, %N$@ and %N$lld for the argument at
    /// position N, and %% for a percent sign. A placeholder with no argument
    /// stays as written.</summary>
    public static string Substitute(string format, IReadOnlyList<string> values)
    {
        var sb = new StringBuilder(format.Length + 32);
        // Only unnumbered placeholders advance this index, and numbered ones leave it where it is.
        // For example, "%2$@ %@" with values [a, b] gives "b a".
        var next = 0;
        string Take(int position, string fallback)
        {
            // Positions are 1-based. %0$@, or a position past the last value, keeps the
            // placeholder text unchanged.
            if (position >= 0)
                return position is >= 1 && position <= values.Count ? values[position - 1] : fallback;
            return next < values.Count ? values[next++] : fallback;
        }

        var i = 0;
        while (i < format.Length)
        {
            if (format[i] != '%') { sb.Append(format[i]); i++; continue; }
            // "%%" becomes one '%' and consumes both characters, so the second '%' never starts a
            // placeholder.
            if (Matches(format, i + 1, "%")) { sb.Append('%'); i += 2; continue; }

            var after = i + 1;
            var position = -1;
            // Digits count as a position only when a '$' follows them. A bare "%5@" is not a
            // placeholder: its '%' is copied as a plain character.
            var end = i + 1;
            while (end < format.Length && format[end] is >= '0' and <= '9') end++;
            // TryParse fails on a run of digits too long for an int, so that text is not treated
            // as a position and the '%' is copied literally.
            if (end > i + 1 && end < format.Length && format[end] == '$'
                && int.TryParse(format.AsSpan(i + 1, end - (i + 1)), out var named))
            {
                position = named;
                after = end + 1;
            }

            if (Matches(format, after, "@"))
            {
                // The fallback is the whole placeholder, from '%' to '@' (for example "%3$@"), so
                // an unmatched one reads as it was written.
                sb.Append(Take(position, format.Substring(i, after + 1 - i)));
                i = after + 1;
            }
            else if (Matches(format, after, "lld"))
            {
                // The %lld fallback works the same way and spans the three letters, for example
                // "%lld" or "%2$lld".
                sb.Append(Take(position, format.Substring(i, after + 3 - i)));
                i = after + 3;
            }
            else
            {
                // A '%' that starts no known placeholder is copied, and scanning resumes at the
                // next character.
                sb.Append(format[i]);
                i++;
            }
        }
        return sb.ToString();
    }

    /// <summary>Out-of-bounds-safe prefix test: notation must never read past
    /// the end of the text.</summary>
    private static bool Matches(string s, int at, string what) =>
        at + what.Length <= s.Length && string.CompareOrdinal(s, at, what, 0, what.Length) == 0;
}
