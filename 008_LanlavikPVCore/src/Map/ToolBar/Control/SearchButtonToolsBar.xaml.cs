using System;
using System.Windows.Controls;

using Lanlavik.PV.Common;
using Lanlavik.PV.Core.Map.UIMapForm;
using Lanlavik.Rights;
using Lanlavik.Windows;
using Lanlavik.Windows.Rights;

namespace Lanlavik.PV.Core.Map.ToolBar.Control {
    /// <summary>
    /// Logique d'interaction pour SearchButtonToolsBar.xaml
    /// </summary>
    public partial class SearchButtonToolsBar : UIControl {

        /// <summary>
        /// The button layout is fixed once here from the rights held at construction; later rights
        /// changes are not picked up.
        /// </summary>
        public SearchButtonToolsBar() {
            InitializeComponent();
            InitializeButton();
        }

        /// <summary>
        /// Counts the search functions "54", "77" and "229" whose right is not Denied, so the
        /// result is 0 to 3.
        /// </summary>
        public static int SearchCount {
            get {
                Int32 iCount = 0;
                if (FunctionManager.Instance.GetFunction("54").RightType != RightType.Denied) {
                    iCount++;
                }
                if (FunctionManager.Instance.GetFunction("77").RightType != RightType.Denied) {
                    iCount++;
                }

                if (FunctionManager.Instance.GetFunction("229").RightType != RightType.Denied) {
                    iCount++;
                }
                return iCount;
            }
        }
        #region Private Methods

        /// <summary>
        /// Edit the tool bar button depending if there is one button or some button.
        /// </summary>
        private void InitializeButton() {
            // With a count of 0 neither button is wired, and nothing is assigned to either button
            // here.
            if (SearchCount == 1) {
                InitializeToolBarButton();
            } else if (SearchCount > 1) {
                // SearchCount is evaluated again here, so each function's right is read a second
                // time.
                InitializeDropDownButton();
            }
        }

        /// <summary>
        /// Initialize the toolbar buton when there is only one function.
        /// </summary>
        private void InitializeToolBarButton() {
            // The checks run in the same order as in SearchCount, so with exactly one right held
            // exactly one branch matches.
            if (FunctionManager.Instance.GetFunction("54").RightType != RightType.Denied) {
                xSearchToolBarExtendedButton.CommandParameter = Concept.FindPlot;
            } else if (FunctionManager.Instance.GetFunction("77").RightType != RightType.Denied) {
                xSearchToolBarExtendedButton.CommandParameter = Concept.SearchApplication;
            } else if (FunctionManager.Instance.GetFunction("229").RightType != RightType.Denied) {
                xSearchToolBarExtendedButton.CommandParameter = Concept.SearchAttributeInformation;
            }
        }

        /// <summary>
        /// Initialize toolbar buttons when there is more than one function.
        /// </summary>
        private void InitializeDropDownButton() {
            // Only this path opens the popup; in the single-right case the drop-down button is
            // never hooked.
            xSearchToolBarDropDownExtendedButton.Click += SearchToolBarDropDownExtendedButton_Click;
        }

        #endregion Private Methods

        /// <summary>
        /// Close popup on click menu item
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void MenuItem_Click(object sender, System.Windows.RoutedEventArgs e) {
            // Each menu item shares this handler, so any choice closes the popup.
            xPopupSearchButton.IsOpen = false;
        }

        private void SearchToolBarDropDownExtendedButton_Click(object sender, System.Windows.RoutedEventArgs e) {
            xPopupSearchButton.IsOpen = true;
        }

    }
}
