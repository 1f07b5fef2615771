// Stand-in for the maker's framework class Lanlavik.ComponentModel.UINotifier<TEventArgs>: a channel between screens: what
// one notifies, every subscriber of the same notifier (same description) is told.
using System;

namespace Lanlavik.ComponentModel
{
    public class UINotifier<TEventArgs> where TEventArgs : EventArgs
    {
        public event EventHandler<TEventArgs> Notified;

        public void Notify(TEventArgs e)
        {
            Notified?.Invoke(this, e);
        }
    }
}
