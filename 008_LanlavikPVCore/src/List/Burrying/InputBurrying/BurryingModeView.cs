/*
 * Edits a BurryingMode entity through a view whose Id, NationalId, Name and IsVisible values are
 * stored behind static descriptors created in the static constructor. A name change can attach the
 * view to a LookupBurryingMode found by that name, filling NationalId. ReferentialForeground reads
 * that NationalId back through the same data provider to choose a display colour. Instance
 * validation applies BurryingModeRule's required-field check to UpdatingEntity and passes on only
 * actual violations.
 */
using System;
using System.Collections.Generic;
using Lanlavik.Data;
using Lanlavik.Progiciel.Windows;
using Lanlavik.Windows.Data;
using Lanlavik.PV.Common;
using Lanlavik.ComponentModel;
using Lanlavik.Windows.Data.PropertyDescription;
using Lanlavik.PV.Common.List.Burrying;
using Lanlavik.Progiciel;
using Lanlavik.Windows.Data.Internal;
using Lanlavik.PV.Common.Lookup;

namespace Lanlavik.PV.Core.List.Burrying.InputBurrying
{
    public class BurryingModeView : EntityViewBase<BurryingMode>
    {
        public static readonly EntityInstanceProperty<BurryingMode, BurryingModeView> BurryingModeViewInstance;
        public static readonly EntityValueProperty<BurryingMode, BurryingModeView, Guid> IdProperty;
        public static readonly EntityValueProperty<BurryingMode, BurryingModeView, Guid?> NationalIdProperty;
        public static readonly EntityValueProperty<BurryingMode, BurryingModeView, string> NameProperty;
        public static readonly EntityValueProperty<BurryingMode, BurryingModeView, short> IsVisibleProperty;

        static BurryingModeView()
        {
            BurryingModeViewInstance = new EntityInstanceProperty<BurryingMode, BurryingModeView>();
            // Each string passed here names the view member that the descriptor backs.
            // DependOn("NationalId") on ReferentialForeground uses the same string, so a rename
            // must update both places.
            IdProperty = new EntityValueProperty<BurryingMode, BurryingModeView, Guid>("Id");
            NationalIdProperty = new EntityValueProperty<BurryingMode, BurryingModeView, Guid?>("NationalId");
            NameProperty = new EntityValueProperty<BurryingMode, BurryingModeView, string>("Name");
            IsVisibleProperty = new EntityValueProperty<BurryingMode, BurryingModeView, short>("IsVisible");

            // These subscriptions are made once, on static descriptors, so one pair of static
            // handlers serves all BurryingModeView instances and uses e.EntityView to find the
            // view that raised the event.
            BurryingModeViewInstance.Validating += new EventHandler<EntityInstancePropertyValidatingEventArgs<BurryingMode, BurryingModeView>>(BurryingModeViewInstance_Validating);
            NameProperty.Changed += new EventHandler<UpdatablePropertyChangedEventArgs<BurryingMode, BurryingModeView, string>>(NameProperty_Changed);
        }

        private static void NameProperty_Changed(object sender, UpdatablePropertyChangedEventArgs<BurryingMode, BurryingModeView, string> e)
        {
            // Lookup by name happens only while NationalId.IsNullOrEmpty() is true and the new
            // Name is not null or empty. Example: Name becomes "B" on an unlinked view; if
            // GetEntityByName("B") returns an entry with Id H, NationalId becomes H. If it returns
            // null, nothing changes. Later renames of a linked view do not touch NationalId.
            if (e.EntityView.NationalId.IsNullOrEmpty()
                && !string.IsNullOrEmpty(e.CurrentValue))
            {
                LookupBurryingMode burryingModeEntity = e.EntityView.Module.InstanceFor<LookupBurryingModeDataProvider>(LookupBurryingModeDataProvider.ContextDescription).GetEntityByName(e.CurrentValue);
                if (burryingModeEntity != null)
                {
                    e.EntityView.NationalId = burryingModeEntity.Id;
                }
            }
        }

        /// <summary>
        /// The value is tied to NationalId by the attribute. A null NationalId, or an Id that
        /// GetEntity cannot resolve, gives "Black". A resolved entry gives
        /// PVLookupHelper.GetForeground(IsReferential, IsVisible).
        /// </summary>
        [DependOn("NationalId")]
        public string ReferentialForeground
        {
            get
            {
                LookupBurryingMode modeEntity = null;
                if (NationalId != null)
                {
                    modeEntity = this.Module.InstanceFor<LookupBurryingModeDataProvider>(LookupBurryingModeDataProvider.ContextDescription).GetEntity(NationalId.Value);
                }
                return modeEntity == null ? "Black" : PVLookupHelper.GetForeground(modeEntity.IsReferential, modeEntity.IsVisible);
            }
        }

        private static void BurryingModeViewInstance_Validating(object sender, EntityInstancePropertyValidatingEventArgs<BurryingMode, BurryingModeView> e)
        {
            // The rule writes into its own BusinessResult, which is merged into the event's result
            // only if HasViolations reports something, so an empty check adds nothing.
            BusinessResult businessResult = new BusinessResult();
            BurryingModeRule rule = new BurryingModeRule();
            rule.CheckBurryindModeRequiredFields(e.EntityView.UpdatingEntity, businessResult);
            if (businessResult.HasViolations())
                e.BusinessResult.Merge(businessResult);
        }

        /// <summary>
        /// These wrappers store nothing themselves. GetValue and SetValue go through the static
        /// descriptors, whose Changed and Validating handlers are registered in the static
        /// constructor.
        /// </summary>
        public Guid Id
        {
            get { return GetValue(IdProperty); }
            set { SetValue(IdProperty, value); }
        }
        public Guid? NationalId
        {
            get { return GetValue(NationalIdProperty); }
            set { SetValue(NationalIdProperty, value); }
        }
        public string Name
        {
            get { return GetValue(NameProperty); }
            set { SetValue(NameProperty, value); }
        }
        public short IsVisible
        {
            get { return GetValue(IsVisibleProperty); }
            set { SetValue(IsVisibleProperty, value); }
        }
    }
}
