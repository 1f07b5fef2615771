/*
 * Edits the list of soil kinds, saving one row at a time. LoadData fetches the soil kinds from the
 * input service and passes the department codes and EDI soil kind ids they reference to the
 * location and EDI lookup providers, then fills CurrentEntities. On save, Manager_SaveExecuted
 * either runs the delete manager when deletions are pending or sends the current row to the
 * service as an add or an update, and turns any violations into a failed save. The lookup handlers
 * narrow the department and EDI pickers, and the command preview stops deleting a selection made
 * only of system soil kinds.
 */
using Lanlavik.Data;
using Lanlavik.Data.Query;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.List.SoilKind;
using Lanlavik.PV.Common.Lookup;
using Lanlavik.PV.Common.Right;
using Lanlavik.PV.Core.Location;
using Lanlavik.PV.Core.UIEntityForm;
using Lanlavik.ServiceModel;
using Lanlavik.Windows.Controls;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;
using Lanlavik.Windows.Lookups;
using System.Collections.Generic;
using System.Linq;

namespace Lanlavik.PV.Core.List.SoilKind
{
    /// <summary>
    ///    Definition du module d'édition des types de sol.
    /// </summary>
    public class InputSoilKindModule : PVModule<Common.List.SoilKind.SoilKind, InputSoilKind.SoilKindView>
    {
        static InputSoilKindModule()
        {
            // Default values for a newly added row come from SoilKindRule, so a row added through
            // CurrentItems.Add() is already initialised before the user edits it. The handler is
            // attached once, before the first module is built.
            InputSoilKind.SoilKindView.SoilKindViewInstance.SetDefaultValues += InputSoilKindModule.SoilKindViewInstance_SetDefaultValues;
        }

        public InputSoilKindModule() : base(UIListModuleOptions.ItemSaveMode, UIModuleBaseOptions.ValidationScopeStable)
        {
            // The manager and item handlers are hooked once per module instance, so every dialog built from the
            // lookup gets its own set of subscriptions.
            this.Manager.SaveExecuted += this.Manager_SaveExecuted;
            // Checked before the delete command is offered, so deletion can be blocked up front.
            this.Manager.PreviewCommandCanExecute += this.Manager_PreviewCommandCanExecute;

            // This handler only supplies the confirmation text; the actual deletion happens at
            // save time through the delete manager.
            CurrentItemsProperty.DeleteRequestMessage += this.CurrentItemsProperty_DeleteRequestMessage;

            this.LookupEvents[Core.Location.RegionLevel2View.CodeProperty].Initialize += this.Initialize_LookupRegionLevel2;

            this.LookupEvents[InputSoilKind.SoilKindView.EDISoilKindIdProperty].Initialize += this.Initialize_LookupEDISoilKind;
        }

        /// <summary>
        /// Chargement des Départements dont le code correspond aux critères.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Initialize_LookupRegionLevel2(object sender, InitializeLookupModuleEventArgs<Progiciel.Data.PostalAddress.LocationFilter> e)
        {
            Common.Location.LookupRegionLevel2Filter lookupRegionLevel2Filter = new Common.Location.LookupRegionLevel2Filter();
            // Assumes a current row exists when the department lookup opens, since the loop reads
            // its SoilKindRegionLevels2 directly.
            foreach (Core.Location.RegionLevel2View regionLevel2 in CurrentItems.CurrentItem.SoilKindRegionLevels2)
            {
                // Codes already attached to the row are collected so the lookup can exclude them;
                // a row holding departments "01" and "02" passes both codes.
                lookupRegionLevel2Filter.RegionLevel2CodesAlreadyUsed.Add(regionLevel2.Code);
            }
            e.Params.CustomFilter = lookupRegionLevel2Filter;

            // Limits the department search to the solution's country.
            e.Params.CountryCodeISO = FunctionManagerClientHelper.GetSolutionCountryCode();
        }

