using System;
using System.CodeDom.Compiler;
using Lanlavik.PV.Common.Supply.Phyto;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;

namespace Lanlavik.PV.Core.Supply.Phyto.InputPhyto
{
    /// <summary>
    /// View of a composition line of a phyto product: an active substance and its concentration.
    /// </summary>
    public class PhytoCompositionView : EntityViewBase<PhytoComposition>
    {
        #region Descripteurs de propriétés

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityInstanceProperty<PhytoComposition, PhytoCompositionView> PhytoCompositionViewInstance = new EntityInstanceProperty<PhytoComposition, PhytoCompositionView>();

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<PhytoComposition, PhytoCompositionView, Guid> IdProperty = new EntityValueProperty<PhytoComposition, PhytoCompositionView, Guid>("Id");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<PhytoComposition, PhytoCompositionView, Guid> ActiveSubstanceIdProperty = new EntityValueProperty<PhytoComposition, PhytoCompositionView, Guid>("ActiveSubstanceId");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<PhytoComposition, PhytoCompositionView, decimal?> ConcentrationProperty = new EntityValueProperty<PhytoComposition, PhytoCompositionView, decimal?>("Concentration");

        #endregion

        #region Propriétés

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public Guid Id
        {
            get { return GetValue<Guid>(IdProperty); }
            set { SetValue<Guid>(IdProperty, value); }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public Guid ActiveSubstanceId
        {
            get { return GetValue<Guid>(ActiveSubstanceIdProperty); }
            set { SetValue<Guid>(ActiveSubstanceIdProperty, value); }
        }

        /// <summary>
        /// Concentration of the substance in the product, in the unit of the product's composition; null while not
        /// entered.
        /// </summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public decimal? Concentration
        {
            get { return GetValue<decimal?>(ConcentrationProperty); }
            set { SetValue<decimal?>(ConcentrationProperty, value); }
        }

        #endregion
    }
}
