/*
 * Computed, display-only properties of the fertilization plot view. They produce localized
 * warnings and labels, icon ids, totals over the meadow farming modes, right types that decide
 * whether a field can be edited, and background strings. Each computed property names the
 * properties it reads in DependOn attributes. The static constructor wires the Changing events of
 * soil-analysis, irrigation, yield and date properties to instance handlers, and the Initialized
 * handler turns on error navigation for the meadow modes list. GetFertiPlotResult copies one
 * element's result view into a new result entity by reflection.
 */
using Lanlavik.PV.Common.Fertilizing;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Lanlavik.Rights;
using Lanlavik.Windows.Rights;
using Lanlavik.ComponentModel;
using Lanlavik.PV.Common;
using Lanlavik.PV.Core.Map.Representation;
using Lanlavik.PV.Common.Map.Representation;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.Data;
using Lanlavik.Progiciel.Data.PostalAddress;
using Lanlavik.PV.Core.Location;
using Lanlavik.PV.Core.List.Crop;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;
using Lanlavik.PV.Common.List.Crop;

namespace Lanlavik.PV.Core.Fertilizing.InputFerti
{
    public partial class FertiPlotDescriptionView : EntityViewBase<FertiPlotDescription>
    {
        #region Properties

        /// <summary>
        /// Message d'information pour l'absence de culture ou de methode de fertilisation
        /// </summary>
        [DependOn(nameof(UnknownMethodCause))]
        public string UnknownMethodMessage
        {
            get
            {
                // The message starts empty, so a cause the switch does not list returns an empty
                // string. So does a FERTI_CROP_UNDEFINED case with no crop id or with an unknown
                // crop.
                string message = string.Empty;
                switch (UnknownMethodCause)
                {
                    case UnknownMethodCause.CROP_UNDEFINED:
                        // The right on function "241" picks which of the two crop-empty resource
                        // keys is shown: any right other than None selects the first key.
                        if (FunctionManager.Instance.GetFunction("241").RightType != RightType.None)
                        {
                            message = ApplicationResources.Instance.GetString("Core.Fertilizing.Message.CropEmptyWarning");
                        }
                        else
                        {
                            message = ApplicationResources.Instance.GetString("Core.Fertilizing.Message.InternationalCropEmptyWarning");
                        }
                        break;
                    case UnknownMethodCause.FERTI_CROP_UNDEFINED:
                        if (!CropId.IsNullOrEmpty())
                        {
                            string[] parameters = new string[1];
                            // The crop is looked up by id with FirstOrDefault over every lookup
                            // crop entity, so an id with no match leaves the message empty rather
                            // than failing.
                            var lookupCrop = LookupCropDataProvider.GetEntities().FirstOrDefault(lookupCrop1 => lookupCrop1.Id == this.CropId);
                            if (lookupCrop != null)
                            {
                                parameters[0] = lookupCrop.Name;
                                // The crop name is the single format parameter passed with the
                                // resource key.
                                message = ApplicationResources.Instance.GetString("Core.Fertilizing.%Activity%.Message.FertiCropEmptyWarning", parameters);
                            }
                        }
                        break;
                    case UnknownMethodCause.CROP_UNDEFINE_METHOD:
                        // With no crop id this case gives the same two-way warning as
                        // CROP_UNDEFINED. Once a crop is set, it shows the undefined-method
                        // warning instead.
                        if (CropId.IsNullOrEmpty())
                        {
                            if (FunctionManager.Instance.GetFunction("241").RightType != RightType.None)
                            {
                                message = ApplicationResources.Instance.GetString("Core.Fertilizing.Message.CropEmptyWarning");
                            }
                            else
                            {
                                message = ApplicationResources.Instance.GetString("Core.Fertilizing.Message.InternationalCropEmptyWarning");
                            }
                        }
                        else
                        {
                            message = ApplicationResources.Instance.GetString("Core.Fertilizing.Message.CropUndefinedMethodWarning");

                        }
                        break;
                }

                return message;
            }
        }

