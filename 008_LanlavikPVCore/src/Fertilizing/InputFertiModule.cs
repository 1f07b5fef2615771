using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Fertilizing;
using Lanlavik.PV.Common.Map;
using Lanlavik.PV.Common.Map.Config;
using Lanlavik.PV.Common.Right;
using Lanlavik.PV.Core.Action;
using Lanlavik.PV.Core.Parcels;
using Lanlavik.PV.Core.Parcels.Plot;
using Lanlavik.PV.Engine.Fertilizing;
using Lanlavik.Rights;
using Lanlavik.ServiceModel.Configuration;
using Lanlavik.Windows;
using Lanlavik.Windows.Input;
using Lanlavik.Windows.Rights;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Lanlavik.PV.Common.Parcels;
using System.Windows;
using Lanlavik.Progiciel.Data.PostalAddress;
using Lanlavik.PV.Core.Fertilizing.OADValidating;
using Lanlavik.PV.Core.UIEntityForm;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Engine.Diagnosis;
using Lanlavik.PV.UIContracts.Menus;

namespace Lanlavik.PV.Core.Fertilizing
{
    public partial class InputFertiModule : Lanlavik.PV.Core.UIEntityForm.PVModule<FertiPlot, InputFerti.FertiPlotView>, IEnvironmentInfo, IActionModal<InputFertiModule, FertiPlot, InputFerti.FertiPlotView>
    {
        /// <summary>
        /// Met à jour le <see cref="CalculateCurrentAdviceRightType"/> de l'élément courant
        /// </summary>
        internal void UpdateCalculateCurrentAdviceRightType()
        {
            // The calculate command is shown only when an advice is loaded, the configuration is
            // not the base one, function "130" is not consultation-only, and the advice is open
            // (IsClosed equals 0); any other case hides it.
            if (this.CurrentAdvice != null &&
                 this.GetCurrentConfigurationType() != ConfigurationType.BaseConfig &&
                 !FunctionManagerClientHelper.IsRightTypeConsultation(FunctionManager.Instance, "130") &&
                 this.CurrentAdvice?.IsClosed == 0 )
            {
                // With no selected plot the command stays visible but disabled, so the toolbar
                // layout does not shift when the selection empties.
                this.CalculateCurrentAdviceRightType = CurrentItems.SelectedItems.Count == 0 ? RightType.Disabled : RightType.Enabled;
            }
            else
            {
                this.CalculateCurrentAdviceRightType = RightType.Invisible;
            }
        }

        #region AdviceRightType

        /// <summary>
        /// Calcul du droit d'accès sur la fenêtre des conseils 
        /// </summary>
        [PVModuleValueProperty]
        public RightType AdviceRightType
        {
            get { return GetValue(AdviceRightTypeProperty); }
            set { SetValue(AdviceRightTypeProperty, value); }
        }
        #endregion

        #region ClosePreviousAdviceRightType

        /// <summary>
        /// Calcul du droit d'accès sur la fenêtre des conseils 
        /// </summary>
        [PVModuleValueProperty]
        public RightType ClosePreviousAdviceRightType
        {
            get { return GetValue(ClosePreviousAdviceRightTypeProperty); }
            set { SetValue(ClosePreviousAdviceRightTypeProperty, value); }
        }
        #endregion

        #region AdviceInitializationInformation

        public string AdviceInitializationInformation
        {
            get
            {
                return ApplicationResources.Instance.GetString("Core.Fertilizing.%Activity%.InputFertiForm.AdviceInitializationInformation", this.CurrentHarvestYear.YearId);
            }
        }
        #endregion

        #region TotalPlots

        /// <summary>
        /// Nombre de parcelles
        /// </summary>
        public int? TotalPlots
        {
            get { return GetValue(TotalPlotsProperty); }
            set { SetValue(TotalPlotsProperty, value); }
        }
        #endregion

        #region TotalPlotsSelected

