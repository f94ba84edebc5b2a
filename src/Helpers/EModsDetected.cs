/*
 * Flag set of detected modification kinds; All equals Mods | Data.
 */
using System;

namespace Shared.Helpers
{
    [Flags]
    public enum EModsDetected
    {
        None = 0,
        Mods = 1,
        Data = 2,
        All = 3
    }
}
