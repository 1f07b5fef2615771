/*
 * Works out, for the plot description of a fertilizing input screen, whether each field or tab is
 * editable (ReadWrite), read-only (Read) or hidden (None). It decides this from the plot's crop
 * ids, irrigation flag, the source kinds of the starting N balances, UnknownMethodCause, and the
 * main formula or method codes of the N, P, K, S and CaO results. Crop-based rules get lookup data
 * providers from the Module and ask BotanicalSpeciesContainsCrop, GetResidueRightType or
 * IsMeadowOrFallow about a crop id. KnownMethodRightType gates the description tab, residue,
 * variety, yield and OAD tab rights. Each DependOn attribute names the properties a computed value
 * reads.
 */
namespace Lanlavik.PV.Core.Fertilizing.InputFerti
{
    // System.Drawing
    using System.Drawing;
    // ComponentModel
    using Lanlavik.ComponentModel;
    // PV.Core.List
    using Lanlavik.PV.Core.List;
    // PV.Core.List.Crop
    using Lanlavik.PV.Core.List.Crop;
    // Data
    using Lanlavik.Data;
    // PV.Core.List.Unit
    using Lanlavik.PV.Core.List.Unit;
    // Windows.Data
    using Lanlavik.Windows.Data;
    // PV.Core.Parcels.Islet
    using Lanlavik.PV.Core.Parcels.Islet;
    // Windows.Data.Context
    // Rights
    using Lanlavik.Rights;
    // Windows.Rights
    using Lanlavik.Windows.Rights;
    using FunctionManager = Lanlavik.Windows.Rights.FunctionManager;
    // PV.Common.Right
    using Lanlavik.PV.Common.Right;
    // PV.Common.Settings
    using Lanlavik.PV.Common.Settings;
    // PV.Core.Settings
    using Lanlavik.PV.Core.Settings;
    // Lanlavik.PV.Common.Entities
    using Lanlavik.PV.Common;
    // Lanlavik.PV.Common.Parcels.Plot
    using Lanlavik.PV.Common.Parcels.Plot;
    // Lanlavik.PV.Common.Parcels.Islet
    using Lanlavik.PV.Common.Parcels.Islet;
    // Lanlavik.PV.Common.Fertilizing
    using Lanlavik.PV.Common.Fertilizing;
    // System
    using System;
    // Lanlavik
    using Lanlavik;
    // Lanlavik.PV.Common.List.Crop
    using Lanlavik.PV.Common.List.Crop;
    // System.Collections.Generic
    using System.Collections.Generic;
    // Lanlavik.PV.Core
    using Lanlavik.PV.Core;
    // Lanlavik.ServiceModel.Configuration
    using Lanlavik.ServiceModel.Configuration;
    // Lanlavik.PV.Core.Fertilizing
    using Lanlavik.PV.Core.Fertilizing;
    
    /// <summary>
    /// View data for <see cref="FertiPlotDescription"/> entity. 
    /// </summary>
    public partial class FertiPlotDescriptionView : EntityViewBase <FertiPlotDescription>
    {
        /// <summary>
        /// Cache for LookupCropDataProvider. It stays null until the property is first read, then
        /// holds the provider resolved from the Module for the rest of this view's life.
        /// </summary>
        private LookupCropDataProvider _lookupCropDataProvider;
        
        /// <summary>
        /// Cache for LookupFertiBotanicalSpeciesDataProvider, filled on first access in the same
        /// way as the crop provider cache.
        /// </summary>
        private LookupFertiBotanicalSpeciesDataProvider _lookupFertiBotanicalSpeciesDataProvider;
        
        /// <summary>
        /// Gets the CropDataProvider
        /// </summary>
        public LookupCropDataProvider LookupCropDataProvider
        {
            get
            {
                // Lazy resolution: only the first read calls Module.InstanceFor, and later reads
                // return the cached instance. This lets the crop-based rights below, several of
                // which call GetEntity on each evaluation, share one provider.
                if (this._lookupCropDataProvider == null)
                {
                    this._lookupCropDataProvider = this.Module.InstanceFor <LookupCropDataProvider>(QueryBusinessDataProviderBase<LookupCropDataProvider, Guid, LookupCrop, LookupCropFilter, LookupCropFilter>.Description);
                }
                return this._lookupCropDataProvider;
            }
        }
        
        /// <summary>
        /// Gets the LookupFertiBotanicalSpeciesDataProvider
        /// </summary>
        public LookupFertiBotanicalSpeciesDataProvider LookupFertiBotanicalSpeciesDataProvider
        {
            get
            {
                if (this._lookupFertiBotanicalSpeciesDataProvider == null)
                {
                    // Unlike the crop provider, this one is resolved with its own
                    // ContextDescription rather than with the Description of the generic query
                    // provider base.
                    this._lookupFertiBotanicalSpeciesDataProvider = this.Module.InstanceFor <LookupFertiBotanicalSpeciesDataProvider>(LookupFertiBotanicalSpeciesDataProvider.ContextDescription);
                }
                return this._lookupFertiBotanicalSpeciesDataProvider;
            }
        }
        
