/*
 * Connects the import wizard's recognition lookups to handlers that fill each lookup's query
 * parameters before it loads. InitLookupAsso subscribes one handler per recognition property on
 * the static LookupEvents table of each generic UILookupModuleBase type, so it must run before
 * those lookups open. Each handler reads e.FilterParams and e.CurrentTrigger, the module's
 * CurrentItem.IEAssociations recognition collections and the shared _defaultFilter, then writes
 * e.Params. Typed search criteria switch a lookup to paging. An initialization trigger without
 * criteria limits it to CurrentOnly. Several handlers also pass the IDs already used by other
 * recognition rows, together with the current row's ID.
 */
namespace Lanlavik.PV.Core.Import
{
	using Lanlavik.Data;
	using Lanlavik.Windows.Controls;
	using Lanlavik.Windows.Data;
	using Lanlavik.Windows.Lookups;
	using Lanlavik.Windows.Lookups.Internal;
	using System;
	using System.Collections.Generic;
	using System.Linq;

	public partial class WizardImportModule
	{	

		/// <summary>
		/// Subscribes the recognition lookups to their initialization handlers.
		/// </summary>
		private void InitLookupAsso()
		{
			// Crop
			UILookupModuleBase<Core.List.Crop.LookupCropModule, Common.List.Crop.LookupCrop, Core.List.Crop.LookupCropView, Guid, Common.List.Crop.LookupCropFilter, EntityViewBase<Common.List.Crop.LookupCropFilter>>
				.LookupEvents[ WizardImport.CropRecognitionView.BusinessIdProperty ].Initialize += this.WizardImportModule_Initialize;

			// DestructionMode
			UILookupModuleBase<Core.Parcels.Plot.LookupDestructionModeModule, Common.Parcels.Plot.LookupDestructionMode, EntityViewBase<Common.Parcels.Plot.LookupDestructionMode>, int, LookupParamsEmpty, EntityViewBase<LookupParamsEmpty>>
				.LookupEvents[ WizardImport.DestructionModeRecognitionView.BusinessIdProperty ].Initialize += this.WizardImportModule_Initialize;

			// Unit
			UILookupModuleBase<Core.List.Unit.LookupUnitModule, Common.List.Unit.LookupUnit, EntityViewBase<Common.List.Unit.LookupUnit>, Guid, Common.List.Unit.LookupUnitFilter, EntityViewBase<Common.List.Unit.LookupUnitFilter>>
				.LookupEvents[ WizardImport.UnitRecognitionView.BusinessIdProperty ].Initialize += this.WizardImportModule_Initialize;

			// Plot
			UILookupModuleBase<Core.Parcels.Plot.LookupMainPlotModule, Common.Parcels.Plot.LookupMainPlot, EntityViewBase<Common.Parcels.Plot.LookupMainPlot>, Guid, Common.Parcels.Plot.LookupPlotFilter, EntityViewBase<Common.Parcels.Plot.LookupPlotFilter>>
				.LookupEvents[ WizardImport.PlotRecognitionView.PlotIdProperty ].Initialize += this.WizardImportModule_Initialize;

			// Residue
			UILookupModuleBase<Core.Parcels.Plot.LookupResiduesModule, Common.Parcels.Plot.LookupResidues, EntityViewBase<Common.Parcels.Plot.LookupResidues>, int, Common.Parcels.Plot.LookupResiduesFilter, EntityViewBase<Common.Parcels.Plot.LookupResiduesFilter>>
				.LookupEvents[ WizardImport.ResidueRecognitionView.BusinessIdProperty ].Initialize += this.WizardImportModule_Initialize;

			// Laboratory
			UILookupModuleBase<Core.Third.ExternalThird.LookupExternalThirdModule, Common.Third.ExternalThird.LookupExternalThird, EntityViewBase<Common.Third.ExternalThird.LookupExternalThird>, Guid, Common.Third.ExternalThird.LookupExternalThirdFilter, EntityViewBase<Common.Third.ExternalThird.LookupExternalThirdFilter>>
				.LookupEvents[ WizardImport.LaboratoryRecognitionView.BusinessIdProperty ].Initialize += this.WizardImportModule_Initialize;
			
			// External third
			UILookupModuleBase<Core.Third.ExternalThird.LookupExternalThirdModule, Common.Third.ExternalThird.LookupExternalThird, EntityViewBase<Common.Third.ExternalThird.LookupExternalThird>, Guid, Common.Third.ExternalThird.LookupExternalThirdFilter, EntityViewBase<Common.Third.ExternalThird.LookupExternalThirdFilter>>
				.LookupEvents[ WizardImport.ExternalThirdRecognitionView.BusinessIdProperty ].Initialize += this.WizardImportModule_Initialize2;

			// Supply
			UILookupModuleBase<Core.Supply.LookupSupplyModule, Common.Supply.LookupSupply, Core.Supply.LookupSupplyView, Guid, Common.Supply.LookupSupplyFilter, Core.Supply.LookupSupplyFilterView>
				.LookupEvents[ WizardImport.SupplyRecognitionView.BusinessIdProperty ].Initialize += this.LookupSupply_RecoSupplies_Initialize;

			// Operation
			UILookupModuleBase<Core.List.Operation.LookupOperationModule, Common.List.Operation.LookupOperation, Core.List.Operation.LookupOperationView, Guid, Common.List.Operation.LookupOperationFilter, EntityViewBase<Common.List.Operation.LookupOperationFilter>>
				.LookupEvents[ WizardImport.OperationRecognitionView.BusinessIdProperty ].Initialize += this.LookupOperationEventsManager_Initialize;

			// Target
			UILookupModuleBase<Core.List.Target.LookupTargetModule, Common.List.Target.LookupTarget, Core.List.Target.InputTarget.LookupTargetView, Guid, Common.List.Target.LookupTargetFilter, Core.List.Target.LookupTargetFilterView>
				.LookupEvents[ WizardImport.TargetRecognitionView.BusinessIdProperty ].Initialize += this.LookupTargetEventsManager_Initialize;

			// Animal category
			UILookupModuleBase<Core.List.AnimalCategory.LookupAnimalCategoryModule, Common.List.AnimalCategory.LookupAnimalCategory, Core.List.AnimalCategory.InputAnimalCategory.LookupAnimalCategoryView, Guid, Common.List.AnimalCategory.LookupAnimalCategoryFilter, Core.List.AnimalCategory.InputAnimalCategory.LookupAnimalCategoryFilterView>
				.LookupEvents[ WizardImport.AnimalCategoryRecognitionView.BusinessIdProperty ].Initialize += this.LookupAnimalCategoryEventsManager_Initialize;

			// Equipment
			UILookupModuleBase<Core.Equipment.LookupEquipmentModule, Common.Equipment.LookupEquipment, Core.Equipment.InputEquipment.LookupEquipmentView, Guid, Common.Equipment.LookupEquipmentFilter, Core.Equipment.LookupEquipmentFilterView>
				.LookupEvents[ WizardImport.EquipmentRecognitionView.BusinessIdProperty ].Initialize += this.LookupEquipmentModule_Initialize;

			// Farm Labor
			UILookupModuleBase<Core.Third.LookupThirdModule, Common.Third.LookupThird, Core.Third.LookupThirdView, Guid, Common.Third.LookupThirdFilter, Core.Third.LookupThirdFilterView>
				.LookupEvents[ WizardImport.FarmLaborRecognitionView.BusinessIdProperty ].Initialize += this.LookupThirdModule_Initialize;
		}

