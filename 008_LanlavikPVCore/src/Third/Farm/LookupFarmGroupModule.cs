/*
 * Drives a lookup of farm groups keyed by Guid: entities are loaded through
 * LookupFarmGroupDataProvider using the filter in Params.Entity, sorted by name, and single keys
 * are resolved through the same provider. Read-only properties compute the title, the name column
 * label, override rights and filter visibility from function rights and the solution's customer
 * kind. The constructor hooks the initialization of the nested company, company labor and city
 * lookups so that they start from this module's Params. It also hooks the OK command so that
 * confirmation is blocked when the farm threshold check fails. OnShowing drops the snapshot of
 * default company ids, and ClearFilters later restores Params.CompanyIds from that snapshot.
 */
#region header

using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Windows;
using Lanlavik;
using Lanlavik.ComponentModel;
using Lanlavik.Configuration;
using Lanlavik.Data;
using Lanlavik.Data.Query;
using Lanlavik.Diagnostics;
using Lanlavik.Rights;
using Lanlavik.Security;
using Lanlavik.ServiceModel;
using Lanlavik.Windows;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Input;
using Lanlavik.Windows.Lookups;
using Lanlavik.Windows.Rights;
using Lanlavik.Progiciel.Data.PostalAddress;
using Lanlavik.PV.Common.Third.Farm;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Lookup;
using Lanlavik.PV.Common.Location;
using Lanlavik.PV.Common.Right;
using Lanlavik.PV.Common.Third.Company;
using Lanlavik.PV.Common.Third.CompanyLabor;
using Lanlavik.PV.Core.Rules;
using Lanlavik.PV.Core.Third.Company;
using Lanlavik.PV.Core.Third.CompanyLabor;
using Lanlavik.PV.Core.Third;

#endregion // header

namespace Lanlavik.PV.Core.Third.Farm
{
	public class LookupFarmGroupModule : LookupModuleBase<LookupFarmGroupModule, LookupFarmGroup, LookupFarmGroupView, Guid, LookupFarmGroupFilter, LookupFarmGroupFilterView>
	{
        private string _title;
        /// <summary>
        /// Gets the title.
        /// </summary>
        /// <value>The title.</value>
        public string Title
        {
            get
            {
                // The group wording is chosen only when functions "19" and "127" both exist and
                // both have exactly Read; an Update right on either falls through to the farm
                // wording.
                if (FunctionManager.Instance.GetFunction("19") != null
                    && FunctionManager.Instance.GetFunction("19").RightType == RightType.Read
                    && FunctionManager.Instance.GetFunction("127") != null
                    && FunctionManager.Instance.GetFunction("127").RightType == RightType.Read)
                {
                    _title = ApplicationResources.Instance.GetString("Core.Third.Farm.InputFarmForm.LookupFarmGroupModalTitle");
                }
                else
                {
                    _title = ApplicationResources.Instance.GetString("Core.Third.Farm.InputFarmForm.LookupFarmModalTitle");
                }
                return _title;
            }
            set
            {
                // The getter overwrites this field on every read, so a value assigned here is not
                // what the getter returns.
                _title = value;
            }
        }

        private string _farmGroupNameColumnLabel;
        /// <summary>
        /// Gets the label of the 'name' column, depending on whether the filter is using groups or not.
        /// </summary>
        /// <value>The label of the 'Name' column.</value>
        public string FarmGroupNameColumnLabel 
        {
            get 
            { 
                // Uses the same rights test as Title, so the column label always matches the
                // title's group or farm wording.
                if (FunctionManager.Instance.GetFunction("19") != null
                    && FunctionManager.Instance.GetFunction("19").RightType == RightType.Read
                    && FunctionManager.Instance.GetFunction("127") != null
                    && FunctionManager.Instance.GetFunction("127").RightType == RightType.Read)
                {
                    _farmGroupNameColumnLabel = ApplicationResources.Instance.GetString("Core.Third.Farm.InputFarmForm.FarmGroupNameLabel");
                }
                else
                {
                    _farmGroupNameColumnLabel = ApplicationResources.Instance.GetString("Core.Third.Farm.InputFarmForm.FarmNameLabel");
                }
                return _farmGroupNameColumnLabel;
            }
        }

