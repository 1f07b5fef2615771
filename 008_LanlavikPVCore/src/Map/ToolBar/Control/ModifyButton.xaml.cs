/*
 * Toolbar control whose constructor builds the content declared in ModifyButton.xaml through
 * InitializeComponent, then subscribes ModifyButton_Loaded to the Loaded event raised when the
 * control is laid out.
 */
using System;
using System.Windows;
using System.Windows.Controls;

using Lanlavik.Windows;

namespace Lanlavik.PV.Core.Map.ToolBar.Control {
    /// <summary>
    /// Logique d'interaction pour ModifyButton.xaml
    /// </summary>
    public partial class ModifyButton : UIControl {

        #region Constructor

        public ModifyButton() {
            InitializeComponent();
            Loaded += ModifyButton_Loaded;
        }

        private void ModifyButton_Loaded(Object sender, RoutedEventArgs e) {
        }

        #endregion Constructor
    }
}
