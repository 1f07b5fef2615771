/*
 * Drives a lookup list of targets with its own add-target command. LoadEntities turns the filter's
 * current target kind and four kind flags into a Families mask, queries the shared
 * LookupTargetDataProvider instance, then resets the mask and kind id on the filter. The add
 * command first asks footer listeners through a notification, then opens a modal detail form on a
 * new InputTargetModule, and on success invalidates cached queries and sends a second notification
 * with the new id. AddUserDataEntity turns a referential entry into a saved local target and swaps
 * it into the provider cache.
 */
using System;
using System.Collections.Generic;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;
using Lanlavik.Windows.Input;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.List.Target;
using Lanlavik.PV.Core.List.Target.InputTarget;

namespace Lanlavik.PV.Core.List.Target
{
    public class LookupTargetModule : LookupReferentialModule<LookupTargetModule, LookupTarget, InputTarget.LookupTargetView, Guid, LookupTargetFilter, LookupTargetFilterView>
    {
        ///<summary>Property description of the <see cref="AddTargetCommand"/> property.</summary>
        public static readonly
            ViewCommandProperty<LookupTargetModule> AddTargetCommandProperty
            =
            new ViewCommandProperty<LookupTargetModule>("AddTargetCommand",
                                                        AddTargetCommandProperty_Execute,
                                                        Array.Empty<IExtendedInputGesture>())
           ;

        /// <summary>
        /// Gets the entity matching the key.
        /// </summary>
        protected override LookupTarget KeyToEntity(Guid key)
        {
            // Keys are target Guids, resolved through the same provider instance that LoadEntities
            // and AddUserDataEntity read and update.
            return this.InstanceFor(LookupTargetDataProvider.Description).GetEntity(key);
        }

        ///<summary>Gets the <see cref="AddTargetCommand"/> property value.</summary>
        public ViewCommand AddTargetCommand
        {
            get
            {
                return this.GetValue(AddTargetCommandProperty);
            }
        }

        /// <summary>
        /// Listeners get two notifications: one before the dialog, which can cancel the add, and
        /// one after a successful save, carrying the new id.
        /// </summary>
        private static void AddTargetCommandProperty_Execute(object sender, ViewCommandExecutedEventArgs<LookupTargetModule> e)
        {
            // At ThreeItems level a footer listener may set CancelAdd; if it does, no dialog is
            // shown.
            Lanlavik.PV.Core.List.TargetFooterNotifierEventArgs notifierArgs = new TargetFooterNotifierEventArgs();
            notifierArgs.NotifierLevel = FooterNotifierLevel.ThreeItems;

            e.EntityView.InstanceFor(ListFooterNotifierDescriptions.TargetFooterNotifierDescription).Notify(notifierArgs);

            if (!notifierArgs.CancelAdd)
            {
                // AddTarget must run before the control is built, so that CurrentItems already
                // holds the new item the form binds to.
                InputTargetModule cultureListModule = new InputTargetModule();
                cultureListModule.AddTarget();

                InputTargetDetailControl control = new InputTargetDetailControl
                                                   {DataContext = cultureListModule.CurrentItems};

                UIModalForm iw = new UIModalForm(cultureListModule, control, ApplicationResources.Instance.GetString("Core.List.Target.InputTargetForm.NewTargetTitle"));
                Lanlavik.Windows.DialogResult result = iw.ShowDialog(false);

                // A save counts only if the dialog returned OK and the current item has a
                // non-empty Id; cancelling or an unsaved item leaves the cache and listeners
                // untouched.
                if (result == Lanlavik.Windows.DialogResult.OK && cultureListModule.CurrentItems.CurrentItem != null && cultureListModule.CurrentItems.CurrentItem.Id != Guid.Empty)
                {
                    notifierArgs.NotifierLevel = FooterNotifierLevel.Details;
                    notifierArgs.AddedEntityId = cultureListModule.CurrentItems.CurrentItem.Id;

                    // Invalidating before the second notification lets a listener that reloads the
                    // lookup see the new target.
                    e.EntityView.InstanceFor(LookupTargetDataProvider.Description).InvalidateAllQueries();

                    e.EntityView.InstanceFor(ListFooterNotifierDescriptions.TargetFooterNotifierDescription).Notify(notifierArgs);
                }
            }
        }

        /// <summary>
        /// Check Right for Add Command
        /// </summary>
        public Lanlavik.Rights.RightType CanAddOverrideRightType
        {
            get
            {
                // Footer listeners decide first through CanExecute at SearchZone level; the
                // function right is consulted only if they allow it.
                Lanlavik.PV.Core.List.TargetFooterNotifierEventArgs args = new TargetFooterNotifierEventArgs();
                args.NotifierLevel = FooterNotifierLevel.SearchZone;
                this.InstanceFor( ListFooterNotifierDescriptions.TargetFooterNotifierDescription).Notify(args);
                if (args.CanExecute)
                {
                    Lanlavik.Rights.Function func = Lanlavik.Windows.Rights.FunctionManager.Instance.GetFunction("83");
                    // A null function or any right below CreateUpdateDelete falls through to None.
                    if (func != null && func.RightType == Lanlavik.Rights.RightType.CreateUpdateDelete)
                    {
                        return Lanlavik.Rights.RightType.CreateUpdateDelete;
                    }
                }
                return Lanlavik.Rights.RightType.None;
            }
        }

