// Stand-in for the maker's framework classes Lanlavik.Windows.DialogBoxTrace and DialogBoxEvent: the trace mode of the
// message boxes (the load tests): the answer every box gets, and the boxes asked for with the answer each got.
using System.Collections.Generic;
using System.Windows;

namespace Lanlavik.Windows
{
    public class DialogBoxTrace
    {
        /// <summary>The answer every box gets while the trace mode is on.</summary>
        public MessageBoxResult CurrentAnswer { get; set; } = MessageBoxResult.None;

        /// <summary>The boxes asked for, in their order.</summary>
        public List<DialogBoxEvent> Events { get; } = new List<DialogBoxEvent>();
    }

    /// <summary>A box asked for in trace mode: its message and the answer it got.</summary>
    public class DialogBoxEvent
    {
        public DialogBoxEvent(string message, MessageBoxResult result)
        {
            Message = message;
            Result = result;
        }

        public string Message { get; }

        public MessageBoxResult Result { get; }
    }
}
