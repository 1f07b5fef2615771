using System;
using Lanlavik.PV.Common.Settings;
using Lanlavik.Windows;
using Lanlavik.Windows.Host;

namespace Lanlavik.PV.Core.Parcels.Plot
{
    /// <summary>
    /// The dialog of the generation of the plots of a year from another's: shows its <see cref="ParcelsGenerationModule"/>,
    /// loaded for the farms of the filter settings given (and the active sheet of the map, when there is one).
    /// </summary>
    public partial class ParcelsGenerationForm : Progiciel.Windows.UIForm
    {
        /// <summary>
        /// The module of the generation the form shows.
        /// </summary>
        public new ParcelsGenerationModule Module
        {
            get
            {
                return (ParcelsGenerationModule)base.InternalModule;
            }

            private set
            {
                base.InternalModule = value;
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ParcelsGenerationForm" /> class.
        /// </summary>
        /// <param name="defaultFilterSettings">The filter settings of the plot screen (a copy: the generation changes its year).</param>
        /// <param name="activeSheetId">The active sheet of the map, null when none.</param>
        public ParcelsGenerationForm(DefaultFilterSettings defaultFilterSettings, Guid? activeSheetId)
        {
            InitializeComponent();

            DefaultDialogHostButton = DialogHostButton.OKCancel;
            Title = ApplicationResources.Instance.GetString("Core.Parcels.Plot.%Activity%.ParcelsGenerationForm.FormTitle");
            Module = new ParcelsGenerationModule
            {
                ParcelsGenerationDefaultFilterSettings = defaultFilterSettings,
                ActiveSheetId = activeSheetId
            };
            DataContext = Module;
            Module.LoadData();
        }
    }
}
