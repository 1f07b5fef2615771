/*
 * Adds typed properties to the FertiPlotDescriptionView partial class for one fertilizer plot
 * description: magnesium and calcium oxide inputs and result views, crop links, soil texture,
 * sampling depth, drainage, residue yield and several GBRET identifiers. No property keeps its own
 * field. Every getter calls the base EntityViewBase GetValue and every setter calls SetValue, each
 * with the property's own key and its declared type, so the base view is the single store for all
 * of these values. Most properties are nullable decimals, booleans or Guids, so null is a legal
 * value to write and read. LimingDepthId is a plain Guid and cannot hold null, and the two result
 * views can be read but not assigned.
 */
using System;

namespace Lanlavik.PV.Core.Fertilizing.InputFerti
{
    public partial class FertiPlotDescriptionView : global::Lanlavik.Windows.Data.EntityViewBase<global::Lanlavik.PV.Common.Fertilizing.FertiPlotDescription>
    {
        /// <summary>
        /// The GeneratedCode attribute names the tool that emitted this member. Every property
        /// below carries the same marker and the same get and set shape, so a new property should
        /// copy that shape and pair its own key with its own type argument.
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Nullable<decimal> PreviousMineralIntakeDoseMG {
            get {
                // The type argument passed to GetValue matches the declared property type,
                // Nullable<decimal> here, so the getter's result allows null when no dose is held.
                return this.GetValue<System.Nullable<decimal>>(PreviousMineralIntakeDoseMGProperty);
            }
            set {
                // The setter passes value straight to SetValue, null included. This setter does no
                // range or sign check, so any such rule has to be enforced elsewhere.
                this.SetValue<System.Nullable<decimal>>(PreviousMineralIntakeDoseMGProperty, value);
            }
        }
        
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Nullable<decimal> PenultimateMineralIntakeDoseMG {
            get {
                return this.GetValue<System.Nullable<decimal>>(PenultimateMineralIntakeDoseMGProperty);
            }
            set {
                this.SetValue<System.Nullable<decimal>>(PenultimateMineralIntakeDoseMGProperty, value);
            }
        }
        
        /// <summary>
        /// Only a getter is declared, so callers can read the linked magnesium result view but
        /// cannot replace it through this property.
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public Lanlavik.PV.Core.Fertilizing.InputFerti.FertiPlotMGResultView FertiPlotMGResult {
            get {
                return this.GetValue<Lanlavik.PV.Core.Fertilizing.InputFerti.FertiPlotMGResultView>(FertiPlotMGResultProperty);
            }
        }
        
        /// <summary>
        /// Unlike the other identifiers, this is a non-nullable Guid, so it can never read back as
        /// null. Code that needs to detect "no liming depth" must compare against a Guid value
        /// rather than test for null.
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Guid LimingDepthId {
            get {
                return this.GetValue<System.Guid>(LimingDepthIdProperty);
            }
            set {
                this.SetValue<System.Guid>(LimingDepthIdProperty, value);
            }
        }
        
        /// <summary>
        /// NextCropId and PostNextCropId are stored under separate keys. Setting one here never
        /// changes the other.
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Nullable<System.Guid> NextCropId {
            get {
                return this.GetValue<System.Nullable<System.Guid>>(NextCropIdProperty);
            }
            set {
                this.SetValue<System.Nullable<System.Guid>>(NextCropIdProperty, value);
            }
        }
        
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Nullable<System.Guid> PostNextCropId {
            get {
                return this.GetValue<System.Nullable<System.Guid>>(PostNextCropIdProperty);
            }
            set {
                this.SetValue<System.Nullable<System.Guid>>(PostNextCropIdProperty, value);
            }
        }
        
        /// <summary>
        /// Stored as a bare decimal with no unit attached in this code, so callers must agree on
        /// the unit themselves.
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Nullable<decimal> SamplingDepth {
            get {
                return this.GetValue<System.Nullable<decimal>>(SamplingDepthProperty);
            }
            set {
                this.SetValue<System.Nullable<decimal>>(SamplingDepthProperty, value);
            }
        }
        
