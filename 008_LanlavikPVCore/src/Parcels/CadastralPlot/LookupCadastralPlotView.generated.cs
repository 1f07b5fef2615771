/*
 * Exposes the fields of a LookupCadastralPlot through a view object. Each of the sixteen values
 * has a static EntityValueProperty descriptor and an instance property that reads and writes the
 * EntityViewBase store through it. Descriptors are built once per type and shared by all views,
 * while values live per instance. Each descriptor's type argument fixes the CLR type its property
 * returns, so no casts are needed. The other partial declaration of this class adds
 * LookupCadastralPlotViewInstance.
 */
using System;
using Lanlavik.Data;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.Internal;
using Lanlavik.Windows.Data.PropertyDescription;
using Lanlavik.Windows.Lookups;
using Lanlavik.PV.Common.Parcels.Plot.CadastralPlot;

namespace Lanlavik.PV.Core.Parcels.CadastralPlot
{
    public partial class LookupCadastralPlotView : EntityViewBase<LookupCadastralPlot>
    {
        #region Property declarations

        /// <summary>
        /// Static readonly, so this single descriptor keys the Id value in every view. Its string
        /// argument matches the wrapping property's name, as it does for every descriptor here;
        /// keep the two in step when renaming.
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<LookupCadastralPlot, LookupCadastralPlotView, global::System.Guid> IdProperty = new EntityValueProperty<LookupCadastralPlot, LookupCadastralPlotView, global::System.Guid>("Id");
        /// <summary>
        /// A non-nullable Guid, so a view can never hold null here, unlike the nullable identifiers
        /// further down.
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public global::System.Guid Id
        {
            // Reads through base.GetValue, which skips any GetValue override declared in this
            // class. The generic descriptor makes the result a Guid directly.
            get { return base.GetValue(IdProperty); }
            // Calls SetValue without base, so a SetValue override in this class would take part,
            // unlike the getter.
            set { SetValue(IdProperty, value); }
        }

