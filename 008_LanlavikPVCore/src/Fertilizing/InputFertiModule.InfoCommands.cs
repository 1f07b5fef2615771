/*
 * Adds the information and helper commands of the fertilization input module. Most of them show a
 * resource text in a message box. Some first work out which text applies from the current plot's
 * crop requirement, soil content and thresholds for MgO, S, CaO, P2O5 or K2O. Two commands change
 * data. The objective yield calculator loads the plot, lets the user edit its yield history, saves
 * the plot and writes the objective yield into the current description. The crop update copies the
 * plot crop into the plan and may refresh the variety and the lookups. DelegateCommand properties
 * are created on first read and cached in fields, while ViewCommand properties are read through
 * GetValue and their static handlers reach the module through e.EntityView.
 */
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Fertilizing;
using Lanlavik.Windows.Data.PropertyDescription;
using Lanlavik.PV.Core.UIEntityForm;
using Lanlavik.Windows.Input;
using System;
using System.Windows;
using Lanlavik.PV.Common.Analysis.SoilAnalysis;
using Lanlavik.PV.Common.List.Unit;
using Lanlavik.PV.Core.Parcels.Plot;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.ServiceModel;
using System.Globalization;
using System.Collections.Generic;
using Lanlavik.PV.Core.Fertilizing.EffluentStock;
using Lanlavik.PV.Core.Action;
using Lanlavik.PV.Common.Map;
using Lanlavik.Windows.Host;
using Lanlavik.PV.Core.Analysis.SoilAnalysis;
using Lanlavik.PV.Core.List.Unit;
using Lanlavik.Windows;

namespace Lanlavik.PV.Core.Fertilizing
{
    public partial class InputFertiModule : PVModule<FertiPlot, InputFerti.FertiPlotView>, IEnvironmentInfo, IActionModal<InputFertiModule, FertiPlot, InputFerti.FertiPlotView>
    {
        /// <summary>
        /// Gets the ShowMethodInfoCommand field.
        /// </summary>
        public DelegateCommand ShowMethodInfoCommand
        {
            get
            {
                // The command is created on the first read and then kept in
                // _showMethodInfoCommand, so every later read returns that same instance bound to
                // ShowMethodInfoCommand_Execute.
                _showMethodInfoCommand ??= new DelegateCommand("ShowMethodeInfoCommand", typeof(InputFertiModule), ShowMethodInfoCommand_Execute);
                return _showMethodInfoCommand;
            }
        } //*****************************************************************

        /// <summary>
        /// Handles the ShowMethodInfoCommand Execute event.
        /// </summary>
        private void ShowMethodInfoCommand_Execute(object parameter)
        {
            // GetCity fills businessResult as an out argument while the message arguments are
            // being evaluated, and the result is only checked after the message string has been
            // built.
            Lanlavik.Data.BusinessResult businessResult;
            // The city is looked up by the current plot's CityId, and its RegionLevel2Code becomes
            // the third format argument after the plot name and the N method name.
            Lanlavik.Progiciel.Data.PostalAddress.LocationFilter cityFilter = new Lanlavik.Progiciel.Data.PostalAddress.LocationFilter
            {
                CityId = CurrentItems.CurrentItem.FertiPlotDescription.CityId
            };
            string message = Lanlavik.ApplicationResources.Instance.GetString("Core.Fertilizing.InputFertiForm.MethodInfo",
                CurrentItems.CurrentItem.FertiPlotDescription.Name,
                CurrentItems.CurrentItem.FertiPlotDescription.FertiPlotNResult.MethodName,
                LocationDataProvider.GetCity(cityFilter, out businessResult).RegionLevel2Code);
            this.CheckBusinessResult(businessResult);
            // Only the F_X_GBRET_GC main formula gets the extra paragraph, which is appended after
            // a blank line so it shows as a separate block in the same message box.
            if (CurrentItems.CurrentItem.FertiPlotDescription.FertiPlotNResult.MainFormulaCode == FertiMainFormulaCode.F_X_GBRET_GC)
            {
                message += "\n\n" + Lanlavik.ApplicationResources.Instance.GetString("Core.Fertilizing.InputFertiForm.GBRET_GC_XaInfo");
            }

            DialogBoxService.ShowMessage(message, MessageBoxButton.OK);
        }

