/*
 * Exposes a soil granulometry record as a view with seven size fractions: clay, fine silt, coarse
 * silt, fine sand, coarse sand, gravel and cobble. Each fraction has a nullable decimal value and
 * a Guid unit id. Every business property keeps no field of its own. It reads and writes through
 * the base class's GetValue and SetValue, keyed by a static descriptor from the first region. The
 * descriptors are static readonly, so all instances of the view share the same fifteen of them.
 */
using Lanlavik.PV.Common.Analysis.SoilAnalysis;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;
using System;

namespace Lanlavik.PV.Core.Analysis.SoilAnalysis.InputSoilAnalysis
{
    /// <summary>
    /// Binds the view to SoilAnalysisGranulometry through the base class's type argument. Each
    /// descriptor below repeats both the entity type and this view type in its own type arguments.
    /// </summary>
    public class SoilAnalysisGranulometryView : EntityViewBase<SoilAnalysisGranulometry>
    {
        #region Property descriptions

        /// <summary>
        /// Entity view instance
        /// </summary>
        public static readonly EntityInstanceProperty<SoilAnalysisGranulometry, SoilAnalysisGranulometryView> SoilAnalysisGranulometryViewInstance = new EntityInstanceProperty<SoilAnalysisGranulometry, SoilAnalysisGranulometryView >();
        /// <summary>
        /// The string passed to each descriptor is the literal name of the matching property, so
        /// renaming a property does not change it. Clay's value type is Nullable&lt;decimal&gt;, so
        /// a fraction that was never entered can be held as null rather than zero.
        /// </summary>
        public static readonly EntityValueProperty<SoilAnalysisGranulometry, SoilAnalysisGranulometryView, Nullable<decimal>> ClayProperty = new EntityValueProperty<SoilAnalysisGranulometry, SoilAnalysisGranulometryView, Nullable<decimal>>("Clay");
        /// <summary>
        /// Unit ids use plain Guid, not Nullable&lt;Guid&gt;, so unlike the fraction values they
        /// have no null state.
        /// </summary>
        public static readonly EntityValueProperty<SoilAnalysisGranulometry, SoilAnalysisGranulometryView, Guid> ClayUnitIdProperty = new EntityValueProperty<SoilAnalysisGranulometry, SoilAnalysisGranulometryView, Guid>("ClayUnitId");
        /// <summary>
        /// Declares the same value and unit-id pair for fine silt, on the same pattern as clay.
        /// </summary>
        public static readonly EntityValueProperty<SoilAnalysisGranulometry, SoilAnalysisGranulometryView, Nullable<decimal>> FineSiltProperty = new EntityValueProperty<SoilAnalysisGranulometry, SoilAnalysisGranulometryView, Nullable<decimal>>("FineSilt");
        public static readonly EntityValueProperty<SoilAnalysisGranulometry, SoilAnalysisGranulometryView, Guid> FineSiltUnitIdProperty = new EntityValueProperty<SoilAnalysisGranulometry, SoilAnalysisGranulometryView, Guid>("FineSiltUnitId");
        /// <summary>
        /// Coarse silt has its own unit id, so the two silt fractions can carry different units.
        /// </summary>
        public static readonly EntityValueProperty<SoilAnalysisGranulometry, SoilAnalysisGranulometryView, Nullable<decimal>> CoarseSiltProperty = new EntityValueProperty<SoilAnalysisGranulometry, SoilAnalysisGranulometryView, Nullable<decimal>>("CoarseSilt");
        public static readonly EntityValueProperty<SoilAnalysisGranulometry, SoilAnalysisGranulometryView, Guid> CoarseSiltUnitIdProperty = new EntityValueProperty<SoilAnalysisGranulometry, SoilAnalysisGranulometryView, Guid>("CoarseSiltUnitId");
        /// <summary>
        /// Fine sand follows the same value and unit-id layout.
        /// </summary>
        public static readonly EntityValueProperty<SoilAnalysisGranulometry, SoilAnalysisGranulometryView, Nullable<decimal>> FineSandProperty = new EntityValueProperty<SoilAnalysisGranulometry, SoilAnalysisGranulometryView, Nullable<decimal>>("FineSand");
        public static readonly EntityValueProperty<SoilAnalysisGranulometry, SoilAnalysisGranulometryView, Guid> FineSandUnitIdProperty = new EntityValueProperty<SoilAnalysisGranulometry, SoilAnalysisGranulometryView, Guid>("FineSandUnitId");
        /// <summary>
        /// Coarse sand follows the same pattern, keyed by the string "CoarseSand".
        /// </summary>
        public static readonly EntityValueProperty<SoilAnalysisGranulometry, SoilAnalysisGranulometryView, Nullable<decimal>> CoarseSandProperty = new EntityValueProperty<SoilAnalysisGranulometry, SoilAnalysisGranulometryView, Nullable<decimal>>("CoarseSand");
        public static readonly EntityValueProperty<SoilAnalysisGranulometry, SoilAnalysisGranulometryView, Guid> CoarseSandUnitIdProperty = new EntityValueProperty<SoilAnalysisGranulometry, SoilAnalysisGranulometryView, Guid>("CoarseSandUnitId");
        /// <summary>
        /// Gravel's value is nullable like the others, and its unit id is kept separately.
        /// </summary>
        public static readonly EntityValueProperty<SoilAnalysisGranulometry, SoilAnalysisGranulometryView, Nullable<decimal>> GravelProperty = new EntityValueProperty<SoilAnalysisGranulometry, SoilAnalysisGranulometryView, Nullable<decimal>>("Gravel");
        public static readonly EntityValueProperty<SoilAnalysisGranulometry, SoilAnalysisGranulometryView, Guid> GravelUnitIdProperty = new EntityValueProperty<SoilAnalysisGranulometry, SoilAnalysisGranulometryView, Guid>("GravelUnitId");
        /// <summary>
        /// Cobble is the last of the seven value and unit-id pairs; the region holds fourteen value
        /// descriptors plus the instance descriptor.
        /// </summary>
        public static readonly EntityValueProperty<SoilAnalysisGranulometry, SoilAnalysisGranulometryView, Nullable<decimal>> CobbleProperty = new EntityValueProperty<SoilAnalysisGranulometry, SoilAnalysisGranulometryView, Nullable<decimal>>("Cobble");
        public static readonly EntityValueProperty<SoilAnalysisGranulometry, SoilAnalysisGranulometryView, Guid> CobbleUnitIdProperty = new EntityValueProperty<SoilAnalysisGranulometry, SoilAnalysisGranulometryView, Guid>("CobbleUnitId");


