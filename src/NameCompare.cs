using System;

namespace BPM.Client
{
    /// <summary>
    /// Object names (accounts, groups, SIDs, permissions) compare without regard to case.
    /// </summary>
    public static class NameCompare
    {
        public static bool EquName(string name1, string name2)
        {
            return string.Equals(name1, name2, StringComparison.OrdinalIgnoreCase);
        }
    }
}
