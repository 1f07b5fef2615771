// Stand-in for the maker's framework class Lanlavik.Windows.Data.PropertyDescription.LoadingOnVisibleEventArgs: the
// control of a property loaded only when shown became visible; the handler loads the value into the view.
using System;

namespace Lanlavik.Windows.Data.PropertyDescription
{
    public class LoadingOnVisibleEventArgs<TView> : EventArgs
    {
        public LoadingOnVisibleEventArgs(TView parentView)
        {
            ParentView = parentView;
        }

        public TView ParentView { get; }

        public bool Handled { get; set; }
    }
}
