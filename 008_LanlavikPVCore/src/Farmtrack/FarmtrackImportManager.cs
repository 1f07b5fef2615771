using System.ComponentModel;
using Lanlavik.PV.Common.Farmtrack;
using Lanlavik.PV.Common.Settings;

namespace Lanlavik.PV.Core.Farmtrack
{
    /// <summary>
    /// Runs the download of the Farmtrack data of a farm: its wizard asks the import's parameters (the farm and harvest
    /// year of the filter, the settings' tracker account and threshold), then the data are downloaded into a file
    /// (<see cref="FarmtrackFilePath"/>) that the action screen imports.
    /// </summary>
    public class FarmtrackImportManager
    {
        /// <param name="filter">The farm (the first one) and harvest year the data are downloaded for.</param>
        /// <param name="settings">The farm's Farmtrack settings (its token, tracker account and threshold).</param>
        public FarmtrackImportManager(DefaultFilterSettings filter, FarmtrackSettings settings)
        {
            FarmtrackHelper = new FarmtrackHelper();
            FarmtrackImportVisualCommunication = new FarmtrackImportVisualCommunication
            {
                FarmtrackImportParameters = new FarmtrackImportParam
                {
                    FarmId = filter.FarmIds[0],
                    HarvestYearId = filter.HarvestYearId,
                    BeginDate = settings.LastImportDate,
                    GeofenceThreshold = settings.GeofenceThreshold,
                    ResourceId = settings.ResourceId,
                    Token = settings.Token
                }
            };
        }

        /// <summary>The communication with the import's wizard.</summary>
        public FarmtrackImportVisualCommunication FarmtrackImportVisualCommunication { get; }

        /// <summary>The parameters of the import (the dates the user chose...).</summary>
        public FarmtrackImportParam FarmtrackImportParameters
        {
            get { return FarmtrackImportVisualCommunication.FarmtrackImportParameters; }
        }

        /// <summary>The client of the Farmtrack service (whether the user canceled).</summary>
        public FarmtrackHelper FarmtrackHelper { get; }

        /// <summary>The file the data were downloaded into (none when nothing was downloaded).</summary>
        public string FarmtrackFilePath { get; private set; }

        /// <summary>
        /// Opens the wizard, whose wait downloads the data; afterwards tells whether the user canceled.
        /// </summary>
        public void Execute()
        {
            FarmtrackImportVisualCommunication.FarmtrackImportTreatmentCallback = DownloadTreatment;
            FarmtrackImportVisualCommunication.StartWizard();
            FarmtrackHelper.Cancel = FarmtrackImportVisualCommunication.IsCanceled;
        }

        /// <summary>
        /// The download (the wizard's wait): the data of the parameters chosen, into a file.
        /// </summary>
        private void DownloadTreatment(object sender, DoWorkEventArgs e)
        {
            FarmtrackFilePath = FarmtrackHelper.DownloadData(FarmtrackImportVisualCommunication.FarmtrackImportParameters);
        }
    }
}
