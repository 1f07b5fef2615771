// Stand-in for the maker's framework enum Lanlavik.Windows.Controls.LookupInputMode: how a lookup control takes its
// input (flags): typed in the control itself, and with its layout forced when its value is set.
using System;

namespace Lanlavik.Windows.Controls
{
    [Flags]
    public enum LookupInputMode
    {
        Self = 1,
        ForceLayout = 2,
    }
}