        /// <summary>
        /// The display information about the content of soil analysis data and select them if the user want it
        /// </summary>
        public ViewCommand SoilAnalysisInfoCommand
        {
            // The command instance is read from the value stored under
            // SoilAnalysisInfoCommandProperty and cast; nothing is created here, and the other
            // ViewCommand properties below follow the same pattern.
            get { return (ViewCommand)GetValue(SoilAnalysisInfoCommandProperty); }
        }

        private static void SoilAnalysisInfoCommandProperty_Execute(object sender, ViewCommandExecutedEventArgs<InputFertiModule> e)
        {
            // The text is fixed: the current plot and its analysis data are not read, so every
            // plot shows the same summary.
            DialogBoxService.ShowMessage(
                Lanlavik.ApplicationResources.Instance.GetString("Core.Fertilizing.InputFertiForm.SoilAnalysisDataResume")
                , MessageBoxButton.OK);
        }

        /// <summary>
        /// Affiche des informations rélatives à la méthode d'OAD
        /// </summary>
        public ViewCommand GetOADOrganicInputFrequencyNResultInfoCommand
        {
            get { return (ViewCommand)GetValue(GetOADOrganicInputFrequencyNResultInfoCommandProperty); }
        }

        private static void GetOADOrganicInputFrequencyNResultInfoCommandProperty_Executed(object sender, ViewCommandExecutedEventArgs<InputFertiModule> e)
        {
            // The form gets no data from the module and offers only a Close button, so it only
            // shows information.
            new OADOrganicInputFrequencyNResultInfoFormProxy().ShowDialog(DialogHostButton.Close);
        }

        /// <summary>
        ///  Incorporation before intake value info (CaO)
        /// </summary>
        public ViewCommand InclusiveDoseBeforeIntakeCropInfoCommand
        {
            get { return (ViewCommand)GetValue(InclusiveDoseBeforeIntakeCropInfoCommandProperty); }
        }

        private static void InclusiveDoseBeforeIntakeCropInfoCommandProperty_Execute(object sender, ViewCommandExecutedEventArgs<InputFertiModule> e)
        {
            // Starts empty, so a parameter other than MgO, S or CaO still opens an information
            // box, but with no text.
            string message = string.Empty;
            InputFerti.FertiPlotView fertiPlotView = e.EntityView.CurrentItems.CurrentItem;
            // e.Parameter is compared with each element through Equals, which makes the order of
            // the three tests irrelevant because only one can match.
            if (e.Parameter.Equals(FertiElements.MgO))
            {
                message = InclusiveDoseBeforeIntakeCropInfoMG(fertiPlotView.FertiPlotDescription);
            }
            else if (e.Parameter.Equals(FertiElements.S))
            {
                message = InclusiveDoseBeforeIntakeCropInfoS(fertiPlotView.FertiPlotDescription.FertiPlotSResult);
            }
            else if (e.Parameter.Equals(FertiElements.CaO))
            {
                message = InclusiveDoseBeforeIntakeCropInfoCaO(fertiPlotView.FertiPlotDescription);
            }
            DialogBoxService.ShowInformation(message, MessageBoxButton.OK);

        }