        /// <summary>
        /// Caches the computed right for this instance; null means not yet computed, and nothing in
        /// this class resets it, so the first read decides the value for the module's lifetime.
        /// </summary>
        private RightType? _companyOverrideRightType;
        /// <summary>
        /// Gets the override right type.
        /// </summary>
        /// <value>The override right type.</value> 
        public RightType CompanyOverrideRightType
        {
            get
            {
                if (_companyOverrideRightType == null)
                {
                    var moralType = FunctionManagerClientHelper.GetUserAttachedMoralThirdKind(FunctionManager.Instance);
                    // A right other than Forbid is possible only in Dairy or RuleMonitoring
                    // solutions, for a user attached to a GeneralCompany, when function "15"
                    // exists.
                    if (FunctionManagerClientHelper.GetSolutionCustomerKind() == CustomerKind.Dairy || (FunctionManagerClientHelper.GetSolutionCustomerKind() == CustomerKind.RuleMonitoring))
                    {
                        if (moralType == MoralThirdKind.GeneralCompany && FunctionManager.Instance.GetFunction("15")!=null)
                        {
                            if (FunctionManager.Instance.GetFunction("15").RightType == RightType.Update ||
                                FunctionManager.Instance.GetFunction("15").RightType == RightType.Read)
                            {
                                // Starts from Read, which Params.CompanyOverrideRightType can
                                // raise to Update or lower to Forbid; any other Params value keeps
                                // Read. For example, function "15" at Update with Params at Forbid
                                // gives Forbid.
                                _companyOverrideRightType = RightType.Read;

                                if (Params.CompanyOverrideRightType == Lanlavik.Rights.RightType.Update)
                                {
                                    _companyOverrideRightType = Lanlavik.Rights.RightType.Update;
                                }

                                if (Params.CompanyOverrideRightType == Lanlavik.Rights.RightType.Forbid)
                                {
                                    _companyOverrideRightType = Lanlavik.Rights.RightType.Forbid;
                                }
                            }
                        }
                    }

                    // Every path that did not assign a right above ends at Forbid, so Value below
                    // never reads a null.
                    if (_companyOverrideRightType == null)
                    {
                        _companyOverrideRightType = RightType.Forbid;
                    }
                }

                return _companyOverrideRightType.Value;
            }
        }

        /// <summary>
        /// Gets the company lobor override right.
        /// </summary>
        /// <value>The company laobor override right.</value>
        public RightType CompanyLaborOverrideRightType
        {
            get
            {
                // Not cached, so this is re-evaluated on every read; GeneralPublic solutions
                // always get Forbid.
                switch(FunctionManagerClientHelper.GetSolutionCustomerKind())
                {
                    case CustomerKind.GeneralPublic:
                        return RightType.Forbid;

                    default:
                        // Only an exact Read right on function "16" gives Read; a missing function
                        // or an Update right both give Forbid.
                        if(FunctionManager.Instance.GetFunction("16")==null || FunctionManager.Instance.GetFunction("16").RightType!=RightType.Read)
                        {
                            return RightType.Forbid;
                        }
                        else
                        {
                            return RightType.Read;
                        }
                }
            }
        }