        /// <summary>
        /// Chargement de la liste des LookupEDISoilKind.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Initialize_LookupEDISoilKind(object sender, InitializeLookupModuleEventArgs<LookupEDISoilKindFilter> e)
        {
            e.Params.DataKinds = DataKinds.Client;

            // When the lookup supplies filter criteria, they are sent as text and loaded fully; a
            // text change alone only asks for the grid-scroll level; any other trigger keeps the
            // default loading level.
            if (e.FilterParams != null)
            {
                e.Params.LoadingLevel = LoadingLevel.Full;
                e.Params.FilterValue = e.FilterParams.Criteria.ToString();
            }
            else if (e.CurrentTrigger == InitializeTrigger.TextChanged)
            {
                e.Params.LoadingLevel = LoadingLevel.GridScroll;
            }
        }

        /// <summary>
        /// Back appelle lors de la suppression en cours.
        /// Message explicant la raison du non suppression d'un element de la ligne. 
        /// </summary>
        /// <param name="sender">Ligne de type de sol pour laquelle on essaye de supprimer.</param>
        /// <param name="e">Informations sur l'event.</param>
        private void CurrentItemsProperty_DeleteRequestMessage(object sender, DeleteRequestMessageEventArgs<InputSoilKind.SoilKindView> e)
        {
            SoilKindDeleteManager deleteManager = new SoilKindDeleteManager(this);
            e.Message = deleteManager.GetDeleteRequestMessage(false);
        }

        /// <summary>
        /// Static because it is attached once in the static constructor and serves every new row of
        /// every module.
        /// </summary>
        private static void SoilKindViewInstance_SetDefaultValues(object sender, EntityInstancePropertySetDefaultValuesEventArgs<PV.Common.List.SoilKind.SoilKind, InputSoilKind.SoilKindView> e)
        {
            SoilKindRule.InitializeDefaultValues(e.NewEntity);
        }

        /// <summary>
        /// Appelle lors d'un enregistremen appele par le manager.
        /// </summary>
        private void Manager_SaveExecuted(object sender, ExecutedEventArgs e)
        {
            // Starts as an empty result, so the violation check below passes when nothing is sent,
            // for example when the current row is neither added nor modified.
            Lanlavik.Data.BusinessResult businesReult = new Lanlavik.Data.BusinessResult();
            // Pending deletions take precedence: while any entity is pending deletion, the current
            // row is not added or updated in the same save.
            if (this.DeletedEntities.Count > 0)
            {
                SoilKindDeleteManager deleteManager = new SoilKindDeleteManager(this);
                deleteManager.TryDeleteEntities(out businesReult);
            }
            else
            {
                // An unchanged current row, or no current row at all, sends nothing to the
                // service.
                if (CurrentItems.CurrentItem != null)
                {
                    if (CurrentItems.CurrentItem.IsAdded)
                    {
                        ServiceProviderHelper<IInputSoilKindService>.Instance.AddSoilKind(CurrentItems.CurrentItem.Entity, out businesReult);
                    }
                    else if (CurrentItems.CurrentItem.IsModified)
                    {
                        ServiceProviderHelper<IInputSoilKindService>.Instance.UpdateSoilKind(CurrentItems.CurrentItem.Entity, out businesReult);
                    }
                }
            }

            // Violations are shown to the user, and e.Success is set to false so the manager
            // treats the save as failed.
            if (businesReult.HasViolations())
            {
                ThrowBusinessResult(businesReult);
                e.Success = false;
            }
        }

