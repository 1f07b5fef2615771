using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Security.Permissions;
using System.Windows;
using Lanlavik.PV.Common.List.AnimalCategory;
using Lanlavik.Windows.Data.PropertyDescription;
namespace Lanlavik.PV.Core.List.AnimalCategory.InputAnimalCategory {
    /// <summary>
    /// View of the <see cref="T:Lanlavik.PV.Common.List.AnimalCategory.LookupAnimalCategory" /> Entity
    /// </summary>
    public class LookupAnimalCategoryView : Lanlavik.PV.Common.Lookup.LookupEntityView<Lanlavik.PV.Common.List.AnimalCategory.LookupAnimalCategory> {
        
        /// <summary>
        /// Provides access to the PropertyDescription that serves as the key for the
        /// <see cref="T:Lanlavik.PV.Core.List.AnimalCategory.InputAnimalCategory.LookupAnimalCategoryView" /> Associated Entity
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityInstanceProperty<Lanlavik.PV.Common.List.AnimalCategory.LookupAnimalCategory, Lanlavik.PV.Core.List.AnimalCategory.InputAnimalCategory.LookupAnimalCategoryView> LookupAnimalCategoryViewInstance = new Lanlavik.Windows.Data.PropertyDescription.EntityInstanceProperty<Lanlavik.PV.Common.List.AnimalCategory.LookupAnimalCategory, Lanlavik.PV.Core.List.AnimalCategory.InputAnimalCategory.LookupAnimalCategoryView>();

        /// <summary>
        /// Provides access to the PropertyDescription that serves as the key for the
        ///  Entity Id
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<Lanlavik.PV.Common.List.AnimalCategory.LookupAnimalCategory, Lanlavik.PV.Core.List.AnimalCategory.InputAnimalCategory.LookupAnimalCategoryView, System.Guid> IdProperty = new Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.List.AnimalCategory.LookupAnimalCategory, Lanlavik.PV.Core.List.AnimalCategory.InputAnimalCategory.LookupAnimalCategoryView, System.Guid>("Id");
        
        
        /// <summary>
        /// Recomputed from the wrapped Entity on every read rather than stored through a property
        /// descriptor, so it always reflects the Entity's current IsReferential and IsVisible
        /// values. It reads Entity directly, so it needs an Entity to be attached before a binding
        /// asks for it.
        /// </summary>
        public string ReferentialForeground {
            // Both flags are passed as the Entity's raw short? values, not as bool. Null, zero and
            // non-zero are all handed to PVLookupHelper.GetForeground, which picks the colour
            // string from this pair of inputs.
            get
            {
                // Argument order matters: the referential flag comes first and the visibility flag
                // second. Swapping them still compiles, because both are short?, but yields the
                // colour for the other combination.
                return Lanlavik.PV.Common.Lookup.PVLookupHelper.GetForeground(this.Entity.IsReferential, this.Entity.IsVisible);
            }
        }
        
        /// <summary>
        /// Recomputed from the Entity on each read, like ReferentialForeground, and also has no
        /// property descriptor of its own. It depends only on IsReferential, so visibility never
        /// changes the font style.
        /// </summary>
        public string ReferentialFontStyle {
            // Returns a string that the view layer interprets as a font style. The value comes
            // entirely from PVLookupHelper, and this getter adds no default of its own.
            get
            {
                // The raw short? flag is forwarded unchanged, so the helper decides how a null
                // IsReferential is shown.
                return Lanlavik.PV.Common.Lookup.PVLookupHelper.GetReferentialFontStyle(this.Entity.IsReferential);
            }
        }

        /// <summary>
        /// Provides access to the PropertyDescription that serves as the key for the
        ///  Entity Name
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<Lanlavik.PV.Common.List.AnimalCategory.LookupAnimalCategory, Lanlavik.PV.Core.List.AnimalCategory.InputAnimalCategory.LookupAnimalCategoryView, string> NameProperty = new Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.List.AnimalCategory.LookupAnimalCategory, Lanlavik.PV.Core.List.AnimalCategory.InputAnimalCategory.LookupAnimalCategoryView, string>("Name");