        /// <summary>
        /// Gets the LookupFertiListDataDataProvider
        /// </summary>
        public LookupFertiListDataDataProvider LookupFertiListDataDataProvider
        {
            get
            {
                // No cache here: every read of this property calls Module.InstanceFor again, so a
                // caller that needs the provider repeatedly should keep the returned reference.
                return this.Module.InstanceFor <LookupFertiListDataDataProvider>(QueryBusinessDataProviderBase<LookupFertiListDataDataProvider, Guid, Lanlavik.PV.Common.Fertilizing.LookupFertiListData, LookupFertiListDataFilter, LookupFertiListDataFilter>.Description);
            }
        }
        
        /// <summary>
        /// Gets the LookupUnitDataProvider
        /// </summary>
        public LookupUnitDataProvider LookupUnitDataProvider
        {
            get
            {
                // Also resolved on every read, using the provider's ApplicationDescription rather
                // than its Description.
                return this.Module.InstanceFor <LookupUnitDataProvider>(LookupUnitDataProvider.ApplicationDescription);
            }
        }

        #region Permet de gérer les interdépendance entre un type de culture précédement semé et une parcelle de type prairie.
        /// <summary>
        /// Get or set the view data PlotKindCropChanged value.
        /// </summary>
        public PVPlotKinds PlotKindCropChanged
        {
            get
            {
                // Kept in the view's value store under PlotKindCropChangedProperty rather than in
                // a field, so writes go through SetValue like the other stored values of this
                // view.
                return base.GetValue <PVPlotKinds>(FertiPlotDescriptionView.PlotKindCropChangedProperty);
            }
            set
            {
                base.SetValue <PVPlotKinds>(FertiPlotDescriptionView.PlotKindCropChangedProperty, value);
            }
        }
        #endregion
        
        /// <summary>
        /// Get or set the view data IsComputeNeeded value.
        /// </summary>
        public bool IsComputeNeeded
        {
            get
            {
                // Read by ComputeNeededForegroundColor, which lists IsComputeNeeded in its
                // DependOn attribute. Changing this value is what switches the compute button
                // colour between its two names.
                return base.GetValue <bool>(FertiPlotDescriptionView.IsComputeNeededProperty);
            }
            set
            {
                base.SetValue <bool>(FertiPlotDescriptionView.IsComputeNeededProperty, value);
            }
        }
        
        #region Permet de gérer l'affichage en gris du bouton Calcul si le résultat du groupe ainsi que l'avertissement risque de lessivage (CAU NBalance) ne sont plus à jour.
        /// <summary>
        /// Gets the View data ComputeNeededForegroundColor
        /// </summary>
        [DependOn("IsComputeNeeded")]
        public string ComputeNeededForegroundColor
        {
            get
            {
                // A Module that isn't an InputFertiModule makes the 'as' cast yield null, which
                // fails the first condition and returns the black name. Example: a non-admin
                // configuration, a non-inclusive N main formula and IsComputeNeeded true give
                // "DarkGray"; the same state under the Admin configuration gives "Black".
                var module = this.Module as InputFertiModule;
                // Si l'utilisateur est au niveau admin, on garde la couleur d'origine
                if (module != null
                    && module.GetCurrentConfigurationType() != ConfigurationType.Admin
                    // Si le résultat est inclusif, on ne grise par le bouton calcul
                    && !FertiMethodRule.IsInclusiveDoseMainFormula(this.FertiPlotNResult.MainFormulaCode)
                    && this.IsComputeNeeded == true)
                {
                    // Color.Name returns the known colour's name, so the getter yields the string
                    // "DarkGray" or "Black" for the view to bind to, not a Color value.
                    return Color.DarkGray.Name;
                }
                return Color.Black.Name;
            }
        }
        #endregion
        
        #region ActionComputeNeeded
        /// <summary>
        /// Gets or sets the IsActionComputeNeeded
        /// </summary>
        public bool IsActionComputeNeeded
        {
            // A plain auto-property, not kept in the value store like IsComputeNeeded, and no
            // DependOn attribute in this class refers to it.
            get;
            set;
        }
        #endregion
        
        #region Spécifique à la popup.
        /// <summary>
        /// Parcel number.
        /// </summary>
        [DependOn("IsletId")]
        public int NumericIsletCode
        {
            get
            {
                // A null or empty IsletId skips the lookup and yields 0, so 0 also serves as the
                // number shown when the plot has no islet.
                if (!GuidHelper.IsNullOrEmpty(this.IsletId))
                {
                    BusinessResult <LookupIslet> islet = this.Module.InstanceFor <LookupIsletDataProvider>(LookupIsletDataProvider.Description).GetEntity(this.IsletId.Value);
                    // CheckBusinessResult runs on the lookup result before its Value is read. An
                    // islet that comes back null, or has no Code, still falls through to 0.
                    this.CheckBusinessResult(islet);
                    LookupIslet isletValue = islet.Value;
                    if ((isletValue != null))
                    {
                        if (isletValue.Code.HasValue)
                        {
                            return isletValue.Code.Value;
                        }
                    }
                }
                return 0;
            }
        }
        
        /// <summary>
        /// Gets the UpdateCropRight
        /// </summary>
        [DependOn("PlotCropId")]
        [DependOn("CropId")]
        public RightType UpdateCropRightType
        {
            get
            {
                // ReadWrite only when the view's CropId differs from PlotCropId according to
                // GuidHelper.IsEqual; equal ids hide the crop update.
                if (!GuidHelper.IsEqual(this.CropId, this.PlotCropId))
                {
                    return RightType.ReadWrite;
                }
                return RightType.None;
            }
        }
        