        /// <summary>
        /// Like Id, a plain Guid that cannot be null.
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<LookupCadastralPlot, LookupCadastralPlotView, global::System.Guid> FarmGroupIdProperty = new EntityValueProperty<LookupCadastralPlot, LookupCadastralPlotView, global::System.Guid>("FarmGroupId");
        [global::System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public global::System.Guid FarmGroupId
        {
            get { return base.GetValue(FarmGroupIdProperty); }
            set { SetValue(FarmGroupIdProperty, value); }
        }

        /// <summary>
        /// A string, so it may hold null or empty text; nothing here checks either.
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<LookupCadastralPlot, LookupCadastralPlotView, global::System.String> LocalityProperty = new EntityValueProperty<LookupCadastralPlot, LookupCadastralPlotView, global::System.String>("Locality");
        [global::System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public global::System.String Locality
        {
            get { return base.GetValue(LocalityProperty); }
            set { SetValue(LocalityProperty, value); }
        }

        /// <summary>
        /// Stored independently of CityId; setting one never updates the other, so callers must
        /// keep the name and the identifier consistent.
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<LookupCadastralPlot, LookupCadastralPlotView, global::System.String> CityNameProperty = new EntityValueProperty<LookupCadastralPlot, LookupCadastralPlotView, global::System.String>("CityName");
        [global::System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public global::System.String CityName
        {
            get { return base.GetValue(CityNameProperty); }
            set { SetValue(CityNameProperty, value); }
        }

        /// <summary>
        /// Held as text, so ordinary string comparison orders "10" before "9"; parse first if
        /// numeric order matters.
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<LookupCadastralPlot, LookupCadastralPlotView, global::System.String> SectionProperty = new EntityValueProperty<LookupCadastralPlot, LookupCadastralPlotView, global::System.String>("Section");
        [global::System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public global::System.String Section
        {
            get { return base.GetValue(SectionProperty); }
            set { SetValue(SectionProperty, value); }
        }

        /// <summary>
        /// Also text, with the same ordering caveat as Section.
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<LookupCadastralPlot, LookupCadastralPlotView, global::System.String> PlanNumberProperty = new EntityValueProperty<LookupCadastralPlot, LookupCadastralPlotView, global::System.String>("PlanNumber");
        [global::System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public global::System.String PlanNumber
        {
            get { return base.GetValue(PlanNumberProperty); }
            set { SetValue(PlanNumberProperty, value); }
        }

        /// <summary>
        /// Nullable int, so null (no value) stays distinct from 0; read through HasValue before
        /// using Value.
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<LookupCadastralPlot, LookupCadastralPlotView, global::System.Nullable<global::System.Int32>> OrderProperty = new EntityValueProperty<LookupCadastralPlot, LookupCadastralPlotView, global::System.Nullable<global::System.Int32>>("Order");
        [global::System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public global::System.Nullable<global::System.Int32> Order
        {
            get { return base.GetValue(OrderProperty); }
            set { SetValue(OrderProperty, value); }
        }

        /// <summary>
        /// Same nullable int shape as Order: null and 0 are different states.
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<LookupCadastralPlot, LookupCadastralPlotView, global::System.Nullable<global::System.Int32>> EnclosureProperty = new EntityValueProperty<LookupCadastralPlot, LookupCadastralPlotView, global::System.Nullable<global::System.Int32>>("Enclosure");
        [global::System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public global::System.Nullable<global::System.Int32> Enclosure
        {
            get { return base.GetValue(EnclosureProperty); }
            set { SetValue(EnclosureProperty, value); }
        }

        /// <summary>
        /// Nullable decimal keeps exact decimal digits, so 0.1m + 0.2m equals 0.3m exactly, which
        /// double would not. No unit is attached in this class.
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<LookupCadastralPlot, LookupCadastralPlotView, global::System.Nullable<global::System.Decimal>> SurfaceProperty = new EntityValueProperty<LookupCadastralPlot, LookupCadastralPlotView, global::System.Nullable<global::System.Decimal>>("Surface");
        [global::System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public global::System.Nullable<global::System.Decimal> Surface
        {
            get { return base.GetValue(SurfaceProperty); }
            set { SetValue(SurfaceProperty, value); }
        }

        /// <summary>
        /// A plain Guid like Id and FarmGroupId, always carrying a value.
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<LookupCadastralPlot, LookupCadastralPlotView, global::System.Guid> FarmIdProperty = new EntityValueProperty<LookupCadastralPlot, LookupCadastralPlotView, global::System.Guid>("FarmId");
        [global::System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public global::System.Guid FarmId
        {
            get { return base.GetValue(FarmIdProperty); }
            set { SetValue(FarmIdProperty, value); }
        }

        /// <summary>
        /// The identifier paired with CityName above; the setters of the two do not touch each
        /// other.
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<LookupCadastralPlot, LookupCadastralPlotView, global::System.Guid> CityIdProperty = new EntityValueProperty<LookupCadastralPlot, LookupCadastralPlotView, global::System.Guid>("CityId");
        [global::System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public global::System.Guid CityId
        {
            get { return base.GetValue(CityIdProperty); }
            set { SetValue(CityIdProperty, value); }
        }

        /// <summary>
        /// Nullable, so a plot may have no starting harvest year.
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<LookupCadastralPlot, LookupCadastralPlotView, global::System.Nullable<global::System.Guid>> StartingHarvestYearIdProperty = new EntityValueProperty<LookupCadastralPlot, LookupCadastralPlotView, global::System.Nullable<global::System.Guid>>("StartingHarvestYearId");
        [global::System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public global::System.Nullable<global::System.Guid> StartingHarvestYearId
        {
            get { return base.GetValue(StartingHarvestYearIdProperty); }
            set { SetValue(StartingHarvestYearIdProperty, value); }
        }

        /// <summary>
        /// Set independently of StartingHarvestYearId; nothing here requires both to be present or
        /// checks their order.
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<LookupCadastralPlot, LookupCadastralPlotView, global::System.Nullable<global::System.Guid>> EndingHarvestYearIdProperty = new EntityValueProperty<LookupCadastralPlot, LookupCadastralPlotView, global::System.Nullable<global::System.Guid>>("EndingHarvestYearId");
        [global::System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public global::System.Nullable<global::System.Guid> EndingHarvestYearId
        {
            get { return base.GetValue(EndingHarvestYearIdProperty); }
            set { SetValue(EndingHarvestYearIdProperty, value); }
        }

        /// <summary>
        /// Free text that may be null; no length or content check happens in this view.
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<LookupCadastralPlot, LookupCadastralPlotView, global::System.String> CommentProperty = new EntityValueProperty<LookupCadastralPlot, LookupCadastralPlotView, global::System.String>("Comment");
        [global::System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public global::System.String Comment
        {
            get { return base.GetValue(CommentProperty); }
            set { SetValue(CommentProperty, value); }
        }

        /// <summary>
        /// Nullable Guid: reading Value while it is null throws InvalidOperationException, so test
        /// HasValue first.
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<LookupCadastralPlot, LookupCadastralPlotView, global::System.Nullable<global::System.Guid>> MapObjectIdProperty = new EntityValueProperty<LookupCadastralPlot, LookupCadastralPlotView, global::System.Nullable<global::System.Guid>>("MapObjectId");
        [global::System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public global::System.Nullable<global::System.Guid> MapObjectId
        {
            get { return base.GetValue(MapObjectIdProperty); }
            set { SetValue(MapObjectIdProperty, value); }
        }

        /// <summary>
        /// A string like PlanNumber, with the same null and text-ordering behavior.
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<LookupCadastralPlot, LookupCadastralPlotView, global::System.String> ContractNumberProperty = new EntityValueProperty<LookupCadastralPlot, LookupCadastralPlotView, global::System.String>("ContractNumber");
        [global::System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public global::System.String ContractNumber
        {
            // Last accessor; a new field follows the same descriptor-plus-property pattern as the
            // ones above.
            get { return base.GetValue(ContractNumberProperty); }
            set { SetValue(ContractNumberProperty, value); }
        }
        #endregion
    }
}
