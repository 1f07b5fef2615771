/*
 * Sets up the fertilizing scheme report and decides which of its report variants to print.
 * InitParameters keeps active and terminated plots. InitIterationParametersDic, run after it,
 * restricts the support-supply action entry to Previsionnel actions of the current selection and
 * rebuilds the plot entry with those plot kinds. FilterReportIdsFromSettings uses MethodMappings
 * to drop each variant whose fertilization method has no plot under the grouping concept; report
 * ids outside the map always pass.
 */
using System;
using System.Collections.Generic;
using Lanlavik.PV.Common.Action;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Engine.Printing.IterationRequests;
using PlotActionSupplyIterationParameters = Lanlavik.PV.Engine.Printing.IterationParameters.PlotActionSupplyIterationParameters;
using Lanlavik.PV.Engine.Printing.IterationParameters;
using IterationParametersBase = Lanlavik.PV.Engine.Printing.IterationParameters.IterationParametersBase;

namespace Lanlavik.PV.Engine.Printing.ReportingRequests.PlotSelection
{
    /// <summary>
    /// Classe du schema de fumure
    /// </summary>
    public class FertilizingSchemeReportingRequest : PlotSelectionWithActionReportingRequest
    {
        #region Constantes

        /// <summary>
        /// Mapping entre méthode de fertilisation et l'id des rapport établis sur les PPF
        /// </summary>
        private static readonly Dictionary<Guid, string> MethodMappings = new Dictionary<Guid, string>
        {
            {Guid.Parse("ECB3E6EF-FB7F-45F6-9895-2E0DB12E0A27"), "Selection_avec_methode_Nord_France"},
            {Guid.Parse("CAADE2EB-9108-4787-BC29-21B863510A16"), "Selection_avec_methode_GREN_Bretagne_Prairie"},
            {Guid.Parse("9A77D4E5-E5B3-42A4-BA06-3A2E41965658"), "Selection_avec_methode_Sans_PPF"},
            {Guid.Parse("C2105600-A551-4BE4-958D-3EBE8A6AC7D5"), "Selection_avec_methode_GREN_Bretagne_LegIndust"},
            {Guid.Parse("7AE19D22-22DC-401E-BCCB-598ED2026770"), "Selection_avec_methode_GREN_Bretagne_Derobee"},
            {Guid.Parse("0B5D8444-1F30-4DA9-9FF8-629EE2CD013D"), "Selection_avec_methode_GREN_Bretagne_Grandes_Cultures"},
            {Guid.Parse("9F49A0C0-7DFD-4ACF-8E1F-725DCBEFB06E"), "Selection_avec_methode_Haute_Normandie"},
            {Guid.Parse("A481E033-37AB-4C8C-9479-79D478A3E8A1"), "Selection_avec_methode_Dose_Forfaitaire"},
            {Guid.Parse("9F962557-3D85-45C2-A440-AD2E0243D133"), "Selection_avec_methode_Poitou_Charentes"},
            {Guid.Parse("0EEC6DA4-7B0C-498E-A95F-AE139BEEEFE7"), "Selection_avec_methode_Mais_Sud_Ouest" },
            {Guid.Parse("7205EBC8-E2BC-4C4A-905C-B8EF96135A13"), "Selection_avec_methode_Mais_Rhone_Alpes" },
            {Guid.Parse("86507265-CCEC-49CF-80DE-C283AACA9154"), "Selection_avec_methode_Bretagne"},
            {Guid.Parse("8DC88C01-FE01-4920-984F-DCE77B6BD50F"), "Selection_avec_methode_Prairie"},
            {Guid.Parse("EAB00A2E-D62B-4AD0-AF99-EF2FA5B85DDA"), "Selection_avec_methode_Lorraine"},
            {Guid.Parse("B50B0653-0D25-427B-9725-F01A443E37C2"), "Selection_avec_methode_GREN_Bretagne_Forfaitaire"},
        };

        #endregion Constantes

        #region Méthodes