        /// <summary>
        /// Nombre de parcelles actuellement sélectionnées sur l'affichage
        /// </summary>
        public int? TotalPlotsSelected
        {
            get { return GetValue(TotalPlotsSelectedProperty); }
            set { SetValue(TotalPlotsSelectedProperty, value); }
        }
        #endregion

        #region TotalSurface

        /// <summary>
        /// Surface totale (il s'agit de la surface de chaque parcelle année pondérée par rapport au faire valoir)
        /// </summary>
        public decimal? TotalSurface
        {
            get { return GetValue(TotalSurfaceProperty); }
            set { SetValue(TotalSurfaceProperty, value); }
        }
        #endregion

        #region TotalSurfaceSelected

        /// <summary>
        /// Surface totale des parcelles année (il s'agit de la surface de chaque parcelle année pondérée par rapport au faire valoir)
        /// </summary>
        public decimal? TotalSurfaceSelected
        {
            get { return GetValue(TotalSurfaceSelectedProperty); }
            set { SetValue(TotalSurfaceSelectedProperty, value); }
        }
        #endregion

        #region TotalSPEManure

        /// <summary>
        /// Somme de toutes les surfaces parcelles année dont la SPE associée est de type "Organiques solides". (Indépendant de la sélection)
        /// </summary>
        public decimal? TotalSPEManure
        {
            get { return GetValue(TotalSPEManureProperty); }
            set { SetValue(TotalSPEManureProperty, value); }
        }
        #endregion

        #region TotalSPEManureSelected

        /// <summary>
        /// Somme des surfaces parcelles année (au faire valoir) dont la SPE associée est de type "Organiques solides"
        /// </summary>
        public decimal? TotalSPEManureSelected
        {
            get { return GetValue(TotalSPEManureSelectedProperty); }
            set { SetValue(TotalSPEManureSelectedProperty, value); }
        }


        #endregion

        #region TotalSPELiquidManure

        /// <summary>
        /// Somme de toutes les surfaces parcelles année dont la SPE associée est de type "Organiques liquides". (Indépendant de la sélection)
        /// </summary>
        public decimal? TotalSPELiquidManure
        {
            get { return GetValue(TotalSPELiquidManureProperty); }
            set { SetValue(TotalSPELiquidManureProperty, value); }
        }
        #endregion

        #region TotalSPELiquidManureSelected

        /// <summary>
        /// Somme des surfaces parcelles année (au faire valoir) dont la SPE associée est de type "Organiques liquides"
        /// </summary>
        public decimal? TotalSPELiquidManureSelected
        {
            get { return GetValue(TotalSPELiquidManureSelectedProperty); }
            set { SetValue(TotalSPELiquidManureSelectedProperty, value); }
        }
        #endregion

        #region TotalSPEOther

        /// <summary>
        /// Somme de toutes les surfaces parcelles année dont la SPE associée n'est ni de type "Organiques solides", ni de type "Organiques liquides".
        /// </summary>
        public decimal? TotalSPEOther
        {
            get { return GetValue(TotalSPEOtherProperty); }
            set { SetValue(TotalSPEOtherProperty, value); }
        }
        #endregion

        #region TotalSPEOtherSelected

        /// <summary>
        /// Somme des surfaces parcelles année (au faire valoir) dont la SPE associée n'est ni de type "Organiques solides", ni de type "Organiques liquides".
        /// </summary>
        public decimal? TotalSPEOtherSelected
        {
            get { return GetValue(TotalSPEOtherSelectedProperty); }
            set { SetValue(TotalSPEOtherSelectedProperty, value); }
        }
        #endregion

        #region GroupedInputSplitButtonRightType

