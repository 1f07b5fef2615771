/*
 * Sets up a farm input module by attaching its handler methods to the property descriptors of the
 * farm screens when the module is constructed. Most statements hook one handler to one descriptor
 * event: entity defaults and validation, property changes, lookup initialization, list loading on
 * visibility, and footer notifications. The descriptors are reached through type names, so these
 * subscriptions belong to the view types rather than to any one view object. The last statements
 * hook this module's own item collection instead. Apart from creating a business filter module,
 * nothing runs here but subscriptions; the handlers fire later, when the views raise these events.
 */
using System;
using System.ComponentModel;
using System.Windows;
using Lanlavik.ComponentModel;
using Lanlavik.PV.Common.Parcels;
using Lanlavik.PV.Common.Third.Farm;
using Lanlavik.PV.Common.Third.Farm.Cuaderno;
using Lanlavik.PV.Common.Third.Farm.OAD;
using Lanlavik.PV.Common.Third.Farm.PLVH;
using Lanlavik.PV.Core.OAD;
using Lanlavik.PV.Core.Third.Farm.InputFarm;
using Lanlavik.PV.Core.Third.Farm.OAD;
using Lanlavik.Resources;
using Lanlavik.Windows;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;
using Lanlavik.PV.Common;
using Lanlavik.PV.Core.Rules;
using Lanlavik.PV.Core.Third.Farm.InputFarm;
using Lanlavik.Windows.Lookups;
using Lanlavik.PV.Common.Third;
using Lanlavik.PV.Core.Parcels.Plot;
using Lanlavik.PV.Common.Parcels.Plot.Specification;
using Lanlavik.PV.Core.Parcels.Plot.Specification;
using Lanlavik.PV.Common.Third.Company;
using Lanlavik.PV.Core.Third.Company;
using System;
using Lanlavik.PV.Core.Third.Farm;

