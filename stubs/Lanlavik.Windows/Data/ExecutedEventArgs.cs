// Stand-in for the maker's framework class Lanlavik.Windows.Data.ExecutedEventArgs: a module command (save, load...) ran;
// a handler that fails sets Success to false.
using System;

namespace Lanlavik.Windows.Data
{
    public class ExecutedEventArgs : EventArgs
    {
        public bool Success { get; set; } = true;

        public string Message { get; set; }
    }
}
