/*
 * Drives a farm lookup: it loads farms from LookupFarmDataProvider using the filter entity in
 * Params.Entity, turns a key back into one farm, and shows each farm by its name. The constructor
 * hooks the Initialize events of the company, labour company, city and specification sub-lookups,
 * each keyed by a property of LookupFarmFilterView, so that each sub-lookup is set up from this
 * module's Params when it starts. Several properties work out a visibility, a right level or a
 * label from the user's moral third kind, the solution's customer kind and the rights on numbered
 * functions; two of them keep their result in a field. OnShowing clears the default company
 * snapshot and invalidates specification queries before display, and ClearFilters later restores
 * company ids from that snapshot.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using Lanlavik.ComponentModel;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Lookup;
using Lanlavik.PV.Common.Location;
using Lanlavik.PV.Common.Parcels.Plot.Specification;
using Lanlavik.PV.Common.Right;
using Lanlavik.PV.Common.Third.Company;
using Lanlavik.PV.Common.Third.CompanyLabor;
using Lanlavik.PV.Common.Third.Farm;
using Lanlavik.PV.Core.Parcels.Plot;
using Lanlavik.PV.Core.Third.CompanyLabor;
using Lanlavik.PV.Core.Third.Farm.InputFarm;
using Lanlavik.Data;
using Lanlavik.Data.Query;
using Lanlavik.Progiciel.Data.PostalAddress;
using Lanlavik.Rights;
using Lanlavik.Windows;
using Lanlavik.Windows.Lookups;
using Lanlavik.Windows.Lookups.Internal;
using Lanlavik.Windows.Rights;
using LocationFilter = Lanlavik.Progiciel.Data.PostalAddress.LocationFilter;

namespace Lanlavik.PV.Core.Third.Farm
{
    /// <summary>
    /// Module de recherche des <see cref="LookupFarm"/>
    /// </summary>
    public class LookupFarmModule : LookupModuleBase<LookupFarmModule, LookupFarm, InputFarm.LookupFarmView, Guid, LookupFarmFilter, LookupFarmFilterView>
    {
        /// <summary>
        /// Holds the result of CompanyOverrideRightType; null means not yet worked out, and only
        /// that getter sets it, so the first value stays for the module's lifetime.
        /// </summary>
        private RightType? _companyOverrideRightType;
        /// <summary>
        /// Snapshot of Params.CompanyIds taken on the first read of CompanyIdsDefault; OnShowing
        /// sets it back to null so each showing takes a fresh one.
        /// </summary>
        private List<Guid> _companyIdsDefault;
        /// <summary>
        /// Holds the label chosen by FarmGroupLabel on its first read.
        /// </summary>
        private string _farmGroupLabel;

        /// <summary>
        /// Not cached, so it is worked out again on every read; a null ShowFilter behaves like
        /// true.
        /// </summary>
        public Visibility FilterOverrideVisibility
        {
            get
            {
                if (Params.ShowFilter.HasValue)
                {
                    if (!Params.ShowFilter.Value)
                    {
                        return Visibility.Collapsed;
                    }
                }
                // Visible only when the customer kind is V8Want or Standard, the user is Dealer or
                // AgriculturalOrganization, and at least one of functions "31", "16" or "17"
                // exists with a right other than None; every other case falls through to
                // Collapsed.
                var moralThirdKind = FunctionManager.Instance.GetUserAttachedMoralThirdKind();
                if (FunctionManagerClientHelper.GetSolutionCustomerKind() == CustomerKind.V8Want || FunctionManagerClientHelper.GetSolutionCustomerKind() == CustomerKind.Standard)
                {
                    if (moralThirdKind == MoralThirdKind.Dealer || moralThirdKind == MoralThirdKind.AgriculturalOrganization)
                    {

                        // && binds tighter than ||, so the unparenthesised first pair still pairs
                        // the null check with its own right test.
                        if (FunctionManager.Instance.GetFunction("31") != null && FunctionManager.Instance.GetFunction("31").RightType != RightType.None ||
                            (FunctionManager.Instance.GetFunction("16") != null && FunctionManager.Instance.GetFunction("16").RightType != RightType.None) ||
                            (FunctionManager.Instance.GetFunction("17") != null && FunctionManager.Instance.GetFunction("17").RightType != RightType.None))
                        {
                            return Visibility.Visible;
                        }
                    }
                }
                return Visibility.Collapsed;
            }
        }

        public List<Guid> CompanyIdsDefault
        {
            get
            {
                // ToList copies the ids at first read; if Params.CompanyIds is still null then,
                // the field stays null and a later read tries again.
                if (_companyIdsDefault == null && Params.CompanyIds != null)
                {
                    _companyIdsDefault = Params.CompanyIds.ToList();
                }
                return _companyIdsDefault;
            }
        }

        /// <summary>
        /// Fonction 15 differente selon l'utilisateur.
        /// </summary>
        public RightType CompanyOverrideRightType
        {
            // Example: a Dealer under a Standard or V8Want solution whose function 15 has
            // Modification or ModificationDeleting gets Modification, raised to
            // ModificationDeleting only when Params.CompanyOverrideRightType is
            // ModificationDeleting; every other user gets None.
            get
            {
                if (!_companyOverrideRightType.HasValue)
                {
                    var moralThirdKind = FunctionManager.Instance.GetUserAttachedMoralThirdKind();
                    if (FunctionManagerClientHelper.GetSolutionCustomerKind() == CustomerKind.Standard || FunctionManagerClientHelper.GetSolutionCustomerKind() == CustomerKind.V8Want)
                    {
                        if (moralThirdKind == MoralThirdKind.Dealer)
                        {
                            //Pour le passation fonction 15 avec le droit 2 par défaut car pas de droit présent en base de donnée.
                            if (FunctionManager.Instance.GetFunction("15") != null)
                            {
                                if (FunctionManager.Instance.GetFunction("15").RightType == RightType.ModificationDeleting || FunctionManager.Instance.GetFunction("15").RightType == RightType.Modification)
                                {
                                    _companyOverrideRightType = RightType.Modification;
                                    // Params can only raise Modification to ModificationDeleting;
                                    // it never grants a right when function 15 is missing or has a
                                    // lower right.
                                    if (Params.CompanyOverrideRightType.HasValue)
                                    {
                                        if (Params.CompanyOverrideRightType == RightType.ModificationDeleting)
                                        {
                                            _companyOverrideRightType = RightType.ModificationDeleting;
                                        }
                                    }
                                }
                            }
                        }
                    }
                    // The fallback guarantees that .Value below never throws.
                    if (!_companyOverrideRightType.HasValue)
                    {
                        _companyOverrideRightType = RightType.None;
                    }
                }
                return _companyOverrideRightType.Value;
            }
        }

        /// <summary>
        /// Not cached, and it never returns ModificationDeleting: any right on function 16 other
        /// than None maps to Modification.
        /// </summary>
        public RightType CompanyLaborOverrideRightType
        {
            get
            {
                // Branolor customers never get the labour company override, whatever their right
                // on function 16.
                if (FunctionManagerClientHelper.GetSolutionCustomerKind() == CustomerKind.Branolor)
                {
                    return RightType.None;
                }
                // A missing function 16 counts the same as one whose right is None.
                if (FunctionManager.Instance.GetFunction("16") == null ||
                    FunctionManager.Instance.GetFunction("16").RightType == RightType.None)
                {
                    return RightType.None;
                }
                return RightType.Modification;
            }
        }

        public string FarmGroupLabel
        {
            get
            {
                if (_farmGroupLabel == null)
                {
                    // Both functions "19" and "127" must have exactly Modification;
                    // ModificationDeleting on either of them selects the plain Farm label.
                    if (FunctionManager.Instance.GetFunction("19") != null && FunctionManager.Instance.GetFunction("19").RightType == RightType.Modification &&
                     FunctionManager.Instance.GetFunction("127") != null && FunctionManager.Instance.GetFunction("127").RightType == RightType.Modification)
                    {
                        _farmGroupLabel = ApplicationResources.Instance.GetString("Core.Third.Farm.InputFarmForm.FarmGroupLabel");
                    }
                    else
                    {
                        _farmGroupLabel = ApplicationResources.Instance.GetString("Core.Third.Farm.InputFarmForm.Farm");
                    }
                }
                return _farmGroupLabel;
            }
        }

        /// <summary>
        /// Constructeur
        /// </summary>
        public LookupFarmModule()
        {
            // Handlers are attached per module instance, and each one writes into the Params of
            // the sub-lookup whose Initialize event is raised.
            Company.LookupCompanyModule.LookupEvents[LookupFarmFilterView.CompanyIdsProperty].Initialize += Initialize_LookupCompany;
            LookupCompanyLaborModule.LookupEvents[LookupFarmFilterView.CompanyLaborIdsProperty].Initialize += Initialize_LookupCompanyLabor;
            LookupCityModule.LookupEvents[LookupFarmFilterView.CityIdsProperty].Initialize += Initialize_LookupCity;
            //Le filtre est géré dans le module
            LookupSpecificationModule.LookupEvents[LookupFarmFilterView.SpecificationIdsProperty].Initialize += InitializeLookupSpecification;
        }

        /// <summary>
        /// Méthode appelée juste avant l'initialisation visuelle
        /// </summary>
        /// <param name="e"></param>
        protected override void OnShowing(CancelEventArgs e)
        {
            // Clearing the snapshot makes the next read of CompanyIdsDefault capture
            // Params.CompanyIds as it is for this showing.
            _companyIdsDefault = null;
            // InstanceFor may return null, in which case ?. skips invalidation; when it does run,
            // the specification lookup reloads instead of reusing queries from an earlier showing.
            var lookupSpecificationDataProvider = InstanceFor<LookupSpecificationDataProvider>(LookupSpecificationDataProvider.Description);
            lookupSpecificationDataProvider?.InvalidateAllQueries();
        }

        private void Initialize_LookupCity(object sender, InitializeLookupModuleEventArgs<LocationFilter> e)
        {
            var moralThirdKind = FunctionManager.Instance.GetUserAttachedMoralThirdKind();
            string countryCodeDefault = FunctionManagerClientHelper.GetSolutionCountryCode();
            string langCode = string.Empty;
            string filterCacheKey = string.Empty;
            HashSet<Guid> accessibleLocationIds = null;
            //Uniquement pour le filtre des villes du element form on repasse des city id, donc on les redécode en Guid utilisable par le dataprovider.
            if (Params.CityIds != null && Params.CityIds.Any())
            {
                accessibleLocationIds = new HashSet<Guid>();
                foreach (var selectCity in Params.CityIds)
                {
                    if (!string.IsNullOrEmpty(selectCity))
                    {
                        accessibleLocationIds.Add(new Guid(selectCity));
                    }
                }
            }
            //Mailles de niveau 1.
            DataKinds accessibleKindFilter = DataKinds.OfficialLocation;
            //Filtrage de l'autocomplete des villes en fonction du pays et du code langue Non utilisé
            bool isFilteredByCountry = false;

            LocationFilter lookupFilter = e.Params;
            // Companies restrict the cities only for an AgriculturalOrganization user with exactly
            // one company; with two companies selected, CompanyIds is null and no company
            // restriction applies.
            lookupFilter.CustomFilter = new LocationPVFilter
            {
                DataKinds = accessibleKindFilter,
                IsFilteredByCountry = isFilteredByCountry,
                CompanyIds = moralThirdKind == MoralThirdKind.AgriculturalOrganization && Params.CompanyIds != null && Params.CompanyIds.Count == 1 ? Params.CompanyIds.ToList() : null,
                IsUsedInFarmOnly = true,
                SelectedKeys = accessibleLocationIds
            };
            // Language code and cache key are passed as empty strings.
            LocationHelper.LookupCityInitialize(this, countryCodeDefault, langCode, filterCacheKey, e.Params);
        }

        private void Initialize_LookupCompanyLabor(object sender, InitializeLookupModuleEventArgs<LookupCompanyLaborFilter> e)
        {
            // Unlike the city lookup, any non-empty company list is passed on here, not only a
            // single company.
            if (FunctionManager.Instance.GetUserAttachedMoralThirdKind() == MoralThirdKind.AgriculturalOrganization && Params.CompanyIds != null && Params.CompanyIds.Any())
            {
                e.Params.CompanyIds = Params.CompanyIds.ToList();
            }
            if (Params.CompanyLaborIds != null && Params.CompanyLaborIds.Any())
            {
                // The selected labour company ids are copied into a new set.
                e.Params.SelectedKeys = new HashSet<Guid>(Params.CompanyLaborIds);
            }
            e.Params.LoadingLevel = LoadingLevel.ExtraLight;
        }

        private void Initialize_LookupCompany(object sender, InitializeLookupModuleEventArgs<LookupCompanyFilter> e)
        {
            // The company lookup hides organizations and loads at the lightest level.
            e.Params.ShowOrganization = false;
            e.Params.LoadingLevel = LoadingLevel.ExtraLight;
        }

        private void InitializeLookupSpecification(object sender, InitializeLookupModuleEventArgs<LookupSpecificationFilter> e)
        {
            e.Params.IsOnlyVisible = true;
            e.Params.IsSpecificationUsedOnly = true;
            // If Params, Entity or the null-conditional chain yields null, ! keeps it null and ??
            // false picks the default harvest year; an empty entity harvest year also falls back
            // to the default.
            e.Params.HarvestYearId = !Params?.Entity?.HarvestYearId.IsNullOrEmpty() ?? false ? Params.Entity.HarvestYearId : PVContextManager.DefaultFilterSettings.HarvestYearId;
            // Entity company ids are copied when present; otherwise the default filter settings'
            // CompanyIds list is assigned as it is.
            e.Params.CompanyIds = Params?.Entity?.CompanyIds != null ? Params.Entity.CompanyIds.ToList() : PVContextManager.DefaultFilterSettings.CompanyIds;
            // When filter parameters come with the event, their criteria text becomes FilterValue
            // at Medium loading level; otherwise ExtraLight is used.
            if (e.FilterParams != null)
            {
                e.Params.LoadingLevel = LoadingLevel.Medium;
                e.Params.FilterValue = e.FilterParams.Criteria.ToString();
            }
            else
            {
                e.Params.LoadingLevel = LoadingLevel.ExtraLight;
            }
        }

        /// <summary>
        /// Convertit une clef en un <see cref="LookupFarm" /> (UTILISER LA METHODE
        /// InstanceFor L'INSTANCIATION DU DATAPROVIDER).
        /// </summary>
        /// <param name="key">La clef.</param>
        /// <returns>
        /// Le <see cref="LookupFarm" /> représenté par la clef dans "value".
        /// </returns>
        protected override LookupFarm KeyToEntity(Guid key)
        {
            // Each call gets its provider through InstanceFor and looks up one farm by key.
            LookupFarmDataProvider provider = InstanceFor((IObjectDescription<LookupFarmDataProvider>)LookupFarmDataProvider.Description);
            return provider.GetEntity(key);
        }

        /// <summary>
        /// Charge les <see cref="LookupFarm"/> (UTILISER LA METHODE InstanceFor
        /// POUR L'INSTANCIATION DU DATAPROVIDER).
        /// </summary>
        /// <returns>La liste des <see cref="LookupFarm" />.</returns>
        protected override IEnumerable<LookupFarm> LoadEntities()
        {
            LookupFarmDataProvider provider = InstanceFor((IObjectDescription<LookupFarmDataProvider>)LookupFarmDataProvider.Description);

            //récupère l'entité remplies avec les critères saisis par l'utilisateur
            BusinessResult result;
            // The provider filters with the criteria held in Params.Entity and reports problems
            // through result.
            IEnumerable<LookupFarm> entities = provider.GetEntities(Params.Entity, out result);
            if (result.HasViolations())
            {
                // For HasTooManyItems the provider's entities are swapped for an empty collection,
                // which is what gets returned if ThrowBusinessResult returns; other violations
                // keep the provider's entities.
                if (result.HasViolations(BusinessErrorKinds.Lookup.HasTooManyItems))
                {
                    entities = new LookupFarmCollection();
                }
                //renvoit le message d'erreur dans l'application cliente
                ThrowBusinessResult(result);
            }
            return entities;
        }

        /// <summary>
        /// Convertit une vue en un <see cref="string"/>. Surchargable.
        /// </summary>
        /// <param name="view">La vue. Ne peut être nulle.</param>
        /// <returns>Représentation textuelle de la vue fournie.</returns>
        protected override string ViewToText(LookupFarmView view)
        {
            // Entity must be non-null as well as the view, since its Name is read directly.
            return view.Entity.Name;
        }

        /// <summary>
        /// Lance le filtrage des vues disponibles Override du filtre pour exiger l'ajout des caractères sur le champs nom uniquement.
        /// </summary>
        /// <param name="param">Le paramètre de filtrage.</param>
        /// <param name="options">Options de la query.</param>
        /// <param name="autocompletion">Texte modifié pour l'autocomplétion. "null", si aucune autocomplétion ne peut être
        /// réalisée.</param>
        /// <returns>Liste des vues chargées.</returns>
        protected override IEnumerable<LookupFarmView> Filter(QueryFilterParams param, QueryFilterOptions options, out string autocompletion)
        {
            //N'affiche pas le message d'erreur s'il n'y a pas assez de caracteres saisis
            options.WithErrorMessage = param.Criteria.ToString().Length >= Params.Entity.FilterValueMinLength;
            // Example: with FilterValueMinLength 3, criteria "ab" sets WithErrorMessage false and
            // "abc" sets it true; base.Filter runs in both cases.
            return base.Filter(param, options, out autocompletion);
        }

        /// <summary>Vide les filtres.</summary>
        public override void ClearFilters()
        {
            // Company ids are restored to the snapshot, not cleared; if CompanyIdsDefault is first
            // read here, the snapshot is the current list and the reset changes nothing.
            if (Params.CompanyIds != null)
            {
                Params.CompanyIds = CompanyIdsDefault;
            }
            // City and labour company lists are emptied in place, so the same list instances stay
            // on Params.
            if (Params.CityIds != null)
            {
                Params.CityIds.Clear();
            }
            if (Params.CompanyLaborIds != null)
            {
                Params.CompanyLaborIds.Clear();
            }
            // Text criteria are reset to null rather than to empty strings.
            Params.Name = null;
            Params.PACIdentification = null;
            Params.NationalIdentification = null;
            Params.Code = null;
            Params.FarmGroupName = null;
        }
    }
}
