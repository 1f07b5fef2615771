// Stand-in for the maker's framework class Lanlavik.Windows.Data.PropertyDescription.ViewCommandPropertyEventArgs: the
// arguments of the can-execute handler a view command is registered with (ViewBase.RegisterCommand): whether the command
// can run on the view.
namespace Lanlavik.Windows.Data.PropertyDescription
{
    public class ViewCommandPropertyEventArgs<TView> : ViewCommandCanExecuteEventArgs<TView>
    {
        public ViewCommandPropertyEventArgs(TView entityView, object parameter)
            : base(entityView, parameter)
        {
        }
    }
}
