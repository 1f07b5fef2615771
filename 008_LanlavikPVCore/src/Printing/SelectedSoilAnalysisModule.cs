/*
 * Loads the soil analyses selected for printing at the Range info level, then the farm groups and
 * laboratories they reference, and builds print-engine parameters for a soil analysis report.
 * LoadData fills the current entities from the input soil analysis service before LoadCache runs,
 * because LoadCache reads its ids from those entities. When the manager raises its format-state
 * event, the sort columns held in MainFormatState are applied. The static
 * InitializeDocumentParametersBase needs no instance and reads only the printing parameters it is
 * given.
 */
using System.Collections.Generic;
using Lanlavik.Data.FormatState;
using Lanlavik.PV.Common.Analysis.SoilAnalysis;
using Lanlavik.PV.Core.Analysis.SoilAnalysis;
using Lanlavik.PV.Core.Analysis.SoilAnalysis.InputSoilAnalysis;
using Lanlavik.PV.Core.Third.ExternalThird;
using Lanlavik.PV.Core.Third.Farm;
using Lanlavik.PV.Core.UI;
using Lanlavik.PV.Common.Third.ExternalThird;
using Lanlavik.PV.Common.Third.Farm;
using Lanlavik.ServiceModel;
using Lanlavik.Windows.Data;
using System.Linq;
using System;
using Lanlavik.Windows.Data.Internal;
using Lanlavik.Data;
using Lanlavik.PV.Common;

namespace Lanlavik.PV.Core.Printing
{
	public class SelectedSoilAnalysisModule : UIListModule<Lanlavik.PV.Common.Analysis.SoilAnalysis.SoilAnalysis, SoilAnalysisView>,
		ISelectionModule
	{
		public MainFormatState MainFormatState { get; set; }

		/// <summary>
		/// Must be set before LoadData: building the HashSet from a null list throws
		/// ArgumentNullException, and duplicate ids collapse into one.
		/// </summary>
		public List<System.Guid> SelectedIds { get; set; }

		public SelectedSoilAnalysisModule()
		{
			// Subscribed once for each instance, in the constructor.
			this.Manager.LoadFormatState += Manager_LoadFormatState;
		}

		private void Manager_LoadFormatState(object sender, FormatStateEventArgs e)
		{
			Lanlavik.Data.BusinessResult businessResult = default(Lanlavik.Data.BusinessResult);
			
			// Columns are read from this module's MainFormatState and passed by reference with the
			// event's format state; the business result starts at its default value and is checked
			// after the apply.
			List<SortedColumn> sortedColumns = FormatStateHelperPV.GetSortedColumns(MainFormatState);
			FormatStateHelperPV.ApplySortFormatState(e.MainFormatState, ref sortedColumns, ref businessResult);
			
			CheckBusinessResult(businessResult);
		}

		public void LoadData()
		{
			SoilAnalysisFilter filter = new SoilAnalysisFilter();
			filter.LoadingLevel = Lanlavik.PV.Common.LoadingLevel.Yield;
			filter.Ids = new HashSet<System.Guid>(this.SelectedIds);
			filter.SoilAnalysisInfoLevels = SoilAnalysisInfoLevels.Range;
			var businessResultServiceCall =
				ServiceProviderHelper<IInputSoilAnalysisService>.Instance.LoadSoilAnalyses(filter);
			// The service result is checked before its Value is loaded into the current entities.
			CheckBusinessResult(businessResultServiceCall);
			CurrentEntities.LoadFrom(businessResultServiceCall.Value);
			LoadCache();
		}

		private void LoadCache()
		{
			Lanlavik.Data.BusinessResult businessResult = default(Lanlavik.Data.BusinessResult);
			Lanlavik.PV.Common.Third.Farm.LookupFarmGroupFilter lookupFarmGroupFilter =
				new Lanlavik.PV.Common.Third.Farm.LookupFarmGroupFilter()
				{
					LoadingLevel = Lanlavik.PV.Common.LoadingLevel.Yield,
					IdsToLoad = new HashSet<System.Guid>(CurrentEntities.Select((Lanlavik.PV.Common.Analysis.SoilAnalysis.SoilAnalysis item) => item.Description.FarmGroupId)
						.Where((System.Guid id) => id != System.Guid.Empty))
				};
			// The returned entities are not kept here. The single business result variable is
			// checked right after each call, before the next call overwrites it.
			this.InstanceFor<LookupFarmGroupDataProvider>(LookupFarmGroupDataProvider.Description).GetEntities(lookupFarmGroupFilter, out businessResult);
			CheckBusinessResult(businessResult);
			Lanlavik.PV.Common.Third.ExternalThird.LookupExternalThirdFilter lookupExternalThirdFilter =
				new Lanlavik.PV.Common.Third.ExternalThird.LookupExternalThirdFilter()
				{
					LoadingLevel = Lanlavik.PV.Common.LoadingLevel.Yield,
					IdsToLoad = new HashSet<System.Guid>(
						CurrentEntities.Select((Lanlavik.PV.Common.Analysis.SoilAnalysis.SoilAnalysis item) => item.Description.LaboratoryId.GetValueOrDefault())
							.Where((System.Guid id) => id != System.Guid.Empty))
				};
			this.InstanceFor<LookupExternalThirdDataProvider>(Core.Third.ExternalThird.LookupExternalThirdDataProvider.Description).GetEntities(lookupExternalThirdFilter, out businessResult);
			CheckBusinessResult(businessResult);
		}

		public static Lanlavik.PV.Engine.Printing.DocumentParametersBase InitializeDocumentParametersBase(
			Lanlavik.PV.Common.Printing.DocumentPrintingParameters documentPrintingParameters)
		{
			Lanlavik.PV.Engine.Printing.SelectedConceptParameters selectedConceptParameters =
				new Lanlavik.PV.Engine.Printing.SelectedConceptParameters();
			selectedConceptParameters.ReportConceptKind = Lanlavik.PV.Common.Printing.ReportConceptKinds.SoilAnalysis;
			selectedConceptParameters.SelectedIds = documentPrintingParameters.SelectedIds;
			// The report gets no sort columns, no data context and an empty document id list, and
			// its dictionary has a single entry keyed by SoilAnalysis.
			selectedConceptParameters.SortedColumns = null;
			Lanlavik.PV.Engine.Printing.DocumentParametersBase documentParametersBase =
				new Lanlavik.PV.Engine.Printing.DocumentParametersBase();
			documentParametersBase.DataContext =
				null;
			documentParametersBase.DocumentIds = new List<System.Guid>();
			documentParametersBase.UniqueFieldsParameters =
				new Lanlavik.PV.Engine.Printing.UniqueFieldsParameters();
			documentParametersBase.SelectedConceptDictionary =
				new Dictionary<Lanlavik.PV.Common.Printing.ReportConceptKinds, Lanlavik.PV.Engine.Printing.SelectedConceptParameters>();
			documentParametersBase.SelectedConceptDictionary.Add(
				Lanlavik.PV.Common.Printing.ReportConceptKinds.SoilAnalysis, selectedConceptParameters);
			// Example: a null InputFilter, or one whose DefaultFilterSettings is null, yields a
			// clone of the PVContextManager defaults; otherwise the input's own settings are
			// cloned.
			documentParametersBase.DefaultFilterSettings =
				documentPrintingParameters.InputFilter != null &&
				documentPrintingParameters.InputFilter.DefaultFilterSettings != null
					? documentPrintingParameters.InputFilter.DefaultFilterSettings.Clone()
					: PV.Common.PVContextManager.DefaultFilterSettings.Clone();
			return documentParametersBase;
		}
	}
}