        /// <summary>
        /// détermine le droit fonctionnel sur les boutons spotifarm et saisie mutualisée dans la toolbar de saisie fertilisation
        /// </summary>
        [DependOn(nameof(AdviceRightType))]
        [DependOn(nameof(CurrentItems) + "[AnyItems]." + nameof(InputFerti.FertiPlotView.IsSelected))]
        [DependOn(nameof(CurrentItems) + "." + nameof(CurrentItems.CurrentItem) + "." + nameof(InputFerti.FertiPlotView.IsAdded))]
        [DependOn(nameof(IsMapMode))]
        [DependOn("CurrentAdvice.IsClosed")]
        public RightType GroupedInputSplitButtonRightType
        {
            get
            {
                // The split button groups the biomass/spotifarm action and the grouped input
                // action, so it is hidden only when both are hidden and disabled only when both
                // are disabled; any mix, such as one disabled and one enabled, enables the button.
                if (BiomassSpotifarmRightType == RightType.Invisible && GroupedInputRightType == RightType.Invisible)
                {
                    return RightType.Invisible;
                }
                else if (BiomassSpotifarmRightType == RightType.Disabled && GroupedInputRightType == RightType.Disabled)
                {
                    return RightType.Disabled;
                }

                return RightType.Enabled;
            }
        }
        #endregion

        #region GroupedInputDropDownRightType
        /// <summary>
        /// détermine le droit fonctionnel sur le menu deroulant groupé dans la toolbar de saisie fertilisation
        /// </summary>
        [DependOn(nameof(AdviceRightType))]
        [DependOn(nameof(CurrentItems) + "[AnyItems]." + nameof(InputFerti.FertiPlotView.IsSelected))]
        [DependOn(nameof(CurrentItems) + "." + nameof(CurrentItems.CurrentItem) + "." + nameof(InputFerti.FertiPlotView.IsAdded))]
        [DependOn(nameof(IsMapMode))]
        [DependOn("CurrentAdvice.IsClosed")]
        public RightType GroupedInputDropDownRightType
        {
            get
            {
                // A hidden France-specific right hides the drop-down whatever the other rules say,
                // so this check must stay ahead of the item count and closure tests.
                if (FranceSpecificRightType == RightType.Invisible)
                {
                    return RightType.Invisible;
                }
                // An empty list disables the drop-down even when the advice is open.
                if (CurrentItems.Count == 0)
                {
                    return RightType.Disabled;
                }
                // A null CurrentAdvice makes IsClosed compare as null, and null differs from 0, so
                // a missing advice disables the drop-down just as a closed one does.
                if (CurrentAdvice?.IsClosed != (short)0)
                {
                    return RightType.Disabled;
                }
                // Once the open-advice and non-empty checks pass, the drop-down follows the
                // spotifarm right, which can still be Invisible, Disabled or Enabled.
                return BiomassSpotifarmRightType;
            }
        }
        #endregion

        #region BiomassSpotifarmRightType

        /// <summary>
        /// détermine le droit fonctionnel sur le menu deroulant groupé biomasse et spotifarm dans la toolbar de saisie fertilisation
        /// </summary>
        [DependOn(nameof(AdviceRightType))]
        [DependOn(nameof(CurrentItems) + "[AnyItems]." + nameof(InputFerti.FertiPlotView.IsSelected))]
        [DependOn(nameof(CurrentItems) + "." + nameof(CurrentItems.CurrentItem) + "." + nameof(InputFerti.FertiPlotView.IsAdded))]
        [DependOn(nameof(IsMapMode))]
        [DependOn("CurrentAdvice.IsClosed")]
        public RightType BiomassSpotifarmRightType
        {
            get
            {
                // The null-conditional makes a missing advice count as not open, so this returns
                // Disabled both when there is no advice and when the advice is closed.
                if (CurrentAdvice?.IsClosed != (short)0)
                {
                    return RightType.Disabled;
                }
                return ToolBarRightsManager.Instance.SpotifarmRightType;
            }
        }
        #endregion
      