        /// <summary>
        /// Provides access to the PropertyDescription that serves as the key for the
        ///  Entity AnimalCategoryKindId
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<Lanlavik.PV.Common.List.AnimalCategory.LookupAnimalCategory, Lanlavik.PV.Core.List.AnimalCategory.InputAnimalCategory.LookupAnimalCategoryView, System.Nullable<int>> AnimalCategoryKindIdProperty = new Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.List.AnimalCategory.LookupAnimalCategory, Lanlavik.PV.Core.List.AnimalCategory.InputAnimalCategory.LookupAnimalCategoryView, System.Nullable<int>>("AnimalCategoryKindId");

        /// <summary>
        /// Provides access to the PropertyDescription that serves as the key for the
        ///  Entity AnimalCategoryKindName
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<Lanlavik.PV.Common.List.AnimalCategory.LookupAnimalCategory, Lanlavik.PV.Core.List.AnimalCategory.InputAnimalCategory.LookupAnimalCategoryView, string> AnimalCategoryKindNameProperty = new Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.List.AnimalCategory.LookupAnimalCategory, Lanlavik.PV.Core.List.AnimalCategory.InputAnimalCategory.LookupAnimalCategoryView, string>("AnimalCategoryKindName");

        /// <summary>
        /// Provides access to the PropertyDescription that serves as the key for the
        ///  Entity AnimalCategoryKindImageId
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<Lanlavik.PV.Common.List.AnimalCategory.LookupAnimalCategory, Lanlavik.PV.Core.List.AnimalCategory.InputAnimalCategory.LookupAnimalCategoryView, string> AnimalCategoryKindImageIdProperty = new Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.List.AnimalCategory.LookupAnimalCategory, Lanlavik.PV.Core.List.AnimalCategory.InputAnimalCategory.LookupAnimalCategoryView, string>("AnimalCategoryKindImageId");

        /// <summary>
        /// Provides access to the PropertyDescription that serves as the key for the
        ///  Entity LivestockKindId
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<Lanlavik.PV.Common.List.AnimalCategory.LookupAnimalCategory, Lanlavik.PV.Core.List.AnimalCategory.InputAnimalCategory.LookupAnimalCategoryView, System.Nullable<int>> LivestockKindIdProperty = new Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.List.AnimalCategory.LookupAnimalCategory, Lanlavik.PV.Core.List.AnimalCategory.InputAnimalCategory.LookupAnimalCategoryView, System.Nullable<int>>("LivestockKindId");

        /// <summary>
        /// Provides access to the PropertyDescription that serves as the key for the
        ///  Entity N
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<Lanlavik.PV.Common.List.AnimalCategory.LookupAnimalCategory, Lanlavik.PV.Core.List.AnimalCategory.InputAnimalCategory.LookupAnimalCategoryView, System.Nullable<decimal>> NProperty = new Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.List.AnimalCategory.LookupAnimalCategory, Lanlavik.PV.Core.List.AnimalCategory.InputAnimalCategory.LookupAnimalCategoryView, System.Nullable<decimal>>("N");

        /// <summary>
        /// Provides access to the PropertyDescription that serves as the key for the
        ///  Entity NManageable
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<Lanlavik.PV.Common.List.AnimalCategory.LookupAnimalCategory, Lanlavik.PV.Core.List.AnimalCategory.InputAnimalCategory.LookupAnimalCategoryView, System.Nullable<decimal>> NManageableProperty = new Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.List.AnimalCategory.LookupAnimalCategory, Lanlavik.PV.Core.List.AnimalCategory.InputAnimalCategory.LookupAnimalCategoryView, System.Nullable<decimal>>("NManageable");