        /// <summary>
        /// Return if description tab accessible or not
        /// </summary>
        [DependOn("KnownMethodRightType")]
        public RightType DescriptionTabRightType
        {
            get
            {
                // Follows KnownMethodRightType, but any value other than ReadWrite becomes None,
                // so the description tab is hidden whenever UnknownMethodCause is set.
                if (this.KnownMethodRightType == RightType.ReadWrite)
                {
                    return RightType.ReadWrite;
                }
                return RightType.None;
            }
        }
        
        /// <summary>
        /// Gets the IsIrrigated
        /// </summary>
        [DependOn("IsIrrigated")]
        public RightType IsIrrigatedRightType
        {
            get
            {
                // Three-state input: true gives ReadWrite, while false and null both give Read, so
                // the field stays visible but locked unless irrigation is explicitly true.
                if (this.IsIrrigated.HasValue)
                {
                    if (this.IsIrrigated.Value)
                    {
                        return RightType.ReadWrite;
                    }
                }
                return RightType.Read;
            }
        }
        
        /// <summary>
        /// Gets the IsInternationalRightType
        /// </summary>
        public RightType IsInternationalRightType
        {
            get
            {
                // Compares the solution country code to "FR" ignoring case. For example, "fr"
                // gives None and "BE" gives ReadWrite.
                if (!FunctionManagerClientHelper.GetSolutionCountryCode().Equals("FR", StringComparison.OrdinalIgnoreCase))
                {
                    return RightType.ReadWrite;
                }
                return RightType.None;
            }
        }
        
        /// <summary>
        /// Gets the LittleStoneContentRightType
        /// </summary>
        [DependOn("FertiPlotNResult.MainFormulaCode")]
        [DependOn("FertiPlotCaOResult.MainFormulaCode")]
        public RightType LittleStoneContentRightType
        {
            get
            {
                // ReadWrite when either the N main formula is F_X_NF or the CaO main formula is
                // F_X_CaO. Both results are dereferenced without a null check, so FertiPlotNResult
                // and FertiPlotCaOResult must be set before this is evaluated.
                if (FertiPlotNResult.MainFormulaCode == FertiMainFormulaCode.F_X_NF || FertiPlotCaOResult.MainFormulaCode == FertiMainFormulaCode.F_X_CaO)
                {
                    return RightType.ReadWrite;
                }
                return RightType.None;
            }
        }
        
        /// <summary>
        /// Gets the SoilDepthRightType
        /// </summary>
        [DependOn("FertiPlotNResult.MainFormulaCode")]
        public RightType SoilDepthRightType
        {
            get
            {
                // Nine alternatives across three results: an N formula among F_X_NF, F_X_CAUCAPSW,
                // F_X_CAUMSW and the three F_X_GBRET codes; a K formula of F_X_PCN or F_X_K; or a
                // P formula of F_X_P. For example, an N formula outside the list with a K formula
                // of F_X_K still gives ReadWrite.
                if (FertiPlotNResult.MainFormulaCode == FertiMainFormulaCode.F_X_NF
                    || FertiPlotNResult.MainFormulaCode == FertiMainFormulaCode.F_X_CAUCAPSW
                    || FertiPlotNResult.MainFormulaCode == FertiMainFormulaCode.F_X_CAUMSW
                    || FertiPlotKResult.MainFormulaCode == FertiMainFormulaCode.F_X_PCN
                    || FertiPlotPResult.MainFormulaCode == FertiMainFormulaCode.F_X_P
                    || FertiPlotKResult.MainFormulaCode == FertiMainFormulaCode.F_X_K
                    || FertiPlotNResult.MainFormulaCode == FertiMainFormulaCode.F_X_GBRET_GC
                    || FertiPlotNResult.MainFormulaCode == FertiMainFormulaCode.F_X_GBRET_FORFAITAIRE
                    || FertiPlotNResult.MainFormulaCode == FertiMainFormulaCode.F_X_GBRET_LEGINDUST)
                {
                    return RightType.ReadWrite;
                }
                return RightType.None;
            }
        }
        
        /// <summary>
        /// Gets the SoilStructureRightType
        /// </summary>
        [DependOn("FertiPlotNResult.MainFormulaCode")]
        public RightType SoilStructureRightType
        {
            get
            {
                // Soil structure shows only for the F_X_CAUCAPSW N formula, the same single
                // condition used by WaterloggingRightType.
                if (FertiPlotNResult.MainFormulaCode == FertiMainFormulaCode.F_X_CAUCAPSW)
                {
                    return RightType.ReadWrite;
                }
                return RightType.None;
            }
        }
        
        /// <summary>
        /// Gets the CenterBourgogneSoilCharacteristicsRightType
        /// </summary>
        [DependOn("FertiPlotNResult.MethodCode")]
        public RightType CenterBourgogneSoilCharacteristicsRightType
        {
            get
            {
                // The four regional soil characteristic rights test the N result's MethodCode, not
                // its main formula code. The null-conditional passes null to the FertiMethodRule
                // predicate when FertiPlotNResult is null, instead of throwing.
                if (FertiMethodRule.IsCAUPrairieCERMethod(this.FertiPlotNResult?.MethodCode))
                {
                    return RightType.ReadWrite;
                }
                return RightType.None;
            }
        }
        
