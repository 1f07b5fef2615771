/*
 * Exposes the element results of a LeafAnalysisElements entity as a typed view built on
 * EntityViewBase. For each of six elements (total nitrogen, phosphorus, potassium, calcium,
 * magnesium, sulfur) it declares three static descriptors: a nullable decimal amount, a Guid unit
 * id and a nullable int element class id. Each descriptor has a matching instance property whose
 * getter and setter pass that descriptor to the base GetValue and SetValue. This class declares no
 * instance fields, so every read and write goes through the base class. A further static
 * EntityInstanceProperty descriptor refers to the view type itself.
 */
namespace Lanlavik.PV.Core.Analysis.Leaf.InputLeafAnalysis
{
    using System;
    using Lanlavik.PV.Common.Analysis.Leaf;
    using Lanlavik.Windows.Data;
    using Lanlavik.Windows.Data.PropertyDescription;

    /// <summary>
    /// <para>
    /// Représente la vue d'un résultat d'analyse foliaire
    /// </para>
    /// 
    /// </summary>
    public class LeafAnalysisElementsView : EntityViewBase<LeafAnalysisElements>
    {
        /// <summary>
        /// Définition de <see cref="PropertyDescription"/> permettant l'accès à la propriété <see cref="LeafAnalysisElementsViewInstance"/>
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityInstanceProperty<LeafAnalysisElements, LeafAnalysisElementsView> LeafAnalysisElementsViewInstance = new EntityInstanceProperty<LeafAnalysisElements, LeafAnalysisElementsView>();

