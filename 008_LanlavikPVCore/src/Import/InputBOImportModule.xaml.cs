/*
 * Configures the lookups and footers used to map an import's concepts, variables and associations
 * onto business entities, working on the import selected in CurrentItems. Each *_Initialize
 * handler fills the parameters of a lookup before it loads: the loading level, data kinds, filter
 * text, and keys to show, select or exclude. The values come from the current import and the
 * current row of its nested collections, so those rows must be positioned before a lookup opens.
 * Footer handlers let the user create an entity from a lookup footer; when the edit ends, the new
 * id is requested through the matching provider after the provider is invalidated, then written
 * into the current association row. Two visibility properties show either the FTP or the other
 * planning control, depending on the transport kind of the current import.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Threading;
using Lanlavik;
using Lanlavik.Windows;
using Lanlavik.Windows.Lookups;
using Lanlavik.Windows.Rights;
using Lanlavik.Data;
using Lanlavik.PV.Common.Import;
using Lanlavik.PV.Common.Lookup;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Common.List;
using Lanlavik.PV.Core.List;
using Lanlavik.PV.Common.List.Crop;
using Lanlavik.PV.Core.UIEntityForm;
using Lanlavik.PV.Common.Right;
using Lanlavik.PV.Common;
using Lanlavik.PV.Core.Import.WizardImport;
using Lanlavik.PV.Common.Supply;
using Lanlavik.PV.Core.Supply;
using Lanlavik.PV.Common.List.Unit;
using Lanlavik.PV.Common.List.AnimalCategory;
using Lanlavik.PV.Core.List.Target;
using Lanlavik.PV.Common.Third.FarmLabor;
using Lanlavik.PV.Core.List.AnimalCategory;
using Lanlavik.PV.Core.List.Operation;
using Lanlavik.PV.Common.Third;
using Lanlavik.PV.Common.List.Operation;
using Lanlavik.PV.Common.Export;
using TargetFooterNotifierEventArgs = Lanlavik.PV.Core.List.TargetFooterNotifierEventArgs;


namespace Lanlavik.PV.Core.Import
{
	public partial class InputBOImportModule : PVModule<ImportParameters, ImportParametersView>
	{
        /// <summary>
        /// Limits the concept lookup to concepts that own variables already marked as associated in
        /// the current import concept. For example, if the associated variables have VariablePVIds
        /// {a, b}, the IE variables of the concept are loaded, those whose Id is a or b are kept,
        /// and their ConceptIds become IdsToDisplay.
        /// </summary>
        private void AssociableConceptLookup_Initialize( object sender, InitializeLookupModuleEventArgs<LookupAssociableConceptFilter> e )
        {
            // Without a current import nothing is set and the lookup keeps its default parameters.
            if (CurrentItems != null && CurrentItems.CurrentItem != null)
            {
                e.Params.LoadingLevel = LoadingLevel.InitialLoad;

                e.Params.ImportId = CurrentItems.CurrentItem.Id;

                // When ImportVariables is null, IdsToDisplay is left unset rather than emptied.
                if (CurrentItems.CurrentItem.ImportConcepts.CurrentItem.ImportVariables != null)
                {
                    HashSet<Guid> variableIdsToLoad = new HashSet<Guid>(CurrentItems.CurrentItem.ImportConcepts.CurrentItem.ImportVariables.Where(importVariable => (importVariable.IsAssociated == true)).Select(importVariable => importVariable.VariablePVId));
                    // With no associated variable, IdsToDisplay becomes an empty set instead of
                    // being left unset.
                    if (variableIdsToLoad.Any())
                    {
                        LookupIEVariableFilter filter = new LookupIEVariableFilter { ConceptId = CurrentItems.CurrentItem.ImportConcepts.CurrentItem.ConceptId };
                        BusinessResult result;
                        // The IE variables are queried by the current concept's ConceptId, and the
                        // result is passed to CheckBusinessResult before the list is filtered.
                        IEnumerable<LookupIEVariable> ieVariableList = this.InstanceFor<LookupIEVariableDataProvider>().GetEntities(filter, out result);
                        CheckBusinessResult(result);

                        // Converts the Guid variable ids into the int concept ids the lookup
                        // expects; a concept shared by several matching variables appears once
                        // because of the HashSet.
                        e.Params.IdsToDisplay = new HashSet<int>(ieVariableList.Where(item => variableIdsToLoad.Contains(item.Id)).Select(item => item.ConceptId));
                    }
                    else
                        e.Params.IdsToDisplay = new HashSet<int>();
                }
            }
        }

        private void LookupTarget_Initialize(object sender, InitializeLookupModuleEventArgs<Lanlavik.PV.Common.List.Target.LookupTargetFilter> e)
        {
            // All cached target queries are dropped first, so each opening reads current data,
            // including targets added through the footer.
            this.InstanceFor<LookupTargetDataProvider>().InvalidateAllQueries();
            // A filter typed by the user loads on demand with the criteria text as filter; a
            // reopening from selected keys instead loads the user's targets at once.
            if (e.FilterParams != null)
            {
                e.Params.LoadingLevel = LoadingLevel.LoadOnDemand;
                e.Params.FilterValue = e.FilterParams.Criteria.ToString();
                e.Params.DataKinds = DataKinds.User;

                e.Params.CanCreateUserDataFromReferential = false;
                // Either a creation right or an add-from-referential right for this right code
                // widens the search to referential data and allows copying referential entries
                // into user data; without one, only user data is searched.
                if (FunctionManagerClientHelper.IsRightTypeCreation(FunctionManager.Instance, "83") ||
                     FunctionManagerClientHelper.IsRightTypeAddFromReferential(FunctionManager.Instance, "83"))
                {
                    e.Params.DataKinds = DataKinds.User | DataKinds.Referential;
                    e.Params.CanCreateUserDataFromReferential = true;
                }
            }
            else if (e.CurrentTrigger == Lanlavik.Windows.Controls.InitializeTrigger.FromSelectedKeys)
            {
                e.Params.LoadingLevel = LoadingLevel.InitialLoad;
                e.Params.DataKinds = DataKinds.User;
            }
        }

        /// <summary>
        /// No parameters are set, so this lookup opens with its defaults.
        /// </summary>
        private void LookupDestructionMode_Initialize(object sender, InitializeLookupModuleEventArgs<Lanlavik.Windows.Lookups.Internal.LookupParamsEmpty> e)
        {
        }

        private void LookupSupply_Initialize(object sender, InitializeLookupModuleEventArgs<LookupSupplyFilter> e)
        {
            // The supply lookup always loads user supplies at once and is flagged as opened from
            // an import.
            this.InstanceFor<LookupSupplyDataProvider>().InvalidateAllQueries();
            e.Params.LoadingLevel = LoadingLevel.InitialLoad;
            e.Params.DataKinds = DataKinds.User;
            e.Params.IsOpenFromImport = true;
            // The category comes from the current supply association row, so that row must exist
            // and carry a category before the lookup opens.
            e.Params.SupplyCategories = (SupplyCategories)CurrentItems.CurrentItem.IEAssociations.RecoSupplies.CurrentItem.SupplyCategory.Value;

            // Collects supplies already used by other rows. With rows holding A, B and no id, and
            // the current row holding B, the list is [A]; if the current row has no id yet, every
            // assigned id, here A and B, is listed.
            List<Guid> affectedSupplyIds = CurrentItems.CurrentItem.IEAssociations.RecoSupplies.Where(item => item.BusinessId.HasValue && item.BusinessId != CurrentItems.CurrentItem.IEAssociations.RecoSupplies.CurrentItem.BusinessId).Select(item2 => item2.BusinessId.Value).ToList();
            e.Params.AffectedSupplyIds = affectedSupplyIds;
        }

        private void LookupOperation_Initialize(object sender, InitializeLookupModuleEventArgs<LookupOperationFilter> e)
        {
            // Same scheme as the target lookup: the cache is invalidated, then the parameters
            // depend on whether a filter was typed or the lookup reopens from selected keys.
            this.InstanceFor<LookupOperationDataProvider>().InvalidateAllQueries();
            if (e.FilterParams != null)
            {
                e.Params.LoadingLevel = LoadingLevel.LoadOnDemand;
                e.Params.FilterValue = e.FilterParams.Criteria.ToString();
                e.Params.DataKinds = DataKinds.User;

                e.Params.CanCreateUserDataFromReferential = false;
                // The right code checked here differs from the target lookup's, so operation and
                // target rights are granted separately.
                if (FunctionManagerClientHelper.IsRightTypeCreation(FunctionManager.Instance, "33") ||
                     FunctionManagerClientHelper.IsRightTypeAddFromReferential(FunctionManager.Instance, "33"))
                {
                    e.Params.DataKinds = DataKinds.User | DataKinds.Referential;
                    e.Params.CanCreateUserDataFromReferential = true;
                }
            }
            else if (e.CurrentTrigger == Lanlavik.Windows.Controls.InitializeTrigger.FromSelectedKeys)
            {
                e.Params.LoadingLevel = LoadingLevel.InitialLoad;
                e.Params.DataKinds = DataKinds.User;
            }
        }

        private void LookupCrop_Initialize(object sender, InitializeLookupModuleEventArgs<LookupCropFilter> e)
        {
            // Only crops with crop information are offered, and all of them are shown in the list,
            // whatever the trigger.
            e.Params.CropInfoLevels = LookupCropInfoLevels.HasCropInfo;
            e.Params.DisplayAllOnList = true;

            if (e.FilterParams != null)
            {
                e.Params.LoadingLevel = LoadingLevel.LoadOnDemand;
                e.Params.FilterValue = e.FilterParams.Criteria.ToString();
                e.Params.DataKinds = DataKinds.User;

                e.Params.CanCreateUserDataFromReferential = false;
                // A creation or add-from-referential right widens the data to referential crops,
                // as for targets and operations.
                if (FunctionManagerClientHelper.IsRightTypeCreation(FunctionManager.Instance, "91") ||
                     FunctionManagerClientHelper.IsRightTypeAddFromReferential(FunctionManager.Instance, "91"))
                {
                    e.Params.DataKinds = DataKinds.User | DataKinds.Referential;
                    e.Params.CanCreateUserDataFromReferential = true;
                }
            }
            else if (e.CurrentTrigger == Lanlavik.Windows.Controls.InitializeTrigger.FromSelectedKeys)
            {
                e.Params.LoadingLevel = LoadingLevel.InitialLoad;
                e.Params.DataKinds = DataKinds.User;
            }

            // Preselects the crop already chosen in the current row so the lookup opens on it; a
            // row without a business id leaves SelectedKeys unset.
            if (CurrentItems.CurrentItem.IEAssociations.RecoCrops.CurrentItem != null && !(CurrentItems.CurrentItem.IEAssociations.RecoCrops.CurrentItem.BusinessId.IsNullOrEmpty()))
                e.Params.SelectedKeys = new HashSet<Guid> { CurrentItems.CurrentItem.IEAssociations.RecoCrops.CurrentItem.BusinessId.Value };
        }
		/// <summary>
		/// Unlike the target, operation and crop lookups, no right is checked here, so only user
		/// data is ever offered.
		/// </summary>
		private void LookupFarmLaborKind_Initialize( object sender, InitializeLookupModuleEventArgs<LookupFarmLaborKindFilter> e )
		{
			if ( e.FilterParams != null )
			{
				e.Params.LoadingLevel = LoadingLevel.LoadOnDemand;
				e.Params.FilterValue = e.FilterParams.Criteria.ToString();
				e.Params.DataKinds = DataKinds.User;
			}
			else if ( e.CurrentTrigger == Lanlavik.Windows.Controls.InitializeTrigger.FromSelectedKeys )
			{
				e.Params.LoadingLevel = LoadingLevel.InitialLoad;
				e.Params.DataKinds = DataKinds.User;
			}

			if ( CurrentItems.CurrentItem.IEAssociations.RecoFarmLaborKind.CurrentItem != null )
            {
                // Farm labor kinds use int keys, so the current row's id is preselected as a
                // HashSet<int>.
                if (CurrentItems.CurrentItem.IEAssociations.RecoFarmLaborKind.CurrentItem.BusinessId.HasValue)
                    e.Params.SelectedKeys = new HashSet<int> { CurrentItems.CurrentItem.IEAssociations.RecoFarmLaborKind.CurrentItem.BusinessId.Value };
            }

        }
        private void LookupResidues_Initialize(object sender, InitializeLookupModuleEventArgs<LookupResiduesFilter> e)
        {

            // Residues always load at once, with no filter or data kind set.
            e.Params.LoadingLevel = LoadingLevel.InitialLoad;
        }

        private void LookupUnit_Initialize( object sender, InitializeLookupModuleEventArgs<LookupUnitFilter> e )
		{
			// Units are limited to user data and load at once.
			e.Params.DataKinds = DataKinds.User;
			e.Params.LoadingLevel = LoadingLevel.InitialLoad;
        }

        /// <summary>
        /// A level of 0 means nothing to handle. Beginning an add is allowed; the end of the edit
        /// links the new category to the current row. Other levels, including ForEndAddItem, are
        /// ignored here.
        /// </summary>
        private void AnimalCategoryFooter_Notified(object sender, AnimalCategoryFooterNotifierEventArgs e)
        {
            if (e != null && e.NotifierLevel != 0)
            {
                if (e.NotifierLevel == FooterNotifierLevel.ForBeginAddItem)
                {
                    e.CanExecute = true;
                    return;
                }
                if (e.NotifierLevel == FooterNotifierLevel.ForEndEditItem)
                    AddAnimalCategory(e.AddedEntityId);
            }
        }

        /// <summary>
        /// Reloads the new animal category through the provider and then links it to the current
        /// association row.
        /// </summary>
        private void AddAnimalCategory(Guid animalCategoryId)
        {
            HashSet<Guid> animalCategoryIDs = new HashSet<Guid>();
            animalCategoryIDs.Add(animalCategoryId);
            // The provider is invalidated before the request so the query is not answered from a
            // cache built before the category existed.
            this.InstanceFor<LookupAnimalCategoryDataProvider>().Invalidate();

            Lanlavik.Data.BusinessResult businessResult;

            // NoLoad with the single new id; the returned entities are not kept, only the business
            // result is checked.
            this.InstanceFor<LookupAnimalCategoryDataProvider>().GetEntities(new Lanlavik.PV.Common.List.AnimalCategory.LookupAnimalCategoryFilter {
                IdsToLoad = animalCategoryIDs, LoadingLevel = Lanlavik.PV.Common.LoadingLevel.NoLoad,  DataKinds = Lanlavik.PV.Common.DataKinds.User }, out businessResult);
            this.CheckBusinessResult(businessResult);

            // When no animal category collection or current row exists, the category is requested
            // but not linked.
            if (CurrentItems.CurrentItem.IEAssociations.RecoAnimalCategories != null && CurrentItems.CurrentItem.IEAssociations.RecoAnimalCategories.CurrentItem != null)
            {
                // The edit is opened on the row before BusinessId changes, so the new id belongs
                // to that edit.
                CurrentItems.CurrentItem.IEAssociations.RecoAnimalCategories.CurrentItem.BeginEdit();
                CurrentItems.CurrentItem.IEAssociations.RecoAnimalCategories.CurrentItem.BusinessId = animalCategoryId;
            }
        }

        private void TargetFooter_Notified(object sender, TargetFooterNotifierEventArgs e)
        {
            if (e != null && e.NotifierLevel != 0)
            {
                switch (e.NotifierLevel)
                {              
                    // Both the start and the end of an add are allowed; only the end of the edit
                    // links the new target.
                    case FooterNotifierLevel.ForBeginAddItem:
                        e.CanExecute = true;
                        break;
                    case FooterNotifierLevel.ForEndAddItem:
                        e.CanExecute = true;
                        break;
                    case FooterNotifierLevel.ForEndEditItem:
                        AddTarget(e.AddedEntityId);
                        break;
                        
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Same flow as AddAnimalCategory, but the result goes to ThrowBusinessResult, and a
        /// current target row is assumed to exist since it is not checked.
        /// </summary>
        private void AddTarget(Guid id)
        {
            HashSet<Guid> targetIDs = new HashSet<Guid>();
            targetIDs.Add(id);
            this.InstanceFor<LookupTargetDataProvider>().Invalidate();

            BusinessResult businessResult;
            this.InstanceFor<LookupTargetDataProvider>().GetEntities(new Lanlavik.PV.Common.List.Target.LookupTargetFilter { IdsToLoad = targetIDs, DataKinds = DataKinds.User, LoadingLevel = LoadingLevel.NoLoad }, out businessResult);
            // The current row is cast to OwnedEditableObjectBase to open an edit on it before its
            // BusinessId is set.
            this.ThrowBusinessResult(businessResult);

            ((OwnedEditableObjectBase)(CurrentItems.CurrentItem.IEAssociations.RecoTargets.CurrentItem)).BeginEdit();
            CurrentItems.CurrentItem.IEAssociations.RecoTargets.CurrentItem.BusinessId = id;
        }

        private void OperationFooter_Notified(object sender, OperationFooterNotifierEventArgs e)
        {
            if (e != null && e.NotifierLevel != 0)
            {
                // Follows the target footer: add steps are allowed and the end of an edit passes
                // the new id to AddOperation.
                switch (e.NotifierLevel)
                {
                    case FooterNotifierLevel.ForBeginAddItem:
                        e.CanExecute = true;
                        break;
                    case FooterNotifierLevel.ForEndAddItem:
                        e.CanExecute = true;
                        break;
                    case FooterNotifierLevel.ForEndEditItem:
                        AddOperation(e.AddedEntityId);
                        break;

                    default:
                        break;
                }
            }
        }

        private void SupplyFooter_Notified(object sender, SupplyFooterNotifierEventArgs e)
        {
            if (e != null && e.NotifierLevel != 0)
            {
                switch (e.NotifierLevel)
                {
                    // The footer starts an add with every supply category available, not only the
                    // category of the current row.
                    case FooterNotifierLevel.ForBeginAddItem:
                        e.SupplyCategories = SupplyCategories.All;
                        e.CanExecute = true;
                        break;
                    case FooterNotifierLevel.ForEndAddItem:
                        e.CanExecute = true;
                        // Context defaults seed the add. With farm groups [G1, G2], G1 becomes
                        // CurrentFarmGroupId; with none, CurrentFarmGroupId is not set.
                        e.DefaultFilter = PVContextManager.DefaultFilterSettings;
                        if (PVContextManager.DefaultFilterSettings.FarmGroupIds.Count > 0)
                            e.CurrentFarmGroupId = PVContextManager.DefaultFilterSettings.FarmGroupIds[0];
                        e.SupplyCategories = SupplyCategories.All;
                        break;
                    case FooterNotifierLevel.ForEndEditItem:
                        // Invalidating every supply query keeps the lookup, which already excludes
                        // supplies used elsewhere, from serving stale lists.
                        this.InstanceFor<LookupSupplyDataProvider>().InvalidateAllQueries();
                        BusinessResult businessResult;
                        this.InstanceFor<LookupSupplyDataProvider>().GetEntities(new Lanlavik.PV.Common.Supply.LookupSupplyFilter { IdsToLoad = new HashSet<Guid>() { e.AddedEntityId }, LoadingLevel = LoadingLevel.NoLoad, DataKinds = DataKinds.User, SupplyCategories = SupplyCategories.All }, out businessResult);
                        // The new supply is linked to the current row only when
                        // CheckBusinessResult returns true; on a failing result the row keeps its
                        // previous id.
                        if (this.CheckBusinessResult(businessResult))
                        {
                            CurrentItems.CurrentItem.IEAssociations.RecoSupplies.CurrentItem.BeginEdit();
                            CurrentItems.CurrentItem.IEAssociations.RecoSupplies.CurrentItem.BusinessId = e.AddedEntityId;
                        }
                        break;

                    default:
                        break;
                }
            }
        }
        #region Visibility

        /// <summary>
        /// The DependOn paths name the current import's transport kind and position as the inputs
        /// of this value. The getter recomputes it on every read and stores it in the backing
        /// field, so a value set through the setter lasts only until the next read.
        /// </summary>
        [Data.DependOnAttribute("CurrentItems.CurrentItem.IESettings.TransportKindId")]
        [Data.DependOnAttribute("CurrentItems.CurrentPosition")]
        public Visibility FTPPlanificationControlVisibility
        {
            // FTP shows this control; any other transport kind collapses it.
            get { return CurrentItems.CurrentItem.IESettings.TransportKindId == (int)TransportKind.FTP ? _fTPPlanificationControlVisibility = Visibility.Visible : _fTPPlanificationControlVisibility = Visibility.Collapsed; }
            set { _fTPPlanificationControlVisibility = value; }
        }

        [Data.DependOnAttribute("CurrentItems.CurrentItem.IESettings.TransportKindId")]
        [Data.DependOnAttribute("CurrentItems.CurrentPosition")]
        public Visibility SFTPPlanificationControlVisibility
        {
            // The exact opposite of the FTP property: every kind except FTP shows this control, so
            // one of the two controls is always visible.
            get { return CurrentItems.CurrentItem.IESettings.TransportKindId != (int)TransportKind.FTP ? _sFTPPlanificationControlVisibility = Visibility.Visible : _sFTPPlanificationControlVisibility = Visibility.Collapsed; }
            set { _sFTPPlanificationControlVisibility = value; }
        }
        #endregion
    }
}
