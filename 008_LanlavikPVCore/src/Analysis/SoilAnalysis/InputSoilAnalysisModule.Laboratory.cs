/*
 * Connects the soil analysis module to laboratory records and to edit rights. A shared footer
 * notifier for external thirds is answered in three stages: it enables the command, pre-fills and
 * locks the farm group and laboratory kind, and then puts the newly added laboratory on the
 * current analysis. When the farm group changes, a laboratory that is not in the new group is
 * cleared. The detail right is recomputed from the selection. Changing a micronutrient unit clears
 * the violations on the matching value.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using Lanlavik.ComponentModel;
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Analysis.SoilAnalysis;
using Lanlavik.PV.Common.Lookup;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Common.Third.ExternalThird;
using Lanlavik.PV.Core.Analysis.SoilAnalysis.InputSoilAnalysis;
using Lanlavik.PV.Core.Settings.InputDefaultFilterSettings;
using Lanlavik.PV.Core.Third;
using Lanlavik.PV.Core.Third.ExternalThird;
using Lanlavik.PV.Core.UIEntityForm;
using Lanlavik.Rights;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;
using Lanlavik.Windows.Rights;

using ThirdKinds = Lanlavik.PV.Common.Third.ThirdKinds;

namespace Lanlavik.PV.Core.Analysis.SoilAnalysis
{
	public partial class InputSoilAnalysisModule : PVModule<Lanlavik.PV.Common.Analysis.SoilAnalysis.SoilAnalysis, SoilAnalysisView>
	{
		#region Events

		private void AddNotifier()
		{
			// Subscribes to the shared external-third footer notifier, so every raise reaches this
			// module, including when another module is active.
			InstanceFor<UINotifier<ExternalThirdFooterNotifierEventArgs>>( ThirdFooterNotifierDescriptions.ExternalThirdFooterNotifierDescription ).Notified += InputSoilAnalysisModule_Notified;
		}

		/// <summary>
		/// The legend is rebuilt after rows are deleted.
		/// </summary>
		private void CurrentItemsProperty_DeleteItems( object sender, DeleteItemsEventArgs<SoilAnalysisView> e )
		{
			RefreshLegend();
		}

		private void CurrentItems_SelectionChanged( object sender, NotifyCollectionChangedEventArgs e )
		{
			DetailRightType = GetDetailRightType();
		}

		#endregion

		#region Accessors

		/// <summary>
		/// Starts from the right of function "6". A right at or below Read is returned unchanged.
		/// Otherwise an item being added gives Update, and a selection of exactly one item gives
		/// Update. Example: the function grants Update and two rows are selected, so the result is
		/// Read.
		/// </summary>
		private RightType GetDetailRightType()
		{
			var right = FunctionManager.Instance.GetFunction( "6" ).RightType;
			if( right <= RightType.Read )
				return right;
			if( CurrentItems.CurrentItem != null && CurrentItems.CurrentItem.IsAdding )
				return RightType.Update;
			if( CurrentItems.SelectedItems.Count != 1 )
				return RightType.Read;
			return RightType.Update;
		}

		#endregion

		#region Properties

		public RightType DetailRightType
		{
			get { return _detailRightType; }
			// Raises the change notification only when the value actually differs.
			private set
			{
				if( _detailRightType == value )
					return;
				_detailRightType = value;
				RaisePropertyChanged( "DetailRightType" );
			}
		}

		/// <summary>
		/// Reads and writes through the business filter's default-filter settings module, so no
		/// separate copy is kept here.
		/// </summary>
		public override DefaultFilterSettings DefaultFilter
		{
			get { return BusinessFilterModule.DefaultFilterSettingsModule.CurrentEntity; }
			set { BusinessFilterModule.DefaultFilterSettingsModule.CurrentEntity = value; }
		}

		#endregion

		private void InputSoilAnalysisModule_Notified( object sender, ExternalThirdFooterNotifierEventArgs e )
		{
			if( e == null )
				return;

			// Raises handled while another module is active are left untouched.
			if( this != CurrentModule )
				return;

			switch( e.NotifierLevel )
			{
				// First stage: only allows the add command to run.
				case FooterNotifierLevel.Level1:
					e.CanExecute = true;
					break;

				// Second stage: the new laboratory's farm group is fixed to the current analysis's
				// group, and its kind is forced to laboratory.
				case FooterNotifierLevel.Level2:
					e.FarmGroupId = CurrentItems.CurrentItem.Description.FarmGroupId;
					e.LockFarmGroup = true;
					e.ThirdKind.IsLaboratory = true;
					e.LockLaboratoryKind = true;
					break;

				// Third stage: reloads the added entity as a laboratory third. The current
				// description is edited only when that lookup reports no violations.
				case FooterNotifierLevel.Level3:
					var filter = new LookupExternalThirdFilter()
					{
						IdsToLoad = new HashSet<Guid>() { e.AddedEntityId },
						LoadingLevel = LoadingLevel.EssentialAndNameAndObservations,
						ThirdKinds = ThirdKinds.LaboratoryThird
					};

					BusinessResult result;
					InstanceFor<LookupExternalThirdDataProvider>().GetEntities( filter, out result );
					ThrowBusinessResult( result );

					if( !result.HasViolations() )
					{
						CurrentItems.CurrentItem.Description.BeginEdit();
						CurrentItems.CurrentItem.Description.LaboratoryId = e.AddedEntityId;
					}
					break;
			}
		}

		/// <summary>
		/// A laboratory is cleared only when both it and the farm group are set and the laboratory
		/// is missing from that group's laboratories.
		/// </summary>
		private void FarmGroupIdProperty_Changed( object sender, UpdatablePropertyChangedEventArgs<SoilAnalysisDescription, SoilAnalysisDescriptionView, Guid> e )
		{
			Guid? laboratoryId = e.EntityView.LaboratoryId;
			if( !laboratoryId.HasValue )
				return;

			if( GuidHelper.IsNullOrEmpty( e.EntityView.FarmGroupId ) )
				return;

			laboratoryId = e.EntityView.LaboratoryId;
			if( IsLaboratoryInFarmGroup( laboratoryId.Value, e.EntityView.FarmGroupId ) )
				return;

			e.EntityView.LaboratoryId = null;
		}

		/// <summary>
		/// Loads every laboratory third for the farm group in the current company at the complete
		/// loading level, then tests membership by id. Example: the lookup returns B and C for
		/// laboratory A, so the result is false. Unlike the notifier, this uses CheckBusinessResult
		/// rather than ThrowBusinessResult.
		/// </summary>
		public bool IsLaboratoryInFarmGroup( Guid laboratoryId, Guid farmGroupId )
		{
			BusinessResult result;
			var filter = new LookupExternalThirdFilter();
			filter.FarmGroupId = farmGroupId;
			filter.CompanyId = GetCurrentCompanyId();
			filter.ThirdKinds = ThirdKinds.LaboratoryThird;
			filter.LoadingLevel = LoadingLevel.Complete;

			var externalThirds = InstanceFor<LookupExternalThirdDataProvider>().GetEntities( filter, out result );
			CheckBusinessResult( result );

			if( !externalThirds.Select( item => item.Id ).Contains( laboratoryId ) )
				return false;

			return true;
		}

		private void MicronutrientMeasureUnitIdProperty_Changed( object sender, UpdatablePropertyChangedEventArgs<SoilAnalysisMicronutrients, SoilAnalysisMicronutrientsView, Guid> e )
		{
			// Each unit property name maps to its own value property. Names not listed here leave
			// all violations as they are.
			switch( e.Property.Name )
			{
				case "ZincUnitId":
					SoilAnalysisMicronutrientsView.ZincProperty.ClearViolations( e.EntityView );
					break;
				case "ManganeseUnitId":
					SoilAnalysisMicronutrientsView.ManganeseProperty.ClearViolations( e.EntityView );
					break;
				case "CopperUnitId":
					SoilAnalysisMicronutrientsView.CopperProperty.ClearViolations( e.EntityView );
					break;
				case "IronUnitId":
					SoilAnalysisMicronutrientsView.IronProperty.ClearViolations( e.EntityView );
					break;
				case "BoronUnitId":
					SoilAnalysisMicronutrientsView.BoronProperty.ClearViolations( e.EntityView );
					break;
				case "AluminumUnitId":
					SoilAnalysisMicronutrientsView.AluminumProperty.ClearViolations( e.EntityView );
					break;
				case "MolybdenumUnitId":
					SoilAnalysisMicronutrientsView.MolybdenumProperty.ClearViolations( e.EntityView );
					break;
				case "ArsenicUnitId":
					SoilAnalysisMicronutrientsView.ArsenicProperty.ClearViolations( e.EntityView );
					break;
				case "CadmiumUnitId":
					SoilAnalysisMicronutrientsView.CadmiumProperty.ClearViolations( e.EntityView );
					break;
				case "ChromiumUnitId":
					SoilAnalysisMicronutrientsView.ChromiumProperty.ClearViolations( e.EntityView );
					break;
				case "MercuryUnitId":
					SoilAnalysisMicronutrientsView.MercuryProperty.ClearViolations( e.EntityView );
					break;
				case "NickelUnitId":
					SoilAnalysisMicronutrientsView.NickelProperty.ClearViolations( e.EntityView );
					break;
				case "LeadUnitId":
					SoilAnalysisMicronutrientsView.LeadProperty.ClearViolations( e.EntityView );
					break;
				case "SeleniumUnitId":
					SoilAnalysisMicronutrientsView.SeleniumProperty.ClearViolations( e.EntityView );
					break;
			}
		}
	}
}
