/*
 * Hooks the theme lookup in the legend so that, when it initializes, it loads full dependents and
 * is narrowed to the business kind of the map module's active sheet. The constructor registers the
 * handler on the lookup's Initialize event, and the handler reads the sheet through Module, which
 * is the DataContext taken as an IMapModule.
 */
using System.Windows.Controls;
using Lanlavik.IC.Common;
using Lanlavik.PV.Core.Map.Representation;
using Lanlavik.PV.Core.Map.UIMapForm;
using Lanlavik.Windows.Controls;
using Lanlavik.Windows;
using Lanlavik;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Lookup;
using Lanlavik.PV.Common.Map;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Lookups;
using System;

namespace Lanlavik.PV.Core.Map.SideBar.Legend
{
    /// <summary>
    /// Interaction logic for LegendDisplayControl.xaml
    /// </summary>
    public partial class LegendDisplayControl : UIControl
    {
        #region Constructor

        /// <summary>
        /// Constructor by default
        /// </summary>
        public LegendDisplayControl()
        {
            InitializeComponent();
            // Registered after InitializeComponent, which creates xLookupTheme, the key used to
            // find this lookup's events.
            LookupThemeModule.LookupEvents[xLookupTheme].Initialize += new EventHandler<InitializeLookupModuleEventArgs<LookupThemeFilter>>(TabLegend_Initialize);
        }

        #endregion

        #region Properties

        /// <summary>
        /// Datacontext typed
        /// </summary>
        public IMapModule Module
        {
            get { return DataContext as IMapModule; }
        }

        #endregion

        #region EventHandler

        /// <summary>
        /// Initialize lookup theme
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void TabLegend_Initialize(object sender, InitializeLookupModuleEventArgs<LookupThemeFilter> e)
        {
            // Parameters change only when filter params are supplied or the trigger is Open; any
            // other trigger leaves them as they are.
            if (e.FilterParams != null || e.CurrentTrigger == InitializeTrigger.Open)
            {
                e.Params.LoadingLevel = LoadingLevel.FullDependents;
                // Module is null when DataContext is not an IMapModule, so this line needs that
                // DataContext. With no active sheet, the business kind filter stays unset.
                if (Module.SheetModule.ActiveSheet != null)
                {
                    e.Params.SheetBusinessKindId = Module.SheetModule.ActiveSheet.LookupSheet.SheetBusinessKind.Id;
                }
            }
        }

        #endregion
    }
}
