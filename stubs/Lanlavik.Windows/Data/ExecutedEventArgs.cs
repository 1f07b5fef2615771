// Stand-in for the maker's framework class Lanlavik.Windows.Data.ExecutedEventArgs: a module command (save, load...) ran;
// a handler that fails sets Success to false.
using System;

namespace Lanlavik.Windows.Data
{
    public class ExecutedEventArgs : EventArgs
    {
        public bool Success { get; set; } = true;

        public string Message { get; set; }

        /// <summary>The parameter the command was run with (a module asking another to save gives itself), if any.</summary>
        public object Parameter { get; set; }
    }
}