        /// <summary>
        /// Each descriptor is built with a string equal to the name of the instance property it
        /// backs, such as "TotalNitrogen" for TotalNitrogen. Its type arguments tie it to the
        /// entity type, this view type and the value type, so GetValue returns
        /// Nullable&lt;decimal&gt; for this one with no cast in the getter.
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<LeafAnalysisElements, LeafAnalysisElementsView, Nullable<decimal>> TotalNitrogenProperty = new EntityValueProperty<LeafAnalysisElements, LeafAnalysisElementsView, Nullable<decimal>>("TotalNitrogen");
        /// <summary>
        /// The unit id is a plain Guid, not nullable, so unlike the amount it can never hold null.
        /// An amount and its unit are therefore independent values that a caller sets separately.
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<LeafAnalysisElements, LeafAnalysisElementsView, Guid> TotalNitrogenUnitIdProperty = new EntityValueProperty<LeafAnalysisElements, LeafAnalysisElementsView, Guid>("TotalNitrogenUnitId");
        /// <summary>
        /// The class id is a nullable int, as is the amount, so an element can carry an amount with
        /// no class or a class with no amount.
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<LeafAnalysisElements, LeafAnalysisElementsView, Nullable<int>> TotalNitrogenElementClassIdProperty = new EntityValueProperty<LeafAnalysisElements, LeafAnalysisElementsView, Nullable<int>>("TotalNitrogenElementClassId");
        /// <summary>
        /// Phosphorus repeats the nitrogen triplet with the same three value types in the same
        /// order. Only the field names and the name strings tell one element's triplet from
        /// another.
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<LeafAnalysisElements, LeafAnalysisElementsView, Nullable<decimal>> PhosphorusProperty = new EntityValueProperty<LeafAnalysisElements, LeafAnalysisElementsView, Nullable<decimal>>("Phosphorus");
        [global::System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<LeafAnalysisElements, LeafAnalysisElementsView, Guid> PhosphorusUnitIdProperty = new EntityValueProperty<LeafAnalysisElements, LeafAnalysisElementsView, Guid>("PhosphorusUnitId");
        [global::System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<LeafAnalysisElements, LeafAnalysisElementsView, Nullable<int>> PhosphorusElementClassIdProperty = new EntityValueProperty<LeafAnalysisElements, LeafAnalysisElementsView, Nullable<int>>("PhosphorusElementClassId");
        /// <summary>
        /// Potassium follows the same amount, unit id, class id pattern. Its name strings must
        /// match the Potassium, PotassiumUnitId and PotassiumElementClassId properties below.
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<LeafAnalysisElements, LeafAnalysisElementsView, Nullable<decimal>> PotassiumProperty = new EntityValueProperty<LeafAnalysisElements, LeafAnalysisElementsView, Nullable<decimal>>("Potassium");
        [global::System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<LeafAnalysisElements, LeafAnalysisElementsView, Guid> PotassiumUnitIdProperty = new EntityValueProperty<LeafAnalysisElements, LeafAnalysisElementsView, Guid>("PotassiumUnitId");
        [global::System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<LeafAnalysisElements, LeafAnalysisElementsView, Nullable<int>> PotassiumElementClassIdProperty = new EntityValueProperty<LeafAnalysisElements, LeafAnalysisElementsView, Nullable<int>>("PotassiumElementClassId");
        /// <summary>
        /// The calcium triplet uses the same types as the others, so a mix-up between elements
        /// would still compile and would not be caught by type checking.
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<LeafAnalysisElements, LeafAnalysisElementsView, Nullable<decimal>> CalciumProperty = new EntityValueProperty<LeafAnalysisElements, LeafAnalysisElementsView, Nullable<decimal>>("Calcium");
        [global::System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<LeafAnalysisElements, LeafAnalysisElementsView, Guid> CalciumUnitIdProperty = new EntityValueProperty<LeafAnalysisElements, LeafAnalysisElementsView, Guid>("CalciumUnitId");
        [global::System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<LeafAnalysisElements, LeafAnalysisElementsView, Nullable<int>> CalciumElementClassIdProperty = new EntityValueProperty<LeafAnalysisElements, LeafAnalysisElementsView, Nullable<int>>("CalciumElementClassId");
        /// <summary>
        /// The magnesium descriptors are static readonly, so one set of descriptor objects is
        /// shared by every view instance and cannot be reassigned after type initialisation.
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<LeafAnalysisElements, LeafAnalysisElementsView, Nullable<decimal>> MagnesiumProperty = new EntityValueProperty<LeafAnalysisElements, LeafAnalysisElementsView, Nullable<decimal>>("Magnesium");
        [global::System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<LeafAnalysisElements, LeafAnalysisElementsView, Guid> MagnesiumUnitIdProperty = new EntityValueProperty<LeafAnalysisElements, LeafAnalysisElementsView, Guid>("MagnesiumUnitId");
        [global::System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<LeafAnalysisElements, LeafAnalysisElementsView, Nullable<int>> MagnesiumElementClassIdProperty = new EntityValueProperty<LeafAnalysisElements, LeafAnalysisElementsView, Nullable<int>>("MagnesiumElementClassId");
        /// <summary>
        /// Sulfur is the last element. Its three descriptors close the list of eighteen value
        /// descriptors, three for each of the six elements.
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<LeafAnalysisElements, LeafAnalysisElementsView, Nullable<decimal>> SulfurProperty = new EntityValueProperty<LeafAnalysisElements, LeafAnalysisElementsView, Nullable<decimal>>("Sulfur");
        [global::System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<LeafAnalysisElements, LeafAnalysisElementsView, Guid> SulfurUnitIdProperty = new EntityValueProperty<LeafAnalysisElements, LeafAnalysisElementsView, Guid>("SulfurUnitId");
        [global::System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<LeafAnalysisElements, LeafAnalysisElementsView, Nullable<int>> SulfurElementClassIdProperty = new EntityValueProperty<LeafAnalysisElements, LeafAnalysisElementsView, Nullable<int>>("SulfurElementClassId");
        /// <summary>
        /// The getter hands the shared static TotalNitrogenProperty to GetValue. The call runs on
        /// this view instance, so each view reads its own value through a descriptor common to all
        /// views.
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public Nullable<decimal> TotalNitrogen
        {
            get
            {
                return GetValue(TotalNitrogenProperty);
            }
            set
            {
                // Null is a legal value here because the type is Nullable<decimal>. Whatever
                // SetValue does with the value is left to the base class.
                SetValue(TotalNitrogenProperty, value);
            }
        }

        /// <summary>
        /// Both accessors use TotalNitrogenUnitIdProperty. Keeping the getter and setter on the
        /// same descriptor is what makes a value written here readable back through this property.
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public Guid TotalNitrogenUnitId
        {
            get
            {
                return GetValue(TotalNitrogenUnitIdProperty);
            }
            set
            {
                // Guid is a value type, so this setter can never receive null. A caller that has
                // no unit still has to pass some Guid.
                SetValue(TotalNitrogenUnitIdProperty, value);
            }
        }

        /// <summary>
        /// Reads return Nullable&lt;int&gt;, so callers should check HasValue before using the
        /// class id of total nitrogen.
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public Nullable<int> TotalNitrogenElementClassId
        {
            get
            {
                return GetValue(TotalNitrogenElementClassIdProperty);
            }
            set
            {
                SetValue(TotalNitrogenElementClassIdProperty, value);
            }
        }

        /// <summary>
        /// For example, after Phosphorus is set to 0.25m, reading Phosphorus goes through the same
        /// PhosphorusProperty. Pointing the getter at another element's descriptor would return
        /// that element's value instead.
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public Nullable<decimal> Phosphorus
        {
            get
            {
                return GetValue(PhosphorusProperty);
            }
            set
            {
                SetValue(PhosphorusProperty, value);
            }
        }

        /// <summary>
        /// The phosphorus unit id accessors mirror the nitrogen ones and differ only in the
        /// descriptor they pass.
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public Guid PhosphorusUnitId
        {
            get
            {
                return GetValue(PhosphorusUnitIdProperty);
            }
            set
            {
                SetValue(PhosphorusUnitIdProperty, value);
            }
        }

        /// <summary>
        /// The phosphorus class id is read and written as Nullable&lt;int&gt; through
        /// PhosphorusElementClassIdProperty.
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public Nullable<int> PhosphorusElementClassId
        {
            get
            {
                return GetValue(PhosphorusElementClassIdProperty);
            }
            set
            {
                SetValue(PhosphorusElementClassIdProperty, value);
            }
        }

        /// <summary>
        /// The potassium amount is exposed as Nullable&lt;decimal&gt;, matching the type argument
        /// of PotassiumProperty.
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public Nullable<decimal> Potassium
        {
            get
            {
                return GetValue(PotassiumProperty);
            }
            set
            {
                SetValue(PotassiumProperty, value);
            }
        }

        /// <summary>
        /// The potassium unit id is a non-nullable Guid, like every unit id in this view.
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public Guid PotassiumUnitId
        {
            get
            {
                return GetValue(PotassiumUnitIdProperty);
            }
            set
            {
                SetValue(PotassiumUnitIdProperty, value);
            }
        }

        /// <summary>
        /// The potassium class id travels through PotassiumElementClassIdProperty in both
        /// directions.
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public Nullable<int> PotassiumElementClassId
        {
            get
            {
                return GetValue(PotassiumElementClassIdProperty);
            }
            set
            {
                SetValue(PotassiumElementClassIdProperty, value);
            }
        }

        /// <summary>
        /// The calcium amount uses CalciumProperty for both the read and the write.
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public Nullable<decimal> Calcium
        {
            get
            {
                return GetValue(CalciumProperty);
            }
            set
            {
                SetValue(CalciumProperty, value);
            }
        }

        /// <summary>
        /// The calcium unit id getter and setter both use CalciumUnitIdProperty, so the pair stays
        /// consistent.
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public Guid CalciumUnitId
        {
            get
            {
                return GetValue(CalciumUnitIdProperty);
            }
            set
            {
                SetValue(CalciumUnitIdProperty, value);
            }
        }

        /// <summary>
        /// The calcium class id accepts null on write and may return null on read.
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public Nullable<int> CalciumElementClassId
        {
            get
            {
                return GetValue(CalciumElementClassIdProperty);
            }
            set
            {
                SetValue(CalciumElementClassIdProperty, value);
            }
        }

        /// <summary>
        /// The magnesium amount is read and written through the same MagnesiumProperty descriptor.
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public Nullable<decimal> Magnesium
        {
            get
            {
                return GetValue(MagnesiumProperty);
            }
            set
            {
                SetValue(MagnesiumProperty, value);
            }
        }

        /// <summary>
        /// The magnesium unit id has the same Guid type as the other unit ids, so unit values can
        /// be compared across elements without conversion.
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public Guid MagnesiumUnitId
        {
            get
            {
                return GetValue(MagnesiumUnitIdProperty);
            }
            set
            {
                SetValue(MagnesiumUnitIdProperty, value);
            }
        }

        /// <summary>
        /// The magnesium class id is a nullable int, so an unset class stays distinguishable from
        /// any number.
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public Nullable<int> MagnesiumElementClassId
        {
            get
            {
                return GetValue(MagnesiumElementClassIdProperty);
            }
            set
            {
                SetValue(MagnesiumElementClassIdProperty, value);
            }
        }

        /// <summary>
        /// The sulfur amount works like the other five amounts, through SulfurProperty.
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public Nullable<decimal> Sulfur
        {
            get
            {
                return GetValue(SulfurProperty);
            }
            set
            {
                SetValue(SulfurProperty, value);
            }
        }

        /// <summary>
        /// The sulfur unit id rounds out the unit ids, one per element and six in all.
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public Guid SulfurUnitId
        {
            get
            {
                return GetValue(SulfurUnitIdProperty);
            }
            set
            {
                SetValue(SulfurUnitIdProperty, value);
            }
        }

        /// <summary>
        /// The sulfur class id is the last accessor pair. Its descriptor is passed unchanged to
        /// GetValue and SetValue, like every other property here.
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public Nullable<int> SulfurElementClassId
        {
            get
            {
                return GetValue(SulfurElementClassIdProperty);
            }
            set
            {
                SetValue(SulfurElementClassIdProperty, value);
            }
        }
    }
}