        /// <summary>
        /// Gets the EastSoilCharacteristicsRightType
        /// </summary>
        [DependOn("FertiPlotNResult.MethodCode")]
        public RightType EastSoilCharacteristicsRightType
        {
            get
            {
                // Same pattern as the rule above, with IsCAUPrairieGEMethod deciding on the method
                // code.
                if (FertiMethodRule.IsCAUPrairieGEMethod(this.FertiPlotNResult?.MethodCode))
                {
                    return RightType.ReadWrite;
                }
                return RightType.None;
            }
        }
        
        /// <summary>
        /// Gets the LorraineSoilCharacteristicsRightType
        /// </summary>
        [DependOn("FertiPlotNResult.MethodCode")]
        public RightType LorraineSoilCharacteristicsRightType
        {
            get
            {
                if (FertiMethodRule.IsCAUPrairieLorMethod(this.FertiPlotNResult?.MethodCode))
                {
                    return RightType.ReadWrite;
                }
                return RightType.None;
            }
        }
        
        /// <summary>
        /// Gets the MassifCentralSoilCharacteristicsRightType
        /// </summary>
        [DependOn("FertiPlotNResult.MethodCode")]
        public RightType MassifCentralSoilCharacteristicsRightType
        {
            get
            {
                // Same MethodCode-based pattern. Each regional right depends only on whether its
                // own FertiMethodRule predicate accepts the code, so several can be ReadWrite at
                // once only if those predicates accept the same code.
                if (FertiMethodRule.IsCAUPrairieMCMethod(this.FertiPlotNResult?.MethodCode))
                {
                    return RightType.ReadWrite;
                }
                return RightType.None;
            }
        }
        
        /// <summary>
        /// Gets the WaterloggingRightType
        /// </summary>
        [DependOn("FertiPlotNResult.MainFormulaCode")]
        public RightType WaterloggingRightType
        {
            get
            {
                // Shares the F_X_CAUCAPSW condition with SoilStructureRightType, so the two fields
                // appear and disappear together.
                if (FertiPlotNResult.MainFormulaCode == FertiMainFormulaCode.F_X_CAUCAPSW)
                {
                    return RightType.ReadWrite;
                }
                return RightType.None;
            }
        }
        
        /// <summary>
        /// Gets the IsUsefulTank
        /// </summary>
        [DependOn("FertiPlotNResult.MainFormulaCode")]
        [DependOn("FertiPlotSResult.MainFormulaCode")]
        [DependOn("FertiPlotCaOResult.MainFormulaCode")]
        public RightType UsefulTankRightType
        {
            get
            {
                // Here F_X_PCN is tested on the N result, whereas SoilDepthRightType tests it on
                // the K result. The S and CaO results are also read without null checks.
                if (FertiPlotNResult.MainFormulaCode == FertiMainFormulaCode.F_X_PCN
                    || FertiPlotSResult.MainFormulaCode == FertiMainFormulaCode.F_X_S
                    || FertiPlotCaOResult.MainFormulaCode == FertiMainFormulaCode.F_X_CaO)
                {
                    return RightType.ReadWrite;
                }
                return RightType.None;
            }
        }
        
        /// <summary>
        /// Gets the IsLimingConditions
        /// </summary>
        [DependOn("FertiPlotCaOResult.MainFormulaCode")]
        public RightType LimingConditionsRightType
        {
            get
            {
                // LimingConditionsRightType and DrainageRightType share this single F_X_CaO test
                // on the CaO result, so they always agree.
                if (FertiPlotCaOResult.MainFormulaCode == FertiMainFormulaCode.F_X_CaO)
                {
                    return RightType.ReadWrite;
                }
                return RightType.None;
            }
        }
        
        /// <summary>
        /// Gets the IsDrainage
        /// </summary>
        [DependOn("FertiPlotCaOResult.MainFormulaCode")]
        public RightType DrainageRightType
        {
            get
            {
                // Same condition as LimingConditionsRightType.
                if (FertiPlotCaOResult.MainFormulaCode == FertiMainFormulaCode.F_X_CaO)
                {
                    return RightType.ReadWrite;
                }
                return RightType.None;
            }
        }
        
        /// <summary>
        /// Return if meteo tab accessible or not
        /// </summary>
        [DependOn("FertiPlotNResult.MainFormulaCode")]
        [DependOn("FertiPlotSResult.MainFormulaCode")]
        [DependOn("FertiPlotCaOResult.MainFormulaCode")]
        public RightType WeatherTabRightType
        {
            get
            {
                // The weather tab opens in any of six cases: an N formula of F_X_CAUMSW,
                // F_X_CAUCAPSW, F_X_PCN or F_X_GBRET_FORFAITAIRE, an S formula of F_X_S, or a CaO
                // formula of F_X_CaO. For example, an N formula of F_X_NF with a CaO formula of
                // F_X_CaO still gives ReadWrite through the last case.
                if (FertiPlotNResult.MainFormulaCode == FertiMainFormulaCode.F_X_CAUMSW
                    || FertiPlotNResult.MainFormulaCode == FertiMainFormulaCode.F_X_CAUCAPSW
                    || FertiPlotNResult.MainFormulaCode == FertiMainFormulaCode.F_X_PCN
                    || FertiPlotNResult.MainFormulaCode == FertiMainFormulaCode.F_X_GBRET_FORFAITAIRE
                    || FertiPlotSResult.MainFormulaCode == FertiMainFormulaCode.F_X_S
                    || FertiPlotCaOResult.MainFormulaCode == FertiMainFormulaCode.F_X_CaO)
                {
                    return RightType.ReadWrite;
                }
                return RightType.None;
            }
        }
        