        private static string InclusiveDoseBeforeIntakeCropInfoCaO(InputFerti.FertiPlotDescriptionView fertiPlotDescription)
        {
            // The sugar beet or chicory test is run for the current, next and post-next crop ids,
            // and the three flags go with the underlying entity to CaOFertilizingRule, which
            // builds the whole message.
            bool currentCropIsSugarBeetOrChicory = fertiPlotDescription.CropIsSugarBeetOrChicory(fertiPlotDescription.CropId);
            bool nextCropIsSugarBeetOrChicory = fertiPlotDescription.CropIsSugarBeetOrChicory(fertiPlotDescription.NextCropId);
            bool postNextCropIsSugarBeetOrChicory = fertiPlotDescription.CropIsSugarBeetOrChicory(fertiPlotDescription.PostNextCropId);
            return CaOFertilizingRule.GetInformationMessage(fertiPlotDescription.UpdatingEntity, currentCropIsSugarBeetOrChicory, nextCropIsSugarBeetOrChicory, postNextCropIsSugarBeetOrChicory);

        }
        private static string InclusiveDoseBeforeIntakeCropInfoS(InputFerti.FertiPlotSResultView fertiPlotSResult)
        {
            // Requirement 1, 2 and 3 map to the undemanding, demanding and very demanding S
            // message keys, and any other value maps to the not-enough-data key. These key strings
            // are returned as they are, with no GetString call in this method.
            if (fertiPlotSResult.CropRequirement.HasValue)
            {
                switch (fertiPlotSResult.CropRequirement.Value)
                {
                    case 1:
                        return "Core.Fertilizing.Message.UndemandingCropRequirementMessageS";
                    case 2:
                        return "Core.Fertilizing.Message.DemandingCropRequirementMessageS";
                    case 3:
                        return "Core.Fertilizing.Message.VeryDemandingCropRequirementMessageS";
                    default:
                        return "Core.Fertilizing.Message.SInfoNotEnoughData";
                }
            }

            // A missing crop requirement gives an empty string, which the caller shows as an empty
            // information box.
            return string.Empty;
        }
        private static string InclusiveDoseBeforeIntakeCropInfoMG(InputFerti.FertiPlotDescriptionView fertiPlotDescriptionView)
        {
            // The message reports where the MgO soil content sits against the reinforcement
            // threshold and the skip threshold that go with the crop requirement level.
            InputFerti.FertiPlotMGResultView fertiPlotMGResult = fertiPlotDescriptionView.FertiPlotMGResult;
            if (fertiPlotMGResult.CropRequirement.HasValue)
            {
                decimal cropRequirement = fertiPlotMGResult.CropRequirement.Value;
                // The base message takes {0} as the crop demand level text and {1} as the lower,
                // equal or upper comparison text.
                string baseMessage = Lanlavik.ApplicationResources.Instance.GetString("Core.Fertilizing.Message.ModalInfoMGInclDoseBeforeIntake");
                string cropIntakeLevel = string.Empty;
                // Both thresholds start at 0. A requirement that is neither 1 nor 2 leaves them at
                // 0, with valueExists still true and an empty level text.
                decimal reinforceTreshCont = default, skipThreshold = default;
                bool valueExists = true;
                // Only levels 1 and 2 have threshold pairs. For level 3 the zero thresholds apply:
                // content 0 gives the lower text, and content 5 is above both zeros and gives the
                // upper text.
                switch (cropRequirement)
                {
                    case 1:
                        cropIntakeLevel = Lanlavik.ApplicationResources.Instance.GetString("Core.Fertilizing.Message.UndemandingCrop");
                        // Both values of the pair must be present; if either one is missing,
                        // valueExists turns false and the method ends with the not-enough-data
                        // message.
                        if (fertiPlotMGResult.ReinforcementTreshContentReq1.HasValue
                            && fertiPlotMGResult.SkipThresholdRequirement1.HasValue)
                        {
                            reinforceTreshCont = fertiPlotMGResult.ReinforcementTreshContentReq1.Value;
                            skipThreshold = fertiPlotMGResult.SkipThresholdRequirement1.Value;
                        }
                        else
                            valueExists = false;
                        break;
                    case 2:
                        cropIntakeLevel = Lanlavik.ApplicationResources.Instance.GetString("Core.Fertilizing.Message.DemandingCrop");
                        if (fertiPlotMGResult.ReinforcementTreshContentReq2.HasValue
                            && fertiPlotMGResult.SkipThresholdRequirement2.HasValue)
                        {
                            reinforceTreshCont = fertiPlotMGResult.ReinforcementTreshContentReq2.Value;
                            skipThreshold = fertiPlotMGResult.SkipThresholdRequirement2.Value;
                        }
                        else
                            valueExists = false;
                        break;
                }

                // Known thresholds but no MgO soil analysis content also give the not-enough-data
                // message.
                if (valueExists && !fertiPlotDescriptionView.MgOSoilContent.HasValue)
                    return Lanlavik.ApplicationResources.Instance.GetString("Core.Fertilizing.Message.MGInfoNotEnoughData");
                // Worked example with reinforcement 80 and skip 120: content 70 is at most 80 and
                // gives the lower text, 100 falls in the range above 80 up to 120 and gives the
                // equal text, and 150 gives the upper text.
                if (valueExists && fertiPlotDescriptionView.MgOSoilContent.HasValue && fertiPlotDescriptionView.MgOSoilContent.Value <= reinforceTreshCont)
                    return string.Format(CultureInfo.CurrentCulture, baseMessage, cropIntakeLevel, Lanlavik.ApplicationResources.Instance.GetString("Core.Fertilizing.Message.SoilContentLower"));
                if (valueExists && fertiPlotDescriptionView.MgOSoilContent.HasValue && fertiPlotDescriptionView.MgOSoilContent.Value > reinforceTreshCont && fertiPlotDescriptionView.MgOSoilContent.Value <= skipThreshold)
                    return string.Format(CultureInfo.CurrentCulture, baseMessage, cropIntakeLevel, Lanlavik.ApplicationResources.Instance.GetString("Core.Fertilizing.Message.SoilContentEqual"));
                if (valueExists && fertiPlotDescriptionView.MgOSoilContent.HasValue && fertiPlotDescriptionView.MgOSoilContent.Value > skipThreshold)
                    return string.Format(CultureInfo.CurrentCulture, baseMessage, cropIntakeLevel, Lanlavik.ApplicationResources.Instance.GetString("Core.Fertilizing.Message.SoilContentUpper"));
            }

            // Reached when there is no crop requirement or when the threshold pair for the level
            // is incomplete.
            return Lanlavik.ApplicationResources.Instance.GetString("Core.Fertilizing.Message.MGInfoNotEnoughData");
        }


