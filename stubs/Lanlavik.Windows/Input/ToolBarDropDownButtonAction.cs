// Stand-in for the maker's framework class Lanlavik.Windows.Input.ToolBarDropDownButtonAction (assembly IW.Windows): a ribbon button dropping down a list of actions;
// the element its actions' commands run on (CommandTarget) is its items'.
using System.Windows;
using System.Windows.Controls;

namespace Lanlavik.Windows.Input
{
    public class ToolBarDropDownButtonAction : ItemsControl
    {
        private IInputElement _commandTarget;

        /// <summary>The element the commands of the actions dropped down run on (null: the focused one).</summary>
        public IInputElement CommandTarget
        {
            get => _commandTarget;
            set
            {
                _commandTarget = value;
                foreach (object item in Items)
                {
                    if (item is MenuItem menuItem)
                        menuItem.CommandTarget = value;
                }
            }
        }
    }
}