namespace Lanlavik.PV.Core.Third.Farm
{
    /// <remarks>
    /// InputFarm : réalise la liaison entre les contrôles utilisés, le Container gérant l'ensemble
    /// de l'application (SmartClientContainer)
    /// ET les propriétés à côté desquelles le contrôle est inséré dans le XAML.
    /// </remarks>
    public partial class InputFarmModule : InputThirdModule<Common.Third.Farm.Farm, InputFarm.FarmView, FarmDeleteManager, Guid>, Lanlavik.PV.Core.Third.Farm.IFarmsInfo
    {
        /// <summary>
        /// Every subscription is made here, so a handler only sees events raised after this
        /// constructor has run. Each new module instance adds its own set of handlers to the same
        /// static descriptors.
        /// </summary>
        public InputFarmModule()
        {
            // Defaults and validation are hooked for the whole farm entity, apart from the
            // per-property Changed events below.
            InputFarm.FarmView.FarmViewInstance.Validating += new System.EventHandler<Lanlavik.Windows.Data.PropertyDescription.EntityInstancePropertyValidatingEventArgs<Lanlavik.PV.Common.Third.Farm.Farm, FarmView>>(FarmViewInstance_Validating);
            InputFarm.FarmView.FarmViewInstance.SetDefaultValues += new System.EventHandler<Lanlavik.Windows.Data.PropertyDescription.EntityInstancePropertySetDefaultValuesEventArgs<Common.Third.Farm.Farm, FarmView>>(FarmViewInstance_SetDefaultValues);
            // The farmer list is filled through the load-on-visible event, not when the farm
            // itself is loaded.
            InputFarm.FarmView.FarmerIdsProperty.LoadingValueOnVisible += new EventHandler<LoadingOnVisibleEventArgs<FarmView>>(FarmersProperty_LoadingValueOnVisible);

            // The farmer lookup is configured with a LookupThirdFilter, the same filter type used
            // for the OAD technician lookups further down.
            InputFarm.FarmerView.IdProperty.Initialize += new EventHandler<InitializeLookupModuleEventArgs<LookupThirdFilter>>(InputFarmModule_Initialize);
            // The closed generic type ThirdView<FarmLabor> has its own static IdProperty, so this
            // handler receives ID changes on farm labor views, not on farm views.
            ThirdView<Common.Third.FarmLabor.FarmLabor>.IdProperty.Changed += new EventHandler<UpdatablePropertyChangedEventArgs<Common.Third.FarmLabor.FarmLabor, ThirdView<Common.Third.FarmLabor.FarmLabor>, Guid>>(IdProperty_Changed);

            InputFarm.FarmDescriptionView.CompanyIdProperty.Initialize += new EventHandler<InitializeLookupModuleEventArgs<Common.Third.Company.LookupCompanyFilter>>(InitializeLookupCompany);

            // InstanceFor resolves the notifier registered under the farm labor footer
            // description. Its Notified event carries FarmLaborFooterNotifierEventArgs.
            InstanceFor<UINotifier<FarmLaborFooterNotifierEventArgs>>(Lanlavik.PV.Core.Third.ThirdFooterNotifierDescriptions.FarmLaborFooterNotifierDescription).Notified += new EventHandler<FarmLaborFooterNotifierEventArgs>(FarmLaborFooter_Notified);

            // Each of the five contact fields of the shared third description gets its own string
            // Changed handler. ThirdDescriptionView is not farm-specific, so these handlers fire
            // for any edit made through that view type.
            Lanlavik.PV.Core.Third.ThirdDescriptionView.NameProperty.Changed += new EventHandler<UpdatablePropertyChangedEventArgs<Common.Third.ThirdDescription, Lanlavik.PV.Core.Third.ThirdDescriptionView, string>>(NameProperty_Changed);
            Lanlavik.PV.Core.Third.ThirdDescriptionView.NationalIdentificationProperty.Changed += new EventHandler<UpdatablePropertyChangedEventArgs<Common.Third.ThirdDescription, Lanlavik.PV.Core.Third.ThirdDescriptionView, string>>(NationalIdentificationProperty_Changed);
            Lanlavik.PV.Core.Third.ThirdDescriptionView.EmailProperty.Changed += new EventHandler<UpdatablePropertyChangedEventArgs<Common.Third.ThirdDescription, Lanlavik.PV.Core.Third.ThirdDescriptionView, string>>(EmailProperty_Changed);
            Lanlavik.PV.Core.Third.ThirdDescriptionView.TelephoneProperty.Changed += new EventHandler<UpdatablePropertyChangedEventArgs<Common.Third.ThirdDescription, Lanlavik.PV.Core.Third.ThirdDescriptionView, string>>(TelephoneProperty_Changed);
            Lanlavik.PV.Core.Third.ThirdDescriptionView.MobilePhoneProperty.Changed += new EventHandler<UpdatablePropertyChangedEventArgs<Common.Third.ThirdDescription, Lanlavik.PV.Core.Third.ThirdDescriptionView, string>>(MobilePhoneProperty_Changed);
            // Static members of a generic class exist once per closed type, so this
            // IsSelectedProperty covers selection on views of Farm entities only.
            Lanlavik.Windows.Data.EntityViewBase<Common.Third.Farm.Farm>.IsSelectedProperty.Changed += new System.EventHandler<Lanlavik.Windows.Data.PropertyDescription.UpdatablePropertyChangedEventArgs<Common.Third.Farm.Farm, Lanlavik.Windows.Data.EntityViewBase<Common.Third.Farm.Farm>, bool>>(IsSelectedProperty_Farm_Changed);

            // Method-group syntax is used here; the delegate type is inferred from each event.
            PostalAddressView.CityIdProperty.Changed += CityIdProperty_Changed;
            PostalAddressView.AddressProperty.Changed += AddressProperty_Changed;

            // HostModule links the filter module back to this module. It is set right after
            // creation, so the filter never exists here without a host.
            BusinessFilterModule = new FarmBusinessFilterModule();
            BusinessFilterModule.HostModule = this;

            FarmDescriptionView.IrrigationClassKindIdProperty.Initialize += InputIrrigationClassKindModule_Initialize;
            // The purchase farm field is a lookup of farms inside the farm screen itself, filtered
            // by LookupFarmFilter.
            FarmDescriptionView.PurchaseFarmIdProperty.Initialize += new EventHandler<InitializeLookupModuleEventArgs<LookupFarmFilter>>(InitializeLookupFarm);
            // The handler's event arguments are typed by the Common.OrganismClientKinds value of
            // the farm group.
            InputFarm.FarmDescriptionView.FarmGroupOrganismClientKindProperty.Changed += new EventHandler<UpdatablePropertyChangedEventArgs<Common.Third.Farm.FarmDescription, Lanlavik.PV.Core.Third.Farm.InputFarm.FarmDescriptionView, Common.OrganismClientKinds>>(FarmGroupOrganismClientKindProperty_Changed);

            //Traitement pour les FarmPer
            InputFarm.FarmView.FarmPERsProperty.LoadingValueOnVisible += new EventHandler<LoadingOnVisibleEventArgs<FarmView>>(FarmPERsProperty_LoadingValueOnVisible);
            // The PER, benefit and OAD lists each pair a load-on-visible handler with a Changed
            // handler on their own current harvest-year Guid. Each list therefore keeps a separate
            // selected year.
            InputFarm.FarmView.CurrentHarvestYearIdProperty.Changed += new EventHandler<UpdatablePropertyChangedEventArgs<Common.Third.Farm.Farm, Lanlavik.PV.Core.Third.Farm.InputFarm.FarmView, Guid>>(CurrentHarvestYearIdProperty_Changed);

            //Traitement pour les FarmPer
            InputFarm.FarmPERView.FarmPERViewInstance.Validating += new EventHandler<EntityInstancePropertyValidatingEventArgs<FarmPER, FarmPERView>>(FarmPERViewInstance_Validating);

            //Traitement pour les FarmBenefit
            InputFarm.FarmView.FarmBenefitsProperty.LoadingValueOnVisible += new EventHandler<LoadingOnVisibleEventArgs<FarmView>>(FarmBenefitProperty_LoadingValueOnVisible);
            InputFarm.FarmView.CurrentBenefitHarvestYearIdProperty.Changed += new EventHandler<UpdatablePropertyChangedEventArgs<Common.Third.Farm.Farm, Lanlavik.PV.Core.Third.Farm.InputFarm.FarmView, Guid>>(CurrentBenefitHarvestYearIdProperty_Changed);
            // Benefit entries get entity defaults, then a handler on IsFinished and entity
            // validation. IsFinished is typed bool?, so null is a possible value besides true and
            // false.
            InputFarm.BenefitView.BenefitViewInstance.SetDefaultValues += new System.EventHandler<Lanlavik.Windows.Data.PropertyDescription.EntityInstancePropertySetDefaultValuesEventArgs<Lanlavik.PV.Common.Third.Farm.Benefit, BenefitView>>(BenefitViewInstance_SetDefaultValues);
            InputFarm.BenefitView.IsFinishedProperty.Changed += new EventHandler<UpdatablePropertyChangedEventArgs<Common.Third.Farm.Benefit, Lanlavik.PV.Core.Third.Farm.InputFarm.BenefitView, bool?>>(IsFinishedProperty_Changed);
            InputFarm.BenefitView.BenefitViewInstance.Validating += new EventHandler<EntityInstancePropertyValidatingEventArgs<Common.Third.Farm.Benefit, Lanlavik.PV.Core.Third.Farm.InputFarm.BenefitView>>(BenefitViewInstance_Validating);

            //Traitement pour les FarmOAD
            InputFarm.FarmView.FarmOADsProperty.LoadingValueOnVisible += new EventHandler<LoadingOnVisibleEventArgs<FarmView>>(FarmOADsProperty_LoadingValueOnVisible);
            InputFarm.FarmView.CurrentOADHarvestYearIdProperty.Changed += new EventHandler<UpdatablePropertyChangedEventArgs<Common.Third.Farm.Farm, Lanlavik.PV.Core.Third.Farm.InputFarm.FarmView, Guid>>(CurrentOADHarvestYearIdProperty_Changed);
            // OAD records get defaults for both the FarmOAD and its technician info, but
            // validation is hooked only for the technician info.
            Lanlavik.PV.Core.Third.Farm.OAD.FarmOADView.FarmOADViewInstance.SetDefaultValues += new System.EventHandler<Lanlavik.Windows.Data.PropertyDescription.EntityInstancePropertySetDefaultValuesEventArgs<Lanlavik.PV.Common.Third.Farm.OAD.FarmOAD, FarmOADView>>(FarmOADViewInstance_SetDefaultValues);
            Lanlavik.PV.Core.Third.Farm.OAD.FarmOADTechnicianInfoView.FarmOADTechnicianInfoViewInstance.SetDefaultValues += new System.EventHandler<Lanlavik.Windows.Data.PropertyDescription.EntityInstancePropertySetDefaultValuesEventArgs<Lanlavik.PV.Common.Third.Farm.OAD.FarmOADTechnicianInfo, FarmOADTechnicianInfoView>>(FarmOADTechnicianInfoViewInstance_SetDefaultValues);
            Lanlavik.PV.Core.Third.Farm.OAD.FarmOADTechnicianInfoView.FarmOADTechnicianInfoViewInstance.Validating += new System.EventHandler<Lanlavik.Windows.Data.PropertyDescription.EntityInstancePropertyValidatingEventArgs<Lanlavik.PV.Common.Third.Farm.OAD.FarmOADTechnicianInfo, FarmOADTechnicianInfoView>>(FarmOADTechnicianInfoViewInstance_Validating);
            // The main and second technician lookups share the LookupThirdFilter type but use
            // separate handlers, so each can be set up on its own.
            Lanlavik.PV.Core.Third.Farm.OAD.FarmOADTechnicianInfoView.MainTechnicianIdProperty.Initialize += new EventHandler<InitializeLookupModuleEventArgs<LookupThirdFilter>>(InputFarmModule_MainTechnician_Initialize);
            Lanlavik.PV.Core.Third.Farm.OAD.FarmOADTechnicianInfoView.SecondTechnicianIdProperty.Initialize += new EventHandler<InitializeLookupModuleEventArgs<LookupThirdFilter>>(InputFarmModule_SecondTechnician_Initialize);
            // Partner and contract lookups use OAD-specific filter types rather than the third
            // filter.
            Lanlavik.PV.Core.Third.Farm.OAD.FarmOADTechnicianInfoView.PartnerIdProperty.Initialize += new EventHandler<InitializeLookupModuleEventArgs<Common.OAD.LookupOADPartnerFilter>>(InputFarmModule_Partner_Initialize);
            Lanlavik.PV.Core.Third.Farm.OAD.FarmOADTechnicianInfoView.ContractIdProperty.Initialize += new EventHandler<InitializeLookupModuleEventArgs<Common.OAD.LookupOADContractFilter>>(InputFarmModule_Contract_Initialize);

            // The benefit kind lookup is hooked first. The start and end company labor lookups
            // then share one handler, so they are set up identically unless that handler tells
            // them apart through its arguments.
            Lanlavik.PV.Core.Third.Farm.InputFarm.BenefitView.BenefitKindIdProperty.Initialize += LookupFarmBenefitKind_Initialize;
            Lanlavik.PV.Core.Third.Farm.InputFarm.BenefitView.StartCompanyLaborIdProperty.Initialize += LookupCompanyLabor_Initialize;
            Lanlavik.PV.Core.Third.Farm.InputFarm.BenefitView.EndCompanyLaborIdProperty.Initialize += LookupCompanyLabor_Initialize;

            //Traitements pour les données du FarmPLVH
            Lanlavik.PV.Core.Third.Farm.InputFarm.FarmPLVHView.CommunityIdProperty.Initialize += LookupCommunity_Initialize;
            Lanlavik.PV.Core.Third.Farm.InputFarm.FarmPLVHView.FarmModeIdProperty.Initialize += LookupFarmMode_Initialize;
            Lanlavik.PV.Core.Third.Farm.InputFarm.FarmPLVHView.RegionKindIdProperty.Initialize += LookupRegionKind_Initialize;


            // AddItem is raised with FarmView arguments when an item is added to the module's
            // current items.
            CurrentItemsProperty.AddItem += new EventHandler<AddItemEventArgs<FarmView>>(CurrentItemsProperty_AddItem);

            // The PER advisor lookup reuses InputServiceProviderKindModule_Initialize instead of a
            // lookup handler of its own.
            InputFarm.FarmPERView.AdvisorIdProperty.Initialize += InputServiceProviderKindModule_Initialize;
            Lanlavik.PV.Core.Third.Farm.InputFarm.FarmDescriptionView.SyncBasketDetailsProperty.LoadingValueOnVisible += SyncBasketDetailsProperty_LoadingValueOnVisible;

            // This is a second footer notifier, resolved by the external third description. Its
            // Notified event uses ExternalThirdFooterNotifierEventArgs.
            InstanceFor<UINotifier<ExternalThird.ExternalThirdFooterNotifierEventArgs>>(ThirdFooterNotifierDescriptions.ExternalThirdFooterNotifierDescription).Notified += new EventHandler<ExternalThird.ExternalThirdFooterNotifierEventArgs>(InputFarmModule_Notified);

            // The Cuaderno section gets one lookup initializer for preventive measures and one
            // validator for its info entity.
            Lanlavik.PV.Core.Third.Farm.InputFarm.Cuaderno.PreventiveMeasureInfoView.PreventiveMeasureIdProperty.Initialize += PreventiveMeasureIdLookupInitialize;
            Lanlavik.PV.Core.Third.Farm.InputFarm.Cuaderno.CuadernoInfoView.CuadernoInfoViewInstance.Validating += CuadernoInfoViewInstance_Validating;

            // The specification lookup on the farm specification view gets its own initializer.
            Lanlavik.PV.Core.Third.Farm.InputFarm.FarmSpecificationView.SpecificationIdProperty.Initialize += SpecificationId_LookupInitialize;

            // CurrentItems is reached through this instance, so SelectionChanged is bound to this
            // module's own collection rather than to a static descriptor.
            CurrentItems.SelectionChanged += CurrentItems_SelectionChanged;
            // CurrentItemChange tracks moves of the current item, separately from selection
            // changes on the collection.
            CurrentItemsProperty.CurrentItemChange += CurrentItemsProperty_CurrentItemChange;
            // Created is raised for the farm's specifications property, unlike the lookup and
            // Changed hooks above.
            InputFarm.FarmView.SpecificationsProperty.Created += SpecificationsProperty_Created;
        }
    }
}
