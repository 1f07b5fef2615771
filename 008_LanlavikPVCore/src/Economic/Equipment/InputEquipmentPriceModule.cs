/*
 * Data module behind the equipment price grid. LoadData fetches prices from
 * IInputEquipmentPriceService for the current default filter and checks that the unit kind lookups
 * load as well. After each save, an added or modified current item is also sent to
 * UpdateEquipmentPrices. RetrieveEquipmentPricesCommand copies prices from the previous harvest
 * year into the filtered one, after saving and asking for confirmation. Economic notifications
 * about equipment prices only set NeedRefresh, which the form reads on Loaded. Header texts
 * combine resource strings with currency symbols, and the static right types come from the
 * solution's customer kind, farm group display info and commercial modules.
 */
using Lanlavik.Collections;
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Economic;
using Lanlavik.PV.Common.Economic.Equipment;
using Lanlavik.PV.Common.Right;
using Lanlavik.PV.Core.List.HarvestYear;
using Lanlavik.Rights;
using Lanlavik.Windows;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;
using Lanlavik.Windows.Input;
using Lanlavik.Windows.Rights;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows;

namespace Lanlavik.PV.Core.Economic.Equipment
{
    public class InputEquipmentPriceModule : UIEntityForm.PVModule<EquipmentPrice, Lanlavik.PV.Core.Economic.Equipment.InputEquipmentPrice.EquipmentPriceView>
    {
        /// <summary>
        /// The DependOn attributes tie this header to the current position and emptiness of
        /// CurrentItems. The result is the resource string formatted with the main currency symbol
        /// and the filter harvest year's YearId; when DefaultFilter is null, the year part is an
        /// empty string.
        /// </summary>
        [Lanlavik.Data.DependOn( "CurrentItems.CurrentPosition" )]
        [Lanlavik.Data.DependOn( "CurrentItems.IsEmpty" )]
        public string EquipmentPriceHarvestYearHeader
        {
            get
            {
                string nextHarvestYearID = string.Empty;

                if( this.DefaultFilter != null )
                {
                    // Resolves the filter's HarvestYearId to its lookup entity and formats its
                    // YearId with the invariant culture.
                    nextHarvestYearID = this.InstanceFor<LookupHarvestYearDataProvider>( Lanlavik.PV.Core.List.HarvestYear.LookupHarvestYearDataProvider.ApplicationDescription ).GetEntity( this.DefaultFilter.HarvestYearId ).YearId.ToString( CultureInfo.InvariantCulture );
                }

                return ApplicationResources.Instance.GetString( "Core.Economic.Equipment.InputEquipmentPriceForm.HarvestEquipmentPriceHeader", FunctionManagerClientHelper.GetSolutionMainCurrencySymbol( FunctionManager.Instance ).CurrencySymbol, nextHarvestYearID.ToString( CultureInfo.InvariantCulture ) );
            }
        }

        public static string DepreciationCostNameHeader
        {
            get { return ApplicationResources.Instance.GetString( "Core.Economic.Equipment.InputEquipmentPriceForm.DepreciationCostNameHeader", PVContextManager.GetCountryInfoFunction().MainCurrency.CurrencySymbol ); }
        }

        public static string CalculDepreciationCostExplanation
        {
            get { return ApplicationResources.Instance.GetString( "Core.Economic.Equipment.InputEquipmentPriceForm.CalculDepreciationCostExplanation"); }
        }

