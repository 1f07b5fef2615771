/*
 * Loads the spreading units to print into a list module and provides the grassland surface unit
 * and display format that its form shows. The constructor subscribes to the manager's format-state
 * event. The event's handler rebuilds the sort columns from MainFormatState and then from the
 * incoming state. LoadData builds a filter from DefaultFilterSettings, or from DocumentParameters
 * when that is null, and limits it to SelectedIds when any are set. It fills CurrentEntities and,
 * when no ids were set, records every loaded id as selected. The static
 * InitializeDocumentParametersBase builds the document parameters that a print run starts from.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Lanlavik.Data;
using Lanlavik.Windows.Data;
using Lanlavik.Data.FormatState;
using Lanlavik.PV.Common.Map.Spreading;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Common.Printing;
using Lanlavik.PV.Common.List.Unit;
using Lanlavik.PV.Common.Parcels;
using Lanlavik.PV.Common.Parcel;
using Lanlavik.PV.Core.List.Unit;
using Lanlavik.PV.Core.Map.Spreading;
using Lanlavik.PV.Engine.Printing;
using Lanlavik.PV.Core.Settings;
using Lanlavik.PV.Core.UI;


namespace Lanlavik.PV.Core.Printing
{
    public class SelectedSpreadingUnitModule : UIListModule<LookupSpreadingUnit, EntityViewBase<LookupSpreadingUnit>>, ISelectionModule
    {
        /// <summary>
        /// Stays null until the format-state handler fills it or a caller assigns SortedColumns.
        /// </summary>
        private List<SortedColumn> _sortedColumns = null;

        // Unité de surface
        private LookupUnit _surfaceLookupUnit = null;

        // Format d'affichage de la surface
        private string _surfaceFormat = null;

        #region Properties

        /// <summary>
        /// Gets or sets the Lanlavik.Data.FormatState.MainFormatState value.
        /// </summary>
        public MainFormatState MainFormatState { get; set; }

        /// <summary>
        /// Liste des identifiants des unités d'épandage sélectionnées.
        /// </summary>
        public List<Guid> SelectedIds { get; set; }

        /// <summary>
        /// Liste des identifiants des Exploitations sélectionnées.
        /// </summary>
        public List<Guid> FarmIds { get; set; }

        /// <summary>
        /// Gets or sets the settings used to generate the document.
        /// </summary>
        public DocumentParametersBase DocumentParameters { get; set; }
        /// <summary>
        /// Gets or sets the SortedColumns value.
        /// </summary>
        public List<SortedColumn> SortedColumns
        {
            get { return _sortedColumns; }
            set { _sortedColumns = value; }
        }

        public DefaultFilterSettings DefaultFilterSettings { get; set; }

        // Configuration d'affichage de voyeurs pour le module des unitées d'épandage
        private static UnitSettings UnitSettings
        {
            get
            {
                return SettingsManager.GetSettings<UnitSettings>();
            }
        }

        /// <summary>
        /// Unité de surface pour les prairies.
        /// </summary>
        public LookupUnit SurfaceLookupUnit
        {
            get
            {
                // The unit is looked up on first read and cached. If the provider returns null,
                // the lookup runs again on the next read.
                if (_surfaceLookupUnit == null)
                {
                    // Type de mesure de la surface d'un parcellaire pour les prairie
                    PlotKindSurfaceUnitType plotKindType = PlotKindSurfaceUnitType.MoweableArea;

                    // First throws InvalidOperationException when the settings hold no entry for
                    // the mowable-area plot kind.
                    Guid unitId = UnitSettings.PlotKindSurfaceUnitCollection.First(item => item.PlotKindId == (int)plotKindType).UnitId;

                    _surfaceLookupUnit = InstanceFor<LookupUnitDataProvider>(LookupUnitDataProvider.ApplicationDescription).GetEntity(unitId);
                }
                return _surfaceLookupUnit;
            }
        }

        /// <summary>
        /// Format d'affichage de la surface d'une prairie
        /// </summary>
        public string SurfaceFormat
        {
            get
            {
                // The format is computed once from the settings on first read, so later changes to
                // the settings are not picked up.
                if (_surfaceFormat == null)
                    _surfaceFormat = ParcelRule.SurfaceFormat(UnitSettings, PlotKindSurfaceUnitType.MoweableArea);
                return _surfaceFormat;
            }
        }

        #endregion

        public SelectedSpreadingUnitModule()
            : this(null, null) { }

        public SelectedSpreadingUnitModule(MainFormatState mainFormatState, DefaultFilterSettings defaultFilterSettings)
        {
            // A null argument leaves MainFormatState at its default. The parameterless constructor
            // passes null for both arguments.
            if (mainFormatState != null)
                this.MainFormatState = mainFormatState;

            // Every constructor path subscribes, so the sort columns are rebuilt each time the
            // manager loads a format state.
            this.Manager.LoadFormatState += new EventHandler<FormatStateEventArgs>(Manager_LoadFormatState);

            if (defaultFilterSettings != null)
                this.DefaultFilterSettings = defaultFilterSettings;
        }

        private void Manager_LoadFormatState(object sender, FormatStateEventArgs e)
        {
            // The module's own MainFormatState gives the starting columns, and the event's state
            // is then applied on top of them.
            _sortedColumns = FormatStateHelperPV.GetSortedColumns(MainFormatState);
            BusinessResult result = new BusinessResult();
            // Passing by ref lets the helper replace the column list and add violations to result.
            FormatStateHelperPV.ApplySortFormatState(e.MainFormatState, ref _sortedColumns, ref result);
            this.CheckBusinessResult(result);
        }

        public void LoadData()
        {

            LookupSpreadingUnitFilter filter = new LookupSpreadingUnitFilter();
            // DefaultFilterSettings takes precedence. When it is null, DocumentParameters must
            // already be set, or this line throws.
            if (this.DefaultFilterSettings == null)
            {
                filter.FarmIds = this.DocumentParameters.DefaultFilterSettings.FarmIds;
            }
            else
            {
                filter.FarmIds = this.DefaultFilterSettings.FarmIds;
            }
            
            
            // All units are loaded at Complete level unless a selection narrows the load.
            filter.LoadingLevel = LoadingLevel.Complete;

            if (!EnumerableHelper.IsNullOrEmpty(this.SelectedIds))
            {
                filter.LoadingLevel = LoadingLevel.Custom;
                // The HashSet collapses duplicate selected ids.
                filter.IdsToLoad = new HashSet<Guid>(this.SelectedIds);
            }

            BusinessResult<IEnumerable<LookupSpreadingUnit>> br = InstanceFor<LookupSpreadingUnitDataProvider>().GetEntities(filter);
            CheckBusinessResult(br);
            // When the result has violations, CurrentEntities and SelectedIds are left as they
            // were.
            if (!br.HasViolations())
            {
                CurrentEntities.LoadFrom(br.Value.ToList());

                // For example, if SelectedIds is null and three units load, SelectedIds becomes
                // those three ids, so the next LoadData call loads only them at Custom level.
                if (EnumerableHelper.IsNullOrEmpty(this.SelectedIds))
                {
                    this.SelectedIds = br.Value.Select(item => item.Id).ToList();
                }
            }
        }

        /// <summary>
        /// Builds one concept entry keyed SelectedEnvironementReference_1 that carries the caller's
        /// selected ids with no sort columns, and wraps it in otherwise empty parameters.
        /// </summary>
        public static DocumentParametersBase InitializeDocumentParametersBase(DocumentPrintingParameters documentPrintingParameters)
        {
            SelectedConceptParameters selectedConceptParameters = new SelectedConceptParameters();
            selectedConceptParameters.ReportConceptKind = ReportConceptKinds.SelectedEnvironementReference_1;
            selectedConceptParameters.SelectedIds = documentPrintingParameters.SelectedIds;
            selectedConceptParameters.SortedColumns = null;

            DocumentParametersBase documentParameters = new DocumentParametersBase
            {
                DataContext = null,
                DocumentIds = new List<Guid>(),
                UniqueFieldsParameters = new UniqueFieldsParameters(),
                SelectedConceptDictionary = new Dictionary<ReportConceptKinds, SelectedConceptParameters>()
            };

            documentParameters.SelectedConceptDictionary.Add(ReportConceptKinds.SelectedEnvironementReference_1, selectedConceptParameters);

            // Filter settings come from a Clone of the input filter's settings when both are
            // present, and otherwise from a Clone of the global context defaults.
            if (documentPrintingParameters.InputFilter != null && documentPrintingParameters.InputFilter.DefaultFilterSettings != null)
            {
                documentParameters.DefaultFilterSettings = documentPrintingParameters.InputFilter.DefaultFilterSettings.Clone();
            }
            else
            {
                documentParameters.DefaultFilterSettings = PVContextManager.DefaultFilterSettings.Clone();
            }

            return documentParameters;
        }
    }
}