        #region Sous-fertilisation After buttery and Liquid Fertilizer

        /// <summary>
        /// Display information concerning the use of "After butter and liquid fertilizer" 
        /// </summary>
        public ViewCommand UseMinValueDoseInfoCommand
        {
            get { return (ViewCommand)GetValue(UseMinValueDoseInfoCommandProperty); }
        }

        private static void UseMinValueDoseInfoCommandProperty_Execute(object sender, ViewCommandExecutedEventArgs<InputFertiModule> e)
        {
            // The text is fixed, so it is the same for every plot and parameter.
            DialogBoxService.ShowMessage(
                Lanlavik.ApplicationResources.Instance.GetString("Core.Fertilizing.InputFertiForm.MinValueDoseInfo")
                , MessageBoxButton.OK);
        }

        #endregion

        #region HasVegetableRotation

        /// <summary>
        ///     Affiche l'information concernant la rotation
        /// </summary>
        public ViewCommand HasVegetableRotationInfoCommand
        {
            get { return (ViewCommand)GetValue(HasVegetableRotationInfoCommandProperty); }
        }

        private static void HasVegetableRotationInfoCommandProperty_Execute(object sender, ViewCommandExecutedEventArgs<InputFertiModule> e)
        {
            // The text is fixed; the rotation data of the current plot is not read here.
            DialogBoxService.ShowMessage(
                Lanlavik.ApplicationResources.Instance.GetString("Core.Fertilizing.InputFertiForm.VegetableRotationInfo")
                , MessageBoxButton.OK);
        }
        #endregion

        #region Calcul du rendement automatique
        /// <summary>
        /// Lance le calcul du rendement par parcelle
        /// </summary>
        public ViewCommand LoadObjectiveYieldCalculatorCommand
        {
            get { return (ViewCommand)GetValue(LoadObjectiveYieldCalculatorCommandProperty); }
        }