        #region GroupedInputDropDownVisibility
        /// <summary>
        /// visibilité du bouton menu deroulant groupé
        /// </summary>
        [DependOn(nameof(AdviceRightType))]
        [DependOn(nameof(CurrentItems) + "[AnyItems]." + nameof(InputFerti.FertiPlotView.IsSelected))]
        [DependOn(nameof(CurrentItems) + "." + nameof(CurrentItems.CurrentItem) + "." + nameof(InputFerti.FertiPlotView.IsAdded))]
        [DependOn(nameof(IsMapMode))]
        [DependOn("CurrentAdvice.IsClosed")]
        public Visibility GroupedInputDropDownVisibility
        {
            get
            {
                // Only Invisible collapses the button; a disabled drop-down stays visible.
                return GroupedInputDropDownRightType != RightType.Invisible ? Visibility.Visible : Visibility.Collapsed;
            }
        }
        #endregion

        #region InverseGroupedInputDropDownVisibility
        /// <summary>
        /// visibilité inverse du bouton menu deroulant groupé
        /// </summary>
        [DependOn(nameof(AdviceRightType))]
        [DependOn(nameof(CurrentItems) + "[AnyItems]." + nameof(InputFerti.FertiPlotView.IsSelected))]
        [DependOn(nameof(CurrentItems) + "." + nameof(CurrentItems.CurrentItem) + "." + nameof(InputFerti.FertiPlotView.IsAdded))]
        [DependOn(nameof(IsMapMode))]
        [DependOn("CurrentAdvice.IsClosed")]
        public Visibility InverseGroupedInputDropDownVisibility
        {
            get
            {
                // This is the exact opposite of GroupedInputDropDownVisibility, so the view can
                // show a replacement control whenever the drop-down is collapsed.
                return GroupedInputDropDownVisibility != Visibility.Visible ? Visibility.Visible : Visibility.Collapsed;
            }
        }
        #endregion

        #region GroupedInputRightType

        /// <summary>
        /// détermine le droit fonctionnel sur saisie fertilisation groupée dans la toolbar de saisie fertilisation
        /// </summary>
        [DependOn(nameof(AdviceRightType))]
        [DependOn(nameof(CurrentItems) + "[AnyItems]." + nameof(InputFerti.FertiPlotView.IsSelected))]
        [DependOn(nameof(CurrentItems) + "." + nameof(CurrentItems.CurrentItem) + "." + nameof(InputFerti.FertiPlotView.IsAdded))]
        [DependOn(nameof(IsMapMode))]
        public RightType GroupedInputRightType
        {
            get
            {
                // Any right on function "130" other than Enabled, consultation included, hides
                // grouped input entirely.
                if (FunctionManager.Instance.GetFunction("130").RightType != RightType.Enabled)
                {
                    return RightType.Invisible;
                }

                // In map mode grouped input is offered only while the active sheet is the plot
                // definition sheet; outside map mode it depends only on the advice being present.
                if (CurrentAdvice != null &&
                    (!IsMapMode || ActiveSheetBusinessKind?.SheetBusinessKindKind == SheetBusinessKindKind.F_DEFINE_PLOT) )
                {
                    var selectedFertiPlotViews = CurrentItems.SelectedItems;
                    // The collection is built before the closure check even though only the crop
                    // comparison below reads it.
                    var groupedFertiPlots = new Lanlavik.PV.Common.Fertilizing.FertiPlotCollection(selectedFertiPlotViews.Select(item => item.Entity));

                    // A closed advice or an empty selection disables grouped input before any crop
                    // or weather test runs.
                    if (CurrentAdvice.IsClosed != (short)0 || selectedFertiPlotViews.Count == 0)
                    {
                        return RightType.Disabled;
                    }

                    // Any one of these conditions is enough to enable grouped input: every
                    // selected plot has its weather tab enabled, all plots share the same crop, no
                    // plot has a crop set, or only one plot is selected. For example, two plots
                    // with different crops and one weather tab not enabled end up Disabled.
                    if (CheckWeatherAvailability(selectedFertiPlotViews)
                        || Lanlavik.PV.Core.Fertilizing.FertilizingRule.CheckIfSameCrop(groupedFertiPlots) //Meme culture
                        || Lanlavik.Data.EnumerableHelper.IsNullOrEmpty(selectedFertiPlotViews.Where(item => item.FertiPlotDescription.CropId != null)) // aucune parcelles n'a de culture 
                        || selectedFertiPlotViews.Count == 1)
                    {
                        return RightType.Enabled;
                    }
                }
                return RightType.Disabled;
            }
        }
        /// <summary>
        /// Returns true only when every plot's weather tab is Enabled.
        /// </summary>
        private static bool CheckWeatherAvailability(IEnumerable<InputFerti.FertiPlotView> fertiPlots)
        {
            // An empty or null sequence returns false, so that an empty selection is not treated
            // as "all weather tabs enabled".
            if (fertiPlots.IsNullOrEmpty())
            {
                return false;
            }

            foreach (InputFerti.FertiPlotView selectedFertiPlotView in fertiPlots)
            {
                // A Disabled or Invisible weather tab on any single plot is enough to make the
                // whole result false.
                if (selectedFertiPlotView.FertiPlotDescription.WeatherTabRightType != RightType.Enabled)
                {
                    return false;
                }
            }
            return true;
        }
        #endregion


