using System;
using System.Collections.Generic;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.Progiciel.Windows;
namespace Lanlavik.PV.Core.Parcels.Plot
{
    /// <summary>
    /// InputGroupedPlotForm.xaml
    /// </summary>
    public partial class InputGroupedPlotForm : UIForm
    {
        private void InitializeModule()
        {
            Module = new InputGroupedPlotModule();
        }

        /// <summary>
        /// Gets or sets the module.
        /// </summary>
        /// <value>
        /// The module.
        /// </value>
        public InputGroupedPlotModule Module
        {
            get { return (InputGroupedPlotModule)InternalModule; }
            set { InternalModule = value; }
        }

        /// <summary>
        /// init class
        /// </summary>
        public InputGroupedPlotForm(GroupedPlotFilter groupedPlotFilter)
        {
            // Controls must exist before the module is attached.
            InitializeComponent();
            InitializeModule();

            // The filter is set before LoadData, since loading reads it.
            Module.GroupedPlotFilter = groupedPlotFilter;
            Module.LoadData();
        }

        /// <summary>
        /// Gets the added plots ids.
        /// </summary>
        /// <returns></returns>
        public List<Guid> GetAddedPlotsIds()
        {
            // Never returns null: an empty list stands for no plots added.
            return Module.AddedPlotsIds ?? new List<Guid>();
        }
    }
}
