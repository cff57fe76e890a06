using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using StratumWin.Model;

namespace StratumWin;

/// <summary>
/// The registry behind the click-to-explain layer: elements
/// self-nominate with <see cref="Hints.IdProperty"/>, and each
/// registered id has a label and a help text.
/// </summary>
internal static partial class HintCatalog
{
    private static Dictionary<string, (string Label, string Help)> _map;
    private static Dictionary<string, (string Label, string Help)> Map
    {
        get
        {
            // Loaded on first access. Load must assign _map, or this getter returns null.
            if (_map is null) Load();
            return _map;
        }
    }
}
