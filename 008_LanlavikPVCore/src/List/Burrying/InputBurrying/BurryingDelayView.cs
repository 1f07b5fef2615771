/*
 * Wraps a BurryingDelay entity for editing and exposes Id, NationalId, Name and IsVisible through
 * static property descriptors that the static constructor builds once for the type. Setting Name
 * can fill NationalId by looking up a LookupBurryingDelay with that name. ReferentialForeground
 * then resolves the same lookup by NationalId to pick a text colour. Validating the whole instance
 * runs BurryingDelayRule's required-field check on UpdatingEntity and copies any violations into
 * the event's result.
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
    public class BurryingDelayView : EntityViewBase<BurryingDelay>
    {
        public static readonly EntityInstanceProperty<BurryingDelay, BurryingDelayView> BurryingDelayViewInstance;
        public static readonly EntityValueProperty<BurryingDelay, BurryingDelayView, Guid> IdProperty;
        public static readonly EntityValueProperty<BurryingDelay, BurryingDelayView, Guid?> NationalIdProperty;
        public static readonly EntityValueProperty<BurryingDelay, BurryingDelayView, string> NameProperty;
        public static readonly EntityValueProperty<BurryingDelay, BurryingDelayView, short> IsVisibleProperty;

        static BurryingDelayView()
        {
            BurryingDelayViewInstance = new EntityInstanceProperty<BurryingDelay, BurryingDelayView>();
            // Each descriptor gets the name of the matching view member as a string, and the
            // DependOn attribute below refers to "NationalId" by string, so keep these names in
            // step when renaming a member.
            IdProperty = new EntityValueProperty<BurryingDelay, BurryingDelayView, Guid>("Id");
            NationalIdProperty = new EntityValueProperty<BurryingDelay, BurryingDelayView, Guid?>("NationalId");
            NameProperty = new EntityValueProperty<BurryingDelay, BurryingDelayView, string>("Name");
            IsVisibleProperty = new EntityValueProperty<BurryingDelay, BurryingDelayView, short>("IsVisible");

            // The handlers are static and are attached here once per type, so they run for every
            // BurryingDelayView and reach the specific instance only through e.EntityView. The
            // descriptors must be created above before these subscriptions.
            BurryingDelayViewInstance.Validating += new EventHandler<EntityInstancePropertyValidatingEventArgs<BurryingDelay, BurryingDelayView>>(BurryingDelayViewInstance_Validating);
            NameProperty.Changed += new EventHandler<UpdatablePropertyChangedEventArgs<BurryingDelay, BurryingDelayView, string>>(NameProperty_Changed);
        }

        private static void NameProperty_Changed(object sender, UpdatablePropertyChangedEventArgs<BurryingDelay, BurryingDelayView, string> e)
        {
            // The link is filled only when NationalId.IsNullOrEmpty() holds and the new name is
            // non-empty. For example, setting Name to "A" with no NationalId looks up "A": a match
            // with Id G sets NationalId to G, and no match leaves NationalId unchanged. A view
            // that is already linked keeps its NationalId whatever Name becomes.
            if (e.EntityView.NationalId.IsNullOrEmpty()
                && !string.IsNullOrEmpty(e.CurrentValue))
            {
                LookupBurryingDelay burryingDelayEntity = e.EntityView.Module.InstanceFor<LookupBurryingDelayDataProvider>(LookupBurryingDelayDataProvider.ContextDescription).GetEntityByName(e.CurrentValue);
                if (burryingDelayEntity != null)
                {
                    e.EntityView.NationalId = burryingDelayEntity.Id;
                }
            }
        }

        /// <summary>
        /// The attribute declares this value against NationalId. It returns "Black" when NationalId
        /// is null or GetEntity finds nothing. Otherwise it returns the colour string that
        /// PVLookupHelper.GetForeground derives from the lookup's IsReferential and IsVisible
        /// flags.
        /// </summary>
        [DependOn("NationalId")]
        public string ReferentialForeground
        {
            get
            {
                LookupBurryingDelay delayEntity = null;
                if (NationalId != null)
                {
                    delayEntity = this.Module.InstanceFor<LookupBurryingDelayDataProvider>(LookupBurryingDelayDataProvider.ContextDescription).GetEntity(NationalId.Value);
                }
                return delayEntity == null ? "Black" : PVLookupHelper.GetForeground(delayEntity.IsReferential, delayEntity.IsVisible);
            }
        }

        private static void BurryingDelayViewInstance_Validating(object sender, EntityInstancePropertyValidatingEventArgs<BurryingDelay, BurryingDelayView> e)
        {
            // Violations are first collected in a fresh BusinessResult and merged into
            // e.BusinessResult only when HasViolations is true, so a check that finds nothing
            // leaves the event's result untouched.
            BusinessResult businessResult = new BusinessResult();
            BurryingDelayRule rule = new BurryingDelayRule();
            rule.CheckBurryindDelayRequiredFields(e.EntityView.UpdatingEntity, businessResult);
            if (businessResult.HasViolations())
                e.BusinessResult.Merge(businessResult);
        }

        /// <summary>
        /// The accessors hold no backing field. Values live behind the descriptors through GetValue
        /// and SetValue, the same descriptors whose Changed and Validating events the static
        /// constructor wires up.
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