        /// <summary>
        /// Gets the filter override visibility.
        /// </summary>
        /// <value>The filter override visibility.</value>
        public Visibility FilterOverrideVisibility
        {
            get
            {
                // An explicit ShowFilter of false hides the filter whatever the rights are; null
                // or true falls through to the rights check.
                if(Params.ShowFilter!=null && Params.ShowFilter.HasValue && !Params.ShowFilter.Value)
                {
                    return Visibility.Collapsed;
                }
                MoralThirdKind moralThirdKind = FunctionManagerClientHelper.GetUserAttachedMoralThirdKind(FunctionManager.Instance);
                // The filter can be shown only in RuleMonitoring or Dairy solutions for users
                // attached to a GeneralCompany or a Farm.
                if (((FunctionManagerClientHelper.GetSolutionCustomerKind() == CustomerKind.RuleMonitoring)
                    || (FunctionManagerClientHelper.GetSolutionCustomerKind() == CustomerKind.Dairy))
                    && ((moralThirdKind == MoralThirdKind.GeneralCompany) || (moralThirdKind == MoralThirdKind.Farm)))
                {
                    // Within those cases, a Read or Update right on any one of functions "31",
                    // "16" or "17" is enough to show the filter.
                    if ((FunctionManager.Instance.GetFunction("31") != null
                        && (FunctionManager.Instance.GetFunction("31").RightType == RightType.Read || FunctionManager.Instance.GetFunction("31").RightType == RightType.Update) ) 
                        || ((FunctionManager.Instance.GetFunction("16") != null
                        && (FunctionManager.Instance.GetFunction("16").RightType == RightType.Read || FunctionManager.Instance.GetFunction("16").RightType == RightType.Update)) 
                        || (FunctionManager.Instance.GetFunction("17") != null
                        && (FunctionManager.Instance.GetFunction("17").RightType == RightType.Read || FunctionManager.Instance.GetFunction("17").RightType == RightType.Update))))

                    {
                        return Visibility.Visible;
                    }
                }
                return Visibility.Collapsed;
            }            
        }

