// Stand-in for the maker's framework class Lanlavik.Windows.Data.PropertyDescription.ViewCommandExecutedEventArgs: a
// view command runs on a view.
using System;
using Lanlavik.Windows.Input;

namespace Lanlavik.Windows.Data.PropertyDescription
{
    public class ViewCommandExecutedEventArgs<TView> : EventArgs
    {
        public ViewCommandExecutedEventArgs(TView entityView, object parameter)
        {
            EntityView = entityView;
            Parameter = parameter;
        }

        /// <summary>The arguments of a view's command run by the code: the view is the command's own.</summary>
        public ViewCommandExecutedEventArgs(ViewCommand command, object parameter)
            : this((TView)command.View, parameter)
        {
        }

        public TView EntityView { get; }

        public object Parameter { get; }

        /// <summary>Set by a handler that has dealt with the command (or stopped it), so that it is not taken as done.</summary>
        public bool Handled { get; set; }
    }
}
