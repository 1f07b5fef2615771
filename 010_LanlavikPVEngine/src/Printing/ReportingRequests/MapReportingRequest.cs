/*
 * Chooses and feeds the map report. FilterReportIdsFromSettings loads the candidate map reports,
 * ranks them against the MapParameters held in DocumentParameters.AdditionalParameters, and keeps
 * the best one in _currentReport. NeedIterationData then builds a map request for the root map
 * iteration, using that report's paper size, and a legend request for a legend nested under the
 * map. FilterReportIdsFromSettings must therefore run before the root map iteration is requested,
 * or _currentReport is still null. No selection ids or iteration parameters are prepared here.
 */
using Lanlavik.Data;
using Lanlavik.IC.Common;
using Lanlavik.IC.Common.Linq;
using Lanlavik.PV.Common.Printing;
using Lanlavik.PV.Engine.Printing.IterationParameters;
using Lanlavik.PV.Engine.Printing.IterationRequests;
using Lanlavik.PV.Engine.Printing.Map;
using Lanlavik.Reporting.Data.Behaviors.Request;
using Lanlavik.Reporting.Data.ReportDescription;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Lanlavik.PV.Engine.Printing.ReportingRequests
{
    public class MapReportingRequest : ReportingRequestBase
    {
        /// <summary>
        /// Set by FilterReportIdsFromSettings and read by NeedIterationData for ImagePaperSize.
        /// </summary>
        private Report _currentReport;

        #region Init
        public override void InitIterationParametersDic()
        {
            // Unlike the other requests, this always replaces the dictionary with an empty one.
            IterationParametersDic = new Dictionary<string, IterationParametersBase>();
        }

        public override void InitMainIterationConcept(Iteration iteration)
        {
            MainIterationConcept = ReportConceptKinds.None;
            // The data context is the map iteration whatever iteration is passed in.
            DataContextIterationName = MapIterationRequest.StaticName;
        }

        public override void InitSelection(DocumentParametersBase documentParameters, Iteration iteration)
        {
        }

        /// <summary>
        /// Weights 1, 2 and 4 make a legends match outweigh both other matches together. Matching
        /// orientation and dimension scores 3, while matching legends alone scores 4. Scores range
        /// from 0 to 7.
        /// </summary>
        private static int Score(Report report, MapParameters parameters)
        {
            int score = 0;
            if (parameters.PageOrientation == report.PageOrientation)
            {
                score++;
            }
            if (parameters.PageDimension == report.PageDimension)
            {
                score += 2;
            }
            if (parameters.HasLegends == report.HasLegends)
            {
                score += 4;
            }
            return score;
        }

        #endregion

        #region Select

        /// <summary>
        /// Filtrage de la liste des id des rapports sélectionnés à partir des paramètres de rapports enregistrés.
        /// </summary>
        /// <param name="allReportIds">Tous les id des rapports dont les paramètres doivent être vérifiés.</param>
        /// <param name="groupingConceptId">Grouping concept du rapport</param>
        /// <returns>Liste des id sélectionnés après filtrage</returns>
        /// <remarks>Attention : sur les rapports cartographiques : 
        /// * la liste est supposée avoir toujours le même nombre d'éléments (1) et ne peut que contenir 0 ou 1 id du rapport choisi
        /// * les autres paramètres ne sont pas utilisés (liste vide)</remarks>
        public override List<Guid> FilterReportIdsFromSettings(List<Guid> allReportIds, Guid groupingConceptId)
        {
            if (allReportIds.Count == 0)
            {
                // An empty input is returned as the same list instance, and _currentReport is left
                // unchanged.
                return allReportIds;
            }

            var businessResult = new BusinessResult();
            var reports = ReportingService.GetMapReports(allReportIds, Connect, businessResult);

            var mapParameters = DocumentParameters.AdditionalParameters as MapParameters; 
            // The comparer subtracts scores between 0 and 7, so it cannot overflow. The sort is
            // ascending, which puts the highest score last. List.Sort is not stable, so when
            // scores tie, which report ends last is not fixed.
            reports.Sort(new LambdaComparer<Report>((a, b) => Score(a, mapParameters) - Score(b, mapParameters)));

            _currentReport = reports[reports.Count - 1];
            
            return _currentReport.Yield().Select(item => item.Id).ToList();
        }
        #endregion

        #region Iteration
        
        public override bool NeedIterationData(object sender, NeedIterationDataEventArgs e)
        {
            // Only the root map iteration gets a MapIterationRequest. The as cast yields null when
            // AdditionalParameters is not a MapParameters.
            if (e.Iteration.Name == MapIterationRequest.StaticName && e.Iteration.ParentIteration == null)
            {
                IterationRequest = new MapIterationRequest
                {
                    Parameters = DocumentParameters.AdditionalParameters as MapParameters,
                    ImagePaperSize = _currentReport.ImagePaperSize  
                };
            }
            
            // A legend request is built only when the legend is nested directly under the map
            // iteration.
            if (e.Iteration.Name == LegendIterationRequest.StaticName && e.Iteration.ParentIteration != null 
                && e.Iteration.ParentIteration.Name == MapIterationRequest.StaticName)
            {
                IterationRequest = new LegendIterationRequest
                {
                    Parameters = DocumentParameters.AdditionalParameters as MapParameters
                };
            }
            
            // No base call is made here. When neither name matches, the request set on an earlier
            // call is reused.
            if (IterationRequest != null)
            {
                IterationRequest.IterationParametersDic = IterationParametersDic;
                IterationRequest.Connect = Connect;
                IterationRequest.ReportingRequest = this;
                IterationRequest.DataContextIterationName = DataContextIterationName;

                IterationRequest.NeedIterationData(sender, e);
            }
        
            return true;
        }
        #endregion
    }
}
