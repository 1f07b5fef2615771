/*
 * Loads the islets whose ids were selected for printing, together with the farms they reference,
 * and builds print-engine parameters for an islet report. LoadData asks the input islet service
 * for the selected ids, fills the current entities and then requests their farms through
 * LoadCache. The surface unit and surface format are resolved lazily from the unit settings for
 * the islet plot kind. When the manager raises its format-state event, the sort columns held in
 * MainFormatState are applied. The static InitializeDocumentParametersBase needs no instance and
 * reads only the printing parameters it is given.
 */
using System.Collections.Generic;
using System.Linq;
using Lanlavik.Data.FormatState;
using Lanlavik.PV.Common.List.Unit;
using Lanlavik.PV.Common.Parcel;
using Lanlavik.PV.Common.Parcels;
using Lanlavik.PV.Common.Parcels.Islet;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Core.List.Unit;
using Lanlavik.PV.Core.Settings;
using Lanlavik.PV.Core.UI;
using Lanlavik.ServiceModel;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.Internal;
using Lanlavik.PV.Core.Parcels.Islet;
using Lanlavik.PV.Core.Parcels.Islet.InputIslet;

namespace Lanlavik.PV.Core.Printing
{
	public class SelectedIsletModule : UIListModule<Islet, IsletView>, ISelectionModule
	{
		public MainFormatState MainFormatState { get; set; }

		/// <summary>
		/// Must be set before LoadData: building the HashSet from a null list throws
		/// ArgumentNullException, and duplicate ids collapse into one.
		/// </summary>
		public List<System.Guid> SelectedIds { get; set; }

		private LookupUnit _surfaceLookupUnit;

		private string _surfaceFormat;

		/// <summary>
		/// Expression-bodied, so SettingsManager is asked for the settings on every access instead
		/// of once.
		/// </summary>
		private static UnitSettings UnitSettings => SettingsManager.GetSettings<UnitSettings>();

		public LookupUnit SurfaceLookupUnit
		{
			get
			{
				// Lazy cache: resolved on the first read and reused after that; if GetEntity
				// yields null, the lookup runs again on the next read.
				if (_surfaceLookupUnit == null)
				{
					PlotKindSurfaceUnitType plotKindId = PlotKindSurfaceUnitType.Islet;
					// First throws InvalidOperationException when no entry has a PlotKindId equal
					// to the integer value of the Islet kind.
					var id =
						UnitSettings.PlotKindSurfaceUnitCollection.First((PlotKindSurfaceUnit item) =>
							item.PlotKindId == (int)plotKindId).UnitId;
					_surfaceLookupUnit = InstanceFor<LookupUnitDataProvider>(LookupUnitDataProvider.ApplicationDescription)
						.GetEntity(id);
				}

				return _surfaceLookupUnit;
			}
		}

		public string SurfaceFormat
		{
			get
			{
				// Computed on the first read from the islet plot kind's unit settings, then served
				// from the field.
				if (_surfaceFormat == null)
				{
					_surfaceFormat = ParcelRule.SurfaceFormat(UnitSettings, PlotKindSurfaceUnitType.Islet);
				}

				return _surfaceFormat;
			}
		}

		public SelectedIsletModule()
		{
			Manager.LoadFormatState += Manager_LoadFormatState;
		}

		private void Manager_LoadFormatState(object sender, FormatStateEventArgs e)
		{
			Lanlavik.Data.BusinessResult businessResult = default(Lanlavik.Data.BusinessResult);
			
			// Columns are read from this module's MainFormatState and passed by reference with the
			// event's format state; the business result starts at its default value and is checked
			// only after the apply.
			List<SortedColumn> sortedColumns = Lanlavik.PV.Common.FormatStateHelperPV.GetSortedColumns(MainFormatState);
			Lanlavik.PV.Common.FormatStateHelperPV.ApplySortFormatState(e.MainFormatState, ref sortedColumns, ref businessResult);
			
			CheckBusinessResult(businessResult);
		}

		public void LoadData()
		{
			IsletFilter filter = new IsletFilter();
			filter.LoadingLevel = Lanlavik.PV.Common.LoadingLevel.Yield;
			filter.Ids = new HashSet<System.Guid>(SelectedIds);
			var businessResultServiceCall =
				ServiceProviderHelper<IInputIsletService>.Instance.Load(filter);
			// The service result is checked before its Value is loaded into the current entities.
			CheckBusinessResult(businessResultServiceCall);
			CurrentEntities.LoadFrom(businessResultServiceCall.Value);
			LoadCache();
		}

		private void LoadCache()
		{
			Lanlavik.Data.BusinessResult businessResult = default(Lanlavik.Data.BusinessResult);
			// Farm ids come from every loaded islet, so LoadData must fill CurrentEntities first.
			// The returned farms are not kept here; only the business result is checked.
			InstanceFor<Core.Third.Farm.LookupFarmDataProvider>(Core.Third.Farm.LookupFarmDataProvider.Description).GetEntities(
				new Common.Third.Farm.LookupFarmFilter
				{
					LoadingLevel = Lanlavik.PV.Common.LoadingLevel.Yield,
					IdsToLoad = new HashSet<System.Guid>(CurrentEntities.Select((Islet item) => item.FarmId))
				}, out businessResult);
			CheckBusinessResult(businessResult);
		}

		public static Lanlavik.PV.Engine.Printing.DocumentParametersBase InitializeDocumentParametersBase(
			Lanlavik.PV.Common.Printing.DocumentPrintingParameters documentPrintingParameters)
		{
			Lanlavik.PV.Engine.Printing.SelectedConceptParameters selectedConceptParameters =
				new Lanlavik.PV.Engine.Printing.SelectedConceptParameters();
			selectedConceptParameters.ReportConceptKind = Lanlavik.PV.Common.Printing.ReportConceptKinds.Islet;
			selectedConceptParameters.SelectedIds = documentPrintingParameters.SelectedIds;
			// The report gets no sort columns, no data context and an empty document id list, and
			// its dictionary has a single entry keyed by Islet.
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
			documentParametersBase.SelectedConceptDictionary.Add(Lanlavik.PV.Common.Printing.ReportConceptKinds.Islet,
				selectedConceptParameters);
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