        /// <summary>
        /// Provides access to the PropertyDescription that serves as the key for the
        ///  Entity K
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<Lanlavik.PV.Common.List.AnimalCategory.LookupAnimalCategory, Lanlavik.PV.Core.List.AnimalCategory.InputAnimalCategory.LookupAnimalCategoryView, System.Nullable<decimal>> KProperty = new Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.List.AnimalCategory.LookupAnimalCategory, Lanlavik.PV.Core.List.AnimalCategory.InputAnimalCategory.LookupAnimalCategoryView, System.Nullable<decimal>>("K");

        /// <summary>
        /// Provides access to the PropertyDescription that serves as the key for the
        ///  Entity P
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<Lanlavik.PV.Common.List.AnimalCategory.LookupAnimalCategory, Lanlavik.PV.Core.List.AnimalCategory.InputAnimalCategory.LookupAnimalCategoryView, System.Nullable<decimal>> PProperty = new Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.List.AnimalCategory.LookupAnimalCategory, Lanlavik.PV.Core.List.AnimalCategory.InputAnimalCategory.LookupAnimalCategoryView, System.Nullable<decimal>>("P");

        /// <summary>
        /// Provides access to the PropertyDescription that serves as the key for the
        ///  Entity LivestockUnit
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<Lanlavik.PV.Common.List.AnimalCategory.LookupAnimalCategory, Lanlavik.PV.Core.List.AnimalCategory.InputAnimalCategory.LookupAnimalCategoryView, System.Nullable<decimal>> LivestockUnitProperty = new Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.List.AnimalCategory.LookupAnimalCategory, Lanlavik.PV.Core.List.AnimalCategory.InputAnimalCategory.LookupAnimalCategoryView, System.Nullable<decimal>>("LivestockUnit");

        /// <summary>
        /// Provides access to the PropertyDescription that serves as the key for the
        ///  Entity IsNManageableUsed
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<Lanlavik.PV.Common.List.AnimalCategory.LookupAnimalCategory, Lanlavik.PV.Core.List.AnimalCategory.InputAnimalCategory.LookupAnimalCategoryView, System.Nullable<short>> IsNManageableUsedProperty = new Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.List.AnimalCategory.LookupAnimalCategory, Lanlavik.PV.Core.List.AnimalCategory.InputAnimalCategory.LookupAnimalCategoryView, System.Nullable<short>>("IsNManageableUsed");

        /// <summary>
        /// Provides access to the PropertyDescription that serves as the key for the
        ///  Entity IsLocked
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<Lanlavik.PV.Common.List.AnimalCategory.LookupAnimalCategory, Lanlavik.PV.Core.List.AnimalCategory.InputAnimalCategory.LookupAnimalCategoryView, System.Nullable<short>> IsLockedProperty = new Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.List.AnimalCategory.LookupAnimalCategory, Lanlavik.PV.Core.List.AnimalCategory.InputAnimalCategory.LookupAnimalCategoryView, System.Nullable<short>>("IsLocked");

        /// <summary>
        /// Provides access to the PropertyDescription that serves as the key for the
        ///  Entity IsVisible
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<Lanlavik.PV.Common.List.AnimalCategory.LookupAnimalCategory, Lanlavik.PV.Core.List.AnimalCategory.InputAnimalCategory.LookupAnimalCategoryView, System.Nullable<short>> IsVisibleProperty = new Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.List.AnimalCategory.LookupAnimalCategory, Lanlavik.PV.Core.List.AnimalCategory.InputAnimalCategory.LookupAnimalCategoryView, System.Nullable<short>>("IsVisible");

        /// <summary>
        /// Provides access to the PropertyDescription that serves as the key for the
        ///  Entity IsReferential
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<Lanlavik.PV.Common.List.AnimalCategory.LookupAnimalCategory, Lanlavik.PV.Core.List.AnimalCategory.InputAnimalCategory.LookupAnimalCategoryView, System.Nullable<short>> IsReferentialProperty = new Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.List.AnimalCategory.LookupAnimalCategory, Lanlavik.PV.Core.List.AnimalCategory.InputAnimalCategory.LookupAnimalCategoryView, System.Nullable<short>>("IsReferential");