        private static void LoadObjectiveYieldCalculatorCommandProperty_Execute(object sender, ViewCommandExecutedEventArgs<InputFertiModule> e)
        {
            InputFerti.FertiPlotView fertiPlotView = e.EntityView.CurrentItems.CurrentItem;

            // The whole module must pass validation in the current culture before the plot is
            // loaded, so pending input errors stop the calculator from opening.
            if (!e.EntityView.Validate(CultureInfo.CurrentCulture))//on vérifie si tout est bon
                return;
            int totalCountPlot = 0;
            // The filter asks for the single plot behind the current row at detail loading level,
            // and the total count it returns is not used afterwards.
            PlotFilter filter = new PlotFilter()
            {
                LoadingLevel = LoadingLevel.Detail,
                Ids = new HashSet<Guid>() { fertiPlotView.PlotId }
            };
            // The requested levels include the crop levels whose PlotCrop data, CropId and
            // YieldHistory, is read below.
            PlotInfoLevels plotInfoLevel = PlotInfoLevels.GeneralInformation | PlotInfoLevels.Cult | PlotInfoLevels.CultCrop;
            var plotInfoResult = ServiceProviderHelper<IInputPlotService>.Instance.LoadPlots(filter, plotInfoLevel, out totalCountPlot);

            // The method stops on a failed business result or on a null or empty list, so the
            // first element can be read safely on the next line; any further elements are ignored.
            if (e.EntityView.CheckBusinessResult(plotInfoResult) == false || plotInfoResult.Value == null || plotInfoResult.Value.IsNullOrEmpty())
                return;

            Lanlavik.PV.Common.Parcels.Plot.Plot plot = plotInfoResult.Value[0];

            //Normalement le rendement reviens automatiquement à zéro, mais certains cas dont le plan de fumure vient d'être récupéré depuis le serveur
            //posent problème en utilisant le test sur la variété pour l'économie des intrants. 
            //Test sur la culture est apparement suffisant pour connaître le changement de culture
            if (plot.PlotCrop.CropId == fertiPlotView.FertiPlotDescription.CropId)
            {
                // The calculator works on a DeepCopy of the plot's yield history, and the plot's
                // own history is changed field by field only after the dialog returns Valid.
                ParamObjectiveYieldCalculator paramObjectiveYieldCalculator = new ParamObjectiveYieldCalculator()
                {
                    SelectionMode = SelectionMode.Individual,
                    CurrentHarvestYearId = e.EntityView.CurrentHarvestYear.Id,
                    PlotYieldHistory = plot.PlotCrop.YieldHistory.DeepCopy<PlotYieldHistory>(),
                    CropId = fertiPlotView.FertiPlotDescription.CropId,
                    FarmIds = new HashSet<Guid>() { fertiPlotView.FertiPlotDescription.FarmId },
                };

                // The yield unit is set only when the description has one; otherwise the parameter
                // object keeps its own default.
                if (fertiPlotView.FertiPlotDescription.YieldUnitId.HasValue)
                    paramObjectiveYieldCalculator.YieldUnitId = fertiPlotView.FertiPlotDescription.YieldUnitId.Value;

                // Any result other than Valid ends the command with no change to the plot or to
                // the description.
                Windows.DialogResult resultCalculator = ObjectiveYieldCalculatorFormProxy.Instance.ShowDialog(false, paramObjectiveYieldCalculator);
                if (resultCalculator == Windows.DialogResult.Valid)
                {
                    var plotYieldHistory1 = plot.PlotCrop.YieldHistory;

                    // Only the six past-year yields go back onto the plot; the computed objective
                    // yield is written to the description after the save.
                    plotYieldHistory1.YieldMinusSix = paramObjectiveYieldCalculator.PlotYieldHistory.YieldMinusSix;
                    plotYieldHistory1.YieldMinusFive = paramObjectiveYieldCalculator.PlotYieldHistory.YieldMinusFive;
                    plotYieldHistory1.YieldMinusFour = paramObjectiveYieldCalculator.PlotYieldHistory.YieldMinusFour;
                    plotYieldHistory1.YieldMinusThree = paramObjectiveYieldCalculator.PlotYieldHistory.YieldMinusThree;
                    plotYieldHistory1.YieldMinusTwo = paramObjectiveYieldCalculator.PlotYieldHistory.YieldMinusTwo;
                    plotYieldHistory1.YieldMinusOne = paramObjectiveYieldCalculator.PlotYieldHistory.YieldMinusOne;

                    // Only this one plot is saved, with an empty map object list and only the
                    // CultCrop level, matching the part of the plot that changed.
                    IInputPlotService svc = ServiceProviderHelper<IInputPlotService>.Instance;//service pour mettre à jour le champs
                    PlotCollection plots = new PlotCollection();
                    plots.Add(plot);
                    var result = svc.UpdatePlots(plots, new List<PVMapObject>(), PlotInfoLevels.CultCrop);
                    //On enregistre que si tout va bien
                    if (e.EntityView.CheckBusinessResult(result))
                    {
                        //On met à jour la saisie en cours
                        if (!fertiPlotView.FertiPlotDescription.IsEditing)
                            fertiPlotView.FertiPlotDescription.BeginEdit();
                        // The objective yield reaches the description only after a successful
                        // save. A failed save leaves the description as it was, even though the
                        // in-memory plot already holds the new yields.
                        fertiPlotView.FertiPlotDescription.ObjectiveYield = paramObjectiveYieldCalculator.ObjectiveYield;
                    }
                }
            }
            else
            {
                // Shown when the plot's crop differs from the plan's crop; in that case the
                // calculator is not opened.
                DialogBoxService.ShowInformation(Lanlavik.ApplicationResources.Instance.GetString(
                                       "Core.Fertilizing.%Activity%.Message.ObjectiveYieldCalculatorDifferentCropsMessage"));
            }


        }
        #endregion