        /// <summary>
        /// Labels the header for other cost or harvest price of a farm equipment.
        /// </summary>
        [Lanlavik.Data.DependOn( "CurrentItems.CurrentPosition" )]
        [Lanlavik.Data.DependOn( "CurrentItems.IsEmpty" )]
        public string MaintenanceOtherCostOrPriceHarvestYearHeader
        {
            get
            {
                // MaintenanceCostRightType only returns ReadOnly or Authorized, so this branch
                // runs exactly when the equipment commercial module is present. In that case the
                // column gets the other-cost header; otherwise it reuses the harvest year price
                // header.
                if( MaintenanceCostRightType != RightType.Authorized )
                {
                    return ApplicationResources.Instance.GetString( "Core.Economic.Equipment.InputEquipmentPriceForm.OtherCostHeader", FunctionManagerClientHelper.GetSolutionMainCurrencySymbol( FunctionManager.Instance ).CurrencySymbol );
                }
                else
                {
                    return this.EquipmentPriceHarvestYearHeader;
                }
            }
        }

        public static string MaintenanceCostNameHeader
        {
            get { return ApplicationResources.Instance.GetString( "Core.Economic.Equipment.InputEquipmentPriceForm.MaintenanceCostNameHeader", FunctionManagerClientHelper.GetSolutionMainCurrencySymbol( FunctionManager.Instance ).CurrencySymbol ); }
        }

        /// <summary>
        /// The value is static and is overwritten by every module constructor, so all instances see
        /// the value from the most recent construction.
        /// </summary>
        public static Boolean HaveMaintenanceCostModule { get; set; }

        public static RightType MaintenanceCostRightType
        {
            // With the equipment module present the result is ReadOnly; without it, Authorized.
            get { return HaveMaintenanceCostModule ? RightType.ReadOnly : RightType.Authorized; }
        }

        /// <summary>
        /// Gets the farm group override right type.
        /// </summary>
        /// <value>The farm group override right type.</value>
        public static RightType FarmGroupOverrideRightType
        {
            // The result is Authorized for StandardHosting customers, or when the farm group
            // display info for "30" is Authorized; in every other case it is ReadWrite.
            get { return (FunctionManagerClientHelper.GetSolutionCustomerKind() == CustomerKind.StandardHosting) || FunctionManagerClientHelper.GetFarmGroupDisplayInfo(FunctionManager.Instance, "30").FarmGroupRightType == RightType.Authorized ? RightType.Authorized : RightType.ReadWrite;}
        }

        public static RightType FarmGroupRightType
        {
            get 
            {
                if (FunctionManagerClientHelper.GetSolutionCustomerKind() == CustomerKind.StandardHosting)
                {
                    return RightType.Authorized;
                }

                // This point is reached only for non-StandardHosting customers; the value read is
                // the display info for key "127".
                RightType farmSynthesisFarmGroupRightType = FunctionManagerClientHelper.GetFarmGroupDisplayInfo(FunctionManager.Instance, "127").FarmGroupRightType;

                // Detail of the right management : if the right on the farm synhtesis column is ReadWrite => the right on the column is ReadOnly
                // else the right on the column is Authorized
                return farmSynthesisFarmGroupRightType == RightType.ReadWrite ? RightType.ReadOnly : RightType.Authorized;
            }
        }

        public static string FarmGroupHeaderLabel
        {
            get { return FunctionManagerClientHelper.GetFarmGroupDisplayInfo(Lanlavik.Windows.Rights.FunctionManager.Instance, "30").FarmGroupHeaderLabel; }
        }

        /// <summary>
        /// Set to true by InputEquipmentPriceModule_Notified, then read and reset by the form's
        /// Loaded handler.
        /// </summary>
        public bool NeedRefresh { get; set; }

        public InputEquipmentPriceModule( ) : base( UIListModuleOptions.ItemSaveMode, UIModuleBaseOptions.ValidationScopeStable )
        {
            // After the manager's save runs, the current row is also pushed to the price service.
            this.Manager.SaveExecuted += this.Manager_SaveExecuted;

            //Register to economic notifier
            this.InstanceFor<Lanlavik.ComponentModel.UINotifier<EconomicNotifierEventArgs>>( PV.Core.Economic.EconomicDataChangedNotifierDescriptions.EconomicDataChangedNotifierDescription ).Notified += this.InputEquipmentPriceModule_Notified;
            // Sets the static HaveMaintenanceCostModule flag that drives MaintenanceCostRightType
            // and the other-cost header.
            HaveMaintenanceCostModule = FunctionManagerClientHelper.SolutionContainsCommercialModules(CommercialModuleKinds.EquipmentModule, true, new BusinessResult());
        }