        /// <summary>
        /// Chargement de la liste des types de sol.
        /// </summary>
        public void LoadData()
        {
            Lanlavik.Data.BusinessResult businessResult;
            // The default filter setting decides whether only soil kinds visible in the list are
            // loaded.
            Common.List.SoilKind.SoilKindCollection soilKinds = Lanlavik.ServiceModel.ServiceProviderHelper<Lanlavik.PV.Core.List.SoilKind.IInputSoilKindService>.Instance.LoadSoilKinds(Lanlavik.PV.Common.PVContextManager.DefaultFilterSettings.DisplayOnlyVisibleInList, out businessResult);

            // If loading reports violations, nothing is loaded and the current list stays as it
            // was.
            if (this.CheckBusinessResult(businessResult))
            {
                List<string> regionLevel2Codes = new List<string>();
                // Duplicate EDI ids are dropped, so each id is requested only once.
                HashSet<int> eDISoilKindIds = new HashSet<int>();
                foreach (Common.List.SoilKind.SoilKind soilKind in soilKinds)
                {
                    if (soilKind.EDISoilKindId.HasValue)
                    {
                        if (!eDISoilKindIds.Contains(soilKind.EDISoilKindId.Value))
                        {
                            eDISoilKindIds.Add(soilKind.EDISoilKindId.Value);
                        }
                    }

                    foreach (Progiciel.Data.PostalAddress.RegionLevel2 soilKindRegionLevel2 in soilKind.SoilKindRegionLevels2)
                    {
                        // Empty codes are skipped, and each code is kept once in first-seen order;
                        // soil kinds in "01", "01" and "02" give ["01", "02"].
                        if (!string.IsNullOrEmpty(soilKindRegionLevel2.Code) && !regionLevel2Codes.Contains(soilKindRegionLevel2.Code))
                        {
                            regionLevel2Codes.Add(soilKindRegionLevel2.Code);
                        }
                    }
                }

                // Both provider results are merged into the load result and checked together. The
                // entities are loaded even if this second check reports violations.
                businessResult.Merge(this.InitRegionsLevel2Cache(regionLevel2Codes));
                businessResult.Merge(this.InitEDISoilKindCache(eDISoilKindIds));
                this.CheckBusinessResult(businessResult);

                this.CurrentEntities.LoadFrom(soilKinds);
            }
        }

        private Lanlavik.Data.BusinessResult InitRegionsLevel2Cache(List<string> regionLevel2Codes)
        {
            Lanlavik.Data.BusinessResult businessResult = new Lanlavik.Data.BusinessResult();
            // An empty code list skips the provider call and returns an empty result.
            if (regionLevel2Codes.Count > 0)
            {
                this.InstanceFor<LocationDataProvider>(LocationDataProvider.AppDescription).InitializeRegionsLevel2(regionLevel2Codes, FunctionManagerClientHelper.GetSolutionCountryCode(), out businessResult);
            }
            return businessResult;
        }

        private Lanlavik.Data.BusinessResult InitEDISoilKindCache(HashSet<int> eDISoilKindIds)
        {
            Lanlavik.Data.BusinessResult businessResult = new Lanlavik.Data.BusinessResult();
            if (eDISoilKindIds.Count > 0)
            {
                LookupEDISoilKindDataProvider lookupEDISoilKindDataProvider = this.InstanceFor<LookupEDISoilKindDataProvider>();
                // Asks only for the collected ids, at the minimum loading level, from client data.
                LookupEDISoilKindFilter lookupEDISoilKindFilter = new LookupEDISoilKindFilter()
                {
                    DataKinds = DataKinds.Client,
                    IdsToLoad = eDISoilKindIds,
                    LoadingLevel = LoadingLevel.Minimum
                };
                // The returned entities are not used here; only the business result is passed
                // back.
                lookupEDISoilKindDataProvider.GetEntities(lookupEDISoilKindFilter, out businessResult);
            }
            return businessResult;
        }

        /// <summary>
        /// Interdit la suppression lorsque seuls des types de sol système sont sélectionnés.
        /// </summary>
        private void Manager_PreviewCommandCanExecute(object sender, PreviewCommandEventArgs e)
        {
            // Only the delete command is filtered; every other command keeps its normal
            // availability.
            if (e.Command.Equals(UIModuleManager.DeleteCommand))
            {
                // A ZdpInstallation customer may always delete.
                if (FunctionManagerClientHelper.GetSolutionCustomerKind() != CustomerKind.ZdpInstallation)
                {
                    // Deletion is disabled unless at least one selected row has IsSystem equal to
                    // 0. Selecting two system rows disables it, one system row and one user row
                    // leaves it enabled, and an empty selection also disables it.
                    if (!this.CurrentItems.SelectedItems.Any(item => item.IsSystem == 0))
                    {
                        e.CanExecute = false;
                    }
                }
            }
        }
    }
}