        /// <summary>
        /// The total is declared dependent on both the yield and the yield rate of any item in the
        /// collection, so a change to either is listed as affecting it.
        /// </summary>
        [DependOn(nameof(FertiPlotDescription.MeadowFarmingModes) + "[AnyItems]." + nameof(MeadowFarmingModeView.MeadowFarmingModeYieldRate))]
        [DependOn(nameof(FertiPlotDescription.MeadowFarmingModes) + "[AnyItems]." + nameof(MeadowFarmingModeView.MeadowFarmingModeYield))]
        public decimal MeadowFarmingModeYieldTotal
        {
            get 
            {
                // This sums only the items whose yield has a value and skips nulls. For example,
                // yields 3.5, null and 2 give 5.5. A null or empty collection gives 0.
                decimal yield = 0;

                if (MeadowFarmingModes != null)
                {
                    foreach (MeadowFarmingModeView meadowFarmingMode in MeadowFarmingModes)
                    {
                        if (meadowFarmingMode.MeadowFarmingModeYield != null)
                        {
                            yield = yield + meadowFarmingMode.MeadowFarmingModeYield.Value;
                        }
                    }
                }
                return yield;
            }
        }

        [DependOn(nameof(FertiPlotDescription.MeadowFarmingModes) + "[AnyItems]." + nameof(MeadowFarmingModeView.MeadowFarmingModeYieldRate))]
        public decimal MeadowFarmingModeYieldRateTotal
        {
            get 
            {
                // This works the same way as the yield total but over the rates. For example,
                // rates 40, null and 60 give 100. Items without a rate add nothing.
                decimal yieldRate = 0;
                if (MeadowFarmingModes != null)
                {
                    foreach (MeadowFarmingModeView meadowFarmingMode in MeadowFarmingModes)
                    {
                        if (meadowFarmingMode.MeadowFarmingModeYieldRate != null)
                        {
                            yieldRate = yieldRate + meadowFarmingMode.MeadowFarmingModeYieldRate.Value;
                        }
                    }
                }
                return yieldRate;
            }
        }

        [DependOn(nameof(CropSystemId))]
        public string CropSystemMessage
        {
            get { 
                if (!CropSystemId.IsNullOrEmpty())
                {
                    // CropSystemId.Value is read only after the null-or-empty check. An id that
                    // the provider cannot resolve returns an empty string.
                    LookupFertiListData lookupFertiListData = this.LookupFertiListDataDataProvider.GetEntity(CropSystemId.Value);
                    if (lookupFertiListData != null)
                    {
                        // The code is compared exactly and with case sensitivity. Every other code
                        // found in the list, not just one specific value, yields the cereal
                        // message.
                        if (lookupFertiListData.Code == "BREED")
                        {
                            return ApplicationResources.Instance.GetString("Core.Fertilizing.Message.SystemCropBreeding");
                        }
                        else
                        {
                            return ApplicationResources.Instance.GetString("Core.Fertilizing.Message.SystemCropCereal");
                        }
                    }
                }
            return string.Empty;
            }
        }

        [DependOn(nameof(FertiPlotDescription.FertiPlotNResult) + "." + nameof(FertiPlotNResultView.MainFormulaCode))]
        public double ObjectiveYieldLabelWidth
        {
            get
            {
                // This reads MainFormulaCode straight from the N result view. The width is 100
                // only for the F_X_GBRET_PRAIRIE formula and 84 for every other code.
                return FertiPlotNResult.MainFormulaCode == FertiMainFormulaCode.F_X_GBRET_PRAIRIE ? 100 : 84;
            }
        }

        [DependOn(nameof(FertiPlotDescription.PVPlotKind))]
        public string PVPlotKindLabel
        {
            get
            {
                // NEXT has no case here, so it falls to the default, like any other unlisted kind,
                // and shows the main-crop label.
                switch (PVPlotKind)
                {
                    case PVPlotKinds.MAIN:
                        return ApplicationResources.Instance.GetString("Core.Fertilizing.InputFertiForm.MainCrop");
                    case PVPlotKinds.SECONDARY:
                        return ApplicationResources.Instance.GetString("Core.Fertilizing.InputFertiForm.SecondaryCrop");
                    case PVPlotKinds.PREVIOUS:
                        return ApplicationResources.Instance.GetString("Core.Fertilizing.InputFertiForm.PreviousUndersownCrop");
                    default:
                        return ApplicationResources.Instance.GetString("Core.Fertilizing.InputFertiForm.MainCrop");
                }
            }
        }