        #region DiagSummary

        /// <summary>
        /// Synthèse des diagnostics sur les parcelles sélectionnées
        /// </summary>
        public DiagnosisSummary DiagSummary { get; private set; }
        #endregion

        #region DataAllTabsExceptWeatherRightType

        /// <summary>
        /// Calcul du droit d'accès sur les données de toutes les fiches culturales à l'exception de l'onglet météo
        /// </summary>
        [PVModuleValueProperty]
        public RightType DataAllTabsExceptWeatherRightType
        {
            get => GetValue(DataAllTabsExceptWeatherRightTypeProperty);
            set => SetValue(DataAllTabsExceptWeatherRightTypeProperty, value);
        }
        #endregion

        #region MessageAllTabsExceptWeatherRightType

        /// <summary>
        /// Calcul du droit d'accès sur les messages sur les parcelles de toutes les fiches culturales à l'exception de l'onglet météo
        /// </summary>
        [DependOn(nameof(DataAllTabsExceptWeatherRightType))]
        public RightType MessageAllTabsExceptWeatherRightType
        {
            // This is the inverse of the data right: the message shows only when the data is
            // Invisible, and then it is Enabled.
            get => DataAllTabsExceptWeatherRightType != RightType.Invisible ? RightType.Invisible : RightType.Enabled;
        }
        #endregion

        #region DataRemainsTabRightType

        /// <summary>
        /// Calcul du droit d'accès sur les données d'onglet reliquats azotés
        /// </summary>
        [DependOn(nameof(DataAllTabsExceptWeatherRightType))]
        public RightType DataRemainsTabRightType
        {
            get
            {
                // Outside grouped input, the remains tab simply follows the general right on all
                // tabs except weather.
                if (!States.IsActive(CommonStates.GroupedInputState))
                {
                    return this.DataAllTabsExceptWeatherRightType;
                }
                else
                {
                    if (this.DataAllTabsExceptWeatherRightType != RightType.Invisible)
                    {
                        // With fewer than two grouped plots there is no mix to check, so the tab
                        // follows the general right and is Enabled whenever that right is not
                        // Invisible.
                        if (GroupedFertiPlots.Count >= 2) // au moins deux parcelles
                        {
                          
                            // Only the first plot's main formula is tested, and the check assumes
                            // every grouped plot uses that same formula.
                            if (GroupedFertiPlots[0].FertiPlotDescription.FertiPlotNResult.MainFormulaCode == FertiMainFormulaCode.F_X_CAUCAPSW || GroupedFertiPlots[0].FertiPlotDescription.FertiPlotNResult.MainFormulaCode == FertiMainFormulaCode.F_X_CAUMSW)
                            {
                                bool? needOccitanieDprt = null;
                                // Each distinct city is looked up only once; a duplicate city
                                // cannot change the answer, so skipping it saves lookups.
                                foreach (string cityId in GroupedFertiPlots.Select(item => item.FertiPlotDescription.CityId).ToHashSet())
                                {
                                    var request = new LocationFilter
                                    {
                                        CityId = cityId
                                    };

                                    var cityResults = LocationDataProvider.GetCity(request);
                                    // The lookup result is checked before Value is read, so a
                                    // failed lookup is handled before the region code is used.
                                    this.CheckBusinessResult(cityResults);
                                    var isOccitanieDprt = NFertilizingRule.IsOccitanieDprt(cityResults.Value.RegionLevel2Code);

                                    // The first city sets the reference value. The loop then
                                    // returns Invisible as soon as a plot on the other side of the
                                    // Occitanie test appears, so grouped plots that fall both
                                    // inside and outside it cannot share the tab.
                                    if (needOccitanieDprt == null)
                                    {
                                        needOccitanieDprt = isOccitanieDprt;
                                    }
                                    else if (needOccitanieDprt != isOccitanieDprt)
                                    {
                                        return RightType.Invisible;
                                    }
                                }
                            }
                        }
                        return RightType.Enabled;

                    }
                    return RightType.Invisible;
                }
            }



        }
        #endregion