        /// <summary>
        /// Handles the SaveExecuted event of the Manager control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="ExecutedEventArgs"/> instance containing the event data.</param>
        private void Manager_SaveExecuted( object sender, ExecutedEventArgs e )
        {
            // Only an added or modified current item is sent, wrapped in a one-item collection. If
            // CheckBusinessResult rejects the result, e.Success is set to false so the save counts
            // as failed.
            if( this.CurrentItems.CurrentItem.IsAdded ||
                this.CurrentItems.CurrentItem.IsModified )
            {
                IInputEquipmentPriceService service = Lanlavik.ServiceModel.ServiceProviderHelper<IInputEquipmentPriceService>.Instance;
                EquipmentPriceCollection scope = new EquipmentPriceCollection( ) { this.CurrentItems.CurrentItem.UpdatingEntity };

                BusinessResult result = service.UpdateEquipmentPrices( scope, false );
                if( !this.CurrentItems.CurrentItem.CheckBusinessResult( result ) )
                {
                    e.Success = false;
                }
            }
        }

        private void InputEquipmentPriceModule_Notified( object sender, Lanlavik.PV.Core.Economic.EconomicNotifierEventArgs e )
        {
            // Other economic concepts are ignored. A matching notification does not reload
            // anything here; it only marks the module so the form reloads on its next Loaded.
            if (e.EconomicConcept.Equals(PV.Common.Economic.EconomicConcept.EquipmentPrice))
            {
                this.NeedRefresh = true;
            }
        }

        /// <summary>
        /// The static property describes the command, and GetValue returns the per-instance
        /// ViewCommand whose execution runs RetrieveEquipmentPricesCommandProperty_Execute.
        /// </summary>
        public static readonly ViewCommandProperty<InputEquipmentPriceModule> RetrieveEquipmentPricesCommandProperty = new ViewCommandProperty<InputEquipmentPriceModule>( "RetrieveEquipmentPricesCommand", RetrieveEquipmentPricesCommandProperty_Execute );
        public ViewCommand RetrieveEquipmentPricesCommand
        {
            get { return this.GetValue( RetrieveEquipmentPricesCommandProperty ); }
        }
        private static void RetrieveEquipmentPricesCommandProperty_Execute( object sender, ViewCommandExecutedEventArgs<InputEquipmentPriceModule> e )
        {
            // Pending edits are saved first, and the copy stops if that save fails.
            if (!e.EntityView.Manager.SaveExecutedDefault(e.EntityView))
            {
                return;
            }

            Guid baseHarvestYearId = e.EntityView.InstanceFor<LookupHarvestYearDataProvider>( PV.Core.List.HarvestYear.LookupHarvestYearDataProvider.ApplicationDescription ).GetHarvestYear( e.EntityView.DefaultFilter.HarvestYearId, NavigationMode.Previous, false );
            // No earlier year exists when the previous-year lookup returns an empty id, or returns
            // the current year's id again. Both cases show a failure message and stop.
            if( GuidHelper.IsNullOrEmpty(baseHarvestYearId) ||
                GuidHelper.IsEqual( baseHarvestYearId, e.EntityView.DefaultFilter.HarvestYearId ) )
            {
                DialogBox.ShowMessage( "Core.Economic.Equipment.InputEquipmentPriceForm.RetrieveEquipmentPricesFailedMessage", MessageBoxButton.OK );
                return;
            }

            PV.Common.List.HarvestYear.LookupHarvestYear baseHarvestYear = e.EntityView.InstanceFor<LookupHarvestYearDataProvider>( PV.Core.List.HarvestYear.LookupHarvestYearDataProvider.ApplicationDescription ).GetEntity( baseHarvestYearId );
            PV.Common.List.HarvestYear.LookupHarvestYear destinationHarvestYear = e.EntityView.InstanceFor<LookupHarvestYearDataProvider>( PV.Core.List.HarvestYear.LookupHarvestYearDataProvider.ApplicationDescription ).GetEntity( e.EntityView.DefaultFilter.HarvestYearId );
            // The confirmation shows the source and destination YearIds; a No answer aborts the
            // copy.
            MessageBoxResult response = DialogBox.ShowMessage( "Core.Economic.Equipment.InputEquipmentPriceForm.ConfirmRetrieveEquipmentPrices", MessageBoxButton.YesNo, baseHarvestYear.YearId, destinationHarvestYear.YearId );
            if( response == MessageBoxResult.No )
            {
                return;
            }

            var scope = new EquipmentPriceFilter {DefaultFilterSettings = e.EntityView.DefaultFilter };
            // The service copies the prices from baseHarvestYearId into the scope defined by the
            // current default filter. On success the grid is reloaded and positioned on its first
            // row.
            BusinessResult result = Lanlavik.ServiceModel.ServiceProviderHelper<IInputEquipmentPriceService>.Instance.RetrieveEquipmentPrices( scope, baseHarvestYearId );
            if (!e.EntityView.CheckBusinessResult(result))
            {
                return;
            }

            e.EntityView.LoadData( );
            e.EntityView.CurrentItems.MoveCurrentToFirst();
        }