        /// <summary>
        /// Gets the IsCanola
        /// </summary>
        [DependOn("CropId")]
        [DependOn("FertiPlotNResult.MainFormulaCode")]
        public RightType CanolaSeedRightType
        {
            get
            {
                // Two gates in order. FertiMethodRule.IsCanolaSeedMethod must accept the N main
                // formula, then CropId must have a value before BotanicalSpeciesContainsCrop is
                // asked; a null CropId gives None without any lookup.
                if (FertiMethodRule.IsCanolaSeedMethod(this.FertiPlotNResult.MainFormulaCode))
                {
                    if (this.CropId.HasValue)
                    {
                        // The crop is tested against these three codes with the "WINTER" argument,
                        // and only a true answer yields ReadWrite.
                        if (this.BotanicalSpeciesContainsCrop(new List <string>
                                {
                                    "COLZG", 
                                    "COLZF", 
                                    "COLZS"
                                }, "WINTER", this.CropId.Value))
                        {
                            return RightType.ReadWrite;
                        }
                    }
                }
                return RightType.None;
            }
        }
        
        /// <summary>
        /// Gets the Cereals
        /// </summary>
        [DependOn("CropId")]
        [DependOn("FertiPlotNResult.MainFormulaCode")]
        public RightType CerealsRightType
        {
            get
            {
                // The cereal fields need an N formula of F_X_NF, F_X_CAUCAPSW or F_X_GBRET_GC,
                // plus a crop that BotanicalSpeciesContainsCrop matches against the ten codes
                // below.
                if (this.FertiPlotNResult.MainFormulaCode == FertiMainFormulaCode.F_X_NF
                    || this.FertiPlotNResult.MainFormulaCode == FertiMainFormulaCode.F_X_CAUCAPSW
                    || this.FertiPlotNResult.MainFormulaCode == FertiMainFormulaCode.F_X_GBRET_GC)
                {
                    if (this.CropId.HasValue)
                    {
                        // The list is created with capacity 10, matching the ten codes it holds,
                        // and a new list is built on every read of the property.
                        if (this.BotanicalSpeciesContainsCrop(new List <string>(10)
                                {
                                    "AVOI", 
                                    "BLEA", 
                                    "BLET", 
                                    "BLED", 
                                    "SEIG", 
                                    "TRIT", 
                                    "TRITO", 
                                    "ORGE", 
                                    "EPEAU", 
                                    "CER"
                                }, "WINTER", this.CropId.Value))
                        {
                            return RightType.ReadWrite;
                        }
                    }
                }
                return RightType.None;
            }
        }
        
        /// <summary>
        /// Gets the IsLin
        /// </summary>
        [DependOn("CropId")]
        [DependOn("FertiPlotNResult.MainFormulaCode")]
        public RightType LinRightType
        {
            get
            {
                // The narrowest of the crop rules: only the F_X_NF formula, and a single code
                // tested with the "WINTER" argument.
                if (this.FertiPlotNResult.MainFormulaCode == FertiMainFormulaCode.F_X_NF)
                {
                    if (this.CropId.HasValue)
                    {
                        if (this.BotanicalSpeciesContainsCrop(new List <string>
                                {
                                    "LIN"
                                }, "WINTER", this.CropId.Value))
                        {
                            return RightType.ReadWrite;
                        }
                    }
                }
                return RightType.None;
            }
        }
        
        /// <summary>
        /// Gets the NAbsorbedRightType
        /// </summary>
        [DependOn("CropId")]
        [DependOn("FertiPlotNResult.MainFormulaCode")]
        public RightType NAbsorbedRightType
        {
            get
            {
                // An OR of the three crop rights, evaluated left to right with short-circuit, so a
                // matching cereal crop skips the canola and LIN lookups. Example: F_X_NF with a
                // crop matched only by the LIN list gives None from the first two rights and
                // ReadWrite from LinRightType.
                if (this.CerealsRightType == RightType.ReadWrite || this.CanolaSeedRightType == RightType.ReadWrite || this.LinRightType == RightType.ReadWrite)
                {
                    return RightType.ReadWrite;
                }
                return RightType.None;
            }
        }
        
        /// <summary>
        /// Gets the IsPotato
        /// </summary>
        [DependOn("CropId")]
        [DependOn("FertiPlotNResult.MainFormulaCode")]
        public RightType PotatoRightType
        {
            get
            {
                if (this.FertiPlotNResult.MainFormulaCode == FertiMainFormulaCode.F_X_NF)
                {
                    if (this.CropId.HasValue)
                    {
                        // Unlike the "WINTER"-based rules, this passes null as the second argument
                        // to BotanicalSpeciesContainsCrop.
                        if (this.BotanicalSpeciesContainsCrop(new List <string>
                                {
                                    "PDT"
                                }, null, this.CropId.Value))
                        {
                            return RightType.ReadWrite;
                        }
                    }
                }
                return RightType.None;
            }
        }
        