        [DependOn(nameof(FertiPlotDescription.PVPlotKind))]
        public string PVPlotKindImageId
        {
            get
            {
                // Unlike the label, the icon has a distinct id for NEXT. Unknown kinds still map
                // to the main-plot icon.
                switch (PVPlotKind)
                {
                    case PVPlotKinds.MAIN:
                        return "IconeParcellePrincipale";
                    case PVPlotKinds.SECONDARY:
                        return "IconeParcelleSecondaire";
                    case PVPlotKinds.PREVIOUS:
                        return  "IconeParcellePrecedente";
                    case PVPlotKinds.NEXT:
                        return "IconeParcelleSuivante";
                    default:
                        return "IconeParcellePrincipale";
                }
            }
        }

        [DependOn(nameof(FertiPlotDescription.RemainsDataSourceKind))]
        public string ResidueKindLabel
        {
            get
            {
                // The three checks compare the same enum to distinct values, so at most one
                // matches. Any other data source kind returns an empty string.
                if(IsResiduesCalculated)
                {
                    return ApplicationResources.Instance.GetString("Core.Fertilizing.InputFertiForm.CalculatedResidues");
                }
                else if(IsResiduesEstimated)
                {
                    return ApplicationResources.Instance.GetString("Core.Fertilizing.InputFertiForm.EstimatedResidues");
                }
                else if(IsResiduesAnalyzed)
                {
                    return ApplicationResources.Instance.GetString("Core.Fertilizing.InputFertiForm.AnalyzedResidues");
                }
                return "";
            }
        }

        /// <summary>
        /// These helpers hold the comparisons used by ResidueKindLabel. They carry no DependOn of
        /// their own, because the label depends on RemainsDataSourceKind directly.
        /// </summary>
        private bool IsResiduesCalculated { get { return RemainsDataSourceKind == FertiDataSourceKind.CALC; } }
        private bool IsResiduesEstimated { get { return RemainsDataSourceKind == FertiDataSourceKind.ESTIMATED; } }
        private bool IsResiduesAnalyzed { get { return RemainsDataSourceKind == FertiDataSourceKind.ANALYZE; } }

        // Acces code REGION_NIVEAU2 de la commune de l'exploitation
        public string RegionLevel2Code
        {
            get
            {
                BusinessResult result;
                // The filter carries only the city id. The city is fetched again on every read,
                // and this property declares no DependOn.
                LocationFilter cityFilter = new LocationFilter();
                cityFilter.CityId = CityId;

                City city = Module.InstanceFor<LocationDataProvider>(LocationDataProvider.AppDescription).GetCity(cityFilter, out result);
                // The business result goes through CheckBusinessResult before the city's code is
                // read, so any failure reported by the provider is handled before the city is
                // used.
                CheckBusinessResult(result);
                return city.RegionLevel2Code;
            }
        }

        /// <summary>
        /// Retourne l'object Aspect associé à la culture d'un plot du lot
        /// </summary>
        [DependOn(nameof(CropId))]
        public Aspect Aspect
        {
            get
            {
                // This returns null when there is no crop id or the crop is not found.
                Aspect aspect = null;
                if (!CropId.IsNullOrEmpty())
                {
                    LookupCrop crop = LookupCropDataProvider.GetEntity(CropId.Value);
                    if (crop != null)
                    {
                        // Reading AspectId.Value requires the lookup crop to have an aspect id.
                        // The aspect comes from the AspectDataProvider instance for its context
                        // description.
                        aspect = Module.InstanceFor<AspectDataProvider>(AspectDataProvider.ContextDescription).AspectFromId(crop.AspectId.Value, true);
                    }
                }
                return aspect;
            }
        }