        /// <summary>
        /// Initialise les paramètres des iterations
        /// </summary>
        public override void InitIterationParametersDic()
        {
            base.InitIterationParametersDic();
            PlotIterationParameters param;
            FertilizingSchemeDocumentParameters inSpecsParams = (FertilizingSchemeDocumentParameters)SpecificParameters;

            IterationParametersBase plotActionParam;
            // ActionStatus is set to Previsionnel alone, and the current selection is added to the
            // entry.
            if (IterationParametersDic.TryGetValue(PlotActionSupportSupplyIterationRequest.StaticName, out plotActionParam))
            {
                ((PlotActionSupportSupplyIterationParameters)plotActionParam).ActionStatus = ActionStatuses.Previsionnel;
                //Attention ici on ne veut que les actions de la sélection
                ((PlotActionSupportSupplyIterationParameters)plotActionParam).SelectedIds = CurrentSelectedIds;
            }

            IterationParametersBase plotIterationBase;
            // The plot entry is rebuilt with only PVPlotKinds changed. Remove comes before Add
            // because Add rejects a key already present.
            if (IterationParametersDic.TryGetValue(PlotIterationRequest.StaticName, out plotIterationBase))
            {
                var plotIterationParam = (PlotIterationParameters)plotIterationBase;
                param = new PlotIterationParameters
                {
                    HarvestYearId = plotIterationParam.HarvestYearId,
                    PVPlotKinds = inSpecsParams.PVPlotKinds,
                    SelectedIds = plotIterationBase.SelectedIds,
                    SortedColumns = plotIterationBase.SortedColumns
                };
                IterationParametersDic.Remove(PlotIterationRequest.StaticName);
                IterationParametersDic.Add(PlotIterationRequest.StaticName, param);
            }
        }

        /// <summary>
        /// Initialise les paramètres du reporting
        /// </summary>
        public override void InitParameters(DocumentParametersBase documentParameters)
        {
            base.InitParameters(documentParameters);
            this.SpecificParameters = new FertilizingSchemeDocumentParameters
            {
                PVPlotKinds = PVPlotKinds.Active | PVPlotKinds.Terminated,
            };
        }

        /// <summary>
        /// Filtre les rapports associés à mise à jour du concept de regroupement primaire
        /// </summary>
        /// <param name="allReportIds">Liste des ReportId</param>
        /// <param name="groupingConceptId">Concept de regroupement primaire</param>
        /// <returns>Tous les rapports</returns>
        public override List<Guid> FilterReportIdsFromSettings(List<Guid> allReportIds, Guid groupingConceptId)
        {
            // Results go into a new list in input order and the input list is left untouched.
            // Duplicates in the input are kept, and an empty input gives an empty result.
            List<Guid> newList = new List<Guid>();

            foreach (Guid reportId in allReportIds)
            {
                string method;
                // An id missing from the map goes to the else branch and is always kept.
                if (MethodMappings.TryGetValue(reportId, out method))
                {
                    // This mapped id is tested against two method names and kept if either check
                    // returns 1, so a plot with its own mapped method is not required.
                    if (reportId == Guid.Parse("0EEC6DA4-7B0C-498E-A95F-AE139BEEEFE7"))
                    {
                        //Cas mais Sud Ouest aggrégé
                        if (HasFertiPlotWithMethodName("Selection_avec_methode_Mais_Sud_Ouest", groupingConceptId) == 1 ||
                           HasFertiPlotWithMethodName("Selection_avec_methode_Cereales_a_pailles", groupingConceptId) == 1)
                        {
                            newList.Add(reportId);
                        }

                    }
                    else if (HasFertiPlotWithMethodName(method, groupingConceptId) == 1)
                    {
                        // Any other mapped id is kept only when the check for its own method name
                        // returns exactly 1; any other return value drops it. Example: ids [X
                        // unmapped, Y mapped to Lorraine], with the Lorraine check returning 0,
                        // give [X].
                        newList.Add(reportId);
                    }
                }
                else
                {
                    newList.Add(reportId);
                }
            }

            return newList;
        }


        #endregion Méthodes
    }
}
