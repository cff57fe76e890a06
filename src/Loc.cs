using System.Globalization;
using System.IO;
using System.Text.Json;
using StratumWin.Native;

namespace StratumWin;

/// <summary>The program's user-facing words. The English text is the key: once
/// <see cref="Configure"/> has activated another language, each text is looked up in the engine's
/// catalogue, and where the catalogue has no entry the English stands.</summary>
public static class Loc
{
    static bool _translating;

    /// <summary>The active interface language's tag ("en" until another is activated).</summary>
    public static string Locale { get; private set; } = "en";

    /// <summary>The active language's name, as the About window shows it.</summary>
    public static string LocaleLabel { get; private set; } = "English";

    /// <summary>Whether the active language follows the system's rather than a chosen one.</summary>
    public static bool IsSystemLanguage { get; private set; } = true;

    /// <summary>Activates the interface language the preference names ("system" follows the
    /// system's languages): points the engine at the catalogue beside the program and reads back
    /// the language it chose.</summary>
    public static void Configure(string uiLanguage)
    {
        var system = string.Join(",", new[] { CultureInfo.CurrentUICulture.Name, CultureInfo.InstalledUICulture.Name }
            .Where(n => n.Length > 0).Distinct());
        StratumNative.LocalizationCatalogRoot(Path.Combine(AppContext.BaseDirectory, "Localization"));
        var json = StratumNative.UiLanguageActivateJson(string.IsNullOrEmpty(uiLanguage) ? "system" : uiLanguage, system);
        var active = string.IsNullOrEmpty(json) ? null
            : JsonSerializer.Deserialize<ActiveLanguage>(json, new JsonSerializerOptions { PropertyNameCaseInsensitive = true });
        if (active == null || string.IsNullOrEmpty(active.Locale)) return;
        Locale = active.Locale;
        LocaleLabel = string.IsNullOrEmpty(active.Label) ? active.Locale : active.Label;
        IsSystemLanguage = active.IsSystem;
        _translating = !Locale.StartsWith("en", StringComparison.OrdinalIgnoreCase);
    }

    sealed class ActiveLanguage
    {
        public string Locale { get; set; }
        public string Label { get; set; }
        public bool IsSystem { get; set; }
    }

    /// <summary>The text in the active language; the English when the catalogue has none.</summary>
    public static string T(string text)
    {
        if (!_translating || string.IsNullOrEmpty(text)) return text ?? "";
        var translated = StratumNative.LocalizationText(text);
        return string.IsNullOrEmpty(translated) ? text : translated;
    }

    /// <summary>A composite format ({0}, {1}…) translated, then filled with the arguments.</summary>
    public static string T(string format, params object[] args)
        => string.Format(CultureInfo.CurrentCulture, T(format), args);

    /// <summary>A printf-shaped text (%@, %lld, %N$@) translated, then filled: each argument becomes
    /// its own string, integers in the current culture's digits.</summary>
    public static string Fill(string format, params object[] args)
        => BridgeError.Substitute(T(format), LocArguments.Render(args, n => n.ToString("N0", CultureInfo.CurrentCulture)));

    /// <summary>An engine token ("dotted", "filledSquare") as a label: words split at the humps, the
    /// first capitalised, then translated.</summary>
    public static string EnumLabel(string raw)
    {
        if (string.IsNullOrEmpty(raw)) return "";
        var sb = new System.Text.StringBuilder(raw.Length + 4);
        for (int i = 0; i < raw.Length; i++)
        {
            char c = raw[i];
            if (c is '_' or '-') { sb.Append(' '); continue; }
            if (i > 0 && char.IsUpper(c) && char.IsLower(raw[i - 1])) { sb.Append(' ').Append(char.ToLowerInvariant(c)); continue; }
            sb.Append(i == 0 ? char.ToUpperInvariant(c) : c);
        }
        return T(sb.ToString());
    }

    /// <summary>A date layout's label ("dd/mm/yyyy", "ISO 8601"); the stored value stays English.</summary>
    public static string DateFormatName(string raw) => T(raw);

    /// <summary>An import column type's label ("Float", "Date/Time"…).</summary>
    public static string ImportColumnType(string raw) => T(raw);

    /// <summary>A text qualifier's label ("None", "Double Quote", "Single Quote").</summary>
    public static string TextQualifierName(string raw) => T(raw);

    /// <summary>A scatter fit's label, from its English name.</summary>
    public static string ScatterFitName(string raw) => T(raw);

    /// <summary>A parameter kind's name as a formula filter note says it ("numeric", "text"…).</summary>
    public static string ParamKindName(string kind) => T(kind ?? "");

    /// <summary>The digit stepper's label for a number style: significant digits for the
    /// significant style, decimal places for fixed and scientific.</summary>
    public static string DigitsLabel(string style)
        => style == "significant" ? T("Significant digits") : T("Decimal places");
}
