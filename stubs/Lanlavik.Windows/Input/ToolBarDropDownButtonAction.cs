// Stand-in for the maker's framework class Lanlavik.Windows.Input.ToolBarDropDownButtonAction (assembly IW.Windows): a ribbon button dropping down a list of actions;
// the element its entries' commands are run on (CommandTarget) is given to each of its entries.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace Lanlavik.Windows.Input
{
    public class ToolBarDropDownButtonAction : ItemsControl
    {
        private IInputElement _commandTarget;

        /// <summary>The element the commands of the entries are run on (given to each entry, those added later too).</summary>
        public IInputElement CommandTarget
        {
            get { return _commandTarget; }
            set
            {
                _commandTarget = value;
                foreach (object item in Items)
                {
                    if (item is MenuItem menuItem)
                        menuItem.CommandTarget = value;
                    else if (item is ButtonBase button)
                        button.CommandTarget = value;
                }
            }
        }

        protected override void OnItemsChanged(System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            base.OnItemsChanged(e);
            if (_commandTarget != null && e.NewItems != null)
            {
                foreach (object item in e.NewItems)
                {
                    if (item is MenuItem menuItem)
                        menuItem.CommandTarget = _commandTarget;
                    else if (item is ButtonBase button)
                        button.CommandTarget = _commandTarget;
                }
            }
        }
    }
}