        /// <summary>
        /// Gets the ResidueRight
        /// </summary>
        [DependOn("CropId")]
        [DependOn("FertiPlotNResult.MainFormulaCode")]
        public RightType ResidueRightType
        {
            get
            {
                // This check comes first, so a method accepted by IsGBRETDerobeeMethod hides
                // residues whatever the crop or method cause.
                if (FertiMethodRule.IsGBRETDerobeeMethod(this.FertiPlotNResult?.MethodCode))
                {
                    return RightType.None;
                }
                // Otherwise the residue right comes from GetResidueRightType for the current crop,
                // and only when no unknown-method cause is set.
                if (this.UnknownMethodCause == UnknownMethodCause.None && this.KnownMethodRightType == RightType.ReadWrite)
                {
                    return this.GetResidueRightType(this.CropId);
                }
                return RightType.None;
            }
        }
        
        /// <summary>
        /// Gets the ResidueRightType of the Previous culture.
        /// </summary>
        [DependOn("PreviousCropId")]
        public RightType PreviousResiduesRightType
        {
            get
            {
                // Uses the same helper as ResidueRightType, but on the previous crop and without
                // the method checks, so it is computed even when UnknownMethodCause is set.
                return this.GetResidueRightType(this.PreviousCropId);
            }
        }
        
        /// <summary>
        /// Gets the ResidueRightType of the Penultimate culture.
        /// </summary>
        [DependOn("PenultimateCropId")]
        public RightType PenultimateResiduesRightType
        {
            get
            {
                // Applies the same helper to the crop before the previous one; a null
                // PenultimateCropId is passed through unchanged.
                return this.GetResidueRightType(this.PenultimateCropId);
            }
        }
        
        /// <summary>
        /// Gets the IsMeadow
        /// </summary>
        [DependOn("PreviousCropId")]
        public RightType PreviousPastureRightType
        {
            get
            {
                // Uses IsMeadowOrFallow on the previous crop id alone; no formula code affects
                // this right.
                if (this.IsMeadowOrFallow(this.PreviousCropId))
                {
                    return RightType.ReadWrite;
                }
                return RightType.None;
            }
        }
        
        /// <summary>
        /// Gets the Meadow
        /// </summary>
        [DependOn("PenultimateCropId")]
        [DependOn("FertiPlotNResult.MainFormulaCode")]
        public RightType PenultimatePastureRightType
        {
            get
            {
                // Same test on the penultimate crop, except that an N main formula of
                // F_X_GBRET_PRAIRIE hides the field even for a matching crop.
                if (this.IsMeadowOrFallow(this.PenultimateCropId) && this.FertiPlotNResult.MainFormulaCode != FertiMainFormulaCode.F_X_GBRET_PRAIRIE)
                {
                    return RightType.ReadWrite;
                }
                return RightType.None;
            }
        }
        
        /// <summary>
        /// Gets the CornFemaleOccupancyCoeffRightType
        /// </summary>
        [DependOn("CropId")]
        [DependOn("UnknownMethodCause")]
        [DependOn("FertiPlotNResult.MainFormulaCode")]
        public RightType CornFemaleOccupancyCoeffRightType
        {
            get
            {
                // Three cheap checks run before any lookup: a crop id is present, no
                // unknown-method cause is set, and the N formula is not F_X_GBRET_GC.
                if (this.CropId.HasValue && this.UnknownMethodCause == UnknownMethodCause.None && this.FertiPlotNResult.MainFormulaCode != FertiMainFormulaCode.F_X_GBRET_GC)
                {
                    // The crop must exist in the crop provider before the species test runs; a
                    // crop that GetEntity doesn't return gives None.
                    if (this.LookupCropDataProvider.GetEntity(this.CropId.Value) != null)
                    {
                        if (this.BotanicalSpeciesContainsCrop(new List <string>
                                {
                                    "MAISS"
                                }, null, this.CropId.Value))
                        {
                            return RightType.ReadWrite;
                        }
                    }
                }
                return RightType.None;
            }
        }
        
        /// <summary>
        /// Gets the RapeFemaleOccupancyCoeffRightType
        /// </summary>
        [DependOn("CropId")]
        [DependOn("FertiPlotNResult.MainFormulaCode")]
        public RightType RapeFemaleOccupancyCoeffRightType
        {
            get
            {
                if (this.CropId.HasValue)
                {
                    // The allowed formulas are F_X_NF, F_X_LOR and F_X_PCN. The crop must also
                    // exist and match the single code below, tested with a null second argument.
                    if (this.FertiPlotNResult.MainFormulaCode == FertiMainFormulaCode.F_X_NF
                        || this.FertiPlotNResult.MainFormulaCode == FertiMainFormulaCode.F_X_LOR
                        || this.FertiPlotNResult.MainFormulaCode == FertiMainFormulaCode.F_X_PCN)
                    {
                        if (this.LookupCropDataProvider.GetEntity(this.CropId.Value) != null)
                        {
                            if (this.BotanicalSpeciesContainsCrop(new List <string>
                                {
                                    "COLZS"
                                }, null, this.CropId.Value))
                            {
                                return RightType.ReadWrite;
                            }
                        }
                    }
                }
                return RightType.None;
            }
        }
        
        /// <summary>
        /// Gets the FemaleOccupancyCoeffRightType (Maize and rape)
        /// </summary>
        [DependOn("CropId")]
        [DependOn("UnknownMethodCause")]
        [DependOn("FertiPlotNResult.MainFormulaCode")]
        public RightType FemaleOccupancyCoeffRightType
        {
            get
            {
                // The rape rule is tested first; when it gives ReadWrite, the corn rule and its
                // lookups are skipped.
                if (this.RapeFemaleOccupancyCoeffRightType == RightType.ReadWrite || this.CornFemaleOccupancyCoeffRightType == RightType.ReadWrite)
                {
                    return RightType.ReadWrite;
                }
                return RightType.None;
            }
        }
        