        #region MessageRemainsRightType

        /// <summary>
        /// Calcul du droit d'accès sur les messages d'onglet reliquats azotés
        /// </summary>
        [DependOn(nameof(DataRemainsTabRightType))]
        [DependOn(nameof(MessageAllTabsExceptWeatherRightType))]
        public RightType MessageRemainsRightType
        {
            get
            {
                // The remains message exists only in grouped input; in single input it is always
                // hidden.
                if (!States.IsActive(CommonStates.GroupedInputState))
                {
                    return RightType.Invisible;
                }
                else
                {
                    // When the general message is already shown, this message is hidden so the
                    // same notice does not appear twice.
                    if (this.MessageAllTabsExceptWeatherRightType == RightType.Enabled)
                    {
                        return RightType.Invisible;
                    }
                    else
                    {
                        // Shown only when the remains data tab itself is Invisible, for example
                        // when the grouped plots mix Occitanie and non-Occitanie departments.
                        return this.DataRemainsTabRightType != RightType.Invisible ? RightType.Invisible : RightType.Enabled;
                    }
                }
            }
        }
        #endregion

        #region CropDataRightType

        /// <summary>
        /// Calcul du droit d'accès sur les données d'onglet culture
        /// </summary>
        [PVModuleValueProperty]
        public RightType CropDataRightType
        {
            get { return GetValue(CropDataRightTypeProperty); }
            set { SetValue(CropDataRightTypeProperty, value); }
        }
        #endregion

        #region DisplayDiagnosisColumn

        /// <summary>
        /// Affichage des diagnostics dans la liste (RightTyoe)
        /// </summary>
        [PVModuleValueProperty]
        public RightType DisplayDiagnosisColumn
        {
            get { return GetValue(DisplayDiagnosisColumnProperty); }
            set { SetValue(DisplayDiagnosisColumnProperty, value); }
        }

        /// <summary>
        /// Clic sur le header de la colonne ByDiag (appel du Tri automatique ou GroupBy (?)
        /// </summary>
        private bool SortByDiagnosisColumn { get; set; }
        #endregion

        #region DiagnosisWarningFertiPlotsCount

        /// <summary>
        /// Affichage des diagnostics dans la toolbar
        /// </summary>
        [PVModuleValueProperty]
        public string DiagnosisWarningFertiPlotsCount
        {
            get { return GetValue(DiagnosisWarningFertiPlotsCountProperty); }
            set { SetValue(DiagnosisWarningFertiPlotsCountProperty, value); }
        }

        #endregion

        #region DiagnosisCategoryType