		#region Init Import

		/// <summary>
		/// Initializes the farm labor lookup parameters.
		/// </summary>
		private void LookupThirdModule_Initialize( object sender, InitializeLookupModuleEventArgs<Common.Third.LookupThirdFilter> e )
		{
			// The provider is fetched and invalidated before any parameter is written, so the
			// query that follows uses the parameters set below.
			this.InstanceFor<Core.Third.LookupThirdDataProvider>( Core.Third.LookupThirdDataProvider.Description ).InvalidateAllQueries( );
			// Flags are combined with a bitwise OR, so thirds of either category match.
			e.Params.ThirdCategories = Common.Third.ThirdCategories.Farm | Common.Third.ThirdCategories.FarmLabor;
			e.Params.FarmerMode = false;
			// Takes a single farm group from the default filter through the settings helper,
			// unlike the equipment handler, which passes the whole FarmGroupIds collection.
			e.Params.FarmGroupId = Common.Settings.DefaultFilterSettingsHelper.GetDefaultFarmGroupId( _defaultFilter );

			// Get current third
			Nullable<Guid> i_currentFarmLabor = null;
			// Guards against the recognition collection having no selected row; in that case
			// i_currentFarmLabor stays null and no current third is set.
			if( this.CurrentItem.IEAssociations.RecoFarmLabors.CurrentItem != null )
			{
				i_currentFarmLabor = this.CurrentItem.IEAssociations.RecoFarmLabors.CurrentItem.BusinessId;
				// IsNullOrEmpty is checked before .Value, so a null ID never reaches
				// CurrentThirdId.
				if( !i_currentFarmLabor.IsNullOrEmpty( ) )
				{
					e.Params.CurrentThirdId = i_currentFarmLabor.Value;
				}
			}

			// Check filter
			if( e.FilterParams != null )
			{
				// Search items in database with a criteria
				e.Params.LoadingLevel = Common.LoadingLevel.Paging;
				// The typed criteria become the filter text and loading switches to paging. When
				// FilterParams is null and the trigger is not Initialization, neither branch runs
				// and LoadingLevel keeps its earlier value.
				e.Params.FilterValue = e.FilterParams.Criteria.ToString( );
			}
			else if( e.CurrentTrigger == InitializeTrigger.Initialization )
			{
				// Search only active items of FarmLabor type
				e.Params.LoadingLevel = Common.LoadingLevel.CurrentOnly;
			}

			// Check if FarmLabor has to be overridden
			if( !this.CurrentItem.IEAssociations.RecoFarmLabors.IsNullOrEmpty( ) )
			{
				// Collects every non-empty BusinessId except the current one, with no Distinct.
				// Example: rows A, null, B, B with current A give AffectedThirds = [B, B]. If no
				// row is selected, the current ID is null, so every non-empty ID is kept.
				IEnumerable<Guid> i_affectedItems = from recoFarmLabor in this.CurrentItem.IEAssociations.RecoFarmLabors
													where ( !recoFarmLabor.BusinessId.IsNullOrEmpty( ) ) && ( recoFarmLabor.BusinessId != i_currentFarmLabor )
													select recoFarmLabor.BusinessId.Value;
				// Fill lookup params
				e.Params.AffectedThirds = i_affectedItems.ToList( );
				// Sets CurrentThirdId again inside the override branch, from the same value read
				// above.
				if( !i_currentFarmLabor.IsNullOrEmpty( ) )
				{
					e.Params.CurrentThirdId = i_currentFarmLabor.Value;
				}
			}
		}

