using System;
using System.Windows;
using System.Windows.Controls;

using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Map;
using Lanlavik.PV.Core.Map.UIMapForm;
using Lanlavik.Windows;

namespace Lanlavik.PV.Core.Map.ToolBar.Control {
    /// <summary>
    /// Logique d'interaction pour CutButton.xaml
    /// </summary>
    public partial class CutButton : UIControl {

        #region Constructor

        public CutButton() {
            InitializeComponent();
            Loaded += CutButton_Loaded;
        }

        private void CutButton_Loaded(Object sender, RoutedEventArgs e) {
            // The enabled state is computed once per Loaded; DataContext or module changes after
            // loading do not update it.
            IsEnabled = ComputeIsEnabled();
        }

        /// <summary>
        /// Detect if cut buttons need enable or disable state.
        /// </summary>
        private Boolean ComputeIsEnabled() {
            // The DataContext must be an IMapModule whose CurrentModule is set, otherwise the
            // whole drop-down stays disabled.
            IMapModule oMapModule = DataContext as IMapModule;
            if (oMapModule == null) { // no IMapModule bound, the button is disabled
                return false;
            }
            // Tool support is asked of the current module, not of the bound module itself.
            IMapModule currentModule = oMapModule.CurrentModule;
            if (currentModule == null) { // no current module, the button is disabled
                return false;
            }
            // Enabled if the current module can execute one of the cut tools.
            return currentModule.CanExecuteTool(MapToolKind.CutLineTool)
                || currentModule.CanExecuteTool(MapToolKind.CutBandTool)
                || currentModule.CanExecuteTool(MapToolKind.CutOutlineTool);
        }

        #endregion Constructor

        #region Dependency Properties

        /// <summary>
        /// Identifies the SheetBusinessKindKind dependency property.
        /// </summary>
        public static readonly DependencyProperty SheetBusinessKindKindProperty
            = DependencyProperty.Register("SheetBusinessKindKind", typeof(SheetBusinessKindKind), typeof(CutButton),
            new PropertyMetadata(new PropertyChangedCallback(OnSheetBusinessKindChanged)));

        /// <summary>
        /// Gets or sets the SheetBusinessKindKind property. This dependency property
        /// indicates the sheet business kind.
        /// </summary>
        public SheetBusinessKindKind SheetBusinessKindKind {
            // Until a value is set the default enum value applies and the callback has not run, so
            // the menu items keep their XAML tooltips.
            get { return (SheetBusinessKindKind)GetValue(SheetBusinessKindKindProperty); }
            set { SetValue(SheetBusinessKindKindProperty, value); }
        }

        /// <summary>
        /// The callback fires only when the value actually changes, so setting the same kind again
        /// does not rerun InitToolTip.
        /// </summary>
        private static void OnSheetBusinessKindChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e) {
            // Initialize the tooltip based on the new value
            ((CutButton)sender).InitToolTip((SheetBusinessKindKind)e.NewValue);
        }

        #endregion Dependency Properties

        #region Private Methods

        /// <summary>
        /// Method that allow to initialize or not the tooltip display.
        /// Initily the tooltip are displayed, but example for hybrid sheet business kind the tooltip need to be
        ///  not displayed.
        /// </summary>
        /// <param name="sheetBusinessKind">The sheet business kind to consider.</param>
        private void InitToolTip(SheetBusinessKindKind sheetBusinessKind) {
            // Only Standard sheets get tooltips; every other kind turns them off.
            if (sheetBusinessKind == SheetBusinessKindKind.Standard) {
                xCutLineMenuItem.ToolTip = ApplicationResources.Instance.GetString("Core.Map.UIMapForm.UIMapForm.CutLineTooltip");
                ToolTipService.SetIsEnabled(xCutLineMenuItem, true);
                xCutBandMenuItem.ToolTip = ApplicationResources.Instance.GetString("Core.Map.UIMapForm.UIMapForm.CutBandTooltip");
                ToolTipService.SetIsEnabled(xCutBandMenuItem, true);
                xCutOutlineMenuItem.ToolTip = ApplicationResources.Instance.GetString("Core.Map.UIMapForm.UIMapForm.CutOutlineTooltip");
                ToolTipService.SetIsEnabled(xCutOutlineMenuItem, true);
            } else {
                // The tooltip text is kept and only display is turned off, so switching back to
                // Standard resets the text and turns display on again.
                ToolTipService.SetIsEnabled(xCutLineMenuItem, false);
                ToolTipService.SetIsEnabled(xCutBandMenuItem, false);
                ToolTipService.SetIsEnabled(xCutOutlineMenuItem, false);
            }
        }
        #endregion Private Methods

    }
}
