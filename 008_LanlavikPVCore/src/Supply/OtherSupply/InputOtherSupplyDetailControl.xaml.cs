/*
 * Builds the other-supplies detail view and delays creating the synthesis tab's content until that
 * tab is first selected.
 */
using Lanlavik.Windows;
using Lanlavik.Windows.Controls;

namespace Lanlavik.PV.Core.Supply.OtherSupply
{
    /// <summary>
    /// Représente une fourniture d'un jeu de données.
    /// </summary>
    public partial class InputOtherSupplyDetailControl : UIControl
    {
        #region Constructeurs

        /// <summary>
        /// Initialisation du détail de fournitures diverses
        /// </summary>
        public InputOtherSupplyDetailControl()
        {
            InitializeComponent();

            xTabControl.SelectionChanged += XTabControl_SelectionChanged;
        }

        private void XTabControl_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            // A change that adds nothing, such as a pure deselection, has no tab to fill.
            if (e.AddedItems.Count == 0)
            {
                return;
            }

            ExtendedTabItem tabItem = e.AddedItems[0] as ExtendedTabItem;
            // SelectionChanged is a routed event, so it can bubble up from selectors inside the
            // tabs; the cast and name check skip those. A null Content means the synthesis tab has
            // never been built, so the control is created only once.
            if (tabItem != null && tabItem.Content == null && tabItem.Name == nameof(xSynthesisTabItem))
            {
                tabItem.Content = new Core.SynthesisControl.SynthesisControl();
            }
        }
        #endregion
    }
}