		/// <summary>
		/// Initializes the equipment lookup parameters.
		/// </summary>
		private void LookupEquipmentModule_Initialize( object sender, InitializeLookupModuleEventArgs<Common.Equipment.LookupEquipmentFilter> e )
		{

			// Same invalidate-then-configure order as the other handlers.
			this.InstanceFor<Core.Equipment.LookupEquipmentDataProvider>( Core.Equipment.LookupEquipmentDataProvider.Description ).InvalidateAllQueries( );
			// Change settings
			if( !Common.Right.FunctionManagerClientHelper.IsRightTypeNone( Windows.Rights.FunctionManager.Instance, "29" ) /* FONCTION_ID unité de Matériel */ )
			{
				//cas de création en masse (choix de tiers)
				e.Params.CompanyNameOverrideRightType = Lanlavik.Rights.RightType.Creation;
			}
			else
			{
				// Without the right, company-name override is set to None, so both outcomes leave
				// the property explicitly set.
				e.Params.CompanyNameOverrideRightType = Lanlavik.Rights.RightType.None;
			}
			// Equipment is filtered on all farm groups of the default filter, not on a single
			// group.
			e.Params.FarmGroupIds = this._defaultFilter.FarmGroupIds;

			// Check filter
			if( e.FilterParams != null )
			{
				// Search items in database with a criteria
				e.Params.LoadingLevel = Common.LoadingLevel.Paging;
				// Same criteria-to-paging rule as the farm labor handler. Other triggers without
				// criteria leave LoadingLevel untouched.
				e.Params.FilterValue = e.FilterParams.Criteria.ToString( );
			}
			else if( e.CurrentTrigger == InitializeTrigger.Initialization )
			{
				// Search only active items of Farm type
				e.Params.LoadingLevel = Common.LoadingLevel.CurrentOnly;
			}

			// Check if Equipment has to be overridden
			if( !this.CurrentItem.IEAssociations.RecoEquipments.IsNullOrEmpty( ) )
			{
				// Reads the selected row's BusinessId directly. Unlike the farm labor handler,
				// there is no null check on CurrentItem before this access.
				Nullable<Guid> currentEquipmentId = this.CurrentItem.IEAssociations.RecoEquipments.CurrentItem.BusinessId;

				// Calculate affected items
				IEnumerable<Guid> affectedItems = from recoEquipment in this.CurrentItem.IEAssociations.RecoEquipments
												  where ( !recoEquipment.BusinessId.IsNullOrEmpty() ) && ( recoEquipment.BusinessId != currentEquipmentId )
												  select recoEquipment.BusinessId.Value;

				// Fill lookup's params
				e.Params.EquipmentIds = affectedItems.ToList();

				// Select active item
				if (!currentEquipmentId.IsNullOrEmpty())
				{
					// The current equipment is excluded from EquipmentIds above but passed here,
					// so it is kept apart from the other rows' equipment.
					e.Params.CurrentEquipmentId = currentEquipmentId.Value;
				}
			}
		}

