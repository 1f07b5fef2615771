using System;
using System.CodeDom.Compiler;
using Lanlavik.PV.Common.Supply.ActiveSubstance;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;
using ActiveSubstanceEntity = Lanlavik.PV.Common.Supply.ActiveSubstance.ActiveSubstance;

namespace Lanlavik.PV.Core.Supply.ActiveSubstance.InputActiveSubstance
{
    /// <summary>
    /// View of an active substance of the active substance input: its name, code and national referential substance, the
    /// maximum quantity on a plot, its lock, and its ceilings by crop.
    /// </summary>
    public class ActiveSubstanceView : EntityViewBase<ActiveSubstanceEntity>
    {
        #region Descripteurs de propriétés

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityInstanceProperty<ActiveSubstanceEntity, ActiveSubstanceView> ActiveSubstanceViewInstance = new EntityInstanceProperty<ActiveSubstanceEntity, ActiveSubstanceView>();

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<ActiveSubstanceEntity, ActiveSubstanceView, Guid> IdProperty = new EntityValueProperty<ActiveSubstanceEntity, ActiveSubstanceView, Guid>("Id");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<ActiveSubstanceEntity, ActiveSubstanceView, string> CodeProperty = new EntityValueProperty<ActiveSubstanceEntity, ActiveSubstanceView, string>("Code");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<ActiveSubstanceEntity, ActiveSubstanceView, string> NameProperty = new EntityValueProperty<ActiveSubstanceEntity, ActiveSubstanceView, string>("Name");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<ActiveSubstanceEntity, ActiveSubstanceView, decimal?> MaxPlotQuantityProperty = new EntityValueProperty<ActiveSubstanceEntity, ActiveSubstanceView, decimal?>("MaxPlotQuantity");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<ActiveSubstanceEntity, ActiveSubstanceView, Guid?> ReferentialActiveSubstanceIdProperty = new EntityValueProperty<ActiveSubstanceEntity, ActiveSubstanceView, Guid?>("ReferentialActiveSubstanceId");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<ActiveSubstanceEntity, ActiveSubstanceView, short> IsLockedProperty = new EntityValueProperty<ActiveSubstanceEntity, ActiveSubstanceView, short>("IsLocked");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityListProperty<ActiveSubstanceEntity, ActiveSubstanceView, ActiveSubstanceCeiling, ActiveSubstanceCeilingView> CeilingsProperty = new EntityListProperty<ActiveSubstanceEntity, ActiveSubstanceView, ActiveSubstanceCeiling, ActiveSubstanceCeilingView>("Ceilings");

        #endregion

        #region Propriétés

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public Guid Id
        {
            get { return GetValue<Guid>(IdProperty); }
            set { SetValue<Guid>(IdProperty, value); }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public string Code
        {
            get { return GetValue<string>(CodeProperty); }
            set { SetValue<string>(CodeProperty, value); }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public string Name
        {
            get { return GetValue<string>(NameProperty); }
            set { SetValue<string>(NameProperty, value); }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public decimal? MaxPlotQuantity
        {
            get { return GetValue<decimal?>(MaxPlotQuantityProperty); }
            set { SetValue<decimal?>(MaxPlotQuantityProperty, value); }
        }

        /// <summary>
        /// The substance of the national referential this one stands for; null for a substance of the user.
        /// </summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public Guid? ReferentialActiveSubstanceId
        {
            get { return GetValue<Guid?>(ReferentialActiveSubstanceIdProperty); }
            set { SetValue<Guid?>(ReferentialActiveSubstanceIdProperty, value); }
        }

        /// <summary>
        /// 1 when the substance is locked (read only).
        /// </summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public short IsLocked
        {
            get { return GetValue<short>(IsLockedProperty); }
            set { SetValue<short>(IsLockedProperty, value); }
        }

        /// <summary>
        /// The ceilings of the substance, one a crop.
        /// </summary>
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public ListView<ActiveSubstanceCeilingView> Ceilings
        {
            get { return GetValue<ListView<ActiveSubstanceCeilingView>>(CeilingsProperty); }
        }

        #endregion
    }
}
