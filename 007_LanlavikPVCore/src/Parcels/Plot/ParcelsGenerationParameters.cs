/*
 * Bundles the inputs for a parcel generation run as plain settable properties with no validation
 * or defaults, so any reference-typed property left unassigned stays null.
 */
namespace Lanlavik.PV.Core.Parcels.Plot
{
    public class ParcelsGenerationParameters
    {
        public global::Lanlavik.PV.Common.Parcels.Plot.PlotCollection PlotsSource
        {
            get;
            set;
        }

        /// <summary>
        /// No range check is applied, so zero or negative values are stored as given.
        /// </summary>
        public int YearDelta
        {
            get;
            set;
        }

        public global::Lanlavik.PV.Common.Settings.ParcelsGenerationSettings ParcelsGenerationSettings
        {
            get;
            set;
        }

        public global::Lanlavik.PV.Common.List.HarvestYear.HarvestYear HarvestYearDestination
        {
            get;
            set;
        }

        public int SourceYearId
        {
            get;
            set;
        }

        /// <summary>
        /// Starts null unless assigned; `Add` throws on a duplicate key, while the indexer silently
        /// overwrites it.
        /// </summary>
        public global::System.Collections.Generic.Dictionary<global::System.Guid, global::System.Guid> CreatePlotsDictionnary
        {
            get;
            set;
        }

        public global::System.Collections.Generic.Dictionary<global::System.Guid, global::System.Guid> IsletsDictionnary
        {
            get;
            set;
        }

        public global::Lanlavik.PV.Common.UIEntityForm.ImageCollection Images
        {
            get;
            set;
        }
    }
}
