using Lanlavik.PV.Core.Map.UIMapForm;
using Lanlavik.Windows;
using Lanlavik.Windows.Controls;
using Lanlavik.Windows.Data;
using System.Windows;

namespace Lanlavik.PV.Core.Map.SideBar.Legend
{
    /// <summary>
    /// Interaction logic for TabLegend.xaml
    /// </summary>
    public partial class TabLegend : UIControl
    {
        #region Constructor

        /// <summary>
        /// Constructor by Default
        /// </summary>
        public TabLegend()
        {
            InitializeComponent();
            DataContextChanged += new DependencyPropertyChangedEventHandler(TabLegend_DataContextChanged);
        }

        #endregion

        #region Events

        /// <summary>
        /// Update binding source when datacontext changed
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void TabLegend_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // End edit in old ActiveSheet
            if (e.OldValue != null && e.OldValue is IMapModule && (e.OldValue as IMapModule).SheetModule.ActiveSheet != null)
            {
                (e.OldValue as IMapModule).SheetModule.ActiveSheet.EndEdit();
            }

            // Begin edit in new ActiveSheet
            if (e.NewValue != null && e.NewValue is IMapModule 
                && (e.NewValue as IMapModule).SheetModule.ActiveSheet != null
                && (e.NewValue as IMapModule).SheetModule.ActiveSheet.MapSheetSettings != null)
            {
                (e.NewValue as IMapModule).SheetModule.ActiveSheet.MapSheetSettings.BeginEdit();
            }
        }

        #endregion
    }
}
