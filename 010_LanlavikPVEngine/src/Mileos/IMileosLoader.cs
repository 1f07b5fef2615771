/*
 * Declares the loads that build Mileos payloads: plot parameters, advisors, treatments,
 * irrigations, rain corrections and farmers, plus the map from plot Guid to integer Mileos plot id
 * that several of these loads take as input. It also loads the plot and action details to send,
 * selected by a filter or by plot ids.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Text.Json;
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Mileos;
using Lanlavik.PV.Engine.DataAccess;
using Lanlavik.PV.Engine.Mileos.Entities;

namespace Lanlavik.PV.Engine.Mileos
{
    public interface IMileosLoader
    {
        BusinessResult<List<MileosPlotParam>> LoadMileosPlots(Guid harvestYearId, HashSet<Guid> plotIds, bool isProdEnvironment);
        /// <summary>
        /// Takes the plot Guid to Mileos id map that LoadMileosPlotsIds returns, as do the
        /// treatment, irrigation and rain-correction loads.
        /// </summary>
        BusinessResult<List<MileosPlotAdvisors>> LoadMileosPlotAdvisors(Dictionary<Guid, int> mileosPlotIdByPlotId);

        BusinessResult<List<MileosPlotTreatments>> LoadMileosTreatments(Dictionary<Guid, int> mileosPlotIdByPlotId);

        BusinessResult<List<MileosPlotIrrigations>> LoadMileosIrrigations(Dictionary<Guid, int> mileosPlotIdByPlotId);

        BusinessResult<List<MileosPlotRainCorrections>> LoadMileosRainCorrections(Dictionary<Guid, int> mileosPlotIdByPlotId);
        /// <summary>
        /// Selected by farm ids, unlike the plot-based loads around it.
        /// </summary>
        BusinessResult<List<MileosFarmer>> LoadMileosFarmers(HashSet<Guid> farmIds);

        BusinessResult<Dictionary<Guid, int>> LoadMileosPlotsIds(HashSet<Guid> plotIds);
        /// <summary>
        /// Overload that loads the same Guid-to-int map without the plot-id filter.
        /// </summary>
        BusinessResult<Dictionary<Guid, int>> LoadMileosPlotsIds();

        /// <summary>
        /// Charge les données des parcelles à envoyer à Mileos selon les filtres
        /// </summary>
        BusinessResult<List<DetailsByPlot>> LoadPlotDatasToSend(PlotForMileosFilter filter);

        /// <summary>
        /// Charge les données des actions à envoyer à Mileos pour les parcelles données
        /// </summary>
        BusinessResult<List<DetailsByAction>> LoadActionDatasToSend(HashSet<Guid> plotIds);
    }
}
