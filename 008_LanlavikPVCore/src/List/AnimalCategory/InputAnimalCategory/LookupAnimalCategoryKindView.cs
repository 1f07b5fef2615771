using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Security.Permissions;
using System.Windows;
using Lanlavik.PV.Common.List.AnimalCategory;
using Lanlavik.Windows.Data.PropertyDescription;
namespace Lanlavik.PV.Core.List.AnimalCategory.InputAnimalCategory {
    /// <summary>
    /// View of the <see cref="T:Lanlavik.PV.Common.List.AnimalCategory.LookupAnimalCategoryKind" /> Entity
    /// </summary>
    public class LookupAnimalCategoryKindView : Lanlavik.PV.Common.Lookup.LookupEntityView<Lanlavik.PV.Common.List.AnimalCategory.LookupAnimalCategoryKind> {
        
        /// <summary>
        /// Provides access to the PropertyDescription that serves as the key for the
        /// <see cref="T:Lanlavik.PV.Core.List.AnimalCategory.InputAnimalCategory.LookupAnimalCategoryKindView" /> Associated Entity
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityInstanceProperty<Lanlavik.PV.Common.List.AnimalCategory.LookupAnimalCategoryKind, Lanlavik.PV.Core.List.AnimalCategory.InputAnimalCategory.LookupAnimalCategoryKindView> LookupAnimalCategoryKindViewInstance = new Lanlavik.Windows.Data.PropertyDescription.EntityInstanceProperty<Lanlavik.PV.Common.List.AnimalCategory.LookupAnimalCategoryKind, Lanlavik.PV.Core.List.AnimalCategory.InputAnimalCategory.LookupAnimalCategoryKindView>();

        /// <summary>
        /// Provides access to the PropertyDescription that serves as the key for the
        ///  Entity Id
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<Lanlavik.PV.Common.List.AnimalCategory.LookupAnimalCategoryKind, Lanlavik.PV.Core.List.AnimalCategory.InputAnimalCategory.LookupAnimalCategoryKindView, System.Nullable<int>> IdProperty = new Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.List.AnimalCategory.LookupAnimalCategoryKind, Lanlavik.PV.Core.List.AnimalCategory.InputAnimalCategory.LookupAnimalCategoryKindView, System.Nullable<int>>("Id");

        /// <summary>
        /// Provides access to the PropertyDescription that serves as the key for the
        ///  Entity Name
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<Lanlavik.PV.Common.List.AnimalCategory.LookupAnimalCategoryKind, Lanlavik.PV.Core.List.AnimalCategory.InputAnimalCategory.LookupAnimalCategoryKindView, string> NameProperty = new Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.List.AnimalCategory.LookupAnimalCategoryKind, Lanlavik.PV.Core.List.AnimalCategory.InputAnimalCategory.LookupAnimalCategoryKindView, string>("Name");

        /// <summary>
        /// Provides access to the PropertyDescription that serves as the key for the
        ///  Entity ImageResourceId
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<Lanlavik.PV.Common.List.AnimalCategory.LookupAnimalCategoryKind, Lanlavik.PV.Core.List.AnimalCategory.InputAnimalCategory.LookupAnimalCategoryKindView, string> ImageResourceIdProperty = new Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.List.AnimalCategory.LookupAnimalCategoryKind, Lanlavik.PV.Core.List.AnimalCategory.InputAnimalCategory.LookupAnimalCategoryKindView, string>("ImageResourceId");
        
        /// <summary>
        /// Gets or sets the Id associated to the <see cref="P:Lanlavik.PV.Core.List.AnimalCategory.InputAnimalCategory.LookupAnimalCategoryKindView.Entity" />
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public Nullable<int> Id {
            // This Id is int?, which matches the type of
            // LookupAnimalCategoryView.AnimalCategoryKindId, so the two can be compared directly.
            // It is not a Guid like the category view's Id.
            get {
                // Null is a possible result, for example when no kind id has been set.
                return this.GetValue<System.Nullable<int>>(IdProperty);
            }
            // Changing the id does not refresh Name or ImageResourceId, which are separate
            // descriptors.
            set {
                // The value is stored under the "Id" descriptor name. That string must match the
                // entity member name.
                this.SetValue<System.Nullable<int>>(IdProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the Name associated to the <see cref="P:Lanlavik.PV.Core.List.AnimalCategory.InputAnimalCategory.LookupAnimalCategoryKindView.Entity" />
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public string Name {
            // This is the kind's own name. The category view keeps its own copy in
            // AnimalCategoryKindName, and that copy is not updated from here.
            get {
                // May be null, and no default is applied.
                return this.GetValue<string>(NameProperty);
            }
            set {
                // The value is stored unchanged.
                this.SetValue<string>(NameProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the ImageResourceId associated to the <see cref="P:Lanlavik.PV.Core.List.AnimalCategory.InputAnimalCategory.LookupAnimalCategoryKindView.Entity" />
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public string ImageResourceId {
            // ImageResourceId corresponds to the category view's AnimalCategoryKindImageId, even
            // though the member names differ.
            get {
                // May be null, and no fallback image is chosen here.
                return this.GetValue<string>(ImageResourceIdProperty);
            }
            set {
                // The string is stored as given under "ImageResourceId".
                this.SetValue<string>(ImageResourceIdProperty, value);
            }
        }
    }
}
