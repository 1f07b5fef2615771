/*
 * Edits one grouped spreading unit whose values are saved onto every spreading unit id held in
 * DefaultFilter.SelectedIds. DefaultFilter must be set before LoadData and before any lookup or
 * footer event fires, because those handlers read its farm and city ids. LoadData creates the
 * empty entity, hooks the landlord and city lookups and subscribes the save. On save the service
 * result is checked and repeated violations are merged before display. The external third footer
 * notifier decides whether a landlord may be created, locks the new third to the first farm's
 * group and selects it as land lender once added.
 */
namespace Lanlavik.PV.Core.Map.Spreading
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Progiciel = Lanlavik.Progiciel;
    using ComponentModel = Lanlavik.ComponentModel;
    using Collections;
    using Data;
    using Lanlavik.PV.Core.Third;
    using Lanlavik.PV.Core.Third.ExternalThird;
    using Lanlavik.PV.Core.Third.Farm;
    using Lanlavik.PV.Core.Location;
    using PV.Common.Third.ExternalThird;
    using PV.Common.Third.Farm;
    using Windows;
    using Lanlavik.Windows.Rights;
    using Common.Map.Spreading;
    using InputGroupedSpreadingUnit;
    using Common.Right;
    using Lanlavik.PV.Common;
    using Lanlavik.PV.Common.Location;
    using Lanlavik.PV.Common.Third;

    public class InputGroupedSpreadingUnitModule : Windows.Data.UIItemModule<GroupedSpreadingUnit, GroupedSpreadingUnitView>
    {
        public InputGroupedSpreadingUnitModule()
        {
            // Subscribed at construction rather than in LoadData, so footer events can arrive as
            // soon as the module exists and rely on DefaultFilter already being set.
            InstanceFor<ComponentModel.UINotifier<ExternalThirdFooterNotifierEventArgs>>(ThirdFooterNotifierDescriptions.ExternalThirdFooterNotifierDescription).Notified += new EventHandler<ExternalThirdFooterNotifierEventArgs>(ThirdFooterNotifier_Notified);
        }

        /// <summary>
        /// FarmIds must hold at least one id: the lookup and footer handlers call First() on it,
        /// which throws on an empty collection.
        /// </summary>
        public GroupedSpreadingUnitFilter DefaultFilter { get; internal set; }

        /// <summary>
        /// Type du droit sur le tiers propriétaire, fonction de droit différent sur la création d'ilot groupé pour une exploitation ou pour plusieurs exploitations.
        /// </summary>
        public Rights.RightType LandLenderThirdOverrideRightType
        {
            // Dans le cas d'une exploitation, on met le droit à Assistant puisque la création ne passe pas par le module exploitation (création possible sans droit promu)
            // Dans le cas de plusieurs exploitations, on impose le droit à None afin qu'il faille lors du lancement de la création du tiers exterieur possèder le droit promu entripsie 
            get { return (GetNbFarmGroups() > 1)? Rights.RightType.None : Rights.RightType.Assistant; }
        }

        /// <summary>
        /// Each call subscribes the save and lookup handlers again, so calling it twice makes one
        /// save run the service update twice.
        /// </summary>
        public void LoadData()
        {
            CurrentEntity = new GroupedSpreadingUnit();
            InitializeLookups();
            Manager.SaveExecuted += new EventHandler<Windows.Data.ExecutedEventArgs>(Manager_SaveExecuted);
        }

        private void Manager_SaveExecuted(object sender, Windows.Data.ExecutedEventArgs e)
        {
            Hourglass.StartWait();
            try
            {
                // The grouped entity is applied in one service call to all selected ids; the
                // finally block stops the hourglass even if this call throws.
                var businessResult = ServiceModel.ServiceProviderHelper<IInputSpreadingUnitService>.Instance.UpdateWithGroupedSpreadingUnit(DefaultFilter.SelectedIds, CurrentItem.Entity);
                if (businessResult.HasViolations())
                {
                    CheckErrors(businessResult);
                }
                // Success follows the raw service result, not the merged one, so any violation
                // cancels the save.
                e.Success = !businessResult.HasViolations();
            }
            finally
            {
                Hourglass.StopWait();
            }
        }

        /// <summary>
        /// Mise à jour des messages d'erreurs avec la gestion des doublons de message 
        /// </summary>
        /// <param name="businessResult">Résultat de la business rules</param>
        private void CheckErrors(Data.BusinessResult businessResult)
        {
            // ON veut savoir si ce sont les mêmes messages d'erreurs. si oui alors on ne les garde pas.
            // Pour éviter d'afficher  le 2 fois le même message d'erreur 
            var violations = businessResult.AllViolations();
            // Rebuilt result that keeps only the first violation for each property and message
            // pair, all attached to CurrentItem.Entity; two selected units both failing a property
            // with the same message yield one entry.
            var businessResultToUse = new Data.BusinessResult();
            foreach (Data.Internal.BusinessViolation error in violations)
            {
                // sil n'existe pas le meme message erreur alors on le prend on l'ajoute
                if (!businessResultToUse.EntitiesRef[CurrentItem.Entity].PropertiesRef[error.PropertyName].Violations.Any(item => item.Message == error.Message))
                {
                    businessResultToUse.EntitiesRef[CurrentItem.Entity].PropertiesRef[error.PropertyName].Violations.Add(error);
                }
            }
            // Only the merged result is passed on for display.
            CheckBusinessResult(businessResultToUse);
        }

        private void InitializeLookups()
        {
            // Both lookups are customised through Initialize events keyed by the view property
            // they fill.
            LookupExternalThirdModule.LookupEvents[GroupedSpreadingUnitView.LandLenderIdProperty].Initialize += InputGroupedSpreadingUnitModule_Initialize;
            LookupCityModule.LookupEvents[GroupedSpreadingUnitView.CityIdProperty].Initialize += InputGroupedSpreadingUnitModule_Initialize1;
        }

        /// <summary>
        /// Prepares the city lookup: PV data only by default, widened to referential data when the
        /// user holds creation or add-from-referential rights on function "31".
        /// </summary>
        private void InputGroupedSpreadingUnitModule_Initialize1(object sender, Windows.Lookups.InitializeLookupModuleEventArgs<Progiciel.Data.PostalAddress.LocationFilter> e)
        {
            var dataKindsValue = DataKinds.PVData;
            var withReferential = false;
            var countryCode = FunctionManagerClientHelper.GetSolutionCountryCode();
            var regionLevel2 = string.Empty;
            var regionLevel3 = string.Empty;
            var selectedKey = new HashSet<Guid>();

            if (FunctionManagerClientHelper.IsRightTypeCreation(FunctionManager.Instance, "31") || 
                FunctionManagerClientHelper.IsRightTypeAddFromReferential(FunctionManager.Instance, "31"))
            {
                dataKindsValue |= DataKinds.Referential;
                withReferential = true;
            }

	        // The city comes from the first filtered city id when there is one, otherwise from the
	        // city of the first farm.
	        var filteredCity = (DefaultFilter.CityIds != null && DefaultFilter.CityIds.Any())? DefaultFilter.CityIds.First() : InstanceFor<LookupFarmDataProvider>(LookupFarmDataProvider.Description).GetEntity(DefaultFilter.FarmIds.First()).CityId.ToString();
	        // new Guid needs a parsable string; an empty string or empty Guid skips the
	        // preselection entirely.
	        if (!String.IsNullOrEmpty(filteredCity) && !new Guid(filteredCity).IsNullOrEmpty())
	        {
		        var cityDataProvider = InstanceFor<LocationDataProvider>(LocationDataProvider.AppDescription);
		        Data.BusinessResult businessResult;
		        var currentCity = cityDataProvider.GetCity(new Progiciel.Data.PostalAddress.LocationFilter { CityId = filteredCity }, out businessResult);
		        if (currentCity != null)
		        {
			        // The region and the city itself are preselected in the lookup parameters.
			        e.Params.RegionLevel2 = currentCity.RegionLevel2Name;
			        e.Params.RegionLevel2Code = currentCity.RegionLevel2Code;
			        selectedKey.Add(new Guid(currentCity.Id));
		        }

		        // Checked even when no city was returned, so errors from GetCity still surface.
		        CheckBusinessResult(businessResult);
	        }

			// This is the same object as e.Params, so the region values set above travel with it.
			var lookUpLocationFilter = e.Params;
	        lookUpLocationFilter.CustomFilter = new LocationPVFilter
	        {
		        DataKinds = dataKindsValue,
		        CanCreateUserDataFromReferential = withReferential,
		        IsFilteredByCountry = false,

		        SelectedKeys = selectedKey,
	        };

	        // Region levels 2 and 3 are passed empty here; the region chosen from the city is
	        // already carried in lookUpLocationFilter.
	        LocationHelper.LookupCityInitialize(this, countryCode, regionLevel2, regionLevel3, lookUpLocationFilter);
        }

        /// <summary>
        /// Restricts the land lender lookup to landlords of the first farm's farm group and
        /// company, loaded at short level and excluding companies.
        /// </summary>
        private void InputGroupedSpreadingUnitModule_Initialize(object sender, Windows.Lookups.InitializeLookupModuleEventArgs<LookupExternalThirdFilter> e)
        {
            e.Params.ThirdKinds = ThirdKinds.Landlord;
            e.Params.LoadingLevel = LoadingLevel.Short;
            e.Params.IsCompanyIncluded = false;
            e.Params.FarmGroupId = GetFarmGroupId(DefaultFilter.FarmIds.First());
            e.Params.CompanyId = GetCurrentCompanyId();
        }

        /// <summary>
        /// Returns Guid.Empty when the farm is not found.
        /// </summary>
        private Guid GetFarmGroupId(Guid farmId)
        {
            var farmGroupId = Guid.Empty;
            var farm = GetLookupFarm(farmId);
            if (farm != null)
            {
                farmGroupId = farm.FarmGroupId;
            }
            return farmGroupId;
        }

        /// <summary>
        /// Retourne le nombre de groupement d'exploitation des exploitations concernés par la création de cet îlot groupé.
        /// </summary>
        /// <returns>Nombre de groupement d'exploitation</returns>
        private int GetNbFarmGroups()
        {
            var farmGroupIds = new HashSet<Guid>();
            foreach (var farmId in DefaultFilter.FarmIds)
            {
                var farm = GetLookupFarm(farmId);
                if (farm != null)
                {
                    farmGroupIds.Add(farm.FarmGroupId);

                }
            }

            return farmGroupIds.Count;
        }
        
        /// <summary>
        /// Every call asks the farm lookup provider again.
        /// </summary>
        private LookupFarm GetLookupFarm(Guid farmId)
        {
            return InstanceFor<LookupFarmDataProvider>(LookupFarmDataProvider.Description).GetEntity(farmId);
        }


        /// <summary>
        /// The first farm must be found, as its CompanyId is read directly.
        /// </summary>
        private Guid GetCurrentCompanyId()
        {
            var farm = GetLookupFarm(DefaultFilter.FarmIds.First());
            return farm.CompanyId;
        }

        private void ThirdFooterNotifier_Notified(object sender, ExternalThirdFooterNotifierEventArgs e)
        {
            switch (e.NotifierLevel)
            {
                case FooterNotifierLevel.RightRequest:
                    // The right request is granted only when the create-entity function exists
                    // with a right other than None; otherwise CanExecute is left unchanged.
                    if (FunctionManager.Instance.GetFunction(VariableResources.FunctionIdCreateEntity) != null && FunctionManager.Instance.GetFunction(VariableResources.FunctionIdCreateEntity).RightType != Rights.RightType.None)
                    {
                        e.CanExecute = true;
                    }
                    break;

                case FooterNotifierLevel.FooterInitialized:
                    // A third created from this footer is forced into the first farm's group and
                    // marked effluent producer/receiver, with both choices locked.
                    var farm = this.GetLookupFarm(this.DefaultFilter.FarmIds.First());
                    e.FarmGroupId = farm.FarmGroupId;
                    e.LockFarmGroup = true;
                    e.ThirdKind.IsEffluentProducerReceiver = true;
                    e.LockEffluentProducerReceiverKind = true;
                    break;

                case FooterNotifierLevel.NotifyEntityAdded:

                    // Récupération du lookup created du tiers ajouté
                    var filterExternalThird = new LookupExternalThirdFilter { IdsToLoad = new HashSet<Guid> { e.AddedEntityId }, LoadingLevel = LoadingLevel.Short, ThirdKinds = ThirdKinds.Landlord, IsCompanyIncluded = false };
                    Data.BusinessResult businessResult;
                    var lookupItems = InstanceFor<LookupExternalThirdDataProvider>(LookupExternalThirdDataProvider.Description).GetEntities(filterExternalThird, out businessResult);
                    // The land lender is assigned only when the reload raised no blocking error.
                    if (CheckBusinessResult(businessResult))
                    {
                        // The edit is opened before assigning so the change goes through the
                        // item's edit cycle.
                        CurrentItem.BeginEdit();
                        CurrentItem.LandLenderId = e.AddedEntityId;
                    }
                    break;
            }
        }
    }
}