		/// <summary>
		/// Initializes the animal category lookup parameters.
		/// </summary>
		private void LookupAnimalCategoryEventsManager_Initialize( object sender, InitializeLookupModuleEventArgs<Common.List.AnimalCategory.LookupAnimalCategoryFilter> e )
		{
			// The provider is invalidated first, then defaults are written that hold whenever
			// neither branch below runs.
			this.InstanceFor<Core.List.AnimalCategory.LookupAnimalCategoryDataProvider>( Core.List.AnimalCategory.LookupAnimalCategoryDataProvider.Description ).InvalidateAllQueries( );
			// These defaults cover triggers that carry neither criteria nor Initialization.
			e.Params.LoadingLevel = Common.LoadingLevel.CurrentOnly;
			e.Params.DataKinds = Common.DataKinds.User;

			// Check filter
			if( e.FilterParams != null )
			{
				// Search items in database with a criteria
				e.Params.LoadingLevel = Common.LoadingLevel.Paging;
				// Criteria switch this lookup to paging on the typed text.
				e.Params.FilterValue = e.FilterParams.Criteria.ToString( );
				// Allow to display referential data columns
				if( Common.Right.FunctionManagerClientHelper.IsRightTypeCreation( Windows.Rights.FunctionManager.Instance, "116" )
					|| Common.Right.FunctionManagerClientHelper.IsRightTypeAddFromReferential( Windows.Rights.FunctionManager.Instance, "116" ) )
				{
					// Either right on the same function ID, creation or add-from-referential, adds
					// reference data to the results and allows creating user data from it.
					e.Params.DataKinds = Common.DataKinds.User | Common.DataKinds.Reference;
					e.Params.CanCreateUserDataFromReferential = true;
				}
				else
				{
					// Without those rights, the search stays on user data only.
					e.Params.DataKinds = Common.DataKinds.User;
					e.Params.CanCreateUserDataFromReferential = false;
				}
			}
			else if( e.CurrentTrigger == InitializeTrigger.Initialization )
			{
				// Search only active items of Farm type
				e.Params.LoadingLevel = Common.LoadingLevel.CurrentOnly;
				// Restates the defaults written at the top of the method for the initialization
				// case.
				e.Params.DataKinds = Common.DataKinds.User;
			}
		}

