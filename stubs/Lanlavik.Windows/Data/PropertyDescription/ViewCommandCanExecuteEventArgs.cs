// Stand-in for the maker's framework class Lanlavik.Windows.Data.PropertyDescription.ViewCommandCanExecuteEventArgs:
// asks whether a view command can run on a view (CanExecute starts true).
using System;

namespace Lanlavik.Windows.Data.PropertyDescription
{
    public class ViewCommandCanExecuteEventArgs<TView> : EventArgs
    {
        public ViewCommandCanExecuteEventArgs(TView entityView, object parameter)
        {
            EntityView = entityView;
            Parameter = parameter;
        }

        public TView EntityView { get; }

        public object Parameter { get; }

        public bool CanExecute { get; set; } = true;
    }
}