        /// <summary>
        /// Snapshot of the company ids the lookup was opened with, used by ClearFilters to restore
        /// them.
        /// </summary>
        private List<Guid> _companyIdsDefault;
        /// <summary>
        /// Gets or sets the company ids default.
        /// </summary>
        /// <value>The company ids default.</value>
        public List<Guid> CompanyIdsDefault
        {
            get
            {
                // Copies the list lazily on first read after a reset, so later edits to
                // Params.CompanyIds do not change the default; while Params.CompanyIds is null,
                // the copy is retried on the next read.
                if (_companyIdsDefault == null && Params.CompanyIds != null)
                {
                    _companyIdsDefault = Params.CompanyIds.ToList();
                }
                return _companyIdsDefault;
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="LookupFarmGroupModule"/> class.
        /// </summary>
        public LookupFarmGroupModule()
        {
            // LookupEvents is reached through the module types and indexed by filter-view
            // property, so these handlers run whenever a nested lookup for that property
            // initializes.
            LookupCompanyModule.LookupEvents[LookupFarmGroupFilterView.CompanyIdsProperty].Initialize += Initialize_LookupCompany;
            LookupCompanyLaborModule.LookupEvents[LookupFarmGroupFilterView.CompanyLaborIdsProperty].Initialize += Initialize_LookupCompanyLabor;
            LookupCityModule.LookupEvents[LookupFarmGroupFilterView.CityIdsProperty].Initialize += Initialize_LookupCity;
            // Lets the OK command be vetoed before it runs; see Manager_PreviewCommandExecuted.
            Manager.PreviewCommandExecuted += Manager_PreviewCommandExecuted;
        }

        /// <summary>
        /// Called when [showing].
        /// </summary>
        /// <param name="e">The <see cref="CancelEventArgs"/> instance containing the event data.</param>
        protected override void OnShowing(CancelEventArgs e)
        {
            // Forces CompanyIdsDefault to take a fresh copy of the company ids present when the
            // lookup is shown again.
            _companyIdsDefault = null;
        }

        #region Command association

        /// <summary>
        /// Manager_s the preview command executed.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="PreviewCommandEventArgs"/> instance containing the event data.</param>
        void Manager_PreviewCommandExecuted(object sender, PreviewCommandEventArgs e)
        {
            // Only OK is intercepted, and the threshold check runs only when the filter entity has
            // CanApplyFarmThreshold set.
            if (e.Command == UICommands.Ok)
            {
                if (Params.Entity.CanApplyFarmThreshold)
                {
                    // The currently selected farm group keys are sent to the rule service; a
                    // failed result sets CanExecute to false so that OK does not execute.
                    BusinessResult businessResult = ServiceProviderHelper<IFarmRuleService>.Instance.CheckFarmsThreshold(SelectedKeys);
                    this.CheckBusinessResult(businessResult);

                    if (!businessResult.IsSuccess)
                    {
                        e.CanExecute = false;
                    }
                }
            }
        }

        /// <summary>
        /// Initializes the lookup company.
        /// </summary>
        private void Initialize_LookupCompany(object sender, InitializeLookupModuleEventArgs<LookupCompanyFilter> e)
        {
            // Affiche la liste des exploitations attachées à une entreprise grand public ou une entreprise salarié
            e.Params.ShowOrganization = false;
            // Packed is the loading level set here; the company labor lookup below uses the same
            // level.
            e.Params.LoadingLevel = LoadingLevel.Packed;
        }

        /// <summary>
        /// Initializes the lookup company labor.
        /// </summary>
        private void Initialize_LookupCompanyLabor(object sender, InitializeLookupModuleEventArgs<LookupCompanyLaborFilter> e)
        {
            // Only users attached to a Farm get the company labor lookup restricted to this
            // filter's companies, and only when at least one company id is set; a copy of the list
            // is passed.
            if(FunctionManagerClientHelper.GetUserAttachedMoralThirdKind(FunctionManager.Instance)==MoralThirdKind.Farm)
                if (Params.CompanyIds!=null && Params.CompanyIds.Any())
                    e.Params.CompanyIds = Params.CompanyIds.ToList();

            // Pre-selects the company labors already chosen in this filter, copied into a new set.
            if (Params.CompanyLaborIds!=null && Params.CompanyLaborIds.Any())
                e.Params.SelectedKeys = new HashSet<Guid>(Params.CompanyLaborIds);

            e.Params.LoadingLevel = LoadingLevel.Packed;
        }

        /// <summary>
        /// Define the LocationFilter for load the lookup of the cities in the country.
        /// </summary>
        private void Initialize_LookupCity(object sender, InitializeLookupModuleEventArgs<LocationFilter> e)
        {
            // Builds a city filter limited to cities used by farms and pre-selects the cities
            // already chosen.
            MoralThirdKind moralThirdKind = FunctionManagerClientHelper.GetUserAttachedMoralThirdKind(FunctionManager.Instance);

            DataKinds dataKinds = DataKinds.Active;

            string countryId = FunctionManagerClientHelper.GetSolutionCountryCode();
            string geographicalAreaId = string.Empty;
            string stateId = string.Empty;
            HashSet<Guid> keysToLoad = null;

            // City ids are stored as strings; null or empty entries are skipped, and each other
            // entry is parsed with new Guid, which throws FormatException for text that is not a
            // GUID.
            if (Params.CityIds != null && Params.CityIds.Any())
            {
                keysToLoad = new HashSet<Guid>();
                foreach (string cityIds in Params.CityIds)
                {
                    if (!string.IsNullOrEmpty(cityIds))
                        keysToLoad.Add(new Guid(cityIds));
                }
            }
            // The company restriction applies only to Farm-attached users with exactly one company
            // id; with two company ids, for example, CompanyIds stays null and cities are not
            // restricted by company. keysToLoad stays null when no city is chosen.
            e.Params.CustomFilter = new LocationPVFilter
            {
                DataKinds = dataKinds,
                IsFilteredByCountry = false,
                CompanyIds = moralThirdKind == MoralThirdKind.Farm && Params.CompanyIds != null && Params.CompanyIds.Count == 1 ? Params.CompanyIds.ToList() : null,
                IsUsedInFarmOnly = true,
                SelectedKeys = keysToLoad
            };

            // The country comes from the solution settings, while the geographical area and state
            // are passed as empty strings.
            LocationHelper.LookupCityInitialize(this, countryId, geographicalAreaId, stateId, e.Params);
        }

        #endregion // Command association

        /// <summary>
        /// Converts a key to an entity.
        /// </summary>
        /// <param name="key">A key.</param>
        /// <returns>A entity if exists; otherwise <c>null</c>.</returns>
        protected override LookupFarmGroup KeyToEntity(Guid key)
        {
            // Pas de catch
            return InstanceFor<LookupFarmGroupDataProvider>().GetEntity(key);
            // Fin pas de catch
        }

        /// <summary>
        /// Gets the data to load in the control.
        /// </summary>
        /// <returns>A collection of entities.</returns>
        protected override IEnumerable<LookupFarmGroup> LoadEntities()
        {
            // Pas de catch
            BusinessResult businessResult;
            // Fixed at 2 before every load; Filter compares the typed criteria length against this
            // same value, and the data provider compares it when matching cached queries.
            Params.Entity.FilterValueMinLength = 2;
            IEnumerable<LookupFarmGroup> entities = InstanceFor<LookupFarmGroupDataProvider>().GetEntities(Params.Entity, out businessResult);

            // For the too-many-items violation the loaded entities are replaced by an empty
            // collection before ThrowBusinessResult receives the result, so if control returns,
            // the list sorted below is empty rather than partial.
            if (businessResult.HasViolations())
            {
                if (businessResult.HasViolations(BusinessErrorKinds.Lookup.HasTooManyItems))
                {
                    entities = new LookupFarmGroupCollection();
                }

                ThrowBusinessResult(businessResult);
            }
            // Results are always presented sorted by name.
            return entities.OrderBy(entity => entity.Name);
            // Fin pas de catch
        }

        /// <summary>
        /// Converts the data of the control in display text.
        /// </summary>
        /// <param name="view">A view.</param>
        /// <returns>A <see cref="string"/> containing the displayed text.</returns>
        protected override string ViewToText(LookupFarmGroupView view)
        {
            // Pas de catch
            return view.Entity.Name;
            // Fin pas de catch
        }

        /// <summary>
        /// Filter the entities depending on the specified parameters.
        /// </summary>
        /// <param name="param">The filter parameter.</param>
        /// <param name="options">The options.</param>
        /// <param name="autocompletion">The autocompletion.</param>
        /// <returns>A collection of entities.</returns>
        [SuppressMessage("Microsoft.Design", "CA1024")]
        protected override IEnumerable<LookupFarmGroupView> Filter(QueryFilterParams param, QueryFilterOptions options, out string autocompletion)
        {
            // An error message is requested only once the criteria text reaches the minimum
            // length: "a" (length 1) gives none, while "ab" (length 2) does.
            options.WithErrorMessage = (param.Criteria.ToString().Length >= Params.Entity.FilterValueMinLength);
            return base.Filter(param, options, out autocompletion);
        }

        /// <summary>
        /// Clears the filters.
        /// </summary>
        public override void ClearFilters()
        {
            // Companies are restored to the snapshot taken when the lookup opened rather than
            // cleared, so the default companies stay selected; a null list stays null.
            if (Params.CompanyIds != null)
            Params.CompanyIds = CompanyIdsDefault;
            // The city and company labor lists are emptied in place, so any code holding those
            // same list instances sees the change.
            if (Params.CityIds != null)
                Params.CityIds.Clear();
            if (Params.CompanyLaborIds != null)
                Params.CompanyLaborIds.Clear();
            // Text criteria are reset to empty strings rather than null.
            Params.Name = string.Empty;
            Params.FarmName = string.Empty;
            Params.FarmNationalIdentification = string.Empty;
            Params.FarmPACIdentification = string.Empty;
            Params.FarmCode = string.Empty;
        }
	}
}
