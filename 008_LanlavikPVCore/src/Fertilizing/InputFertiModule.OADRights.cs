/*
 * Computes the rights (RightType values Writable, Denied or Undefined) that the fertilizing input
 * module exposes to its view, and runs the fertilizing and spreading-book diagnosis commands. Most
 * rights combine a function-right lookup through FunctionManager, a settings flag from
 * SettingsManager, the grouped-input state and the current item's crop. The crop is resolved
 * through LookupCropDataProvider to a LookupCrop, then through GetLookupFertiCrop to a
 * LookupFertiCrop whose Code is matched against fixed lists. DependOn attributes name the paths
 * whose changes make a right be re-evaluated, and each getter recomputes from scratch,
 * data-provider lookups included, on every read. Both command handlers first save through the
 * manager and continue only when that save succeeds.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Timers;

using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Entities;
using Lanlavik.PV.Common.Fertilizing;
using Lanlavik.PV.Common.List.Crop;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Common.Weather;
using Lanlavik.PV.Core.Action;
using Lanlavik.PV.Core.Fertilizing.InputFerti;
using Lanlavik.PV.Core.List.Crop;
using Lanlavik.PV.Core.Parcels.Plot;
using Lanlavik.PV.Core.Settings;
using Lanlavik.PV.Core.UIEntityForm;
using Lanlavik.PV.Engine.Diagnosis;
using Lanlavik.Rights;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;
using Lanlavik.Windows.Input;
using Lanlavik.Windows.Rights;

namespace Lanlavik.PV.Core.Fertilizing
{
    /// <summary>
    /// Le Module principal d'apport des parcelles
    /// </summary>
    public partial class InputFertiModule : PVModule<FertiPlot, FertiPlotView>, IEnvironmentInfo, IActionModal<InputFertiModule, FertiPlot, FertiPlotView>
    {
        #region Diag Properties

        #region Diag Fertilizing

        /// <summary>
        /// Exécution de la commande de diagnostic fertilisation
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private static void FertiDiagnosisCommandProperty_Execute(object sender, ViewCommandExecutedEventArgs<InputFertiModule> e)
        {
            // The diagnosis runs only when saving the pending edits returns true. On a false
            // result nothing on the view is changed.
            if (e.EntityView.Manager.SaveExecutedDefault(sender))
            {
                // Affichage du diagnostic fertilisation
                e.EntityView.SortByDiagnosisColumn = true;

                // Affichage de la grille de diag
                e.EntityView.CurrentDiagnosis = InputFertiModule.FertiDiagnosisKind;

                // Ajout du diag OAD à la grille de diag si le diag est fait dans Farmstar
                Function oadFunction = FunctionManager.Instance.GetFunction("212");
                // The OAD kind is OR-ed into the kind already set, so the fertilizing diagnosis
                // still runs and the OAD one is added to it. This needs function "212" to exist
                // with a defined right and the exchange settings IsFarmstar flag to equal 1.
                // Unlike HasOADRight, the other two provider flags are not consulted here.
                if (oadFunction != null
                    && oadFunction.RightType != RightType.Undefined
                    && SettingsManager.GetSettings<ExchangeExportSettings>().IsFarmstar == 1)
                {
                    // ajout du diag OAD au diag standard
                    e.EntityView.CurrentDiagnosis |= DiagnosisKind.Oad;                    
                }

                // Category and validation kind are set before RunDiagnosis so the run sees them.
                // This command always uses the WithoutDRA validation kind.
                e.EntityView.CurrentDiagnosisCategory = DiagnosisCategory.Fertilizing;
                e.EntityView.CurrentOADValidateFertilizingKind = OADValidateFertilizingKind.WithoutDRA;

                // The combined CurrentDiagnosis is passed, e.g. FertiDiagnosisKind | Oad when the
                // OAD condition held. Sorting by the diagnosis column is switched off again right
                // after the run, so it only applies during the run.
                e.EntityView.RunDiagnosis(e.EntityView.CurrentDiagnosis, DiagnosisLaunchSource.ByDiagCommand);
                e.EntityView.SortByDiagnosisColumn = false;
            }
        }
        #endregion

        #region Cahier d'épandage 
        /// <summary>
        /// Command instance read through GetValue from its SpecificationDiagnosisCommandProperty
        /// registration.
        /// </summary>
        public ViewCommand SpecificationDiagnosisCommand => GetValue<ViewCommand>(SpecificationDiagnosisCommandProperty);

        /// <summary>
        /// Exécution de la commande du cahier d'épandage
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private static void SpecificationDiagnosisCommandProperty_Execute(object sender, ViewCommandExecutedEventArgs<InputFertiModule> e)
        {
            // Same save guard as the fertilizing command. Here no function right or settings flag
            // is consulted, and the kind is always NManureSpecifications.
            if (e.EntityView.Manager.SaveExecutedDefault(sender))
            {
                // Affichage du diagnostic fertilisation
                e.EntityView.SortByDiagnosisColumn = true;

                // Affichage de la grille de diag
                e.EntityView.CurrentDiagnosis = DiagnosisKind.NManureSpecifications;
                // The category must match the kind set just above, so the diagnosis grid shows the
                // spreading-book results rather than the fertilizing category.
                e.EntityView.CurrentDiagnosisCategory = DiagnosisCategory.NManureSpecifications;

                // The run happens before the tab index changes, so the tab switch only takes place
                // after a successful save and a run call.
                e.EntityView.RunDiagnosis(e.EntityView.CurrentDiagnosis, DiagnosisLaunchSource.ByDiagCommand);
                e.EntityView.SortByDiagnosisColumn = false;

                // Affichage de l'onglet Plan de gestion des effluents après exécution du diag de Cahier d'épandage
                e.EntityView.CurrentTabControlIndex = 5;
            }
        }
        #endregion
        #endregion

        #region PlotSettings

        /// <summary>
        /// Récupération des réglages PlotSettings
        /// </summary>
        public static PlotSettings PlotSettings => SettingsManager.GetSettings<PlotSettings>();

        #endregion

        #region ActionSettings

        /// <summary>
        /// Récupération des réglages ActionSettings
        /// </summary>
        public ActionSettings ActionSettings => SettingsManager.GetSettings<ActionSettings>();

        #endregion

        #region FertiFormSettings

        /// <summary>
        /// Récupération des réglages FertiFormSettings
        /// </summary>
        public FertiFormSettings FertiFormSettings => SettingsManager.GetSettings<FertiFormSettings>();

        #endregion

        #region FertiSettings

        /// <summary>
        /// Récupération des réglages FertiSettings
        /// </summary>
        public FertiSettings FertiSettings => SettingsManager.GetSettings<FertiSettings>();

        #endregion

        #region Rights

        #region Séparation Culture/Plot.

        /// <summary>
        /// Séparation Culture/Plot.
        /// </summary>
        public static RightType FranceSpecificRightType
        {
            // The right is inverted. When function "241" exists with a defined right, the result
            // is Denied, otherwise Undefined. Having the function right therefore blocks the field
            // rather than granting it.
            get
            {
                Function fonction = FunctionManager.Instance.GetFunction("241");

                return fonction != null && fonction.RightType != RightType.Undefined ?
                        RightType.Denied :
                        RightType.Undefined;
            }
        }

        #endregion

        #region Environnement

        /// <summary>
        /// Droit de l'onglet environnement
        /// </summary>
        [DependOn("CurrentItems.CurrentPosition")]
        [DependOn("CurrentItems.CurrentItem.FertiPlotDescription.UnknownMethodCause")]
        public RightType EnvironmentTabItemRightType
        {
            get
            {
                // The function right is read on every evaluation, before the other conditions are
                // checked.
                Function fonction = FunctionManager.Instance.GetFunction("223");

                // Writable requires all four conditions: no grouped input, a current item with a
                // description, either IsSPEManureManaged equal to 1 or function "223" with a
                // defined right, and KnownMethodRightType Writable. In grouped input the result is
                // Undefined whatever the settings are.
                if (!States.IsActive(CommonStates.GroupedInputState)
                    && CurrentItems?.CurrentItem?.FertiPlotDescription != null
                    && (PlotSettings.IsSPEManureManaged == 1 || (fonction != null && fonction.RightType != RightType.Undefined))
                    && CurrentItems.CurrentItem.FertiPlotDescription.KnownMethodRightType == RightType.Writable)
                {
                    // Any failed condition, including a null current item or description, falls
                    // through to Undefined.
                    return RightType.Writable;
                }

                return RightType.Undefined;
            }
        }

        #endregion

        #region SPE

        /// <summary>
        /// Droit de la société de mettre à jour le type d'épandage.
        /// </summary>
        public static RightType SPEManureRightType
        {
            // A setting equal to 1 gives Denied and any other value gives Undefined. The two
            // properties below follow the same pattern with their own flags. This one is static
            // because PlotSettings is static.
            get { return PlotSettings.IsSPEManureManaged == 1 ? RightType.Denied : RightType.Undefined; }
        }

        /// <summary>
        /// Droit de la société de mettre à jour la date de début d'épandage.
        /// </summary>
        public RightType SPELiquidManureRightType
        {
            get { return PlotSettings.IsSPELiquidManureManaged == 1 ? RightType.Denied : RightType.Undefined; }
        }

        /// <summary>
        /// Droit de la société de mettre à jour la date de durée maxi d'incorporation.
        /// </summary>
        public RightType SPEOtherRightType
        {
            get { return PlotSettings.IsSPEOtherManaged == 1 ? RightType.Denied : RightType.Undefined; }
        }

        #endregion

        #region OAD

        /// <summary>
        /// Static OAD right: Writable only when HasOADRight holds, otherwise Undefined.
        /// </summary>
        public static RightType OADRightType => HasOADRight() ? RightType.Writable : RightType.Undefined;

        /// <summary>
        /// Indique si la fonction OAD est accessible et qu'un OAD est géré (Farmstar, Airinov ou Abelio)
        /// </summary>
        private static bool HasOADRight()
        {
            // A missing function "212", or one with an Undefined right, returns false before any
            // settings are read.
            Function fonction = FunctionManager.Instance.GetFunction("212");
            if (fonction == null || fonction.RightType == RightType.Undefined)
            {
                return false;
            }

            ExchangeExportSettings exchangeExportSettings = SettingsManager.GetSettings<ExchangeExportSettings>();
            // Any one of the three provider flags equal to 1 is enough.
            return exchangeExportSettings.IsFarmstar == 1
                || exchangeExportSettings.IsAirinov == 1
                || exchangeExportSettings.IsAbelio == 1;
        }

        /// <summary>
        /// OAD : Farmstar/Airinov : Premier tab (données OAD)
        /// </summary>
        [DependOn("CurrentItems.CurrentItem.FertiPlotDescription.KnownMethodRightType")]
        [DependOn("CropDataRightType")]
        public RightType OADTabRightType
        {
            get
            {
                // Combines the static OAD check with the current item. There must be a current
                // item and its method right must be Writable.
                return HasOADRight() 
                       && CurrentItems.CurrentItem != null
                       && CurrentItems.CurrentItem.FertiPlotDescription.KnownMethodRightType == RightType.Writable
                    ? RightType.Writable
                    : RightType.Undefined;
            }
        }

        [DependOn("OADTabRightType")]
        public RightType OADDataRightType
        {
            get
            {
                // Rights are only restricted for a non-empty grouped list whose plots do not share
                // one crop. In that case the field is Writable only if the methods also differ and
                // the first plot has no MainFormulaCode. A null or empty list, or a shared crop,
                // gives Writable. Example: two plots with different crops but the same method give
                // Undefined.
                if (GroupedFertiPlots != null && GroupedFertiPlots.Count != 0 && !FertilizingRule.CheckIfSameCrop(GroupedFertiPlots))
                {
                    // Only the first grouped plot's MainFormulaCode is checked, not the others'.
                    return (!FertiMethodRule.CheckIfSameMethod(GroupedFertiPlots) && GroupedFertiPlots[0].FertiPlotDescription.FertiPlotNResult.MainFormulaCode == null) ?
                        RightType.Writable :
                        RightType.Undefined;

                }
                return RightType.Writable;
            }
        }

        [DependOn("CurrentItems.CurrentItem.OADDescription.OADFertilizingId")]
        [DependOn("CurrentItems.CurrentItem.FertiPlotDescription.CropId")]
        public RightType OADAdditionalDataRightType
        {
            get
            {
                // Nested conditional on OADFertilizingId. With WithDRA, the result depends on
                // IsFarmstarAvailable for the crop. With WithDRAGeneralisation or
                // FarmfirstWithDRA, it is always Writable. Any other id, or null, gives Undefined.
                // Each comparison builds a Guid from the kind's StringValueOf.
                return CurrentItems.CurrentItem.OADDescription.OADFertilizingId != null
                    && (CurrentItems.CurrentItem.OADDescription.OADFertilizingId.Value == new Guid(OADValidateFertilizingKind.WithDRA.StringValueOf())
                        || CurrentItems.CurrentItem.OADDescription.OADFertilizingId.Value == new Guid(OADValidateFertilizingKind.WithDRAGeneralisation.StringValueOf())
                        || CurrentItems.CurrentItem.OADDescription.OADFertilizingId.Value == new Guid(OADValidateFertilizingKind.FarmfirstWithDRA.StringValueOf()))
                    ? CurrentItems.CurrentItem.OADDescription.OADFertilizingId.Value == new Guid(OADValidateFertilizingKind.WithDRA.StringValueOf())
                        ? IsFarmstarAvailable(CurrentItems.CurrentItem.FertiPlotDescription.CropId)
                            ? RightType.Writable
                            : RightType.Undefined
                        : RightType.Writable
                : RightType.Undefined;
            }
        }

        [DependOn("CurrentItems.CurrentItem.OADDescription.OADFertilizingId")]
        [DependOn("CurrentItems.CurrentItem.FertiPlotDescription.CropId")]
        public RightType OADCommandKindRightType
        {
            get
            {
                // Writable only for FarmfirstWithDRA with a crop that resolves through both
                // lookups and whose fertilizing crop code is in the listed set. The && chain
                // short-circuits, so GetLookupFertiCrop is only called once the crop has a
                // non-empty FertiCropId.
                return CurrentItems.CurrentItem.OADDescription.OADFertilizingId != null
                    && CurrentItems.CurrentItem.OADDescription.OADFertilizingId.Value == new Guid(OADValidateFertilizingKind.FarmfirstWithDRA.StringValueOf())
                    && CurrentItems.CurrentItem.FertiPlotDescription.CropId != null
                    && LookupCropDataProvider.GetEntity(CurrentItems.CurrentItem.FertiPlotDescription.CropId.Value) is LookupCrop lookupCrop
                    && !lookupCrop.FertiCropId.IsNullOrEmpty()
                    && GetLookupFertiCrop(lookupCrop) is LookupFertiCrop lookupFertiCrop
                    && new List<string> { "BTAH", "BTAP", "BDH", "BDP", "BTH", "BTP", "OHBR", "OPBR", "OH", "OP", "TRITIH", "TRITIP" }.Contains(lookupFertiCrop.Code)
                    ? RightType.Writable
                    : RightType.Undefined;
            }
        }

        [DependOn("CurrentItems.CurrentItem.OADDescription.OADFertilizingId")]
        [DependOn("CurrentItems.CurrentItem.FertiPlotDescription.CropId")]
        [DependOn("CurrentItems.CurrentItem.OADDescription.OADFarmstarVariety")]
        public RightType OADVarietyOutletRightType
        {
            get
            {
                // There are three outcomes. It is Undefined when the WithDRA, crop or code
                // conditions fail. For a qualifying crop it is Writable when OADFarmstarVariety is
                // set and Denied when it is null, which is why OADFarmstarVariety is also a
                // dependency.
                return CurrentItems.CurrentItem.OADDescription.OADFertilizingId != null
                    && CurrentItems.CurrentItem.OADDescription.OADFertilizingId.Value == new Guid(OADValidateFertilizingKind.WithDRA.StringValueOf())
                    && CurrentItems.CurrentItem.FertiPlotDescription.CropId != null
                    && LookupCropDataProvider.GetEntity(CurrentItems.CurrentItem.FertiPlotDescription.CropId.Value) is LookupCrop lookupCrop
                    && !lookupCrop.FertiCropId.IsNullOrEmpty()
                    && GetLookupFertiCrop(lookupCrop) is LookupFertiCrop lookupFertiCrop
                    && new List<string> { "BTAH", "BTH", "OHBR", "OH" }.Contains(lookupFertiCrop.Code)
                    ? CurrentItems.CurrentItem.OADDescription.OADFarmstarVariety != null 
                      ? RightType.Writable 
                      : RightType.Denied
                    : RightType.Undefined;
            }
        }

        /// <summary>
        /// Shared by the OAD rights and IsFarmstarAvailable to turn a LookupCrop into its
        /// fertilizing crop. Callers check FertiCropId for emptiness before calling it.
        /// </summary>
        private LookupFertiCrop GetLookupFertiCrop(LookupCrop lookupCrop)
        {
            // The filter loads only the single id in FertiCropId, limited to Agricultural data at
            // List loading level.
            BusinessResult<IEnumerable<LookupFertiCrop>> getEntitiesResult = LookupFertiCropDataProvider.GetEntities(
                new LookupFertiCropFilter
                {
                    IdsToLoad = new HashSet<Guid> { lookupCrop.FertiCropId},
                    DataKinds = DataKinds.Agricultural,
                    LoadingLevel = LoadingLevel.List
                });

            // Returns the first loaded entity when CheckBusinessResult accepts the result,
            // otherwise null. Every caller treats null as no match, giving Undefined or false.
            return CheckBusinessResult(getEntitiesResult) ? getEntitiesResult.Value.FirstOrDefault() : null;
        }

        [DependOn("CurrentItems.CurrentItem.OADDescription.OADFertilizingId")]
        [DependOn("CurrentItems.CurrentItem.FertiPlotDescription.CropId")]
        public RightType OADAbelioOptionRightType
        {
            get
            {
                // Checks the LookupCrop's BotanicalSpeciesId directly against the numeric list, so
                // no fertilizing crop is loaded for this right. Only WithDRAGeneralisation
                // qualifies.
                return CurrentItems.CurrentItem.OADDescription.OADFertilizingId != null
                    && CurrentItems.CurrentItem.OADDescription.OADFertilizingId.Value == new Guid(OADValidateFertilizingKind.WithDRAGeneralisation.StringValueOf())
                    && CurrentItems.CurrentItem.FertiPlotDescription.CropId != null
                    && LookupCropDataProvider.GetEntity(CurrentItems.CurrentItem.FertiPlotDescription.CropId.Value) is LookupCrop lookupCrop
                    && new List<int> {52, 53, 287, 405}.Contains(lookupCrop.BotanicalSpeciesId)
                    ? RightType.Writable
                    : RightType.Undefined;
            }
        }

        [DependOn("CurrentItems.CurrentItem.FertiPlotDescription.FertiPlotNResult.MainFormulaCode")]
        [DependOn("CurrentItems.CurrentItem.OADDescription.OADFertilizingId.Value")]
        [DependOn("CurrentItems.CurrentItem.FertiPlotDescription.CropId")]
        public RightType FrostRivenPulseCropAssociatedRightType
        {
            get
            {
                // There are two independent routes to Writable, and either is enough. The first
                // uses the N result formula code together with the species and family check. The
                // second needs WithDRA and a fertilizing crop code of "COLZH". With no item,
                // description or crop id, the result is Undefined.
                if (CurrentItems.CurrentItem != null
                    && CurrentItems.CurrentItem.FertiPlotDescription != null
                    && CurrentItems.CurrentItem.FertiPlotDescription.CropId != null)
                {
                    /*Si le code de règle de l'OAD est azote principal egal à F_X_NF ou F_X_LOR 
                     * Et l'espèce botanique de la culture de la parcelle choisie correspond au code de l'OADESPECE (COLZG, COLZF, COLZS) 
                     * et la famille est WINTER*/
                    if ((CurrentItems.CurrentItem.FertiPlotDescription.FertiPlotNResult.MainFormulaCode == FertiMainFormulaCode.F_X_NF
                         || CurrentItems.CurrentItem.FertiPlotDescription.FertiPlotNResult.MainFormulaCode == FertiMainFormulaCode.F_X_LOR)
                        && CurrentItems.CurrentItem.FertiPlotDescription.BotanicalSpeciesContainsCrop(new List<string> {"COLZG", "COLZF", "COLZS"}, "WINTER", CurrentItems.CurrentItem.FertiPlotDescription.CropId.Value))
                    {
                        return RightType.Writable;
                    }

                    // Reached only when the first route fails. Unlike the other OAD rights,
                    // OADDescription is null-checked here.
                    if (CurrentItems.CurrentItem.OADDescription != null 
                        && CurrentItems.CurrentItem.OADDescription.OADFertilizingId != null 
                        && CurrentItems.CurrentItem.OADDescription.OADFertilizingId.Value == new Guid(OADValidateFertilizingKind.WithDRA.StringValueOf())
                        && LookupCropDataProvider.GetEntity(CurrentItems.CurrentItem.FertiPlotDescription.CropId.Value) is LookupCrop lookupCrop
                        && !lookupCrop.FertiCropId.IsNullOrEmpty()
                        && GetLookupFertiCrop(lookupCrop) is LookupFertiCrop lookupFertiCrop
                        && lookupFertiCrop.Code == "COLZH")
                    {
                        return RightType.Writable;
                    }
                }

                return RightType.Undefined;
            }
        }

        [DependOn("CurrentItems.CurrentItem.OADDescription.OADFertilizingId")]
        [DependOn("CurrentItems.CurrentItem.FertiPlotDescription.CropId")]
        public RightType OADFarmstarEcoRightType
        {
            get
            {
                // The pattern match skips the lookup when CropId is null, leaving lookupCrop null.
                LookupCrop lookupCrop = null;
                if (CurrentItems.CurrentItem.FertiPlotDescription.CropId is Guid cropId)
                {
                    lookupCrop = LookupCropDataProvider.GetEntity(cropId);
                }

                // An unknown crop or an empty FertiCropId stops before GetLookupFertiCrop, so no
                // fertilizing-crop load is made.
                if (lookupCrop == null || lookupCrop.FertiCropId.IsNullOrEmpty())
                {
                    return RightType.Undefined;
                }

                var lookupFertiCrop = GetLookupFertiCrop(lookupCrop);

                // Writable needs WithDRA, a loaded fertilizing crop and a code in the four-entry
                // list.
                if (CurrentItems.CurrentItem.OADDescription.OADFertilizingId != null &&
                    CurrentItems.CurrentItem.OADDescription.OADFertilizingId.Value == new Guid(OADValidateFertilizingKind.WithDRA.StringValueOf()) &&
                    lookupFertiCrop != null &&
                    new List<string> { "BDH", "BTAH", "BTH", "COLZH" }.Contains(lookupFertiCrop.Code))
                {
                    return RightType.Writable;
                }

                return RightType.Undefined;
            }
        }

        [DependOn("CurrentItems.CurrentItem.OADDescription.OADFertilizingId")]
        [DependOn("CurrentItems.CurrentItem.FertiPlotDescription.CropId")]
        public RightType OADFarmstarRapeseedFertiCropRightType
        {
            get
            {
                // Same resolution steps as OADFarmstarEcoRightType above. Only the final code test
                // differs.
                LookupCrop lookupCrop = null;
                if (CurrentItems.CurrentItem.FertiPlotDescription.CropId is Guid cropId)
                {
                    lookupCrop = LookupCropDataProvider.GetEntity(cropId);
                }

                if (lookupCrop == null || lookupCrop.FertiCropId.IsNullOrEmpty())
                {
                    return RightType.Undefined;
                }
                
                var lookupFertiCrop = GetLookupFertiCrop(lookupCrop);

                // The null check on lookupFertiCrop comes before Code.Equals, so a failed load
                // gives Undefined rather than reaching the call.
                return CurrentItems.CurrentItem.OADDescription.OADFertilizingId != null &&
                    CurrentItems.CurrentItem.OADDescription.OADFertilizingId.Value == new Guid(OADValidateFertilizingKind.WithDRA.StringValueOf()) &&
                    lookupFertiCrop != null &&
                    lookupFertiCrop.Code.Equals("COLZH")
                    ? RightType.Writable
                    : RightType.Undefined;
            }
        }

        /// <summary>
        /// Denied only when OADFarmstarCropAssociatedId equals No. Any other value gives Writable.
        /// </summary>
        [DependOn("CurrentItems.CurrentItem.OADDescription.OADFarmstarCropAssociatedId")]
        public RightType OADFarmstarRecoveryEstimateRightType => CurrentItems.CurrentItem.OADDescription.OADFarmstarCropAssociatedId == FarmstarCropAssociated.No ? RightType.Denied : RightType.Writable;

        [DependOn("CurrentItems.CurrentItem.FertiPlotDescription.FertiPlotNResult.MainFormulaCode")]
        [DependOn("CurrentItems.CurrentItem.OADDescription.OADFertilizingId")]
        [DependOn("CurrentItems.CurrentItem.FertiPlotDescription.CropId")]
        public RightType Previous10HarvestYearsOnOADTabRightType
        {
            // The cheaper id and formula-code tests come before IsFarmstarAvailable. Because of
            // short-circuiting, the crop lookups only run when those tests pass.
            get
            {
                /*Si le code de règle de l'OAD est F_X_GBRET_GC 
                    Et l'espèce botanique de la culture de la parcelle choisie n'est pas VIDE 
                        Et le référentiel lié à la culture  est BASI 
                            Et l'option de validation de l'OAD est avec DRA 
                                Alors on affiche les rdt des 10 dernières années*/
                if (CurrentItems.CurrentItem.OADDescription.OADFertilizingId != null &&
                    CurrentItems.CurrentItem.OADDescription.OADFertilizingId.Value == new Guid(OADValidateFertilizingKind.WithDRA.StringValueOf()) &&
                    CurrentItems.CurrentItem.FertiPlotDescription.FertiPlotNResult.MainFormulaCode == FertiMainFormulaCode.F_X_GBRET_GC &&
                    IsFarmstarAvailable(CurrentItems.CurrentItem.FertiPlotDescription.CropId))
                {
                    return RightType.Writable;
                }

                return RightType.Undefined;
            }
        }

        /// <summary>
        /// Droit des données Farmstar hors saisie groupée
        /// </summary>
        [DependOn("CurrentItems.CurrentItem.OADDescription.OADFertilizingId")]
        public RightType OADFarmstarGroupedRightType => States.IsActive(CommonStates.GroupedInputState) ? RightType.Undefined : RightType.Writable;

        /// <summary>
        /// Droit des données Farmstar lorsque la culture n'est pas gérée par Farmstar
        /// </summary>
        [DependOn("CurrentItems.CurrentItem.OADDescription.OADFertilizingId")]
        [DependOn("CurrentItems.CurrentItem.FertiPlotDescription.CropId")]
        public RightType OADFarmstarDataRightType
        {
            get
            {
                // Only WithDRA is considered. Any other id or null gives Undefined.
                if (CurrentItems.CurrentItem.OADDescription.OADFertilizingId != null &&
                    CurrentItems.CurrentItem.OADDescription.OADFertilizingId.Value == new Guid(OADValidateFertilizingKind.WithDRA.StringValueOf()))
                {
                    // The right is inverted: Writable when the crop is not covered by
                    // IsFarmstarAvailable, Undefined when it is. Example: under WithDRA, a crop
                    // with an empty FertiCropId makes this field Writable.
                    return IsFarmstarAvailable(CurrentItems.CurrentItem.FertiPlotDescription.CropId)
                        ? RightType.Undefined
                        : RightType.Writable;
                }

                return RightType.Undefined;
            }
        }

        /// <summary>
        /// Indique si la culture fertilisation liée à la culture est gérée par Farmstar
        /// </summary>
        private bool IsFarmstarAvailable(Guid? cropId)
        {
            // Returns false for a null id, an unknown crop, an empty FertiCropId or a failed
            // fertilizing-crop load. Otherwise it tests whether the code belongs to
            // _farmstarCropCodes.
            LookupCrop lookupCrop = null;
            if (cropId.HasValue)
            {
                lookupCrop = LookupCropDataProvider.GetEntity(cropId.Value);
            }

            if (lookupCrop == null || lookupCrop.FertiCropId.IsNullOrEmpty())
            {
                return false;
            }

            LookupFertiCrop lookupFertiCrop = GetLookupFertiCrop(lookupCrop);

            return lookupFertiCrop != null && _farmstarCropCodes.Contains(lookupFertiCrop.Code);
        }
        #endregion

        #endregion

        #region Grouped & Origine crop

        /// <summary>
        /// 
        /// </summary>
        [DependOn("CurrentItems.CurrentItem.FertiPlotDescription.UnknownMethodCause")]
        [DependOn("CurrentItems.CurrentItem.FertiPlotDescription.FertiPlotNResult.MethodCode")]
        public RightType UndersownCropRightType
        {
            get
            {
                // A null current item or description gives a null entity and so Undefined.
                FertiPlotDescriptionView entity = CurrentItems.CurrentItem?.FertiPlotDescription;
                // IsGBRETDerobeeMethod is checked before every other condition, so a matching
                // method code makes the field Undefined even when all the checks below would pass.
                if (entity == null || FertiMethodRule.IsGBRETDerobeeMethod(entity.FertiPlotNResult?.MethodCode))
                {
                    return RightType.Undefined;
                }

                // All five conditions must hold: DataCropRightType not Undefined,
                // UnknownMethodCause equal to No, an undersown crop already set or
                // IsUndersownCropsManaged equal to 1, not (setting 0 in grouped input), and an
                // Interculture attachment kind. Example: with the setting at 0, an existing
                // undersown crop is Writable outside grouped input but Undefined inside it.
                if (DataCropRightType != RightType.Undefined
                    && entity.UnknownMethodCause == UnknownMethodCause.No
                    && (!entity.UndersownCropId.IsNullOrEmpty() || PlotSettings.IsUndersownCropsManaged == 1)
                    && !(PlotSettings.IsUndersownCropsManaged == 0 && States.IsActive(CommonStates.GroupedInputState))
                    && GetAttachmentKind(entity.CropId) == AttachmentKind.Interculture)
                {
                    return RightType.Writable;
                }
                // Pas d'intercalaire tant que l'espèce botanique n'est pas déterminée (pas de méthode connue ou espèce botanique pas gérée dans ENO)
                return RightType.Undefined;
            }
        }

        /// <summary>
        /// Resolves the crop's AttachmentKind through LookupCropDataProvider.
        /// </summary>
        private AttachmentKind GetAttachmentKind(Guid? cropId)
        {
            if (cropId.HasValue)
            {
                LookupCrop lookupCrop = LookupCropDataProvider.GetEntity(cropId.Value);
                if (lookupCrop != null)
                {
                    return lookupCrop.AttachmentKind;
                }
            }

            // A null id or an unknown crop returns the enum's default value rather than throwing.
            return default(AttachmentKind);
        }
        #endregion

        #region Grouped input
        /// <summary>
        /// Complement of SoilKindRightType: Writable exactly when the soil kind right is Undefined,
        /// that is, when grouped plots differ.
        /// </summary>
        [DependOn("SoilKindRightType")]
        public RightType InfoSoilRightType => SoilKindRightType == RightType.Undefined ? RightType.Writable : RightType.Undefined;

        /// <summary>
        /// Droit de façade sur la sol.
        /// </summary>
        public RightType SoilKindRightType
        {
            get
            {
                // Undefined only in grouped input when the grouped plots differ in crop, soil kind
                // or level-2 region. Outside grouped input the result is Writable. The || chain
                // short-circuits left to right, so the city dictionary is only built when crop and
                // soil kind already match.
                if (States.IsActive(CommonStates.GroupedInputState) && 
                    (FertilizingRule.CheckIfSameCrop(GroupedFertiPlots)==false || 
                    FertilizingRule.CheckIfSameSoilKind(GroupedFertiPlots) == false ||
                    FertilizingRule.CheckHaveSameRegionLevel2(GroupedFertiPlots, GetCityDictionary(GroupedFertiPlots)) == false))
                {
                    return RightType.Undefined;
                }

                return RightType.Writable;
            }
        }
        #endregion 

    }
}
