// Stand-in for the maker's framework class Lanlavik.Windows.Data.PropertyDescription.ViewCommandExecutedEventArgs: a
// view command runs on a view.
using System;

namespace Lanlavik.Windows.Data.PropertyDescription
{
    public class ViewCommandExecutedEventArgs<TView> : EventArgs
    {
        public ViewCommandExecutedEventArgs(TView entityView, object parameter)
        {
            EntityView = entityView;
            Parameter = parameter;
        }

        public TView EntityView { get; }

        public object Parameter { get; }
    }
}