        /// <summary>
        /// FineSand and CoarseSand are kept under separate keys, and nothing in these accessors
        /// relates the two values to each other.
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Nullable<decimal> FineSand {
            get {
                return this.GetValue<System.Nullable<decimal>>(FineSandProperty);
            }
            set {
                this.SetValue<System.Nullable<decimal>>(FineSandProperty, value);
            }
        }
        
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Nullable<decimal> CoarseSand {
            get {
                return this.GetValue<System.Nullable<decimal>>(CoarseSandProperty);
            }
            set {
                this.SetValue<System.Nullable<decimal>>(CoarseSandProperty, value);
            }
        }
        
        /// <summary>
        /// A three-state flag: true, false or null. A condition such as IsDrained == true treats
        /// null the same as false, while IsDrained.Value throws on null.
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Nullable<bool> IsDrained {
            get {
                return this.GetValue<System.Nullable<bool>>(IsDrainedProperty);
            }
            set {
                this.SetValue<System.Nullable<bool>>(IsDrainedProperty, value);
            }
        }
        
        /// <summary>
        /// A getter only, like FertiPlotMGResult, so the calcium oxide result view is read-only
        /// through this property.
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public Lanlavik.PV.Core.Fertilizing.InputFerti.FertiPlotCaOResultView FertiPlotCaOResult {
            get {
                return this.GetValue<Lanlavik.PV.Core.Fertilizing.InputFerti.FertiPlotCaOResultView>(FertiPlotCaOResultProperty);
            }
        }
        
        /// <summary>
        /// The yield is held as a plain decimal. Nothing in this getter or setter ties it to
        /// ResidueYieldUnitId, so keeping the amount and the unit consistent is up to the caller.
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Nullable<decimal> ResidueYield {
            get {
                return this.GetValue<System.Nullable<decimal>>(ResidueYieldProperty);
            }
            set {
                this.SetValue<System.Nullable<decimal>>(ResidueYieldProperty, value);
            }
        }
        
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Nullable<System.Guid> ResidueYieldUnitId {
            get {
                return this.GetValue<System.Nullable<System.Guid>>(ResidueYieldUnitIdProperty);
            }
            set {
                this.SetValue<System.Nullable<System.Guid>>(ResidueYieldUnitIdProperty, value);
            }
        }
        
        /// <summary>
        /// Another nullable flag, where null stays distinct from false. Callers should compare with
        /// true or false rather than read .Value directly.
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Nullable<bool> IsExportedGrapeStalks {
            get {
                return this.GetValue<System.Nullable<bool>>(IsExportedGrapeStalksProperty);
            }
            set {
                this.SetValue<System.Nullable<bool>>(IsExportedGrapeStalksProperty, value);
            }
        }
        
        /// <summary>
        /// GBRETUndersownCropPulseCropRateId and GBRETSecondaryCropPulseCropRateId follow the same
        /// nullable Guid pattern under separate keys. Writing one leaves the other unchanged.
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Nullable<System.Guid> GBRETUndersownCropPulseCropRateId {
            get {
                return this.GetValue<System.Nullable<System.Guid>>(GBRETUndersownCropPulseCropRateIdProperty);
            }
            set {
                this.SetValue<System.Nullable<System.Guid>>(GBRETUndersownCropPulseCropRateIdProperty, value);
            }
        }
        
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Nullable<System.Guid> GBRETSecondaryCropPulseCropRateId {
            get {
                return this.GetValue<System.Nullable<System.Guid>>(GBRETSecondaryCropPulseCropRateIdProperty);
            }
            set {
                this.SetValue<System.Nullable<System.Guid>>(GBRETSecondaryCropPulseCropRateIdProperty, value);
            }
        }
        
        /// <summary>
        /// The last nullable Guid, also read and written only through the base view with its own
        /// key. A null here reads back as null rather than as an empty Guid.
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Nullable<System.Guid> GBRETUndersownCropKindId {
            get {
                return this.GetValue<System.Nullable<System.Guid>>(GBRETUndersownCropKindIdProperty);
            }
            set {
                this.SetValue<System.Nullable<System.Guid>>(GBRETUndersownCropKindIdProperty, value);
            }
        }
    }
}
