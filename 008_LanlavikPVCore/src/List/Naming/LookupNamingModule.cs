/*
 * A lookup over LookupNaming entries taken from the shared LookupNamingDataProvider, where
 * IsReferential 1 marks referential entries. AddNamingCommand opens a modal InputNamingModule form
 * to create a naming. A footer notifier is asked first and can cancel, then is told the new id
 * after a successful save. AddUserDataEntity turns a chosen referential entry into a saved user
 * naming and swaps the two in the provider's cache. CanAddOverrideRightType grants Edit only when
 * the notifier allows it and the function right is Edit.
 */
using System;
using System.Collections.Generic;
using Lanlavik.Data;
using Lanlavik.IC.Common.Linq;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Lookup;
using Lanlavik.PV.Common.Map.Representation;
using Lanlavik.PV.Core.List.Naming.InputNaming;
using Lanlavik.PV.Core.Map.Representation;
using Lanlavik.PV.Core.UI;
using Lanlavik.PV.Core.UIEntityForm;
using Lanlavik.Rights;
using Lanlavik.ServiceModel;
using Lanlavik.Windows;
using Lanlavik.Windows.Controls;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.Internal;
using Lanlavik.Windows.Data.PropertyDescription;
using Lanlavik.Windows.Input;
using Lanlavik.Windows.Lookups.Internal;
using Lanlavik.Windows.Rights;

namespace Lanlavik.PV.Core.List.Naming
{
    public class LookupNamingModule : LookupReferentialModule<LookupNamingModule, Common.List.Naming.LookupNaming, LookupNamingView, Guid, Common.List.Naming.LookupNamingFilter>
    {
        #region Private attributes
        /// <summary>
        /// Sort columns read from the saved format state when the manager loads it.
        /// </summary>
        private List<Lanlavik.Data.FormatState.SortedColumn>? _sortColumns;
        #endregion

        #region Constructor
        public LookupNamingModule()
        {
            Manager.LoadFormatState += (sender, e) =>
            {
                BusinessResult businessResult = new BusinessResult();
                // Fills _sortColumns and collects violations; any violation is thrown instead of
                // being ignored.
                FormatStateHelperPV.ApplySortFormatState(e.MainFormatState, ref _sortColumns, ref businessResult);

                if (businessResult.HasViolations())
                    this.ThrowBusinessResult(businessResult);
            };
        }
        #endregion
        #region Virtual properties
        protected override bool IsReferentialEntity(Common.List.Naming.LookupNaming entity) => entity.IsReferential == 1;
        #endregion

        #region ViewCommands
        public ViewCommand AddNamingCommand => GetValue(AddNamingCommandProperty);

        public static readonly ViewCommandProperty<LookupNamingModule> AddNamingCommandProperty =
            new ViewCommandProperty<LookupNamingModule>(nameof(AddNamingCommand), AddNamingCommandProperty_Execute);

        private static void AddNamingCommandProperty_Execute(object sender, ViewCommandExecutedEventArgs<LookupNamingModule> e)
        {
            // The notifier is asked first, at the AddNamingModalForm level, and a listener can
            // stop the add by setting CancelAdd.
            var notifierEventArgs = new NamingFooterNotifierEventArgs() { NotifierLevel = FooterNotifierLevel.AddNamingModalForm };

            e.EntityView.InstanceFor(ListFooterNotifierDescriptions.NamingFooterNotifierDescription).Notify(notifierEventArgs);

            if (notifierEventArgs.CancelAdd)
                return;

            var inputNamingModule = new InputNamingModule();
            var uiInputNamingDetailControl = new InputNamingDetailControl();

            // Adds an empty item first so the detail control edits it; the form's save then goes
            // through InputNamingModule's save handler.
            inputNamingModule.CurrentItems.Add();
            uiInputNamingDetailControl.DataContext = inputNamingModule.CurrentItems;

            using (var uiModalForm = new UIModalForm(inputNamingModule, uiInputNamingDetailControl, ApplicationResources.Instance.GetString("Core.List.Naming.InputNamingForm.NewNamingTitle")))
            {
                // The new naming is announced only after Ok and when its Id is not Guid.Empty. The
                // same event args are reused, now at the Save level and carrying the id.
                if (uiModalForm.ShowDialog(false) == DialogResult.Ok && !GuidHelper.IsEqual(inputNamingModule.CurrentItems.CurrentItem.Id, Guid.Empty))
                {

                    notifierEventArgs.AddedEntityId = inputNamingModule.CurrentItems.CurrentItem.Id;
                    notifierEventArgs.NotifierLevel = FooterNotifierLevel.Save;
                    e.EntityView.InstanceFor(ListFooterNotifierDescriptions.NamingFooterNotifierDescription).Notify(notifierEventArgs);
                }
            }
        }
        #endregion
        protected override IEnumerable<Common.List.Naming.LookupNaming> LoadEntities()
        {
            var businessResult = new BusinessResult();
            // Params.Entity is the lookup's filter, so filtering and ordering follow the
            // provider's display rules.
            var entities = InstanceFor(LookupNamingDataProvider.ContextDescription).GetEntities(Params.Entity, out businessResult);
            // A failed or empty load yields an empty list, never null.
            if (CheckBusinessResult(businessResult) && !EnumerableHelper.IsEmpty(entities))
                return entities;
            else
                return new List<Common.List.Naming.LookupNaming>();
        }