        /// <summary>
        /// Gets the right of UndersownCropGrowthLevelRight
        /// </summary>
        [DependOn("FertiPlotNResult.MainFormulaCode")]
        public RightType UndersownCropGrowthLevelRightType
        {
            get
            {
                // Five formula cases hide the field, one of them decided by
                // FertiMethodRule.IsInclusiveDoseMainFormula; every other N formula shows it as
                // ReadWrite.
                if (this.FertiPlotNResult.MainFormulaCode == FertiMainFormulaCode.F_X_Forfaitaire
                    || this.FertiPlotNResult.MainFormulaCode == FertiMainFormulaCode.F_X_CAUPrairie
                    || FertiMethodRule.IsInclusiveDoseMainFormula(this.FertiPlotNResult.MainFormulaCode)
                    || this.FertiPlotNResult.MainFormulaCode == FertiMainFormulaCode.F_X_GBRET_FORFAITAIRE
                    || this.FertiPlotNResult.MainFormulaCode == FertiMainFormulaCode.F_X_GBRET_LEGINDUST)
                {
                    // On n'a pas besoin de renseigner ce champ pour les formules de calculs forfaitaires, on le cache.
                    return RightType.None;
                }
                return RightType.ReadWrite;
            }
        }
        
        /// <summary>
        /// Gets the VarietyRightType
        /// </summary>
        [DependOn("CropId")]
        [DependOn("KnownMethodRightType")]
        [DependOn("FertiPlotNResult.MainFormulaCode")]
        public RightType VarietyRightType
        {
            get
            {
                // When variety is disabled this right hides the field, whereas
                // VarietyMasterRightType keeps its field visible as Read.
                if (!this.IsVarietyEnabled)
                {
                    return RightType.None;
                }
                return RightType.ReadWrite;
            }
        }
        
        /// <summary>
        /// Gets the VarietyMasterRightType
        /// </summary>
        [DependOn("CropId")]
        [DependOn("KnownMethodRightType")]
        [DependOn("FertiPlotNResult.MainFormulaCode")]
        public RightType VarietyMasterRightType
        {
            get
            {
                // Read rather than None, so the master field stays on screen but locked while
                // variety is disabled.
                if (!this.IsVarietyEnabled)
                {
                    return RightType.Read;
                }
                return RightType.ReadWrite;
            }
        }
        
        /// <summary>
        /// Gets whether the variety input is enabled or not
        /// </summary>
        [DependOn("CropId")]
        [DependOn("KnownMethodRightType")]
        [DependOn("FertiPlotNResult.MainFormulaCode")]
        public bool IsVarietyEnabled
        {
            get
            {
                // Starts false and becomes true only if every gate passes: a CropId,
                // KnownMethodRightType at ReadWrite, a non-null N main formula code, and a crop
                // found by the crop provider.
                bool isEnabled = false;
                if (this.CropId.HasValue && this.KnownMethodRightType == RightType.ReadWrite)
                {
                    // The null-conditional makes a missing FertiPlotNResult count the same as a
                    // null formula code, leaving variety disabled.
                    if (this.FertiPlotNResult?.MainFormulaCode != null)
                    {
                        LookupCrop crop = this.LookupCropDataProvider.GetEntity(this.CropId.Value);
                        if (crop != null)
                        {
                            // The final answer comes from FertilizingRule.IsVarietyEnabled, which
                            // combines the N main formula code with the crop's
                            // FertiCropNeedsKindCode.
                            isEnabled = FertilizingRule.IsVarietyEnabled(this.FertiPlotNResult.MainFormulaCode, crop.FertiCropNeedsKindCode);
                        }
                    }
                }
                return isEnabled;
            }
        }
        
        /// <summary>
        /// Gets the YieldRightType
        /// </summary>
        [DependOn("KnownMethodRightType")]
        public RightType YieldRightType
        {
            get
            {
                // Yield rights follow KnownMethodRightType directly: ReadWrite when there is no
                // unknown-method cause, None otherwise.
                return this.KnownMethodRightType;
            }
        }
        
        /// <summary>
        /// Gets the IsCalculatedCanolaNBalanceStart
        /// </summary>
        [DependOn("CanolaNBalanceStartNAbsKind")]
        public RightType CalculatedCanolaNBalanceStartRightType
        {
            get
            {
                // The three canola start-balance rights each turn on one value of
                // CanolaNBalanceStartNAbsKind (Calculated, FullMeasured or Estimated), so at most
                // one of them is ReadWrite at a time.
                if (this.CanolaNBalanceStartNAbsKind == FertiDataSourceKind.Calculated)
                {
                    return RightType.ReadWrite;
                }
                return RightType.None;
            }
        }
        
        /// <summary>
        /// Gets the IsMeasuredCanolaNBalanceStart
        /// </summary>
        [DependOn("CanolaNBalanceStartNAbsKind")]
        public RightType MeasuredCanolaNBalanceStartRightType
        {
            get
            {
                if (this.CanolaNBalanceStartNAbsKind == FertiDataSourceKind.FullMeasured)
                {
                    return RightType.ReadWrite;
                }
                return RightType.None;
            }
        }
        