        [DependOn(nameof(OrganicIntakeCount))]
        public RightType OrganicIntakeCountRightType
        {
            // Any intake present (a count above 0) makes the count field ReadOnly. A count of 0 or
            // less gives None.
            get { return OrganicIntakeCount > 0 ? RightType.ReadOnly : RightType.None; }
        }
        [DependOn(nameof(MineralIntakeCount))]
        public RightType MineralIntakeCountRightType
        {
            get { return MineralIntakeCount > 0 ? RightType.ReadOnly : RightType.None; }
        }

        [DependOn(nameof(OrganicIntakeCount))]
        public string OrganicIntakeCountBackground
        {
            // The background switches between two color strings depending on whether any organic
            // intake exists. The mineral variant below works the same way with its own color.
            get { return OrganicIntakeCount > 0 ? "#FF8D7C65" : "#FFF2F2F2"; }
        }
        [DependOn(nameof(MineralIntakeCount))]
        public string MineralIntakeCountBackground
        {
            get { return MineralIntakeCount > 0 ? "#FF5F779B" : "#FFF2F2F2"; }
        }

        [DependOn(nameof(CropId))]
        public string ResiduesLabel
        {
            get
            {
                // GetBotanicalSpeciesCode repeats the crop-id check and returns null for a crop it
                // cannot find, so only a found crop with species code "ZMO" gets the vine-cuttings
                // label. Every other case gets the generic residues label.
                if (!CropId.IsNullOrEmpty())
                {
                    string code = GetBotanicalSpeciesCode();
                    if (!string.IsNullOrEmpty(code))
                    {
                        if (code.Equals("ZMO"))
                        {
                            return Lanlavik.ApplicationResources.Instance.GetString("Core.Fertilizing.InputFertiForm.VineCuttings");
                        }
                    }
                }
                return Lanlavik.ApplicationResources.Instance.GetString("Core.Fertilizing.InputFertiForm.Residues");
            }
        }

        /// <summary>
        /// Gets the botanical species code.
        /// </summary>
        /// <returns></returns>
        private string GetBotanicalSpeciesCode()
        {
            // With no crop id, or with an id the provider does not resolve (handled by the
            // null-conditional operator), the result is null rather than an exception.
            if (CropId.IsNullOrEmpty())
            {
                return null;
            }

            return this.LookupCropDataProvider.GetEntity(this.CropId.Value)?.BotanicalSpeciesCode;
        }

        /// <summary>
        /// Retourne RightType.ReadOnly si PreviousCropId non null et pas CONTREFEUILLE, RightType.ReadWrite si PreviousCropId non null et CONTREFEUILLE, RightType.None sinon.
        /// </summary>
        [DependOn(nameof(PreviousCropId))]
        [DependOn(nameof(PreviousResiduesId))]
        public RightType PreviousYieldResiduesRightType
        {
            get
            {
                // The previous and penultimate crops share one rule through
                // GetYieldResiduesRightType. Each passes its own crop id and residues id.
                return GetYieldResiduesRightType(PreviousCropId, PreviousResiduesId);
            }
        }

        /// <summary>
        /// Retourne RightType.ReadOnly si PenultimateCropId non null et pas CONTREFEUILLE, RightType.ReadWrite si PenultimateCropId non null et CONTREFEUILLE, RightType.None sinon.
        /// </summary>
        [DependOn(nameof(PenultimateCropId))]
        [DependOn(nameof(PenultimateResiduesId))]
        public RightType PenultimateYieldResiduesRightType
        {
            get
            {
                return GetYieldResiduesRightType(PenultimateCropId, PenultimateResiduesId);
            }
        }

        /// <summary>
        /// Retourne RightType.ReadOnly si cropId non null et residuesId pas CONTREFEUILLE, RightType.ReadWrite si cropId non null et residuesId CONTREFEUILLE, RightType.None sinon.
        /// </summary>
        /// <param name="cropId"></param>
        /// <param name="residuesId"></param>
        /// <returns></returns>
        private RightType GetYieldResiduesRightType(Guid? cropId, int? residuesId)
        {
            // The crop's residue right must be exactly ReadWrite. ReadOnly, None or any other
            // value from GetResidueRightType turns the yield-residues field off entirely.
            if (GetResidueRightType(cropId) != RightType.ReadWrite)
            {
                return RightType.None;
            }

            // Past that gate, only residues id 3 makes the field editable. For example, crop right
            // ReadWrite with residues id 3 gives ReadWrite, while residues id 2 or null gives
            // ReadOnly.
            if (residuesId.HasValue && residuesId.Value == 3)
            {
                return RightType.ReadWrite;
            }
            return RightType.ReadOnly;
        }

