/*
 * Drives editing of motivation rows. Lookups are backed by a context-scoped provider that loads
 * motivations from the list service and filters and sorts them by loading level. The module's
 * handlers cooperate through CurrentItems.CurrentItem and that provider: lookup setup restricts
 * choices to referentials, and the Name and ReferentialId changes keep each other filled. Loading
 * first fetches the rows, then preloads the referentials they point to. Saving deletes pending
 * rows before adding or updating the current one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lanlavik.ComponentModel;
using Lanlavik.PV.Common.List.Motivation;
using Lanlavik.PV.Common.Lookup;
using Lanlavik.PV.Core.UIEntityForm;
using Lanlavik.ServiceModel;
using LanlavikDataQuery = Lanlavik.Data.Query;
using Lanlavik.Data;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;
using Lanlavik.PV.Common.DataProvider;
using Lanlavik.Windows.Lookups;
using Lanlavik.Windows.Controls;
using Lanlavik.PV.Common;

namespace Lanlavik.PV.Core.List.Motivation
{
    using Motivation = Lanlavik.PV.Common.List.Motivation.Motivation;

    /// <summary>
    /// Supplies the Name lookup with plain strings. It asks the context-scoped provider for the
    /// filtered lookup entities and projects each one to its Name.
    /// </summary>
    public class LookupMotivationReferentialModule : LookupValueModule<LookupMotivationReferentialModule, string, LookupMotivationFilter>
    {
        protected override IEnumerable<string> LoadData()
        {
            BusinessResult businessResult;
            IEnumerable<LookupMotivation> motivationValues = InstanceFor<LookupMotivationDataProvider>(LookupMotivationDataProvider.ContextDescription).GetEntities(Params.Entity, out businessResult);
            return GetValuesOf(motivationValues, motivation => motivation.Name);
        }
    }

    public class LookupMotivationDataProvider : DataProviderBase<Guid, LookupMotivation, LookupMotivationFilter>
    {
        /// <summary>
        /// Shared description passed to every InstanceFor call in this document, so each one
        /// resolves the provider with ObjectScope.Context.
        /// </summary>
        public static readonly BusinessDataProviderDescription<LookupMotivationDataProvider> ContextDescription = new BusinessDataProviderDescription<LookupMotivationDataProvider>(ObjectScope.Context);

        protected override IEnumerable<LookupMotivation> LoadEntities(LookupMotivationFilter parameters, LoadingKind loadingKind, out BusinessResult businessResult)
        {
            // Entities come from the list-loading service, with the filter passed through
            // unchanged.
            return ServiceProviderHelper<Core.List.ILoadListService>.Instance.LoadMotivations(parameters, out businessResult);
        }

        protected override LookupMotivation GetEntityByName(string name, IEnumerable<LookupMotivation> values)
        {
            // Exact, case-sensitive match. The first match wins when names repeat, and null comes
            // back when nothing matches.
            return System.Linq.Enumerable.FirstOrDefault(values, item => item.Name == name);
        }

        /// <summary>
        /// Filtering depends on LoadingLevel. Example at WithIdAndNameAndVisibleOrSelected with
        /// DataKinds.Referential: a standard row is dropped, and a hidden referential row
        /// (IsReferential 1, IsVisible 0) survives only if its Id is in SelectedKeys.
        /// </summary>
        protected override IEnumerable<LookupMotivation> GetDisplayableEntities(IEnumerable<LookupMotivation> values, LookupMotivationFilter parameters)
        {
            if (parameters.LoadingLevel == LoadingLevel.WithIdAndNameAndVisibleOrSelected)
            {
                if (parameters.DataKinds == DataKinds.Standard)
                    values = System.Linq.Enumerable.Where(values, item => item.IsReferential == 0);
                else if (parameters.DataKinds == DataKinds.Referential)
                    values = System.Linq.Enumerable.Where(values, item => item.IsReferential == 1);

                // Visible items always pass. Hidden ones pass only when selected, so the
                // referential the current row points to stays displayable. The result is ordered
                // by Name alone.
                List<LookupMotivation> motivations = new List<LookupMotivation>();
                foreach (LookupMotivation motivation in values)
                {
                    if (motivation.IsVisible == 1 || (parameters.SelectedKeys != null && parameters.SelectedKeys.Contains(motivation.Id)))
                    {
                        motivations.Add(motivation);
                    }
                }
                return System.Linq.Enumerable.OrderBy(motivations, item => item.Name);
            }

            // At WithIdAndNameAndIsVisible only visible items remain, and any other level keeps
            // everything. Ordering puts IsReferential 0 before 1, then sorts by Name.
            if (parameters.LoadingLevel == LoadingLevel.WithIdAndNameAndIsVisible)
                values = System.Linq.Enumerable.Where(values, item => item.IsVisible == 1);
            return values.OrderBy(item => item.IsReferential).ThenBy(item => item.Name);
        }
    }

    public class InputMotivationModule : PVModule<Motivation, InputMotivation.MotivationView>
    {
        /// <summary>
        /// All handlers are subscribed here, once per module instance.
        /// </summary>
        public InputMotivationModule()
            : base(UIListModuleOptions.ItemSaveMode, UIModuleBaseOptions.ValidationScopeStable)
        {
            // Both lookups share one Initialize handler, so the ReferentialId and Name columns get
            // the same filter rules.
            LookupMotivationModule.LookupEvents[InputMotivation.MotivationView.ReferentialIdProperty].Initialize += InputMotivationModule_Initialize;
            LookupMotivationReferentialModule.LookupEvents[InputMotivation.MotivationView.NameProperty].Initialize += InputMotivationModule_Initialize;

            CurrentItemsProperty.DeleteRequestMessage += CurrentItemsProperty_DeleteRequestMessage;

            Manager.SaveExecuted += Manager_SaveExecuted;
            InputMotivation.MotivationView.MotivationViewInstance.SetDefaultValues += MotivationViewInstance_SetDefaultValues;
            InputMotivation.MotivationView.ReferentialIdProperty.Changed += ReferentialIdProperty_Changed;
            InputMotivation.MotivationView.NameProperty.Changed += NameProperty_Changed;
        }

        /// <summary>
        /// Replaces the confirmation text with the one MotivationDeleteManager builds for this
        /// module.
        /// </summary>
        private void CurrentItemsProperty_DeleteRequestMessage(object sender, DeleteRequestMessageEventArgs<InputMotivation.MotivationView> e)
        {
            MotivationDeleteManager motivationDeleteManager = new MotivationDeleteManager(this);
            e.Message = motivationDeleteManager.GetDeleteRequestMessage(false);
        }

        #region Initialisation des valeurs par défaut
        /// <summary>
        /// New rows take their defaults from MotivationRule, and any violation it records is raised
        /// through ThrowBusinessResult.
        /// </summary>
        private void MotivationViewInstance_SetDefaultValues(object sender, EntityInstancePropertySetDefaultValuesEventArgs<Motivation, InputMotivation.MotivationView> e)
        {
            BusinessResult businessResult = new BusinessResult();
            new MotivationRule().InitializeDefaultValues(e.NewEntity, businessResult);
            if (businessResult.HasViolations())
            {
                ThrowBusinessResult(businessResult);
            }
        }
        #endregion

        #region Methodes evenementielles UIModuleManager
        /// <summary>
        /// result starts empty, so with no deletions it carries only the add or update outcome. A
        /// current item that is neither added nor modified triggers no service call.
        /// </summary>
        private void Manager_SaveExecuted(object sender, ExecutedEventArgs e)
        {
            BusinessResult result = new BusinessResult();
            Hourglass.StartWait();

            // Deletions run before the current item is saved. The add/update result is then
            // merged into the result of the delete.
            if (DeletedEntities.Count > 0)
            {
                MotivationDeleteManager motivationDeleteManager = new MotivationDeleteManager(this);
                motivationDeleteManager.TryDeleteEntities(out result);
            }

            if (CurrentItems.CurrentItem != null)
            {
                if (CurrentItems.CurrentItem.IsAdded)
                {
                    ServiceProviderHelper<IInputMotivationService>.Instance.AddMotivation(CurrentItems.CurrentItem.Entity, out BusinessResult addResult);
                    result.Merge(addResult);
                }
                else if (CurrentItems.CurrentItem.IsModified)
                {
                    ServiceProviderHelper<IInputMotivationService>.Instance.UpdateMotivation(CurrentItems.CurrentItem.Entity, out BusinessResult updateResult);
                    result.Merge(updateResult);
                }

                if (result.HasViolations())
                {
                    // Because result already holds the delete outcome, delete violations are
                    // raised on the current item too.
                    CurrentItems.CurrentItem.ThrowBusinessResult(result);
                }
            }
            Hourglass.StopWait();
            // Success reflects the delete and the add/update results.
            e.Success = !result.HasViolations();
        }
        #endregion

        #region Methodes evenementielles
        /// <summary>
        /// Every lookup is limited to referential motivations with rights applied. A filter context
        /// loads visible items matching the criteria text. A Loaded trigger loads visible items
        /// plus the current row's referential, which GetDisplayableEntities keeps even when hidden.
        /// Any other trigger leaves the loading level as it was.
        /// </summary>
        private void InputMotivationModule_Initialize(object sender, InitializeLookupModuleEventArgs<LookupMotivationFilter> e)
        {
            e.Params.DataKinds = DataKinds.Referential;

            // Loaded in user data (Filtered)
            if (e.FilterParams != null)
            {
                e.Params.LoadingLevel = LoadingLevel.WithIdAndNameAndIsVisible;

                e.Params.FilterValue = e.FilterParams.Criteria.ToString();

                // Referentials Motivations cannot be created by the users
                e.Params.CanCreateUserDataFromReferential = false;
            }
            // Loaded subsset of records (with selected)
            else if (e.CurrentTrigger == InitializeTrigger.Loaded)
            {
                e.Params.LoadingLevel = LoadingLevel.WithIdAndNameAndVisibleOrSelected;

                // Set afresh on each Loaded initialization. It stays empty when there is no
                // current row or its ReferentialId is empty.
                e.Params.SelectedKeys = new HashSet<Guid>();
                if (CurrentItems.CurrentItem != null && !CurrentItems.CurrentItem.ReferentialId.IsNullOrEmpty())
                {
                    e.Params.SelectedKeys.Add(CurrentItems.CurrentItem.ReferentialId);
                }
            }

            if (CurrentItems != null && CurrentItems.CurrentItem != null)
            {
                e.Params.IsFilterEnable = PVLookupHelper.GetIsFilterEnable(CurrentItems.CurrentItem, CurrentItems.CurrentItem.ReferentialId);
            }

            e.Params.ApplyRights = true;
        }

        /// <summary>
        /// Picking a referential fills Name from the lookup entity, but only when Name is empty, so
        /// text the user typed is kept. An empty or unknown id leaves the view unchanged.
        /// </summary>
        private void ReferentialIdProperty_Changed(object sender, UpdatablePropertyChangedEventArgs<Motivation, InputMotivation.MotivationView, Guid> e)
        {
            if (!e.CurrentValue.IsNullOrEmpty())
            {
                LookupMotivation lookupMotivation = InstanceFor<LookupMotivationDataProvider>(LookupMotivationDataProvider.ContextDescription).GetEntity(e.CurrentValue);

                if (lookupMotivation != null)
                {
                    //p0030202 : corrige l'industries 5518 : mise a jour des proprietes de la vue pour l'affichage lors de la selection d'une entite via la lookup
                    if (string.IsNullOrEmpty(e.EntityView.Name))
                    {
                        e.EntityView.Name = lookupMotivation.Name;
                    }
                }
            }
        }

        /// <summary>
        /// This is the reverse direction: typing a name on a row with no referential links it to
        /// the referential with that exact name. Setting ReferentialId fires
        /// ReferentialIdProperty_Changed, which then leaves Name alone because Name is no longer
        /// empty.
        /// </summary>
        private void NameProperty_Changed(object sender, UpdatablePropertyChangedEventArgs<Motivation, InputMotivation.MotivationView, String> e)
        {
            if(e.EntityView.ReferentialId == Guid.Empty && !string.IsNullOrEmpty(e.CurrentValue))
            {
                LookupMotivation lookupMotivation = e.EntityView.Module.InstanceFor<LookupMotivationDataProvider>(LookupMotivationDataProvider.ContextDescription).GetEntityByName(e.CurrentValue);
                if (lookupMotivation != null)
                {
                    e.EntityView.ReferentialId = lookupMotivation.Id;
                }
            }
        }
        #endregion

        #region Chargements des donnes depuis le service
        /// <summary>
        /// The load runs in two steps. Motivation rows come first. Then exactly the referential ids
        /// they use are handed to the context provider through InitEntities at WithIdAndName level.
        /// Rows reach CurrentEntities only when neither step reported violations.
        /// </summary>
        public void LoadData()
        {
            BusinessResult bRes;

            HashSet<Guid> hashSetIdMotivations = new HashSet<Guid>();
            MotivationFilter motivationFilter = new MotivationFilter();
            motivationFilter.DefaultFilterSettings = PVContextManager.DefaultFilterSettings;
            motivationFilter.RespectThreshold = false;
            motivationFilter.ApplyRights = true;
            // Called with an empty id list, RespectThreshold off, default filter settings from
            // PVContextManager, and rights applied.
            MotivationCollection motivationCollection = ServiceProviderHelper<IInputMotivationService>.Instance.LoadMotivations(LoadingLevel.WithIdAndNameAndVisibleOrSelected, new List<Guid>(), motivationFilter, out bRes);
            if (motivationCollection != null)
            {
                foreach (Motivation motivation in motivationCollection)
                {
                    // Rows without a referential are skipped. The HashSet collapses shared
                    // referentials: three rows pointing at two referentials yield two ids.
                    if (motivation.ReferentialId != Guid.Empty)
                    {
                        hashSetIdMotivations.Add(motivation.ReferentialId);
                    }
                }

                // The provider is not called when no row has a referential.
                if (hashSetIdMotivations.Count > 0)
                {
                    LookupMotivationFilter lookupMotivationFilter = new LookupMotivationFilter();
                    lookupMotivationFilter.IdsToLoad = hashSetIdMotivations;
                    lookupMotivationFilter.LoadingLevel = LoadingLevel.WithIdAndName;
                    lookupMotivationFilter.DataKinds = DataKinds.Referential;
                    BusinessResult lookupBRes;
                    InstanceFor<LookupMotivationDataProvider>(LookupMotivationDataProvider.ContextDescription).InitEntities(lookupMotivationFilter, out lookupBRes);
                    // Lookup violations join the row-load result, so either one blocks the
                    // display.
                    bRes.Merge(lookupBRes);
                }
            }

            if (!bRes.HasViolations())
            {
                CurrentEntities.LoadFrom(motivationCollection);
            }
            else
            {
                ThrowBusinessResult(bRes);
            }
        }
        #endregion
    }
}
