/*
 * Supplies report data for an iteration over the actions tied to one crop. When a cycle starts,
 * InitCycleWithParameters reads the crop id from an enclosing crop iteration, or else from a crop
 * calculated-properties iteration. InitCycleFromCropId then runs a SQL query for the matching
 * action ids, narrowed by the harvest year and selected plots in the iteration parameters, and
 * stores them in CycleIds with the crop in CropId. NeedIterationData later turns SelectedIds or
 * those CycleIds, plus CropId, into a CropActionFilter and loads the rows as the iteration's data
 * source, so the cycle init must run before the data request of the same cycle.
 */
using System;
using System.Collections.Generic;
using Lanlavik.Data;
using Lanlavik.Data.FormatState;
using Lanlavik.Data.SqlClient;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Economic;
using Lanlavik.PV.Engine.DataAccess;
using Lanlavik.PV.Engine.Printing.DalFilters;
using Lanlavik.PV.Engine.Printing.IterationParameters;
using Lanlavik.Reporting.Data.Behaviors.Request;
using Lanlavik.Reporting.Data.ReportDescription;

namespace Lanlavik.PV.Engine.Printing.IterationRequests
{
    public class CropActionIterationRequest : IterationRequestBase
    {
        #region Attributes
        #endregion
        #region Properties

        /// <summary>
        /// Returns the shared StaticName, so the name test in NeedIterationData and lookups made by
        /// other requests compare the same string.
        /// </summary>
        public override string Name { get { return StaticName; } }

        public static string StaticName { get { return "Culture_intervention"; } }

        /// <summary>
        /// Holds the crop resolved at cycle start and is copied into the filter in
        /// NeedIterationData; it stays Guid.Empty until a crop parent is found or a caller sets it.
        /// </summary>
        public Guid CropId { get; set; }
        #endregion
        #region Methods

        /// <summary>
        /// Hands the crop id back through idForDataContext, or null when neither parent kind is
        /// found; in that case CycleIds and CropId keep their earlier values.
        /// </summary>
        public override void InitCycleWithParameters(Iteration iteration, out Guid? idForDataContext)
        {
            idForDataContext = null;

            //If there is a parent with this name, then init dal filter with crop id
            Iteration parentIteration = GetParentIterationInTree(CropIterationRequest.StaticName, iteration);
            if (parentIteration != null)
            {
                idForDataContext = (Guid)parentIteration.CurrentDataRecord["IDT"];
                this.InitCycleFromCropId(idForDataContext);
            }
            else
            {
                //If there is a parent with calculated properties name, then init dal filter with crop id
                Iteration parentIterationCalcProp = GetIterationInTree(CropCalculatedPropertiesIterationRequest.StaticName,
                                                                       iteration);
                if (parentIterationCalcProp != null)
                {
                    idForDataContext = (Guid)parentIterationCalcProp.CurrentDataRecord["IDT"];
                    this.InitCycleFromCropId(idForDataContext);
                }
            }
        }

        /// <summary>
        /// cropId must carry a value, because .Value throws InvalidOperationException on null; both
        /// callers pass an id cast from a record.
        /// </summary>
        private void InitCycleFromCropId(Guid? cropId)
        {
            var businessResult = new BusinessResult();
            // Clearing SelectedIds makes NeedIterationData fall back to the CycleIds found here.
            SelectedIds = null;
            CropId = cropId.Value;
            List<Guid> cycleIds = new List<Guid>();
            // Both settings require IterationParameters to be a CropActionIterationParameters; any
            // other parameter type throws InvalidCastException here.
            var harvestYearId = ((CropActionIterationParameters)IterationParameters).HarvestYearId;
            List<Guid> plotIds = ((CropActionIterationParameters)IterationParameters).SelectedPlotIds;
            using (var unitWork = new DataAccessSession<SqlDataExceptionHandler<object>>(businessResult))
            {
                // Action, action support, support and plot are joined on their ids and DomainId,
                // so an action is kept when a plot on one of its supports carries the crop; with
                // no DISTINCT, an action reached through two such plots yields its id twice.
                var sqlCommandText = @"SELECT A.Id,
                                 P.CropId
                                 FROM PV.Action A
                                 INNER JOIN PV.ActionSupport ASu ON A.Id = Asu.ActionId AND A.DomainId = Asu.DomainId
                                 INNER JOIN PV.Support S ON S.Id = ASu.SupportId AND S.DomainId = ASu.DomainId
                                 INNER JOIN PV.Plot P ON P.SupportId = S.Id AND P.DomainId = S.DomainId
                                 WHERE P.CropId = @CropId
                                 AND A.DomainId = @DomainId ";

                // Each optional clause is appended here and its parameter added further down under
                // the same test, so a placeholder gets a value exactly when it appears; for
                // example, an empty plot list adds neither the IN clause nor @PlotIds.
                if (!harvestYearId.IsNullOrEmpty())
                {
                    sqlCommandText += " AND A.HarvestYearId = @HarvestYearId ";
                }

                if (plotIds != null && plotIds.Count != 0)
                {
                    sqlCommandText += " AND P.Id IN (SELECT Id FROM @PlotIds) ";
                }

                using (var sqlCommand = unitWork.CreateSqlCommand(sqlCommandText))
                {

                    sqlCommand.ClearParams();
                    sqlCommand.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                    sqlCommand.Parameters.Add(SqlQueryService.CreateGuidParameter("@CropId", cropId.Value));

                    if (!harvestYearId.IsNullOrEmpty())
                    {
                        sqlCommand.Parameters.Add(SqlQueryService.CreateGuidParameter("@HarvestYearId", (Guid)harvestYearId));
                    }

                    if (plotIds != null && plotIds.Count != 0)
                    {
                        sqlCommand.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@PlotIds", plotIds));
                    }

                    using (DataAccessReaderResult reader = sqlCommand.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            cycleIds.Add(SqlQueryService.GetGuidFromDataReader(reader, "Id"));
                        }
                    }
                }

                // The session is completed only when the business result reports success.
                if (businessResult.IsSuccess)
                {
                    unitWork.Complete();
                }
            }
            
            // When the query returns no row, CycleIds is not replaced and keeps what the previous
            // cycle left.
            if (cycleIds.Count > 0)
            {
                CycleIds = cycleIds;
            }
        }

        /// <summary>
        /// Serves only the iteration whose name matches; other iterations are passed to
        /// NeedOtherIteration. It always returns true, and load exceptions go to
        /// IterationExceptionHandler.
        /// </summary>
        public override bool NeedIterationData(object sender, NeedIterationDataEventArgs e)
        {
            if (e.Iteration.Name == Name)
            {
                try
                {
                    var filter = new CropActionFilter();
                    var actionIds = new List<Guid>();
                    // Explicit SelectedIds win over the cycle's ids; when both are empty the
                    // filter receives an empty list.
                    if (SelectedIds != null && SelectedIds.Count > 0)
                    {
                        actionIds = SelectedIds;
                    }
                    else if (CycleIds != null && CycleIds.Count > 0)
                    {
                        actionIds = CycleIds;
                    }
                    filter.ActionIds = actionIds;
                    filter.CropId = CropId;
                    e.DataSource = CropActionDalService.LoadCropActions(filter, new BusinessResult());
                    
                }
                catch (Exception exc)
                {
                    IterationExceptionHandler handler = new IterationExceptionHandler();
                    handler.Analyze(exc, this);
                }
            }
            else
            {
                NeedOtherIteration(Name, sender, e);
            }

            return true;
        }
        #endregion
    }
}
