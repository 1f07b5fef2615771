// Stand-in for the maker's framework class Lanlavik.Windows.Data.FormatStateEventArgs: the layout saved for a module's form
// (column widths, sorts...) is being loaded.
using System;
using Lanlavik.Data.FormatState;

namespace Lanlavik.Windows.Data
{
    public class FormatStateEventArgs : EventArgs
    {
        public FormatStateEventArgs(MainFormatState mainFormatState)
        {
            MainFormatState = mainFormatState;
        }

        /// <summary>The layout loaded; a handler may give the one to apply instead.</summary>
        public MainFormatState MainFormatState { get; set; }
    }
}