        /// <summary>
        /// Affichage des diagnostics dans la toolbar
        /// </summary>
        [PVModuleValueProperty]
        public string DiagnosisCategoryType
        {
            get { return GetValue(DiagnosisCategoryTypeProperty); }
            set { SetValue(DiagnosisCategoryTypeProperty, value); }
        }
        #endregion

        #region CurrentDiagnosis

        [PVModuleValueProperty]
        public DiagnosisKind CurrentDiagnosis
        {
            get { return GetValue(CurrentDiagnosisProperty); }
            set { SetValue(CurrentDiagnosisProperty, value); }
        }
        #endregion

        #region CurrentDiagnosisCategory

        /// <summary>
        /// DiagnosisCategory courant
        /// </summary>
        [PVModuleValueProperty]
        public DiagnosisCategory CurrentDiagnosisCategory
        {
            get { return GetValue(CurrentDiagnosisCategoryProperty); }
            set { SetValue(CurrentDiagnosisCategoryProperty, value); }
        }
        #endregion

        #region DisplayActionDiagnosisColumn

        /// <summary>
        /// Affichage des diagnostics action
        /// </summary>
        [PVModuleValueProperty]
        public RightType DisplayActionDiagnosisColumn
        {
            get { return GetValue(DisplayActionDiagnosisColumnProperty); }
            set { SetValue(DisplayActionDiagnosisColumnProperty, value); }
        }

        #endregion

        #region DisplayPreviousFertiPlotDiagnosisColumn

        /// <summary>
        /// Affichage de colonne des diagnostics pour les parcelles precedentes
        /// </summary>
        [PVModuleValueProperty]
        public RightType DisplayPreviousFertiPlotDiagnosisColumn
        {
            get { return GetValue(DisplayPreviousFertiPlotDiagnosisColumnProperty); }
            set { SetValue(DisplayPreviousFertiPlotDiagnosisColumnProperty, value); }
        }
        #endregion

        #region CurrentOADValidateFertilizingKind

        /// <summary>
        /// Indiquer si le calcul diagnostique a été déclenché par l'action 'Diag' à partir de Validating OAD
        /// </summary>
        public OADValidateFertilizingKind CurrentOADValidateFertilizingKind { get; set; }
        #endregion

        #region ConsultDatasRightType

        /// <summary>
        /// Calcul du droit d'accès sur la consultation des données des fiches culturales hors saisie mutualisée
        /// </summary>
        [DependOn(nameof(CurrentItems) + "[AnyItems]." + nameof(InputFerti.FertiPlotView.IsSelected))]
        public RightType ConsultDatasRightType
        {
            get
            {
                // Consultation is hidden during grouped input and disabled for a selection of more
                // than one plot; a selection of zero or one plot leaves it enabled.
                if (States.IsActive(CommonStates.GroupedInputState))
                {
                    return RightType.Invisible;
                }
                else if (this.CurrentItems.SelectedItems.Count > 1)
                {
                    return RightType.Disabled;
                }
                else
                {
                    return RightType.Enabled;
                }
            }
        }
        #endregion

        #region InputOADValidatingCommand

        /// <summary>
        /// Commande de validation du diag OAD globale
        /// </summary>
        public ViewCommand InputOADValidatingCommand
        {
            get { return GetValue(InputOADValidatingCommandProperty); }
        }
        #endregion

        #region IsValidateOADCommand

        /// <summary>
        /// Le diag OAD Auto valide la fiche
        /// </summary>
        public static bool IsValidateOADCommand { get; set; }
        #endregion

        #region InputOADValidatingCommandProperty_Execute

