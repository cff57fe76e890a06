/*
 * Holds one list of variable names, created empty for each instance.
 */
using System.Collections.Generic;

namespace StratumWin.Native
{
    public sealed class MissingDataDefaults
    {
        public List<string> Variables { get; set; } = new();
    }
}
