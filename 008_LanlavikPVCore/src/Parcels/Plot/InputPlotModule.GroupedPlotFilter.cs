/*
 * Turns the plots selected in the plot view into a GroupedPlotFilter for the "GroupedPlot" node.
 * ComputeGroupedPlotFilter fills the fields shared by every level: identifier sets built from the
 * selection, the harvest year and the requested info level. It then passes the same filter object
 * to one level-specific helper, which adds only the fields that level needs. The helpers are
 * static, read the event's EntityView and change the filter in place. Most of them copy a value
 * only when every relevant plot agrees on it, so a mixed selection leaves that field at whatever
 * the filter already held.
 */
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Fertilizing;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Common.Rules;
using Lanlavik.PV.Core.Action;
using Lanlavik.PV.Core.UIEntityForm;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Lanlavik.PV.Core.Parcels.Plot
{
    public partial class InputPlotModule : PVModule<Common.Parcels.Plot.Plot, InputPlot.PlotView>, IEnvironmentInfo, IActionModal<InputPlotModule, Common.Parcels.Plot.Plot, InputPlot.PlotView>
    {
        /// <summary>
        /// Calcule le filtre qui sera utilise par le node "GroupedPlot".
        /// </summary>
        /// <param name="e">Parametres de l'evenement emit par la commande des ilots groupes dans la fiche.</param>
        /// <returns>Filtre qui sera utilise par le node "GroupedPlot".</returns>
        private static GroupedPlotFilter ComputeGroupedPlotFilter(Lanlavik.Windows.Data.PropertyDescription.ViewCommandExecutedEventArgs<InputPlotModule> e)
        {
            // Each HashSet collapses duplicates, so three selected plots in two cities give a
            // CityIds of two entries, and IsletIds keeps null as a value of its own. InfoLevel is
            // a cast of e.Parameter, so the command parameter must be a boxed
            // GroupedPlotInfoLevel. AttachmentKind starts at None, and only the main-crop level
            // changes it.
            var groupedPlotFilter = new GroupedPlotFilter
            {
                CityIds = new HashSet<string>(e.EntityView.CurrentItems.SelectedItems.Select(item => item.PlotDescription.CityId)),
                FarmGroupIds = new HashSet<Guid>(e.EntityView.CurrentItems.SelectedItems.Select(item => item.FarmGroupId)),
                FarmIds = new HashSet<Guid>(e.EntityView.CurrentItems.SelectedItems.Select(item => item.PlotDescription.FarmId)),
                IsletIds = new HashSet<Guid?>(e.EntityView.CurrentItems.SelectedItems.Select(item => item.PlotDescription.IsletId)),
                SelectedIds = new HashSet<Guid>(e.EntityView.CurrentItems.SelectedItems.Select(item => item.Id)),
                HarvestYearId = e.EntityView.CurrentHarvestYearId,
                InfoLevel = (GroupedPlotInfoLevel)e.Parameter,
                AttachmentKind = AttachmentKind.None
            };
            // Every helper receives the filter built above and mutates it. Levels without a case
            // here keep only the shared fields.
            switch (groupedPlotFilter.InfoLevel)
            {
                case GroupedPlotInfoLevel.Description:
                    UpdateFilterForDescription(e, groupedPlotFilter);
                    break;
                case GroupedPlotInfoLevel.MainCrop:
                    UpdateFilterForMainCrop(e, groupedPlotFilter);
                    break;
                case GroupedPlotInfoLevel.SecondaryCrop:
                    UpdateFilterForSecondaryCrop(e, groupedPlotFilter);
                    break;
                case GroupedPlotInfoLevel.PreviousUndersownCrop:
                    UpdateFilterForPreviousUndersownCrop(e, groupedPlotFilter);
                    break;
                case GroupedPlotInfoLevel.NextUndersownCrop:
                    UpdateFilterForNextUndersownCrop(e, groupedPlotFilter);
                    break;
                case GroupedPlotInfoLevel.PAC:
                    UpdateFilterForPAC(e, groupedPlotFilter);
                    break;
                case GroupedPlotInfoLevel.PER:
                    UpdateFilterForPER(e, groupedPlotFilter);
                    break;
                case GroupedPlotInfoLevel.Soil:
                    UpdateFilterForSoil(e, groupedPlotFilter);
                    break;
                case GroupedPlotInfoLevel.CuadernoDeCampo:
                    UpdateFilterForCuadernoDeCampo(e, groupedPlotFilter);
                    break;
            }
            return groupedPlotFilter;
        }

        /// <summary>
        /// Met a jour le filtre envoye dans le cas du regroupement par description.
        /// </summary>
        /// <param name="e">Parametres de l'evenement emit par la commande des ilots groupes dans la fiche.</param>
        /// <param name="groupedPlotFilter"> Filtre à mettre à jour.</param>
        private static void UpdateFilterForDescription(Lanlavik.Windows.Data.PropertyDescription.ViewCommandExecutedEventArgs<InputPlotModule> e, GroupedPlotFilter groupedPlotFilter)
        {
            // All returns true on an empty sequence, so with nothing selected the flag is true.
            groupedPlotFilter.OnlyMainPlotsSelected = e.EntityView.CurrentItems.SelectedItems.All(item => item.PlotCrop.PVPlotKind == PVPlotKinds.Main);
        }

        /// <summary>
        /// Met à jour le filtre passé en paramètre.
        /// </summary>
        /// <param name="e">e</param>
        /// <param name="groupedPlotFilter">Filtre</param>
        private static void UpdateFilterForMainCrop(Lanlavik.Windows.Data.PropertyDescription.ViewCommandExecutedEventArgs<InputPlotModule> e, GroupedPlotFilter groupedPlotFilter)
        {
            // A null CropId counts as a value: if no selected plot has a crop, the set holds just
            // null and CommonCropId is set to null. With two distinct values, CommonCropId is left
            // untouched.
            var commonCropIds = new HashSet<Guid?>(e.EntityView.CurrentItems.SelectedItems.Select(item => item.PlotCrop.CropId));
            if (commonCropIds.Count == 1)
            {
                groupedPlotFilter.CommonCropId = commonCropIds.First();
            }

            // Precedence is Undersown, then PreviousUndersown, then NotAttached. One undersown
            // plot among previous-undersown ones gives Undersown.
            if (e.EntityView.CurrentItems.SelectedItems.Any(item => item.PlotCrop.AttachmentKind == AttachmentKind.Undersown))
            {
                groupedPlotFilter.AttachmentKind = AttachmentKind.Undersown;
            }
            else if (e.EntityView.CurrentItems.SelectedItems.Any(item => item.PlotCrop.AttachmentKind == AttachmentKind.PreviousUndersown))
            {
                groupedPlotFilter.AttachmentKind = AttachmentKind.PreviousUndersown;
            }
            else
            {
                groupedPlotFilter.AttachmentKind = AttachmentKind.NotAttached;
            }

            // Distinct is lazy, so Count and First each enumerate the selection. PVPlotKind is set
            // only when all selected plots share one kind.
            var pvPlotKindItems = e.EntityView.CurrentItems.SelectedItems.Select(item => item.PlotCrop.PVPlotKind).Distinct();
            if (pvPlotKindItems.Count() == 1)
            {
                groupedPlotFilter.PVPlotKind = pvPlotKindItems.First();
            }
        }

        /// <summary>
        /// Mets à jour les filtres de l'ancillaire.
        /// </summary>
        /// <param name="e">Parametres de l'evenement emit par la commande des ilots groupes dans la fiche.</param>
        /// <param name="groupedPlotFilter">Les filtres du calcul.</param>
        private static void UpdateFilterForSecondaryCrop(Lanlavik.Windows.Data.PropertyDescription.ViewCommandExecutedEventArgs<InputPlotModule> e, GroupedPlotFilter groupedPlotFilter)
        {
            // The check needs only one secondary plot, but the crop comparison then runs over
            // every selected plot, main ones included. A main plot and a secondary plot with
            // different crops therefore give no common crop.
            if (e.EntityView.CurrentItems.SelectedItems.Any(item => item.PlotCrop.PVPlotKind == PVPlotKinds.Secondary))
            {
                var commonCropIds = new HashSet<Guid?>(e.EntityView.CurrentItems.SelectedItems.Select(item => item.PlotCrop.CropId));
                if (commonCropIds.Count == 1)
                {
                    groupedPlotFilter.CommonCropId = commonCropIds.First();
                }
            }
        }

        /// <summary>
        /// Mets à jour les filtres de l'ancillaire.
        /// </summary>
        /// <param name="e">Parametres de l'evenement emit par la commande des ilots groupes dans la fiche.</param>
        /// <param name="groupedPlotFilter">Les filtres du calcul.</param>
        private static void UpdateFilterForPreviousUndersownCrop(Lanlavik.Windows.Data.PropertyDescription.ViewCommandExecutedEventArgs<InputPlotModule> e, GroupedPlotFilter groupedPlotFilter)
        {
            // Searches all current items, not just the selection, for previous-undersown plots
            // whose MainPlotId is a selected plot's Id. The list of selected ids is rebuilt for
            // each candidate. If no plot is attached, the set is empty and CommonCropId stays
            // unset.
            var commonCropIds = new HashSet<Guid?>(e.EntityView.CurrentItems
                .Where(plot => plot.PlotCrop.PVPlotKind == PVPlotKinds.PreviousUndersown &&
                    e.EntityView.CurrentItems.SelectedItems.Select(item => item.Id).Contains(plot.PlotCrop.MainPlotId))
                    .Select(plot => plot.PlotCrop.CropId));
            if (commonCropIds.Count == 1)
            {
                groupedPlotFilter.CommonCropId = commonCropIds.First();
            }
        }

        /// <summary>
        /// Mets à jour les filtres de l'ancillaire.
        /// </summary>
        /// <param name="e">Parametres de l'evenement emit par la commande des ilots groupes dans la fiche.</param>
        /// <param name="groupedPlotFilter">Les filtres du calcul.</param>
        private static void UpdateFilterForNextUndersownCrop(Lanlavik.Windows.Data.PropertyDescription.ViewCommandExecutedEventArgs<InputPlotModule> e, GroupedPlotFilter groupedPlotFilter)
        {
            // Same lookup as the previous-undersown level, applied to next-undersown plots
            // attached to the selection.
            var commonCropIds = new HashSet<Guid?>(e.EntityView.CurrentItems
                .Where(plot => plot.PlotCrop.PVPlotKind == PVPlotKinds.NextUndersown &&
                    e.EntityView.CurrentItems.SelectedItems.Select(item => item.Id).Contains(plot.PlotCrop.MainPlotId))
                    .Select(plot => plot.PlotCrop.CropId));
            if (commonCropIds.Count == 1)
            {
                groupedPlotFilter.CommonCropId = commonCropIds.First();
            }

            // Only main plots of the selection contribute a NextCropId. For example, two main
            // plots with the same next crop plus one secondary plot still give a common next crop.
            var commonNextCropIds = new HashSet<Guid?>(e.EntityView.CurrentItems.SelectedItems
                .Where(plot => plot.PlotCrop.PVPlotKind == PVPlotKinds.Main)
                .Select(plot => plot.PlotCrop.NextCropId));
            if (commonNextCropIds.Count == 1)
            {
                groupedPlotFilter.CommonNextCropId = commonNextCropIds.First();
            }
        }

        /// <summary>
        /// Met à jour le filtre passé en paramètre.
        /// </summary>
        /// <param name="e">e</param>
        /// <param name="groupedPlotFilter">Filtre</param>
        private static void UpdateFilterForPAC(Lanlavik.Windows.Data.PropertyDescription.ViewCommandExecutedEventArgs<InputPlotModule> e, GroupedPlotFilter groupedPlotFilter)
        {
            // The PAC crop is compared across all selected plots, and a single shared value, null
            // included, becomes CommonPACCropId.
            var commonPACCropIds = new HashSet<Guid?>(e.EntityView.CurrentItems.SelectedItems.Select(item => item.PlotPAC.PACCropId));
            if (commonPACCropIds.Count == 1)
            {
                groupedPlotFilter.CommonPACCropId = commonPACCropIds.First();
            }
        }

        /// <summary>
        /// Met à jour le filtre passé en paramètre.
        /// </summary>
        /// <param name="e">e</param>
        /// <param name="groupedPlotFilter">Filtre</param>
        private static void UpdateFilterForPER(Lanlavik.Windows.Data.PropertyDescription.ViewCommandExecutedEventArgs<InputPlotModule> e, GroupedPlotFilter groupedPlotFilter)
        {
            // A single shared OFAG crop, null included, becomes CommonOFAGCropId. Otherwise the
            // field is left untouched.
            var commonOFAGCropIds = new HashSet<Guid?>(e.EntityView.CurrentItems.SelectedItems.Select(item => item.PlotPER.OFAGCropId));
            if (commonOFAGCropIds.Count == 1)
            {
                groupedPlotFilter.CommonOFAGCropId = commonOFAGCropIds.First();
            }

            // Takes the kind of the first selected plot without checking the others. With an empty
            // selection, FirstOrDefault gives the enum's default value.
            groupedPlotFilter.PVPlotKind = e.EntityView.CurrentItems.SelectedItems.Select(item => item.PlotCrop.PVPlotKind).FirstOrDefault();
        }

        /// <summary>
        /// Met à jour le filtre passé en paramètre.
        /// </summary>
        /// <param name="e">e</param>
        /// <param name="groupedPlotFilter">Filtre</param>
        private static void UpdateFilterForSoil(Lanlavik.Windows.Data.PropertyDescription.ViewCommandExecutedEventArgs<InputPlotModule> e, GroupedPlotFilter groupedPlotFilter)
        {
            // Reset first, so the N code is empty unless the checks below find one shared code.
            groupedPlotFilter.MainFormulaNCode = string.Empty;
            // Double negation: this block runs only when every selected plot has a
            // FertiPlotCropId. That also holds for an empty selection, where the distinct count is
            // then zero and the code stays empty.
            if (!e.EntityView.CurrentItems.SelectedItems.Any(p => !p.PlotFertiData.FertiPlotCropId.HasValue))
            {
                var mainFormulaCodes = e.EntityView.CurrentItems.SelectedItems.Select(item => item.PlotDescription.PlotNResult.MainFormulaCode).Distinct();
                if (mainFormulaCodes.Count() == 1)
                {
                    groupedPlotFilter.MainFormulaNCode = mainFormulaCodes.First();
                }
            }

            // HasSameMainFormulaCodeCaO is only ever set to true here. When AllSameValueOrDefault
            // returns anything other than F_X_CaO, the flag keeps its prior value.
            if (e.EntityView.CurrentItems.SelectedItems.Select(item => item.PlotDescription.PlotCaOResult.MainFormulaCode).AllSameValueOrDefault() == FertiMainFormulaCode.F_X_CaO)
            {
                groupedPlotFilter.HasSameMainFormulaCodeCaO = true;
            }

            // HasRemainsAnalysisDate is assigned only when all selected plots share one right
            // type, and it is true only when that type is View. For example, one View plot and one
            // plot with another right leave it untouched.
            var mainFormulaRightItems = e.EntityView.CurrentItems.SelectedItems.Select(i => i.RemainsAnalysisDateRightType).Distinct();
            if (mainFormulaRightItems.Count() == 1)
            {
                groupedPlotFilter.HasRemainsAnalysisDate = mainFormulaRightItems.First() == Lanlavik.Rights.RightType.View;
            }

            // As at the PER level, the kind is read from the first selected plot only.
            groupedPlotFilter.PVPlotKind = e.EntityView.CurrentItems.SelectedItems.Select(item => item.PlotCrop.PVPlotKind).FirstOrDefault();
        }

        /// <summary>
        /// Met à jour le filtre passé en paramètre.
        /// </summary>
        /// <param name="e">e</param>
        /// <param name="groupedPlotFilter">Filtre</param>
        private static void UpdateFilterForCuadernoDeCampo(Lanlavik.Windows.Data.PropertyDescription.ViewCommandExecutedEventArgs<InputPlotModule> e, GroupedPlotFilter groupedPlotFilter)
        {
            // This level adds nothing but the first selected plot's kind, or the enum default when
            // nothing is selected.
            groupedPlotFilter.PVPlotKind = e.EntityView.CurrentItems.SelectedItems.Select(item => item.PlotCrop.PVPlotKind).FirstOrDefault();
        }
    }
}
