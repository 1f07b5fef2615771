/*
 * Exposes a LookupTarget to bindings through registered entity properties for its id, name and
 * target kind. Each accessor reads or writes through GetValue and SetValue. Derived read-only
 * properties add the target kind's display name, plus the foreground and font style that set
 * referential or hidden entries apart in the list.
 */
namespace Lanlavik.PV.Core.List.Target.InputTarget
{
    using Lanlavik.ComponentModel;
    using Lanlavik.PV.Common.Lookup;
    using Lanlavik.PV.Common.List;
    using Lanlavik.PV.Common.List.Target;
    using Lanlavik.Windows.Data;
    using Lanlavik.Windows.Data.PropertyDescription;
    using System;
    
    
    public class LookupTargetView : EntityViewBase<LookupTarget>
    {
        /// <summary>
        /// Registered instance descriptor that pairs the LookupTarget entity with this view type.
        /// </summary>
        public static readonly EntityInstanceProperty<LookupTarget, LookupTargetView> LookupTargetViewInstance = new EntityInstanceProperty<LookupTarget, LookupTargetView>();
        
        /// <summary>
        /// Each descriptor is created with the property name as a string, which must match the
        /// property it stands for.
        /// </summary>
        public static readonly EntityValueProperty<LookupTarget, LookupTargetView, Guid> IdProperty = new EntityValueProperty<LookupTarget, LookupTargetView, Guid>("Id");
        
        public static readonly EntityValueProperty<LookupTarget, LookupTargetView, string> NameProperty = new EntityValueProperty<LookupTarget, LookupTargetView, string>("Name");
        
        public static readonly EntityValueProperty<LookupTarget, LookupTargetView, int> TargetKindIdProperty = new EntityValueProperty<LookupTarget, LookupTargetView, int>("TargetKindId");
        
        public Guid Id
        {
            get
            {
                return this.GetValue(IdProperty);
            }
            set
            {
                this.SetValue(IdProperty, value);
            }
        }
        
        public string Name
        {
            get
            {
                return this.GetValue(NameProperty);
            }
            set
            {
                this.SetValue(NameProperty, value);
            }
        }
        
        public int TargetKindId
        {
            get
            {
                return this.GetValue(TargetKindIdProperty);
            }
            set
            {
                this.SetValue(TargetKindIdProperty, value);
            }
        }
        
        public string TargetKindName
        {
            get
            {
                // Resolved on every read from the module's target kind provider, using its context
                // description and the current TargetKindId.
                return ((IObjectProvider)this.Module).InstanceFor<LookupTargetKindDataProvider>(LookupTargetKindDataProvider.ContextDescription).GetEntity(this.TargetKindId).Name;
            }
        }
        
        public string ReferentialForeground
        {
            get
            {
                // The colour depends on both whether the entry is referential and whether it is
                // visible.
                return PVLookupHelper.GetForeground(this.Entity.IsReferential, this.Entity.IsVisible);
            }
        }
        
        public string ReferentialFontStyle
        {
            get
            {
                // The font style depends only on the referential flag.
                return PVLookupHelper.GetReferentialFontStyle(this.Entity.IsReferential);
            }
        }
    }
}
