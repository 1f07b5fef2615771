// Stand-in for the maker's framework enum Lanlavik.WaitOptions: what a wait shows besides its status (its position, a
// start once the job lasts, a wait kept until it is stopped).
using System;

namespace Lanlavik
{
    [Flags]
    public enum WaitOptions
    {
        None = 0,
        Default = None,
        Position = 1,
        StartDelayed = 2,
        VisualWaitForEver = 4
    }
}