		/// <summary>
		/// Initializes the target lookup parameters.
		/// </summary>
		private void LookupTargetEventsManager_Initialize( object sender, InitializeLookupModuleEventArgs<Common.List.Target.LookupTargetFilter> e )
		{
			// The target lookup ignores FilterParams and the trigger; every call gets the same
			// fixed parameters after invalidation.
			this.InstanceFor<Core.List.Target.LookupTargetDataProvider>( Core.List.Target.LookupTargetDataProvider.Description ).InvalidateAllQueries( );
			e.Params.LoadingLevel = Common.LoadingLevel.CurrentOnly;
			e.Params.DataKinds = Common.DataKinds.User;
		}

		/// <summary>
		/// Initializes the operation lookup parameters.
		/// </summary>
		private void LookupOperationEventsManager_Initialize( object sender, InitializeLookupModuleEventArgs<Common.List.Operation.LookupOperationFilter> e )
		{
			// Like the target handler, the operation lookup always gets CurrentOnly and User data,
			// whatever criteria are typed.
			this.InstanceFor<Core.List.Operation.LookupOperationDataProvider>( Core.List.Operation.LookupOperationDataProvider.Description ).InvalidateAllQueries( );
			e.Params.LoadingLevel = Common.LoadingLevel.CurrentOnly;
			e.Params.DataKinds = Common.DataKinds.User;
		}

		/// <summary>
		/// Initializes the supply lookup parameters.
		/// </summary>
		private void LookupSupply_RecoSupplies_Initialize( object sender, InitializeLookupModuleEventArgs<Common.Supply.LookupSupplyFilter> e )
		{
            // This provider is reset with Invalidate(), not InvalidateAllQueries() as in the other
            // handlers.
            this.InstanceFor<Core.Supply.LookupSupplyDataProvider>( Core.Supply.LookupSupplyDataProvider.Description ).Invalidate();
			// The supply lookup is the only one here that sets a minimum filter length, here 3
			// characters.
			e.Params.FilterValueMinLength = 3;

            // Supplies are configured only when the default filter holds exactly one farm group.
            // Example: {G1} takes this branch, while {} or {G1, G2} fall to the else branch and
            // load nothing.
            if (this._defaultFilter.FarmGroupIds.Count == 1)
			{
				// Filter from first valid CommercialFirstForFarmGroup founded
				e.Params.LoadingLevel = Common.LoadingLevel.CurrentOnly;
				e.Params.DataKinds = Common.DataKinds.User;

				// Count is exactly 1 here, so FirstOrDefault always returns that one group and
				// never the default Guid.
				e.Params.FarmGroupId = this._defaultFilter.FarmGroupIds.FirstOrDefault( );

				// The same single group is also passed as a one-element list, so both the
				// single-ID and list parameters agree.
				e.Params.FarmGroupIds = new List<Guid> { this._defaultFilter.FarmGroupIds.FirstOrDefault( ) };
				e.Params.IsOpenFromImport = true;

				// A None category on the current row leaves SupplyCategories at whatever value the
				// params already had.
				if( CurrentItem.IEAssociations.RecoSupplies.CurrentItem.SupplyCategoryEnum != Common.Supply.SupplyCategories.None )
				{
					e.Params.SupplyCategories = this.CurrentItem.IEAssociations.RecoSupplies.CurrentItem.SupplyCategoryEnum;
				}
				// Tests the value now in the params, so it holds whether RawMaterial came from the
				// current row or was already present.
				if( e.Params.SupplyCategories == Common.Supply.SupplyCategories.RawMaterial )
				{
					e.Params.IsBotanicalSpeciesDisplayed = true;
				}

				//Gestion du filtre campagne
				e.Params.CurrentHarvestYearId = _defaultFilter.HarvestYearId;

				// Check filter
				if( e.FilterParams != null )
				{
					// Reference data and creation from it are granted when any supply right
					// checked by CanCreateSupplyFromReferential is present.
					if (CanCreateSupplyFromReferential)
					{
						// Allow to display other columns
                        e.Params.DataKinds = Common.DataKinds.User | Common.DataKinds.Reference;
						e.Params.CanCreateUserDataFromReferential = true;
					}
					else
					{

						// Without those rights, the search is limited to user data and creation
						// from reference data is disabled.
						e.Params.DataKinds = Common.DataKinds.User;
						e.Params.CanCreateUserDataFromReferential = false;
					}
					e.Params.LoadingLevel = Common.LoadingLevel.Paging;
					e.Params.FilterValue = e.FilterParams.Criteria.ToString( );
					// Only the supply lookup sets FilterContains, in addition to paging on the
					// typed criteria.
					e.Params.FilterContains = true;
				}
				else if( e.CurrentTrigger == InitializeTrigger.Initialization )
				{
					// Restates the defaults already set at the start of this branch.
					e.Params.LoadingLevel = Common.LoadingLevel.CurrentOnly;
					e.Params.DataKinds = Common.DataKinds.User;
				}
			}
			else
			{
				// With zero or several farm groups, loading is turned off and an empty ID set is
				// supplied, so the supply lookup shows no rows.
				e.Params.LoadingLevel = Common.LoadingLevel.None;
				e.Params.IdsToLoad = new HashSet<Guid>( );				
			}
		}