        /// <summary>
        /// Retourne RightType.ReadWrite si espèce culture Prairie
        /// </summary>
        [DependOn(nameof(CropId))]
        public RightType PastureAgeRightType
        {
            get
            {
                // Grouped input mode disables the field whatever crop is selected, so the lookup
                // below runs only for single-plot entry.
                if (CropId.IsNullOrEmpty() // Si la culture n'est pas renseignée 
                    || Module.States.IsActive(CommonStates.GroupedInputState)) // OU mode de saisie groupée actif
                {
                    return RightType.None;
                }

                // The crop must exist in the lookup before the species check.
                // BotanicalSpeciesContainsCrop receives the two species codes, a null second
                // argument and the current crop id.
                if (LookupCropDataProvider.GetEntity(CropId.Value) != null)
                {
                    if (BotanicalSpeciesContainsCrop(new List<string>
                            {"PPERM", "PTEMP"},
                        null, cropId: CropId.Value)) //Si l'espèce botanique de la culture courante appartient à PPERM ou PTEMP
                    {
                        return RightType.ReadWrite;
                    }
                }

                return RightType.None;
            }
        }
        #endregion

        #region Surcharge
        /// <summary>
        /// The static constructor runs once for the type and subscribes to the static property
        /// descriptors. Each lambda forwards to e.EntityView, so one registration serves every view
        /// instance and routes the event to the view whose property is changing. The seven
        /// soil-analysis properties share AnalysisProperties_Changing.
        /// </summary>
        static FertiPlotDescriptionView()
        {
            FertiPlotDescriptionViewInstance.Initialized += (sender, e) => e.EntityView.FertiPlotDescriptionViewInstance_Initialized(sender, e);
            CECProperty.Changing += (sender, e) => e.EntityView.CECProperty_Changing(sender, e);
            ClayContentProperty.Changing += (sender, e) => e.EntityView.AnalysisProperties_Changing(sender, e);
            CoarseSandProperty.Changing += (sender, e) => e.EntityView.AnalysisProperties_Changing(sender, e);
            CoarseSiltProperty.Changing += (sender, e) => e.EntityView.AnalysisProperties_Changing(sender, e);
            FineSandProperty.Changing += (sender, e) => e.EntityView.AnalysisProperties_Changing(sender, e);
            FineSiltProperty.Changing += (sender, e) => e.EntityView.AnalysisProperties_Changing(sender, e);
            H2OpHProperty.Changing += (sender, e) => e.EntityView.H2OpHProperty_Changing(sender, e);
            IrrigationConcentrationNO3Property.Changing += (sender, e) => e.EntityView.IrrigationConcentrationNO3Property_Changing(sender, e);
            IrrigationQuantityProperty.Changing += (sender, e) => e.EntityView.IrrigationQuantityProperty_Changing(sender, e);
            LittleStoneContentProperty.Changing += (sender, e) => e.EntityView.LittleStoneContentProperty_Changing(sender, e);
            ObjectiveYieldProperty.Changing += (sender, e) => e.EntityView.ObjectiveYieldProperty_Changing(sender, e);
            OrganicMatterProperty.Changing += (sender, e) => e.EntityView.AnalysisProperties_Changing(sender, e);
            PenultimateDestructionDateProperty.Changing += (sender, e) => e.EntityView.PenultimateDestructionDateProperty_Changing(sender, e);
            PreviousDestructionDateProperty.Changing += (sender, e) => e.EntityView.PreviousDestructionDateProperty_Changing(sender, e);
            TotalCaCO3ContentProperty.Changing += (sender, e) => e.EntityView.AnalysisProperties_Changing(sender, e);
            TotalCarbonProperty.Changing += (sender, e) => e.EntityView.AnalysisProperties_Changing(sender, e);
            UndersownCropDestructionDateProperty.Changing += (sender, e) => e.EntityView.UndersownCropDestructionDateProperty_Changing(sender, e);
            UsefulTankProperty.Changing += (sender, e) => e.EntityView.UsefulTankProperty_Changing(sender, e);
            HarvestingDateProperty.Changing += (sender, e) => e.EntityView.HarvestingDateProperty_Changing(sender, e);
            NBalanceStartingDateProperty.Changing += (sender, e) => e.EntityView.NBalanceStartingDateProperty_Changing(sender, e);
            ResiduAnalysisDateProperty.Changing += (sender, e) => e.EntityView.ResiduAnalysisDateProperty_Changing(sender, e);
        }