        protected override Common.List.Naming.LookupNaming KeyToEntity(Guid key)
        {
            // Resolves a key from the shared cache.
            return InstanceFor(LookupNamingDataProvider.ContextDescription).GetEntity(key);
        }

        protected override string ViewToText(LookupNamingView view)
        {
            return view.Entity.Name;
        }

        protected override Common.List.Naming.LookupNaming? AddUserDataEntity(Common.List.Naming.LookupNaming referentialEntity, out BusinessResult businessResult)
        {
            businessResult = new BusinessResult();
            Common.List.Naming.LookupNaming? lookupNaming = null;

            // The new user naming is visible, keeps the referential name and points back to the
            // referential entry through NationalId.
            var naming = new Common.List.Naming.Naming();
            NamingRule.InitializeDefaultValues(naming);
            naming.Name = referentialEntity.Name;
            naming.IsVisible = 1;
            naming.NationalId = referentialEntity.Id;

            // When the referential aspect exists, a new Aspect built from it is registered and
            // used, so the user naming does not hold the referential instance. If none is found,
            // Aspect is null.
            var aspect = InstanceFor(AspectDataProvider.ContextDescription).AspectFromId(referentialEntity.Aspect.Id, true);
            if (aspect is not null)
            {
                var newAspect = new Aspect(aspect);
                InstanceFor(AspectDataProvider.ContextDescription).Add(newAspect);
                aspect = newAspect;
            }
            naming.Aspect = aspect;

            // Replaces the empty result, and any missing required field stops the process before
            // the service is called, returning null.
            businessResult = NamingRule.CheckRequiredFields(naming);

            if (!businessResult.HasViolations())
            {
                businessResult.Merge(ServiceProviderHelper<IInputNamingService>.Instance.Add(naming.Yield()));

                if (!businessResult.HasViolations())
                {
                    lookupNaming = new Lanlavik.PV.Common.List.Naming.LookupNaming();
                    lookupNaming.Id = naming.Id;
                    lookupNaming.IsReferential = 0;
                    lookupNaming.IsVisible = 1;
                    lookupNaming.Name = naming.Name;
                    lookupNaming.NationalId = naming.NationalId;
                    lookupNaming.Aspect = aspect;

                    // Swaps the cache entry: referential entry A is removed and a user entry with
                    // the new id and NationalId A is added. Lookups then list the user version in
                    // its place.
                    InstanceFor(LookupNamingDataProvider.ContextDescription).RemoveEntity(referentialEntity.Id);
                    InstanceFor(LookupNamingDataProvider.ContextDescription).AddEntity(lookupNaming);
                }
                else
                {
                    businessResult.Merge(businessResult);
                }
            }

            // Null whenever the check or the add reported violations.
            return lookupNaming;
        }

        public RightType CanAddOverrideRightType
        {
            get
            {
                // The notifier must set CanExecute before any right is checked.
                var notifierEventArgs = new NamingFooterNotifierEventArgs() { NotifierLevel = FooterNotifierLevel.CanAddEditDeleteForLookup };
                InstanceFor(ListFooterNotifierDescriptions.NamingFooterNotifierDescription).Notify(notifierEventArgs);

                if (notifierEventArgs.CanExecute)
                {
                    var function = FunctionManager.Instance.GetFunction("197");

                    // Edit is the only right returned from the function; any other right, or a
                    // missing function, gives RightType.None.
                    if (function is not null && function.RightType == RightType.Edit)
                    {
                        return function.RightType;
                    }
                }

                return RightType.None;
            }
        }
    }
}