        public bool LoadData( )
        {
            // The wait status is shown here, and no matching hide appears in this method.
            Wait.ShowWaitStatus();
            BusinessResult<EquipmentPriceCollection> getEquipmentPricesResult = Lanlavik.ServiceModel.ServiceProviderHelper<IInputEquipmentPriceService>.Instance.LoadEquipmentPrices(new EquipmentPriceFilter { DefaultFilterSettings = this.DefaultFilter });
            if (!this.CheckBusinessResult(getEquipmentPricesResult))
            {
                return false;
            }

            // The unit kind lookup result is merged into the same BusinessResult, so a failure in
            // either load makes LoadData return false. The unit kinds it fetches are not kept;
            // only their result is checked.
            getEquipmentPricesResult.Merge( this.InitializeLookupEquipmentPrices());
            if( !this.CheckBusinessResult( getEquipmentPricesResult ) )
            {
                return false;
            }

            // The loaded entities are assigned only after both checks pass, so a failed load
            // leaves the current entities as they were.
            this.CurrentEntities.LoadFrom( getEquipmentPricesResult.Value );
            return true;
        }

        private BusinessResult InitializeLookupEquipmentPrices() 
        {
            var unitsDataProvider = this.InstanceFor<LookupEquipmentPriceUnitKindDataProvider>(LookupEquipmentPriceUnitKindDataProvider.Description);

            // The filter uses the Minimal loading level.
            LookupEquipmentPriceUnitKindFilter filter = new LookupEquipmentPriceUnitKindFilter() { LoadingLevel = PV.Common.LoadingLevel.Minimal };
            unitsDataProvider.GetEntities(filter, out BusinessResult result);

            return result;
        }

        /// <summary>
        /// Returns the EquipmentId of each selected row, in the order of SelectedItems. With no
        /// selection it returns an empty list, never null.
        /// </summary>
        public List<Guid> PrintingSelectedIds()
        {
            List<Guid> selectedEquipmentPrices = new List<Guid>();
            if ( !this.CurrentItems.SelectedItems.IsNullOrEmpty() )
            {
                foreach ( InputEquipmentPrice.EquipmentPriceView equipmentPrice in this.CurrentItems.SelectedItems )
                {
                    selectedEquipmentPrices.Add(equipmentPrice.EquipmentId);
                }
            }

            return selectedEquipmentPrices;
        }
    }
}