        /// <summary>
        /// Gets the IsEstimatedCanolaNBalanceStart
        /// </summary>
        [DependOn("CanolaNBalanceStartNAbsKind")]
        public RightType EstimatedCanolaNBalanceStartRightType
        {
            get
            {
                if (this.CanolaNBalanceStartNAbsKind == FertiDataSourceKind.Estimated)
                {
                    return RightType.ReadWrite;
                }
                return RightType.None;
            }
        }
        
        /// <summary>
        /// Gets the IsAbsorbedCanolaN
        /// </summary>
        [DependOn("CanolaNBalanceStartNAbsKind")]
        public RightType AbsorbedCanolaNRightType
        {
            get
            {
                // Three outcomes: FullMeasured gives ReadWrite, Estimated gives Read, and
                // Calculated or any other kind gives None.
                if (this.CanolaNBalanceStartNAbsKind == FertiDataSourceKind.FullMeasured)
                {
                    return RightType.ReadWrite;
                }
                if (this.CanolaNBalanceStartNAbsKind == FertiDataSourceKind.Estimated)
                {
                    return RightType.Read;
                }
                return RightType.None;
            }
        }
        
        /// <summary>
        /// Gets the IsCalculatedCerealNBalanceStart
        /// </summary>
        [DependOn("CerealsNBalanceStartNAbsKind")]
        public RightType CalculatedCerealNBalanceStartRightType
        {
            get
            {
                // The cereal and LIN start balances have only Calculated and FullMeasured rights,
                // so any other kind, such as Estimated, leaves both rights of a pair at None.
                if (this.CerealsNBalanceStartNAbsKind == FertiDataSourceKind.Calculated)
                {
                    return RightType.ReadWrite;
                }
                return RightType.None;
            }
        }
        
        /// <summary>
        /// Gets the IsMeasuredCerealNBalanceStart
        /// </summary>
        [DependOn("CerealsNBalanceStartNAbsKind")]
        public RightType MeasuredCerealNBalanceStartRightType
        {
            get
            {
                if (this.CerealsNBalanceStartNAbsKind == FertiDataSourceKind.FullMeasured)
                {
                    return RightType.ReadWrite;
                }
                return RightType.None;
            }
        }
        
        /// <summary>
        /// Gets the IsCalculatedLinNBalanceStart
        /// </summary>
        [DependOn("LinNBalanceStartNAbsKind")]
        public RightType CalculatedLinNBalanceStartRightType
        {
            get
            {
                if (this.LinNBalanceStartNAbsKind == FertiDataSourceKind.Calculated)
                {
                    return RightType.ReadWrite;
                }
                return RightType.None;
            }
        }
        
        /// <summary>
        /// Gets the IsMeasuredLinNBalanceStart
        /// </summary>
        [DependOn("LinNBalanceStartNAbsKind")]
        public RightType MeasuredLinNBalanceStartRightType
        {
            get
            {
                if (this.LinNBalanceStartNAbsKind == FertiDataSourceKind.FullMeasured)
                {
                    return RightType.ReadWrite;
                }
                return RightType.None;
            }
        }
        
        /// <summary>
        /// Gets the right of UnknownMethodRight
        /// </summary>
        [DependOn("UnknownMethodCause")]
        public RightType UnknownMethodRightType
        {
            get
            {
                // UnknownMethodRightType and KnownMethodRightType are exact complements: for every
                // UnknownMethodCause value, one is ReadWrite and the other None.
                if (this.UnknownMethodCause != UnknownMethodCause.None)
                {
                    return RightType.ReadWrite;
                }
                return RightType.None;
            }
        }
        
        /// <summary>
        /// Gets the right of KnownMethodRight
        /// </summary>
        [DependOn("UnknownMethodCause")]
        public RightType KnownMethodRightType
        {
            get
            {
                // Many rights in this class read this value, so setting UnknownMethodCause to
                // anything but None hides or locks the description tab, residues, variety, yield
                // and OAD tab together.
                if (this.UnknownMethodCause != UnknownMethodCause.None)
                {
                    return RightType.None;
                }
                return RightType.ReadWrite;
            }
        }
        
        /// <summary>
        /// Gets the right of OADTabRight
        /// </summary>
        [DependOn("KnownMethodRightType")]
        public RightType OADTabRightType
        {
            get
            {
                // Function "212" must exist with a right other than None, and the method must be
                // known. GetFunction is called twice for the same code, and the null test is what
                // protects the second call.
                if (FunctionManager.Instance.GetFunction("212") != null && this.KnownMethodRightType == RightType.ReadWrite && FunctionManager.Instance.GetFunction("212").RightType != RightType.None)
                {
                    // The tab then opens only if at least one of the three ExchangeExportSettings
                    // flags read here equals 1. Evaluation stops at the first match, and
                    // GetSettings is called again for each flag tested.
                    if (SettingsManager.GetSettings<ExchangeExportSettings>().IsFarmstar == 1 || SettingsManager.GetSettings<ExchangeExportSettings>().IsAirinov == 1 || SettingsManager.GetSettings<ExchangeExportSettings>().IsAbelio == 1)
                    {
                        return RightType.ReadWrite;
                    }
                    return RightType.None;
                }
                return RightType.None;
            }
        }
        #endregion
    }
}