        private void FertiPlotDescriptionViewInstance_Initialized(object sender, EntityInstancePropertyInitializedEventArgs<FertiPlotDescription, FertiPlotDescriptionView> e)
        {
            // Initialization with the Default trigger does nothing. Only other triggers set
            // CanNavigateOnError, and only when the meadow modes collection exists.
            if (e.Trigger == EntityInstancePropertyInitializedTrigger.Default)
            {
                return;
            }

            if (MeadowFarmingModes != null)
            {
                MeadowFarmingModes.CanNavigateOnError = true;
            }
        }

        #endregion

        public FertiPlotResult GetFertiPlotResult(FertiElements fertiElement)
        {
            // Each element maps to its own result subclass. An element not listed leaves the
            // result null.
            FertiPlotResult fertiPlotResult = null;

            switch (fertiElement)
            {
                case FertiElements.N:
                    fertiPlotResult = new FertiPlotNResult();
                    break;
                case FertiElements.P: 
                    fertiPlotResult = new FertiPlotPResult();
                    break;
                case FertiElements.K: 
                    fertiPlotResult = new FertiPlotKResult();
                    break;
                case FertiElements.MG:
                    fertiPlotResult = new FertiPlotMGResult();
                    break;
                case FertiElements.S: 
                    fertiPlotResult = new FertiPlotSResult();
                    break;
                case FertiElements.CaO: 
                    fertiPlotResult = new FertiPlotCaOResult();
                    break;
            }

            object value;
            // This iterates the public properties of the base FertiPlotResult type, so only those
            // properties are copied. Properties that exist only on a subclass are left at their
            // defaults. Every base property name must also exist as a property of the matching
            // result view type, because GetProperty is called by name and its result is used
            // directly.
            foreach (PropertyInfo propertyInfo in typeof(FertiPlotResult).GetProperties())
            {
                value = null;
                switch (fertiElement)
                {
                    case FertiElements.N: 
                        // The value is read from the element's result view on this instance. For
                        // example, FertiElements.P reads the same-named property of
                        // FertiPlotPResult through FertiPlotPResultView.
                        value = typeof(FertiPlotNResultView).GetProperty(propertyInfo.Name).GetValue(FertiPlotNResult, null);
                        break;
                    case FertiElements.P:
                        value = typeof(FertiPlotPResultView).GetProperty(propertyInfo.Name).GetValue(FertiPlotPResult, null);
                        break;
                    case FertiElements.K: 
                        value = typeof(FertiPlotKResultView).GetProperty(propertyInfo.Name).GetValue(FertiPlotKResult, null);
                        break;
                    case FertiElements.MG: 
                        value = typeof(FertiPlotMGResultView).GetProperty(propertyInfo.Name).GetValue(FertiPlotMGResult, null);
                        break;
                    case FertiElements.S: 
                        value = typeof(FertiPlotSResultView).GetProperty(propertyInfo.Name).GetValue(FertiPlotSResult, null);
                        break;
                    case FertiElements.CaO: 
                        value = typeof(FertiPlotCaOResultView).GetProperty(propertyInfo.Name).GetValue(FertiPlotCaOResult, null);
                        break;
                }

                // The value is assigned as read, so each view property must be assignable to the
                // entity property of the same name. A null view value is copied as null.
                propertyInfo.SetValue(fertiPlotResult, value, null);
            }

            return fertiPlotResult;
        }
    }
}
