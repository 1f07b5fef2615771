/*
 * Provides a variety lookup that loads LookupVariety entries from LookupVarietyDataProvider, shows
 * each by its name, and can turn a referential entry into a user variety. Reading
 * CanAddOverrideRightType sends a Check notification on the variety footer notifier and stores the
 * outcome in the shared _eventArgs. AddVarietyCommand acts only when that stored CanExecute flag
 * is true, so the property must be read before the command can do anything. After a variety is
 * created through the dialog, the same _eventArgs object is reused to send a Write notification
 * carrying the new id. AddUserDataEntity creates the variety through IInputCropService and appends
 * a copy to the data provider.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.List.Crop;
using Lanlavik.IC.Common.Linq;
using Lanlavik.PV.Core.List.Crop.InputCrop;
using Lanlavik.Data;
using Lanlavik.Rights;
using Lanlavik.Data.Query;
using Lanlavik.PV.Common.List;
using Lanlavik.Windows;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Input;
using Lanlavik.Windows.Data.Internal;
using Lanlavik.PV.Core.List;
using Lanlavik.ComponentModel;
using Lanlavik.Windows.Lookups;
using Lanlavik.Windows.Data.PropertyDescription;
using Lanlavik.Windows.Lookups.Internal;
using Lanlavik.PV.Common.Right;
using Lanlavik.ServiceModel;
using System.Windows;

namespace Lanlavik.PV.Core.List.Crop
{
    /// <summary>
    /// Module used to display variety list.
    /// </summary>
    public class LookupVarietyModule : LookupReferentialModule<LookupVarietyModule, LookupVariety, LookupVarietyView, Guid, LookupVarietyFilter>
    {
        /// <summary>
        /// Shared by CanAddOverrideRightType, which sets CanExecute, and by AddVarietyCommand,
        /// which sets NotifierLevel and AddedEntityId before sending it.
        /// </summary>
        private VarietyFooterNotifierEventArgs _eventArgs = new VarietyFooterNotifierEventArgs();

        /// <summary>
        /// Override right to update BotanicalSpecies
        /// </summary>
        public RightType BotanicalSpeciesOverrideRightType { get; set; }

        /// <summary>
        /// The view command: AddVariety.
        /// </summary>
        public static readonly ViewCommandProperty<LookupVarietyModule> AddVarietyCommandProperty =
            new ViewCommandProperty<LookupVarietyModule>("AddVarietyCommand", (module, e) =>
            {
                // Holds the value left by the last read of CanAddOverrideRightType; when false,
                // the command returns without opening anything.
                if (e.EntityView._eventArgs.CanExecute)
                {
                    //Row, donc affichage du formulaire de création
                    var inputForm = new InputVarietyForm();

                    // The dialog module takes the lookup's right type, AddSeed flag and crop. Its
                    // data is loaded only when a crop is set, and an empty crop id becomes null.
                    var module2 = new InputVarietyModule();
                    module2.CropRightType = e.EntityView.Params.Entity.CropRightType;
                    module2.AddSeed = e.EntityView.Params.Entity.AddSeed;
                    if (e.EntityView.Params.Entity.CropId != Guid.Empty)
                    {
                        module2.CropId = e.EntityView.Params.Entity.CropId;
                        module2.LoadData();
                    }
                    else
                        module2.CropId = null;

                    module2.Manager.Add();
                    inputForm.DataContext = module2;

                    DialogResult currentChoice = new UIModalForm(module2, inputForm, ResourcesString.GetString("Core.List.Crop.%Activity%.InputVarietyForm.FormTitle")).ShowDialog(false);

                    // Listeners are notified only when the dialog is confirmed and the new item
                    // has both a non-empty id and a non-empty name.
                    if (currentChoice == DialogResult.OK && module2.CurrentItem != null && module2.CurrentItem.Id != Guid.Empty && !String.IsNullOrEmpty(module2.CurrentItem.Name))
                    {
                        e.EntityView._eventArgs.NotifierLevel = FooterNotifierLevel.Write;
                        // Reset first so an id from an earlier addition is not sent again. It is
                        // then filled only when the lookup has no crop, or when the dialog's
                        // CropId still equals the lookup's crop. For example, lookup crop A with
                        // dialog crop A sends the id, while dialog crop B sends the default.
                        e.EntityView._eventArgs.AddedEntityId = default;
                        if ((e.EntityView.Params.Entity.CropId == Guid.Empty) ||
                            ((e.EntityView.Params.Entity.CropId != Guid.Empty) &&
                            (e.EntityView.Params.Entity.CropId == module2.CropId)))
                        {
                            e.EntityView._eventArgs.AddedEntityId = module2.CurrentItem.Id;
                        }

                        e.EntityView.InstanceFor<UINotifier<VarietyFooterNotifierEventArgs>>(ListFooterNotifierDescriptions.VarietyFooterNotifierDescription).Notify(e.EntityView._eventArgs);
                    }
                }
            });

        /// <summary>
        /// The public AddVarietyCommand view command backing command property.
        /// </summary>
        public ViewCommand AddVarietyCommand
        {
            get
            {
                return GetValue(AddVarietyCommandProperty);
            }
        }


        /// <summary>
        /// Can add a variety override right.
        /// </summary>
        public RightType CanAddOverrideRightType
        {
            get
            {
                // Starts as Unauthorized and becomes Creation only when both checks below pass.
                // Reading this property changes the command's state as a side effect.
                var canAddOverrideRightType = RightType.Unauthorized;

                // The Check event starts with CanExecute set to true, so any footer listener can
                // veto adding by clearing it.
                var evtFooter = new VarietyFooterNotifierEventArgs() { NotifierLevel = FooterNotifierLevel.Check, CanExecute = true };
                var footerNotifierManagerService = InstanceFor<UINotifier<VarietyFooterNotifierEventArgs>>(Core.List.ListFooterNotifierDescriptions.VarietyFooterNotifierDescription);
                footerNotifierManagerService.Notify(evtFooter);
                _eventArgs.CanExecute = false;

                if (evtFooter.CanExecute)
                {
                    // Runs only if no listener vetoed. The creation right on function "92" then
                    // decides both the command flag and the returned right type.
                    _eventArgs.CanExecute = FunctionManagerClientHelper.IsRightTypeCreation(FunctionManager.Instance, "92");
                    canAddOverrideRightType = _eventArgs.CanExecute ? RightType.Creation : RightType.Unauthorized;
                }

                return canAddOverrideRightType;
            }
        }

        protected override string ViewToText(LookupVarietyView view)
        {
            return view.Entity.Name;
        }

        protected override LookupVariety KeyToEntity(Guid key)
        {
            return this.InstanceFor<LookupVarietyDataProvider>(LookupVarietyDataProvider.Description).GetEntity(key);
        }

        protected override IEnumerable<LookupVariety> LoadEntities()
        {
            // Copies the override right type from the parameters as a side effect of every load.
            // Provider violations are thrown instead of being returned with the entities.
            BotanicalSpeciesOverrideRightType = Params.Entity.BotanicalSpeciesOverrideRightType;
            BusinessResult businessResult;
            var entities = this.InstanceFor<LookupVarietyDataProvider>(LookupVarietyDataProvider.Description).GetEntities(this.Params.Entity, out businessResult);
            if (businessResult.HasViolations())
            {
                this.ThrowBusinessResult(businessResult);
            }
            return entities;
        }

        /// <summary>
        /// Builds a Variety from the referential entry and starts it with CropRule defaults.
        /// NationalId keeps the referential id, and the variety is made visible. If required-field
        /// checks add violations, the method returns null and those violations are left in
        /// businessResult.
        /// </summary>
        protected override LookupVariety AddUserDataEntity(LookupVariety referentialEntity, out BusinessResult businessResult)
        {
            businessResult = new BusinessResult();
            LookupVariety result = null;

            var variety = new Variety();
            new CropRule().InitializeVarietyDefaultValues(variety, referentialEntity.BotanicalSpecies.Id, businessResult);
            variety.Name = referentialEntity.Name;
            variety.NationalId = referentialEntity.Id;
            variety.BotanicalSpeciesId = referentialEntity.BotanicalSpecies.Id;
            variety.Code = referentialEntity.Code;
            variety.IsVisible = 1;
            variety.DefaultPACSpecificationId = referentialEntity.DefaultPACSpecificationId;
            new CropRule().CheckRequiredVarietyField(variety, businessResult);

            if (!businessResult.HasViolations())
            {
                BusinessResult treatmentBR = null;
                Guid? firstGroupId = null;
                if (Params.Entity.FarmGroupIds != null)
                {
                    firstGroupId = Params.Entity.FarmGroupIds.FirstOrDefault();
                }
                // A null CropId is passed as Guid.Empty. The group sent is the first farm group,
                // or null when there is no group list.
                Guid createdVarietyId = ServiceProviderHelper<IInputCropService>.Instance.AddVariety(variety, Params.Entity.AddSeed, Params.Entity.CropId.GetValueOrDefault(), firstGroupId, out treatmentBR);
                // An empty returned id leaves variety.Id as it was initialized.
                if (createdVarietyId != System.Guid.Empty)
                {
                    variety.Id = createdVarietyId;
                }

                // Succeeds when the service result exists and has no violations other than
                // UsingError. The lookup then gets a deep copy of the referential entry, carrying
                // the new id and marked as non-referential.
                if (treatmentBR?.AllViolationsExcept(BusinessErrorKindsPV.EntityRef.UsingError) != null && treatmentBR.AllViolationsExcept(BusinessErrorKindsPV.EntityRef.UsingError).Count == 0)
                {
                    result = referentialEntity.DeepCopy();
                    result.Id = variety.Id;
                    result.IsReferential = 0;
                    this.InstanceFor<LookupVarietyDataProvider>(LookupVarietyDataProvider.Description).Add(result.Yield());
                }
                else
                {
                    // Otherwise the service violations are merged into the caller's result, and
                    // the method returns null.
                    businessResult.Merge(treatmentBR);
                }
            }
            return result;
        }

        protected override bool IsReferentialEntity(LookupVariety entity)
        {
            // Only the value 1 counts as referential; 0, as set for added copies, marks user data.
            return entity.IsReferential == 1;
        }
    }
}