        /// <summary>
        /// Provides access to the PropertyDescription that serves as the key for the
        ///  Entity Code
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<Lanlavik.PV.Common.List.AnimalCategory.LookupAnimalCategory, Lanlavik.PV.Core.List.AnimalCategory.InputAnimalCategory.LookupAnimalCategoryView, string> CodeProperty = new Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.List.AnimalCategory.LookupAnimalCategory, Lanlavik.PV.Core.List.AnimalCategory.InputAnimalCategory.LookupAnimalCategoryView, string>("Code");

        /// <summary>
        /// Provides access to the PropertyDescription that serves as the key for the
        ///  Entity MilkProduction
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<Lanlavik.PV.Common.List.AnimalCategory.LookupAnimalCategory, Lanlavik.PV.Core.List.AnimalCategory.InputAnimalCategory.LookupAnimalCategoryView, System.Nullable<int>> MilkProductionProperty = new Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.List.AnimalCategory.LookupAnimalCategory, Lanlavik.PV.Core.List.AnimalCategory.InputAnimalCategory.LookupAnimalCategoryView, System.Nullable<int>>("MilkProduction");

        /// <summary>
        /// Provides access to the PropertyDescription that serves as the key for the
        ///  Entity TotalConcentrate
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<Lanlavik.PV.Common.List.AnimalCategory.LookupAnimalCategory, Lanlavik.PV.Core.List.AnimalCategory.InputAnimalCategory.LookupAnimalCategoryView, System.Nullable<decimal>> TotalConcentrateProperty = new Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.List.AnimalCategory.LookupAnimalCategory, Lanlavik.PV.Core.List.AnimalCategory.InputAnimalCategory.LookupAnimalCategoryView, System.Nullable<decimal>>("TotalConcentrate");