            //*************************************************************
            /// <summary>
            /// Gets the ShowPKAnalyseCommand field.
            /// </summary>
            public DelegateCommand ShowPKAnalyseInfoCommand
            {
                get
                {
                    // The command is created on the first read and then kept in
                    // _showPKAnalyseInfoCommand, so every later read returns the same instance.
                    _showPKAnalyseInfoCommand ??= new DelegateCommand("ShowPKAnalyseInfoCommand", typeof(InputFertiModule), ShowPKAnalyseInfoCommand_Execute);
                    return _showPKAnalyseInfoCommand;
                }
            } //*****************************************************************

            //*************************************************************
            /// <summary>
            /// Handles the ShowPKAnalyseCommand Execute event.
            /// </summary>
            /// <param name="parameter">the parameter</param>
            private void ShowPKAnalyseInfoCommand_Execute(object parameter)
            {
                string param = parameter.ToString();
                // The parameter is compared by its text: "P2O5" selects phosphorus, and any other
                // text is treated as K2O.
                FertiElements fertiElement = param == FertiElements.P2O5.ToString() ? FertiElements.P2O5 : FertiElements.K2O;

                var currentFertiPlot = CurrentItems.CurrentItem.FertiPlotDescription;

                // Every case needs a soil kind. P2O5 also needs an analysis kind, a content unit
                // and a content, while K2O needs only a content unit and a content. If any of
                // these is missing, a warning is shown and nothing is formatted.
                if (currentFertiPlot.SoilKindId == null
                    || (fertiElement == FertiElements.P2O5 && (!currentFertiPlot.P2O5AnalysisKindId.HasValue || currentFertiPlot.P2O5SoilContentUnitId == null || !currentFertiPlot.P2O5SoilContent.HasValue))
                    || (fertiElement == FertiElements.K2O && (currentFertiPlot.K2OSoilContentUnitId == null || !currentFertiPlot.K2OSoilContent.HasValue)))
                {
                    DialogBoxService.ShowMessage(
                        Lanlavik.ApplicationResources.Instance.GetString(
                            "Core.Fertilizing.InputFertiForm.PKAnalyseWarning")
                        , MessageBoxButton.OK);

                    return;
                }

                // Format slots: {0} is the skip threshold, {1} the unit symbol, {2} the analysis
                // kind name in parentheses (empty for K2O), and {3} the reinforcement threshold.
                string infoMessage = Lanlavik.ApplicationResources.Instance.GetString("Core.Fertilizing.InputFertiForm.PKAnalyseInfo");

                if (fertiElement == FertiElements.P2O5)
                {
                    var analysisKind = LookupAnalysisDataMethodDataProvider.GetEntity(currentFertiPlot.P2O5AnalysisKindId.Value);

                    LookupUnit unit = LookupUnitDataProvider.GetEntity(currentFertiPlot.P2O5SoilContentUnitId.Value);

                    // The thresholds are divided by the unit's Conversion so they are shown in the
                    // entered unit. For example, 200 with a conversion of 10 is shown as 20, and
                    // when the unit lookup returns null the divisor is 1.
                    decimal conversion = unit?.Conversion ?? 1;

                    // A null threshold stays null, and FormatThresoldContent then shows it as 0.
                    decimal? skipThreshold = currentFertiPlot.FertiPlotPResult.CropSkipThresoldContent == null ?
                        null : currentFertiPlot.FertiPlotPResult.CropSkipThresoldContent / conversion;

                    decimal? reinforceTreshCont = currentFertiPlot.FertiPlotPResult.ReinforcementTreshContent == null ?
                        null : currentFertiPlot.FertiPlotPResult.ReinforcementTreshContent / conversion;

                    infoMessage = string.Format(
                        CultureInfo.CurrentCulture,
                        infoMessage,
                        FormatThresoldContent(skipThreshold),
                        unit?.Symbol,
                        "(" + analysisKind?.Name + ")",
                        FormatThresoldContent(reinforceTreshCont));
                }
                else
                {
                    LookupUnit unit = LookupUnitDataProvider.GetEntity(currentFertiPlot.K2OSoilContentUnitId.Value);

                    // Same conversion as for P2O5, using the K result thresholds and the K2O
                    // content unit.
                    decimal conversion = unit?.Conversion ?? 1;

                    decimal? skipThreshold = currentFertiPlot.FertiPlotKResult.CropSkipThresoldContent == null ?
                        null : currentFertiPlot.FertiPlotKResult.CropSkipThresoldContent / conversion;

                    decimal? reinforceTreshCont = currentFertiPlot.FertiPlotKResult.ReinforcementTreshContent == null ?
                        null : currentFertiPlot.FertiPlotKResult.ReinforcementTreshContent / conversion;

                    // The K2O message has no analysis kind, so slot {2} is filled with an empty
                    // string.
                    infoMessage = string.Format(
                        CultureInfo.CurrentCulture,
                        infoMessage,
                        FormatThresoldContent(skipThreshold),
                        unit?.Symbol,
                        "",
                        FormatThresoldContent(reinforceTreshCont));
                }

                DialogBoxService.ShowMessage(infoMessage, MessageBoxButton.OK);
            }
            //*****************************************************************
            /// <summary>
            /// Format the PK soil content to 3 decimals if the value is between 0 and 1, else to 0 decimals.
            /// </summary>
            /// <param name="value">A PK soild content</param>
            /// <returns>The PK soil content to a nearest integer or to a nearest 1000th </returns>
            private static decimal FormatThresoldContent(decimal? value)
            {
                decimal formattedValue;
                // A value in [0, 1) keeps three decimals, so 0.25 is shown as 0.250. Any other
                // value, including a negative one, is rounded to a whole number, so 245.3 keeps no
                // decimals. Both cases use the AwayFromZero rounding kind.
                if (value != null && value >= 0 && value < 1)
                {
                    formattedValue = Math.Round(Math.RoundKind.AwayFromZero, value.Value, 3);
                }
                else if (value != null)
                {
                    formattedValue = Math.Round(Math.RoundKind.AwayFromZero, value.Value, 0);
                }
                else
                {
                    // A null value is shown as 0, so a missing threshold appears as zero and not
                    // as a blank.
                    formattedValue = 0;
                }
                return formattedValue;
            }
        #region EffluentStock
        /// <summary>
        /// The command shows the effluent stock
        /// </summary>
        public ViewCommand ShowEffluentStockCommand
        {
            get { return (ViewCommand)GetValue(ShowEffluentStockCommandProperty); }
        }

