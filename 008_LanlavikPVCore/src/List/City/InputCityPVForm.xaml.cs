using System.Collections.Generic;
using System.ComponentModel;
using Lanlavik.ComponentModel;
using Lanlavik.Data;
using Lanlavik.PV.Core.List.City.InputCityPV;
using Lanlavik.PV.Core.UIEntityForm;
using Lanlavik.PV.Common.List.City;
using Lanlavik.Windows;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.Internal;

namespace Lanlavik.PV.Core.List.City
{
    /// <summary>
    /// Formulaire de saisie pour les villes
    /// </summary>
    public partial class InputCityPVForm : Lanlavik.PV.Core.UIEntityForm.UIEntityForm
    {
        #region Module
        /// <summary>
        /// Initialise le module de saisie des villes
        /// </summary>
        void InitializeModule()
        {
            Module = new InputCityPVModule();
        }
        /// <summary>
        /// Gets or sets the module.
        /// </summary>
        /// <value>The module.</value>
        public InputCityPVModule Module
        {
            get
            {
                return (InputCityPVModule)InternalModule;
            }
            set
            {
                // Both backing members get the same module. The getter reads InternalModule and
                // casts it, so setting only one would leave them out of step.
                InternalPVModule = value;
                InternalModule = value;
            }
        }
        #endregion
        /// <summary>
        /// Constructeur
        /// </summary>
        public InputCityPVForm()
        {
            InitializeComponent();
            // The module must exist before the binding below, because the binding uses it as its
            // Source.
            InitializeModule();
            // The header of the code column follows the module's CityCodeLabel one way. The
            // resource string is shown whenever the binding cannot supply a value.
            System.Windows.Data.BindingOperations.SetBinding(xCityPVCode, Microsoft.Windows.Controls.DataGridColumn.HeaderProperty, new System.Windows.Data.Binding("CityCodeLabel")
            {
                Mode = System.Windows.Data.BindingMode.OneWay,
                FallbackValue = ApplicationResources.Instance.GetString("Core.List.City.InputCityPVForm.CityCodeFR"),
                Source = Module
            });


            this.IsSearchControlEnabled = true;
            // These names must match the x:Name of the grid columns in the XAML. Renaming a column
            // without updating this list drops it from search.
            this.SearchColumnNames = new List<string>() { "xCityPVName", "xCityPVCode", "xCityPVPostalCode" };

        }
        /// <summary>
        /// Loads the data.
        /// </summary>
        /// <returns>A boolean.</returns>
        protected override bool LoadData()
        {

            Module.LoadData();

            return true;
        }

        /// <summary>
        /// Called when [closing].
        /// </summary>
        /// <param name="e">The <see cref="CancelEventArgs"/> instance containing the event data.</param>
        public override void OnClosing(CancelEventArgs e)
        {
            // The module is detached from its location-kind source before the base closing logic
            // runs.
            Module.UnCableGetLocationKind();
            base.OnClosing(e);
        }
    }
}