        /// <summary>
        /// Gets or sets the Id associated to the <see cref="P:Lanlavik.PV.Core.List.AnimalCategory.InputAnimalCategory.LookupAnimalCategoryView.Entity" />
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Guid Id {
            // Reads through IdProperty, whose descriptor was built with the name "Id". That string
            // has to match the Entity member name for the lookup to resolve. This Id is a Guid,
            // unlike the kind view's Id, which is int?.
            get {
                // The type argument must equal the descriptor's value type, Guid. Using Guid? here
                // would no longer match EntityValueProperty<..., System.Guid>.
                return this.GetValue<System.Guid>(IdProperty);
            }
            // Writes go through SetValue with the same descriptor, so reads and writes stay keyed
            // to one entry.
            set {
                // Guid is a value type, so this property cannot be cleared to null. An unset Id
                // holds whatever the descriptor store yields for Guid.
                this.SetValue<System.Guid>(IdProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the Name associated to the <see cref="P:Lanlavik.PV.Core.List.AnimalCategory.InputAnimalCategory.LookupAnimalCategoryView.Entity" />
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public string Name {
            // Keyed by NameProperty, whose descriptor name is "Name". Renaming the property
            // without changing that string breaks the link between them.
            get {
                // A string can be null here. Nothing in this view replaces a null or empty name
                // with a default.
                return this.GetValue<string>(NameProperty);
            }
            // Assigning a value stores it under NameProperty and does not touch Code, which is
            // kept separately.
            set {
                // The value is passed to SetValue unchanged, so no trimming or length check
                // happens at this level.
                this.SetValue<string>(NameProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the AnimalCategoryKindId associated to the <see cref="P:Lanlavik.PV.Core.List.AnimalCategory.InputAnimalCategory.LookupAnimalCategoryView.Entity" />
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Nullable<int> AnimalCategoryKindId {
            // AnimalCategoryKindId is int?, the same type as Id in LookupAnimalCategoryKindView,
            // so values can be compared between the two views without conversion.
            get {
                // Null is a valid result and stands for a category with no kind set. Callers must
                // handle HasValue being false.
                return this.GetValue<System.Nullable<int>>(AnimalCategoryKindIdProperty);
            }
            // The setter updates only the id. AnimalCategoryKindName and AnimalCategoryKindImageId
            // are separate descriptors and are not recomputed here.
            set {
                // After setting only the id, the kind name and image id can still hold values from
                // an earlier kind until they are set as well.
                this.SetValue<System.Nullable<int>>(AnimalCategoryKindIdProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the AnimalCategoryKindName associated to the <see cref="P:Lanlavik.PV.Core.List.AnimalCategory.InputAnimalCategory.LookupAnimalCategoryView.Entity" />
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public string AnimalCategoryKindName {
            // This is a stored copy of the kind's name, separate from
            // LookupAnimalCategoryKindView.Name. Changing one does not update the other through
            // this code.
            get {
                // Returns whatever was last stored, which may be null when the category has no
                // kind.
                return this.GetValue<string>(AnimalCategoryKindNameProperty);
            }
            // Keep this in step with AnimalCategoryKindId when changing the kind, since the view
            // does not link the two.
            set {
                // The value is stored as given under the "AnimalCategoryKindImageId"-free key
                // "AnimalCategoryKindName".
                this.SetValue<string>(AnimalCategoryKindNameProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the AnimalCategoryKindImageId associated to the <see cref="P:Lanlavik.PV.Core.List.AnimalCategory.InputAnimalCategory.LookupAnimalCategoryView.Entity" />
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public string AnimalCategoryKindImageId {
            // AnimalCategoryKindImageId is a string, while the kind view calls the matching member
            // ImageResourceId. The names differ, so the descriptor strings are not
            // interchangeable.
            get {
                // May be null. Nothing here supplies a fallback image id.
                return this.GetValue<string>(AnimalCategoryKindImageIdProperty);
            }
            // Set alongside AnimalCategoryKindId and AnimalCategoryKindName, because no code here
            // derives it from the id.
            set {
                // The string is stored unchanged.
                this.SetValue<string>(AnimalCategoryKindImageIdProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the LivestockKindId associated to the <see cref="P:Lanlavik.PV.Core.List.AnimalCategory.InputAnimalCategory.LookupAnimalCategoryView.Entity" />
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Nullable<int> LivestockKindId {
            // LivestockKindId is int? and is independent of AnimalCategoryKindId. The two are
            // different descriptors and are never cross-checked here.
            get {
                // Null means no livestock kind is recorded.
                return this.GetValue<System.Nullable<int>>(LivestockKindIdProperty);
            }
            set {
                // Writes only this value, and no dependent field is refreshed here.
                this.SetValue<System.Nullable<int>>(LivestockKindIdProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the N associated to the <see cref="P:Lanlavik.PV.Core.List.AnimalCategory.InputAnimalCategory.LookupAnimalCategoryView.Entity" />
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Nullable<decimal> N {
            // N is decimal?. The descriptor name is the single letter "N", so a search for the
            // property name also hits many other identifiers.
            get {
                // Null is kept distinct from zero. Totals built from this value must decide how to
                // treat a missing N.
                return this.GetValue<System.Nullable<decimal>>(NProperty);
            }
            // N and NManageable are stored separately, so setting one leaves the other as it was.
            set {
                // The decimal is stored as given, with no rounding or range check in this view.
                this.SetValue<System.Nullable<decimal>>(NProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the NManageable associated to the <see cref="P:Lanlavik.PV.Core.List.AnimalCategory.InputAnimalCategory.LookupAnimalCategoryView.Entity" />
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Nullable<decimal> NManageable {
            // NManageable is a decimal? that sits beside N. Whether it is used is recorded
            // separately in IsNManageableUsed.
            get {
                // May be null even when IsNManageableUsed is set, because nothing here ties the
                // two together.
                return this.GetValue<System.Nullable<decimal>>(NManageableProperty);
            }
            // Setting a value here does not set IsNManageableUsed.
            set {
                // The value is stored unchanged under "NManageable".
                this.SetValue<System.Nullable<decimal>>(NManageableProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the K associated to the <see cref="P:Lanlavik.PV.Core.List.AnimalCategory.InputAnimalCategory.LookupAnimalCategoryView.Entity" />
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Nullable<decimal> K {
            // K is decimal?, and its descriptor name is the single letter "K".
            get {
                // Null is a valid stored state, separate from 0.
                return this.GetValue<System.Nullable<decimal>>(KProperty);
            }
            set {
                // The value is stored without rounding.
                this.SetValue<System.Nullable<decimal>>(KProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the P associated to the <see cref="P:Lanlavik.PV.Core.List.AnimalCategory.InputAnimalCategory.LookupAnimalCategoryView.Entity" />
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Nullable<decimal> P {
            // P is decimal?, and its descriptor name is the single letter "P".
            get {
                // As with N and K, null and zero are different stored states.
                return this.GetValue<System.Nullable<decimal>>(PProperty);
            }
            set {
                // The value is stored unchanged.
                this.SetValue<System.Nullable<decimal>>(PProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the LivestockUnit associated to the <see cref="P:Lanlavik.PV.Core.List.AnimalCategory.InputAnimalCategory.LookupAnimalCategoryView.Entity" />
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Nullable<decimal> LivestockUnit {
            // LivestockUnit is decimal?, so it can hold fractional values, for example 0.6, and
            // can also be null.
            get {
                // Callers that add this up across categories need to skip or default null entries.
                return this.GetValue<System.Nullable<decimal>>(LivestockUnitProperty);
            }
            set {
                // The value is stored without validation.
                this.SetValue<System.Nullable<decimal>>(LivestockUnitProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the IsNManageableUsed associated to the <see cref="P:Lanlavik.PV.Core.List.AnimalCategory.InputAnimalCategory.LookupAnimalCategoryView.Entity" />
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Nullable<short> IsNManageableUsed {
            // The flag is a short?, not a bool, so it has three states: null, zero and non-zero.
            // Bindings expecting bool need a converter.
            get {
                // Returns the raw short, and this view does not turn it into a bool.
                return this.GetValue<System.Nullable<short>>(IsNManageableUsedProperty);
            }
            set {
                // Any short value is accepted, so this code does not limit it to 0 or 1.
                this.SetValue<System.Nullable<short>>(IsNManageableUsedProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the IsLocked associated to the <see cref="P:Lanlavik.PV.Core.List.AnimalCategory.InputAnimalCategory.LookupAnimalCategoryView.Entity" />
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Nullable<short> IsLocked {
            // IsLocked is a short? flag. This view stores it, but nothing in this view enforces
            // it; the setters above still accept writes whatever its value.
            get {
                // Null, 0 and non-zero are all possible values.
                return this.GetValue<System.Nullable<short>>(IsLockedProperty);
            }
            set {
                // The value is stored as given.
                this.SetValue<System.Nullable<short>>(IsLockedProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the IsVisible associated to the <see cref="P:Lanlavik.PV.Core.List.AnimalCategory.InputAnimalCategory.LookupAnimalCategoryView.Entity" />
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Nullable<short> IsVisible {
            // IsVisible is a short? flag that also feeds ReferentialForeground through
            // Entity.IsVisible.
            get {
                // This reads through the descriptor store, whereas ReferentialForeground reads
                // Entity directly. Both are meant to describe the same flag.
                return this.GetValue<System.Nullable<short>>(IsVisibleProperty);
            }
            set {
                // Setting this flag affects what ReferentialForeground returns on its next read.
                this.SetValue<System.Nullable<short>>(IsVisibleProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the IsReferential associated to the <see cref="P:Lanlavik.PV.Core.List.AnimalCategory.InputAnimalCategory.LookupAnimalCategoryView.Entity" />
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Nullable<short> IsReferential {
            // IsReferential is a short? flag that drives both ReferentialForeground and
            // ReferentialFontStyle.
            get {
                // Returned raw, so callers decide how to read null.
                return this.GetValue<System.Nullable<short>>(IsReferentialProperty);
            }
            set {
                // A change here affects both derived display properties on their next read.
                this.SetValue<System.Nullable<short>>(IsReferentialProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the Code associated to the <see cref="P:Lanlavik.PV.Core.List.AnimalCategory.InputAnimalCategory.LookupAnimalCategoryView.Entity" />
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public string Code {
            // Code is a string stored separately from Name, and null is allowed.
            get {
                // The value is returned without trimming or case changes.
                return this.GetValue<string>(CodeProperty);
            }
            set {
                // The value is stored as given under "Code".
                this.SetValue<string>(CodeProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the MilkProduction associated to the <see cref="P:Lanlavik.PV.Core.List.AnimalCategory.InputAnimalCategory.LookupAnimalCategoryView.Entity" />
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Nullable<int> MilkProduction {
            // MilkProduction is int?, so unlike the nutrient values it holds whole numbers only.
            get {
                // Null means no milk production value is recorded, which is different from 0.
                return this.GetValue<System.Nullable<int>>(MilkProductionProperty);
            }
            set {
                // The value is stored without a range check, so negative values are not rejected
                // here.
                this.SetValue<System.Nullable<int>>(MilkProductionProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the TotalConcentrate associated to the <see cref="P:Lanlavik.PV.Core.List.AnimalCategory.InputAnimalCategory.LookupAnimalCategoryView.Entity" />
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Nullable<decimal> TotalConcentrate {
            // TotalConcentrate is decimal? and is stored, not calculated from other fields in this
            // view.
            get {
                // Null is a valid result, separate from 0.
                return this.GetValue<System.Nullable<decimal>>(TotalConcentrateProperty);
            }
            set {
                // Setting it does not recompute any other value.
                this.SetValue<System.Nullable<decimal>>(TotalConcentrateProperty, value);
            }
        }

        /// <summary>
        /// Provides access to the PropertyDescription that serves as the key for the
        ///  Entity Display
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityReferenceProperty<Lanlavik.PV.Common.List.AnimalCategory.LookupAnimalCategory, Lanlavik.PV.Core.List.AnimalCategory.InputAnimalCategory.LookupAnimalCategoryView, Lanlavik.PV.Common.List.AnimalCategory.AnimalCategoryPERDisplay, AnimalCategoryPERDisplayView> DisplayProperty = new Lanlavik.Windows.Data.PropertyDescription.EntityReferenceProperty<Lanlavik.PV.Common.List.AnimalCategory.LookupAnimalCategory, Lanlavik.PV.Core.List.AnimalCategory.InputAnimalCategory.LookupAnimalCategoryView, Lanlavik.PV.Common.List.AnimalCategory.AnimalCategoryPERDisplay, AnimalCategoryPERDisplayView>("Display");

        /// <summary>
        /// Gets the Display associated to the <see cref="P:Lanlavik.PV.Core.List.AnimalCategory.InputAnimalCategory.LookupAnimalCategoryView.Entity" />
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public AnimalCategoryPERDisplayView Display {
            // Display is read-only. It uses an EntityReferenceProperty, so it yields a wrapped
            // AnimalCategoryPERDisplayView rather than the plain entity value.
            get {
                // The result may be null when no display entity is attached, so callers should
                // check it before dereferencing.
                return this.GetValue<AnimalCategoryPERDisplayView>(DisplayProperty);
            }
        }
    }
}
