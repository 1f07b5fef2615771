using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using Lanlavik.Data;
using Lanlavik.PV.Common.Supply.Phyto;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;
using PhytoEntity = Lanlavik.PV.Common.Supply.Phyto.Phyto;

namespace Lanlavik.PV.Core.Supply.Phyto.InputPhyto
{
    /// <summary>
    /// View of a phyto product of the phyto input: its description, uses and composition; and, for the synthesis of a
    /// product in an action, the target, crops and treatment kind of that action.
    /// </summary>
    public partial class PhytoView : SupplyView<PhytoEntity>
    {
        #region Descripteurs de propriétés

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityInstanceProperty<PhytoEntity, PhytoView> PhytoViewInstance = new EntityInstanceProperty<PhytoEntity, PhytoView>();

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityReferenceProperty<PhytoEntity, PhytoView, PhytoDescription, PhytoDescriptionView> PhytoDescriptionProperty = new EntityReferenceProperty<PhytoEntity, PhytoView, PhytoDescription, PhytoDescriptionView>("PhytoDescription");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityListProperty<PhytoEntity, PhytoView, PhytoUse, PhytoUseView> PhytoUsesProperty = new EntityListProperty<PhytoEntity, PhytoView, PhytoUse, PhytoUseView>("PhytoUses");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityListProperty<PhytoEntity, PhytoView, PhytoComposition, PhytoCompositionView> PhytoCompositionsProperty = new EntityListProperty<PhytoEntity, PhytoView, PhytoComposition, PhytoCompositionView>("PhytoCompositions");

        /// <summary>
        /// Property descriptor of <see cref="TargetId"/>.
        /// </summary>
        public static readonly ViewValueProperty<PhytoEntity, PhytoView, Guid?> TargetIdProperty = new ViewValueProperty<PhytoEntity, PhytoView, Guid?>("TargetId");

        /// <summary>
        /// Property descriptor of <see cref="CropIds"/>.
        /// </summary>
        public static readonly ViewValueProperty<PhytoEntity, PhytoView, IEnumerable<Guid>> CropIdsProperty = new ViewValueProperty<PhytoEntity, PhytoView, IEnumerable<Guid>>("CropIds");

        /// <summary>
        /// Property descriptor of <see cref="TreatmentKindId"/>.
        /// </summary>
        public static readonly ViewValueProperty<PhytoEntity, PhytoView, Guid?> TreatmentKindIdProperty = new ViewValueProperty<PhytoEntity, PhytoView, Guid?>("TreatmentKindId");

        #endregion

        #region Propriétés

        /// <summary>
        /// The phyto's own description (re-entry delays, last date of use, treatments it may be used for).
        /// </summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public PhytoDescriptionView PhytoDescription
        {
            get { return GetValue<PhytoDescriptionView>(PhytoDescriptionProperty); }
        }

        /// <summary>
        /// The uses of the product; null until loaded (they are loaded when shown).
        /// </summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public ListView<PhytoUseView> PhytoUses
        {
            get { return GetValue<ListView<PhytoUseView>>(PhytoUsesProperty); }
        }

        /// <summary>
        /// The active substances of the product; null until loaded (they are loaded when shown).
        /// </summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public ListView<PhytoCompositionView> PhytoCompositions
        {
            get { return GetValue<ListView<PhytoCompositionView>>(PhytoCompositionsProperty); }
        }

        /// <summary>
        /// The target of the action the product is shown for (its synthesis); null outside an action.
        /// </summary>
        public Guid? TargetId
        {
            get { return GetValue(TargetIdProperty); }
            set { SetValue(TargetIdProperty, value); }
        }

        /// <summary>
        /// The crops of the plots of the action the product is shown for (its synthesis); empty or null outside an action.
        /// </summary>
        public IEnumerable<Guid> CropIds
        {
            get { return GetValue(CropIdsProperty); }
            set { SetValue(CropIdsProperty, value); }
        }

        /// <summary>
        /// The treatment kind of the action the product is shown for (its synthesis); null outside an action.
        /// </summary>
        public Guid? TreatmentKindId
        {
            get { return GetValue(TreatmentKindIdProperty); }
            set { SetValue(TreatmentKindIdProperty, value); }
        }

        /// <summary>
        /// The symbol of the product's unit (the numerator of its doses).
        /// </summary>
        [DependOn("SupplyDescription.UnitSymbol")]
        public string UnitSymbol
        {
            get { return SupplyDescription?.UnitSymbol; }
        }

        #endregion
    }
}
