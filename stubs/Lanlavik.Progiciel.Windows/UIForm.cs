// Stand-in for the maker's framework class Lanlavik.Progiciel.Windows.UIForm (assembly IP.Windows): a screen (form) of a
// module, shown by the host; the contextual tabs it brings to the ribbon are its ContextualTabs.
using System.Collections.ObjectModel;
using System.Windows.Controls;
using Lanlavik.Windows.Input;

namespace Lanlavik.Progiciel.Windows
{
    public class UIForm : UserControl
    {
        /// <summary>The ribbon tabs the form shows while it is active.</summary>
        public Collection<ToolBarTabAction> ContextualTabs { get; } = new Collection<ToolBarTabAction>();
    }
}
