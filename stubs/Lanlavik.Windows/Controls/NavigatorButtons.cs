// Stand-in for the maker's framework enum Lanlavik.Windows.Controls.NavigatorButtons (assembly IW.Windows): the buttons a
// navigator shows, combined as flags (bits in the order the screens name them; the numbers are this stand-in's).
using System;

namespace Lanlavik.Windows.Controls
{
    [Flags]
    public enum NavigatorButtons
    {
        None = 0,
        MoveFirst = 1,
        MoveBack = 2,
        MoveForward = 4,
        Add = 8,
        Insert = 16,
        Duplicate = 32,
        Modify = 64,
        Delete = 128,
        DeleteAll = 256,
        Deactivate = 512,
        Undo = 1024,
        Refresh = 2048,
        RefreshLastSave = 4096,
        Clear = 8192,
        Print = 16384,
        View = 32768,
        ViewCustom = 65536,
        Tools = 131072,
        Contextual = 262144,
        SiteInformation = 524288,
        WriteXml = 1048576
    }
}