        /// <summary>
        /// Gets the entities to display.
        /// </summary>
        /// <returns>List of entities retrieved</returns>
        protected override IEnumerable<LookupTarget> LoadEntities()
        {
            // The kind id is matched to TargetKinds through its string form; an unmatched value
            // sets no flag.
            switch (Lanlavik.Data.EnumHelper.GetValueOfEnum<TargetKinds>(Params.Entity.CurrentTargetKindId.ToString()))
            {
                case TargetKinds.Weed:
                    this.Params.IsWeeds = true;
                    break;
                case TargetKinds.Disease:
                    this.Params.IsDiseases = true;
                    break;
                case TargetKinds.Pest:
                    this.Params.IsPests = true;
                    break;
                case TargetKinds.Other:
                    this.Params.IsOthers = true;
                    break;
                default:
                    break;
            }

            // With no kind flag set, all four families are requested.
            if (!this.Params.IsDiseases && !this.Params.IsOthers && !this.Params.IsPests && !this.Params.IsWeeds)
            {
                Params.Entity.Families = TargetKinds.Weed | TargetKinds.Disease | TargetKinds.Pest | TargetKinds.Other;
            }
            else
            {
                // Each set flag is XORed into Families; starting from the 0 left by the previous
                // load, IsPests and IsWeeds give Pest | Weed.
                if (this.Params.IsDiseases)
                {
                    Params.Entity.Families ^= TargetKinds.Disease;
                }
                if (this.Params.IsOthers)
                {
                    Params.Entity.Families ^= TargetKinds.Other;
                }
                if (this.Params.IsPests)
                {
                    Params.Entity.Families ^= TargetKinds.Pest;
                }
                if (this.Params.IsWeeds)
                {
                    Params.Entity.Families ^= TargetKinds.Weed;
                }
            }

            Lanlavik.Data.BusinessResult businessResult;
            IEnumerable<LookupTarget> targets = InstanceFor(LookupTargetDataProvider.Description).GetEntities(
                Params.Entity,
                out businessResult);

            // Resetting the mask and kind id after the query keeps the XOR toggles of the next
            // load starting from 0; the Is* flags stay set until ClearFilters.
            Params.Entity.CurrentTargetKindId = 0;
            Params.Entity.Families = 0;

            return targets;
        }

        /// <summary>
        /// The lookup shows and matches a target by its entity name.
        /// </summary>
        protected override String ViewToText(InputTarget.LookupTargetView view)
        {
            return view.Entity.Name;
        }

        ///<summary>
        /// Cleans the filter.
        ///</summary>
        public override void ClearFilters()
        {
            // Only the four kind flags are cleared; Families and CurrentTargetKindId are already
            // reset at the end of each load.
            this.Params.IsDiseases = false;
            this.Params.IsOthers = false;
            this.Params.IsPests = false;
            this.Params.IsWeeds = false;
        }

        /// <summary>
        /// Use to add a local value (Gratifier, Association) that will put in database for update the value
        /// </summary>
        /// <param name="referentialEntity"></param>
        /// <param name="businessResult"></param>
        /// <returns></returns>
        protected override LookupTarget AddUserDataEntity(LookupTarget referentialEntity, out Data.BusinessResult businessResult)
        {
            // Returns null with violations in businessResult when validation or the service call
            // fails; otherwise returns the cached local entry.
            businessResult = new Data.BusinessResult();
            LookupTarget entity = null;

            PV.Common.List.Target.Target target = new PV.Common.List.Target.Target();

            TargetRule rule = new TargetRule();
            // Defaults are set first so the copied referential values below override them.
            rule.InitializeTargetDefaultValues(target,businessResult);
            target.EDICode = referentialEntity.EDICode;
            target.Name = referentialEntity.Name;
            target.NationalId = referentialEntity.Id;
            target.TargetKindId = referentialEntity.TargetKindId;
            // Uses the same required-field check, with the same function, that TargetView runs
            // when validating.
            rule.CheckRequiredTargetFields(target, Lanlavik.Windows.Rights.FunctionManager.Instance.GetFunction("13"), businessResult);
            if (!businessResult.HasViolations())
            {
                Data.BusinessResult result = null;
                ServiceModel.ServiceProviderHelper<IInputTargetService>.Instance.AddTarget(target, out result);
                if (!result.HasViolations())
                {
                    // The deep copy keeps the referential data but takes the saved local Id and
                    // IsReferential 0, so IsReferentialEntity returns false for it.
                    entity = Data.CloneableManager.DeepCopy(referentialEntity);
                    entity.Id = target.Id;
                    entity.IsReferential = 0;
                    // The referential entry is removed by its old Id before the local copy is
                    // added, so the cache does not hold both.
                    this.InstanceFor(LookupTargetDataProvider.Description).RemoveEntity(referentialEntity.Id);
                    this.InstanceFor(LookupTargetDataProvider.Description).AddEntity(entity);
                }
                else
                {
                    businessResult.Merge(result);
                }
            }
            return entity;
        }

        /// <summary>
        /// Est-ce que l'element est un element qui pourrait être à ajouter en referentiel 
        /// </summary>
        /// <param name="entity">L'element en question</param>
        /// <returns>true: il s'agit d'un element à ajouter en referentiel, false: il ne s'agit pas d'un element à ajouter en referentiel</returns>
        protected override bool IsReferentialEntity(LookupTarget entity)
        {
            // Only the value 1 marks a referential entry; any other value, 0 included, counts as
            // local.
            return entity.IsReferential == 1;
        }
    }
}