        /// <summary>
        /// The farm is taken as the first filter farm id, so a filter with several farms only
        /// validates the first one, and an empty list gives the default value. The command
        /// parameter must be an OADValidateFertilizingKind, or the cast throws.
        /// </summary>
        static void InputOADValidatingCommandProperty_Execute(object sender, Windows.Data.PropertyDescription.ViewCommandExecutedEventArgs<InputFertiModule> e)
        {
            var oADValidatingFilter = new OADValidatingFilter
            {
                FarmId = e.EntityView.FertiPlotFilter.DefaultFilterSettings.FarmIds.FirstOrDefault(),
                HarvestYearId = e.EntityView.FertiPlotFilter.DefaultFilterSettings.HarvestYearId,
                OADValidateFertilizingKind = (Common.Fertilizing.OADValidateFertilizingKind)e.Parameter
            };

            var inputOADValidatingForm = new InputOADValidatingForm(oADValidatingFilter);
            // The static flag is reset before the dialog opens, so a value left by an earlier run
            // is not carried into this one.
            IsValidateOADCommand = false;
            if (inputOADValidatingForm.ShowDialog() == DialogResult.OK)
            {
                // The validation is saved only when the dialog returns OK and the diagnosis run
                // succeeds.
                if (ExecuteOADValidate(oADValidatingFilter, e.EntityView))
                {
                    inputOADValidatingForm.Module.SaveOADValidation();
                }
            }
        }
        #endregion

        #region ExecuteOADValidate(OADValidatingFilter oADValidatingFilter)

        /// <summary>
        /// Executer la commande de validation du diag OAD globale  
        /// </summary>
        /// <param name="oADValidatingFilter"></param>
        /// <param name="module"></param>
        internal static bool ExecuteOADValidate(OADValidatingFilter oADValidatingFilter, InputFertiModule module)
        {
            // la commande est appelée à partir de la fenetre de validation :

            if (oADValidatingFilter.OADValidateFertilizingKind == OADValidateFertilizingKind.CommandFarmstar)
            {
                // The flag must be set before RunDiagnosis and cleared right after it, because it
                // only affects how that single run groups its results.
                module.SortByDiagnosisColumn = true; // Appeler le Diagnostic en Mode GroupBy (DiagCol) et non pas en mode sortBy

                // These diagnosis settings are assigned before the run because RunDiagnosis reads
                // CurrentDiagnosis.
                module.CurrentDiagnosis = DiagnosisKind.F_FERTI_OAD_INVALID;
                module.CurrentDiagnosisCategory = DiagnosisCategory.WarningError; // Alerte/Erreur
                module.CurrentOADValidateFertilizingKind = OADValidateFertilizingKind.CommandFarmstar;

                module.RunDiagnosis(module.CurrentDiagnosis, DiagnosisLaunchSource.ByDiagCommand);

                module.SortByDiagnosisColumn = false;
                // A diagnosis item on the current item counts as an invalid result: the refusal
                // message is shown and false is returned, so nothing is saved. With no current
                // item, or an empty diagnosis, the command falls through to the success message.
                if (module.CurrentItems.CurrentItem != null && module.CurrentItems.CurrentItem.Diagnosis != null && module.CurrentItems.CurrentItem.Diagnosis.Items.Any())
                {
                    DialogBox.ShowMessage(ApplicationResources.Instance.GetString("Core.Fertilizing.InputFertiForm.NoValidatingMessageCommandOADFarmstar", OADValidateFertilizingKind.CommandFarmstar.ToString()), MessageBoxButton.OK);
                    return false;
                }

                DialogBox.ShowMessage(ApplicationResources.Instance.GetString("Core.Fertilizing.InputFertiForm.ValidatingMessageCommandFarmstar", OADValidateFertilizingKind.CommandFarmstar.ToString()), MessageBoxButton.OK);
                return true;
            }
            else
            {
                // For any other kind no diagnosis runs; the column is cleared and the method
                // returns true, so the caller still saves.
                module.ClearDiagnosisColumn();
            }
            return true;
        }
        #endregion

        #region FertiDiagnosisCommand

        /// <summary>
        /// Relance du calcul diag
        /// </summary>
        public ViewCommand FertiDiagnosisCommand
        {
            get { return GetValue(FertiDiagnosisCommandProperty); }
        }
        #endregion
    }
}
