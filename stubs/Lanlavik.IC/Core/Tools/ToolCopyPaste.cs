// Stand-in for the maker's framework class Lanlavik.IC.Core.Tools.ToolCopyPaste: the keys (with their modifier keys) that
// copy, cut and paste the selected geometries on the map; Keys.None leaves the action without a key.
using System;

namespace Lanlavik.IC.Core.Tools
{
    public class ToolCopyPaste : Tool
    {
        public ConsoleModifiers CopyModifierKey { get; set; }

        public Keys CopyKey { get; set; }

        public Keys CutKey { get; set; }

        public Keys PasteKey { get; set; }
    }
}