        private static void ShowEffluentStockCommandProperty_Execute(object sender, ViewCommandExecutedEventArgs<InputFertiModule> e)
        {
            // The using block disposes the form once its modal dialog closes.
            using (EffluentStockCheckForm effluentStockForm = new EffluentStockCheckForm())
            {
                // The module itself is the data context, so the stock form binds to the module's
                // properties.
                effluentStockForm.DataContext = e.EntityView;
                effluentStockForm.ShowDialog(false);
            }

        }
        #endregion

        #region UpdateCropCommand
        /// <summary>
        /// The command replace the plan crop by the plot crop
        /// </summary>
        public ViewCommand UpdateCropCommand
        {
            get { return (ViewCommand)GetValue(UpdateCropCommandProperty); }
        }

        private static void UpdateCropCommandProperty_Execute(object sender, ViewCommandExecutedEventArgs<InputFertiModule> e)
        {
            InputFerti.FertiPlotDescriptionView fertiPlotDescription = e.EntityView.CurrentItems.CurrentItem.FertiPlotDescription;

            // Editing begins before any comparison, so when the crops already match the method
            // returns with the description already in edit mode.
            fertiPlotDescription.BeginEdit();

            // The previous plan crop is kept so that the variety can be checked against the old
            // crop's botanical species after the switch.
            Guid? tmp = fertiPlotDescription.CropId;

            fertiPlotDescription.CropId = fertiPlotDescription.PlotCropId;

            // When the plot crop equals the plan crop, nothing else changes.
            if (tmp == fertiPlotDescription.CropId)
                return;

            InputFertiModule module = e.EntityView;

            // Each crop is looked up only when its id is present. A missing id gives a null
            // lookup, and a null botanical species is then passed to the rule.
            var lookupCrop = fertiPlotDescription.PlotCropId != null ? module.LookupCropDataProvider.GetEntity(fertiPlotDescription.PlotCropId.Value) : null;
            var lookupCropFertiPlot = tmp != null ? module.LookupCropDataProvider.GetEntity(tmp.Value) : null;

            // FertilizingRule chooses the variety from the plan variety, the old species, the plot
            // variety and the new species. Only a different result triggers the update below.
            Guid? refreshedVarietyId = FertilizingRule.GetRefreshedVarietyId(fertiPlotDescription.VarietyId, lookupCropFertiPlot?.BotanicalSpeciesId, fertiPlotDescription.PlotVarietyId, lookupCrop?.BotanicalSpeciesId);
            if (refreshedVarietyId != fertiPlotDescription.VarietyId)
            {
                fertiPlotDescription.BeginEdit();
                fertiPlotDescription.VarietyId = refreshedVarietyId;
                // The ferti lookups are rebuilt for the current entity alone so they match the new
                // crop and variety. Their business result is checked but does not stop the save.
                e.EntityView.CheckBusinessResult(module.InitializeFertiLookups(new FertiPlotCollection() { module.CurrentItems.CurrentItem.UpdatingEntity }));

                // The save runs only when the variety changed; a crop change that keeps the same
                // variety stays in edit mode without this save.
                module.Manager.SaveExecutedDefault(sender);
            }
        }

        private static void UpdateCropCommandProperty_CanExecute(object sender,
                                                    ViewCommandCanExecuteEventArgs<InputFertiModule> e)
        {
            // Enabled only when an advice is loaded and its IsClosed flag is 0, and when the
            // user's right for function "130" is not of the consultation type.
            e.CanExecute = e.EntityView.CurrentAdvice != null 
                        && e.EntityView.CurrentAdvice.IsClosed == 0
                        && !(PV.Common.Right.FunctionManagerClientHelper.IsRightTypeConsultation(Windows.Rights.FunctionManager.Instance, "130"));
        }

        #endregion

        //*************************************************************
        /// <summary>
        /// Gets the ShowActionHistoryCommand field.
        /// </summary>
        public DelegateCommand ShowActionHistoryCommand
        {
            get
            {
                // The command is created on the first read and then kept in
                // _showActionHistoryCommand, so every later read returns the same instance.
                _showActionHistoryCommand ??= new DelegateCommand("ShowActionHistoryCommand", typeof(InputFertiModule), ShowActionHistoryCommand_Execute);
                return _showActionHistoryCommand;
            }
        }
    }
}
