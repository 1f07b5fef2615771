#region Imports
using System;
using System.Linq;

using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Lookup;
using Lanlavik.PV.Common.Supply;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;

#endregion

namespace Lanlavik.PV.Core.Supply
{
    /// <summary>
    /// View describing lookup of type LookupSupplyKind.
    /// </summary>
    public class LookupSupplyKindView : LookupEntityView<LookupSupplyKind>
    {
        private SupplyKinds _supplyKind;

        /// <summary>
        /// Get the SupplyKind matching the Id of current instance
        /// </summary>
        public SupplyKinds SupplyKind
        {
            get
            {
                // Zero means "not resolved yet", so a kind whose value is 0 is parsed again on
                // every read instead of being kept.
                if (_supplyKind == 0)
                {
                    // The kind is looked up from the text form of Id, so the enum values of
                    // SupplyKinds must use the same numbers as the lookup row ids for this mapping
                    // to find a match.
                    _supplyKind = EnumHelperPV.EnumValueOf<SupplyKinds>(this.Id.ToString());
                }

                // Once a non-zero kind is cached, later changes to Id do not refresh it. A view
                // that is reused for another row keeps returning the first kind it resolved.
                return _supplyKind;
            }
        }

        /// <summary>
        /// IsSelected
        /// </summary>
        public bool IsSelected
        {
            get
            {
                // Selection is kept per view instance for ticking items in a pick list, next to
                // the lookup values rather than in the Id or Name fields.
                return GetValue<bool>(IsSelectedProperty);
            }
            set
            {
                SetValue<bool>(IsSelectedProperty, value);
            }
        }

        /// <summary>
        /// Name is always readonly.
        /// </summary>
        public bool IsNameReadOnly
        {
            get
            {
                // The value is a constant so that bindings on the name field can stay read-only
                // whatever the row holds.
                return true;
            }
        }

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="LookupSupplyKindView"/> class.
        /// </summary>
        public LookupSupplyKindView()
        {
        }

        #endregion


        #region Auto-generated properties

        /// <summary>
        /// EntityViewInstanceProperty for public property Instance.
        /// 	<para>EntityView on which EntityView proxies</para>
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public readonly static EntityInstanceProperty<LookupSupplyKind, LookupSupplyKindView> LookupSupplyKindViewInstance = new EntityInstanceProperty<LookupSupplyKind, LookupSupplyKindView>();
        /// <summary>
        /// EntityValueProperty for public property Id.
        /// 	<para>Unique identifier of a lookup row.</para>
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public readonly static EntityValueProperty<LookupSupplyKind, LookupSupplyKindView, System.Nullable<int>> IdProperty = new EntityValueProperty<LookupSupplyKind, LookupSupplyKindView, System.Nullable<int>>("Id");
        /// <summary>
        /// EntityValueProperty for public property Id.
        /// 	<para>Unique identifier of a lookup row.</para>
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Nullable<int> Id
        {
            get
            {
                // Id is nullable, so a view that is not yet filled reads null here. SupplyKind
                // depends on this value.
                return GetValue<System.Nullable<int>>(IdProperty);
            }
            set
            {
                // Setting Id does not reset the cached SupplyKind. Set Id before SupplyKind is
                // first read.
                SetValue<System.Nullable<int>>(IdProperty, value);
            }
        }
        /// <summary>
        /// EntityValueProperty for public property Name.
        /// 	<para>Lookup name.</para>
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public readonly static EntityValueProperty<LookupSupplyKind, LookupSupplyKindView, string> NameProperty = new EntityValueProperty<LookupSupplyKind, LookupSupplyKindView, string>("Name");
        /// <summary>
        /// EntityValueProperty for public property Name.
        /// 	<para>Lookup name.</para>
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public string Name
        {
            get
            {
                // Reads go through the static NameProperty descriptor, so the property name given
                // to the descriptor and this accessor must stay in step.
                return GetValue<string>(NameProperty);
            }
            set
            {
                // Writing the name remains possible from code even though IsNameReadOnly always
                // reports true to the UI.
                SetValue<string>(NameProperty, value);
            }
        }
        /// <summary>
        /// EntityValueProperty for public property SupplyCategoryId.
        /// 	<para>Identifiant de la catégorie</para>
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public readonly static EntityValueProperty<LookupSupplyKind, LookupSupplyKindView, System.Nullable<int>> SupplyCategoryIdProperty = new EntityValueProperty<LookupSupplyKind, LookupSupplyKindView, System.Nullable<int>>("SupplyCategoryId");
        /// <summary>
        /// EntityValueProperty for public property SupplyCategoryId.
        /// 	<para>Identifiant de la catégorie</para>
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Nullable<int> SupplyCategoryId
        {
            get
            {
                // The category is nullable, so a supply kind may have no category assigned.
                return GetValue<System.Nullable<int>>(SupplyCategoryIdProperty);
            }
            set
            {
                SetValue<System.Nullable<int>>(SupplyCategoryIdProperty, value);
            }
        }
        /// <summary>
        /// EntityValueProperty for public property ImageId.
        /// 	<para>Identifiant de l'image</para>
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public readonly static EntityValueProperty<LookupSupplyKind, LookupSupplyKindView, System.Guid> ImageIdProperty = new EntityValueProperty<LookupSupplyKind, LookupSupplyKindView, System.Guid>("ImageId");
        /// <summary>
        /// EntityValueProperty for public property ImageId.
        /// 	<para>Identifiant de l'image</para>
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Guid ImageId
        {
            get
            {
                // ImageId is a non-nullable Guid, so an unset image is still reported as a Guid
                // value rather than null.
                return GetValue<System.Guid>(ImageIdProperty);
            }
            set
            {
                SetValue<System.Guid>(ImageIdProperty, value);
            }
        }
        /// <summary>
        /// EntityValueProperty for public property ComponentDataUnitId.
        /// 	<para>Identifiant de la composante associée à une unité de mesure.</para>
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public readonly static EntityValueProperty<LookupSupplyKind, LookupSupplyKindView, System.Guid> ComponentDataUnitIdProperty = new EntityValueProperty<LookupSupplyKind, LookupSupplyKindView, System.Guid>("ComponentDataUnitId");
        /// <summary>
        /// EntityValueProperty for public property ComponentDataUnitId.
        /// 	<para>Identifiant de la composante associée à une unité de mesure.</para>
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Guid ComponentDataUnitId
        {
            get
            {
                // Like ImageId, this Guid is never null. The unit link is always returned as a
                // value.
                return GetValue<System.Guid>(ComponentDataUnitIdProperty);
            }
            set
            {
                SetValue<System.Guid>(ComponentDataUnitIdProperty, value);
            }
        }
        /// <summary>
        /// EntityValueProperty for public property DefaultUrl.
        /// 	<para>url par défaut</para>
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public readonly static EntityValueProperty<LookupSupplyKind, LookupSupplyKindView, string> DefaultUrlProperty = new EntityValueProperty<LookupSupplyKind, LookupSupplyKindView, string>("DefaultUrl");
        /// <summary>
        /// EntityValueProperty for public property DefaultUrl.
        /// 	<para>url par défaut</para>
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public string DefaultUrl
        {
            get
            {
                // The default link is kept as plain text. No format check is made here.
                return GetValue<string>(DefaultUrlProperty);
            }
            set
            {
                SetValue<string>(DefaultUrlProperty, value);
            }
        }
        #endregion

    }
}