        /// <summary>
        /// True when the user holds either creation or add-from-referential rights on at least one
        /// of seven function IDs.
        /// </summary>
        public static bool CanCreateSupplyFromReferential
        {
            get
            {
                // The || chain stops at the first right found. Nothing is cached, so each read
                // queries FunctionManager.Instance again, up to fourteen times when no right is
                // held.
                return Common.Right.FunctionManagerClientHelper.IsRightTypeCreation(Windows.Rights.FunctionManager.Instance, "41") 
                    || Common.Right.FunctionManagerClientHelper.IsRightTypeAddFromReferential(Windows.Rights.FunctionManager.Instance, "41") 
                    || Common.Right.FunctionManagerClientHelper.IsRightTypeCreation(Windows.Rights.FunctionManager.Instance, "42") 
                    || Common.Right.FunctionManagerClientHelper.IsRightTypeAddFromReferential(Windows.Rights.FunctionManager.Instance, "42") 
                    || Common.Right.FunctionManagerClientHelper.IsRightTypeCreation(Windows.Rights.FunctionManager.Instance, "43") 
                    || Common.Right.FunctionManagerClientHelper.IsRightTypeAddFromReferential(Windows.Rights.FunctionManager.Instance, "43") 
                    || Common.Right.FunctionManagerClientHelper.IsRightTypeCreation(Windows.Rights.FunctionManager.Instance, "44") 
                    || Common.Right.FunctionManagerClientHelper.IsRightTypeAddFromReferential(Windows.Rights.FunctionManager.Instance, "44") 
                    || Common.Right.FunctionManagerClientHelper.IsRightTypeCreation(Windows.Rights.FunctionManager.Instance, "45") 
                    || Common.Right.FunctionManagerClientHelper.IsRightTypeAddFromReferential(Windows.Rights.FunctionManager.Instance, "45")
                    || Common.Right.FunctionManagerClientHelper.IsRightTypeCreation(Windows.Rights.FunctionManager.Instance, "111")
                    || Common.Right.FunctionManagerClientHelper.IsRightTypeAddFromReferential(Windows.Rights.FunctionManager.Instance, "111")
                    || Common.Right.FunctionManagerClientHelper.IsRightTypeCreation(Windows.Rights.FunctionManager.Instance, "112")
                    || Common.Right.FunctionManagerClientHelper.IsRightTypeAddFromReferential(Windows.Rights.FunctionManager.Instance, "112") ;
            }
        }

		#endregion

	}
}