        #endregion

        #region Business properties

        /// <summary>
        /// The input value of the Clay.
        /// </summary>
        public Nullable<decimal> Clay
        {
            // The type argument Nullable<decimal> matches the third type argument of ClayProperty.
            // Each getter in this class follows this rule for its own descriptor.
            get { return base.GetValue<Nullable<decimal>>(ClayProperty); }
            // Passes value straight to the base class, including null, with no range or unit check
            // of its own.
            set { base.SetValue<Nullable<decimal>>(ClayProperty, value); }
        }
        /// <summary>
        /// Clay value' unit or scale
        /// </summary>
        public Guid ClayUnitId
        {
            // Reads the unit id through its own descriptor, separate from the Clay value, so the
            // value and the unit are fetched independently.
            get { return base.GetValue<Guid>(ClayUnitIdProperty); }
            // Changing the unit does not rescale the stored Clay value; the two are written
            // independently.
            set { base.SetValue<Guid>(ClayUnitIdProperty, value); }
        }
        /// <summary>
        /// The input value of the Fine Silt.
        /// </summary>
        public Nullable<decimal> FineSilt
        {
            // Same get path as Clay, keyed by FineSiltProperty.
            get { return base.GetValue<Nullable<decimal>>(FineSiltProperty); }
            set { base.SetValue<Nullable<decimal>>(FineSiltProperty, value); }
        }
        /// <summary>
        /// Fine Silt value' unit or scale
        /// </summary>
        public Guid FineSiltUnitId
        {
            // Reads fine silt's unit through FineSiltUnitIdProperty rather than any shared unit.
            get { return base.GetValue<Guid>(FineSiltUnitIdProperty); }
            set { base.SetValue<Guid>(FineSiltUnitIdProperty, value); }
        }
        /// <summary>
        /// The input value of the Coarse Silt.
        /// </summary>
        public Nullable<decimal> CoarseSilt
        {
            // Same get path as Clay, keyed by CoarseSiltProperty.
            get { return base.GetValue<Nullable<decimal>>(CoarseSiltProperty); }
            set { base.SetValue<Nullable<decimal>>(CoarseSiltProperty, value); }
        }
        /// <summary>
        /// Coarse Silt value' unit or scale
        /// </summary>
        public Guid CoarseSiltUnitId
        {
            // Reads coarse silt's unit id through CoarseSiltUnitIdProperty.
            get { return base.GetValue<Guid>(CoarseSiltUnitIdProperty); }
            set { base.SetValue<Guid>(CoarseSiltUnitIdProperty, value); }
        }
        /// <summary>
        /// The input value of the Fine Sand.
        /// </summary>
        public Nullable<decimal> FineSand
        {
            // Same get path as Clay, keyed by FineSandProperty.
            get { return base.GetValue<Nullable<decimal>>(FineSandProperty); }
            set { base.SetValue<Nullable<decimal>>(FineSandProperty, value); }
        }
        /// <summary>
        /// Fine Sand value' unit or scale
        /// </summary>
        public Guid FineSandUnitId
        {
            // Reads fine sand's unit id through FineSandUnitIdProperty.
            get { return base.GetValue<Guid>(FineSandUnitIdProperty); }
            set { base.SetValue<Guid>(FineSandUnitIdProperty, value); }
        }
        /// <summary>
        /// The input value of the Coarse Sand.
        /// </summary>
        public Nullable<decimal> CoarseSand
        {
            // Same get path as Clay, keyed by CoarseSandProperty.
            get { return base.GetValue<Nullable<decimal>>(CoarseSandProperty); }
            set { base.SetValue<Nullable<decimal>>(CoarseSandProperty, value); }
        }
        /// <summary>
        /// Coarse Sand value' unit or scale
        /// </summary>
        public Guid CoarseSandUnitId
        {
            // Reads coarse sand's unit id through CoarseSandUnitIdProperty.
            get { return base.GetValue<Guid>(CoarseSandUnitIdProperty); }
            set { base.SetValue<Guid>(CoarseSandUnitIdProperty, value); }
        }
        /// <summary>
        /// The input value of the Gravel.
        /// </summary>
        public Nullable<decimal> Gravel
        {
            // Same get path as Clay, keyed by GravelProperty.
            get { return base.GetValue<Nullable<decimal>>(GravelProperty); }
            set { base.SetValue<Nullable<decimal>>(GravelProperty, value); }
        }
        /// <summary>
        /// Gravel value' unit or scale
        /// </summary>
        public Guid GravelUnitId
        {
            // Reads gravel's unit id through GravelUnitIdProperty.
            get { return base.GetValue<Guid>(GravelUnitIdProperty); }
            set { base.SetValue<Guid>(GravelUnitIdProperty, value); }
        }
        /// <summary>
        /// The input value of the Cobble.
        /// </summary>
        public Nullable<decimal> Cobble
        {
            // Same get path as Clay, keyed by CobbleProperty.
            get { return base.GetValue<Nullable<decimal>>(CobbleProperty); }
            set { base.SetValue<Nullable<decimal>>(CobbleProperty, value); }
        }
        /// <summary>
        /// Cobble value' unit or scale
        /// </summary>
        public Guid CobbleUnitId
        {
            // Reads cobble's unit id through CobbleUnitIdProperty; no code here converts between
            // units or checks that fractions share one.
            get { return base.GetValue<Guid>(CobbleUnitIdProperty); }
            // Last setter; like the others it only forwards to the base class with its descriptor.
            set { base.SetValue<Guid>(CobbleUnitIdProperty, value); }
        }

        #endregion
    }
}
