/*
 * Code-behind for the soil analysis detail control. At construction the element content class
 * column is sized from the user's rights. Once the control is loaded, if the bound analysis is
 * being added, the tab control switches to its first tab and is given write rights whatever the
 * current rights are.
 */
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using Lanlavik.Rights;
using Lanlavik.Windows;
using Lanlavik.Windows.Rights;

namespace Lanlavik.PV.Core.Analysis.SoilAnalysis
{
    /// <summary>
    /// Interaction logic for InputSoilAnalysisDetailControl.xaml
    /// </summary>
    public partial class InputSoilAnalysisDetailControl : UIControl
    {
        public InputSoilAnalysisDetailControl()
        {
            this.InitializeComponent();
            Loaded += InputSoilAnalysisDetailControl_Loaded;
            this.elementContentClassColumn.Width = GetWidthColumnSoilAnalysisElementClass();
            
        }
        /// <summary>
        /// Returns 100 only when the function looked up under "238" exists and grants Write.
        /// Otherwise it returns 0, which collapses the column.
        /// </summary>
        private static int GetWidthColumnSoilAnalysisElementClass()
        {
            if (FunctionManager.Instance.GetFunction("238") != null && FunctionManager.Instance.GetFunction("238").RightType == RightType.Write)
            {
                return 100;
            }
            return 0;
        }

        private void InputSoilAnalysisDetailControl_Loaded( object sender, RoutedEventArgs e )
        {
            if (DataContext != null)
            {
                // The data context may be a list view of soil analyses, in which case its current
                // item is checked, or a single soil analysis view. In both cases IsAdding must be
                // true.
                if( ( ( DataContext is Lanlavik.Windows.Data.ListView<Lanlavik.PV.Core.Analysis.SoilAnalysis.InputSoilAnalysis.SoilAnalysisView> ) && ( (DataContext as Lanlavik.Windows.Data.ListView<Lanlavik.PV.Core.Analysis.SoilAnalysis.InputSoilAnalysis.SoilAnalysisView>).CurrentItem != null) && ( ((DataContext as Lanlavik.Windows.Data.ListView<Lanlavik.PV.Core.Analysis.SoilAnalysis.InputSoilAnalysis.SoilAnalysisView>).CurrentItem).IsAdding ) ) ||
                ( ( DataContext is Lanlavik.PV.Core.Analysis.SoilAnalysis.InputSoilAnalysis.SoilAnalysisView ) && ( ((DataContext as Lanlavik.PV.Core.Analysis.SoilAnalysis.InputSoilAnalysis.SoilAnalysisView)).IsAdding ) ) )
                {
                    this.xSoilAnalysisTabControl.SelectedIndex = 0;
                    FunctionManager.SetOverrideRightType( this.xSoilAnalysisTabControl, RightType.Write );
                }
            }
        }
    }
}
