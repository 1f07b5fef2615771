/*
 * Supplies the rows of the "Culture" report iteration: the crops grown on the farm of the
 * enclosing farm iteration. InitCycleWithParameters reads the farm id from the parent farm record.
 * InitCycleFromFarmId then queries the distinct crop ids of that farm's plots, narrowed by harvest
 * year and selected plots, and keeps them in SelectedIds and CycleIds. When the report later asks
 * for data, NeedIterationData uses those ids to build a CropFilter, runs a CropLoader, and hands
 * its reader to the report as the data source. Requests for any other iteration name are passed on
 * through NeedOtherIteration, and exceptions in either step go to
 * IterationExceptionHandler.Analyze.
 */
#region Usings
using Lanlavik.Data;
using Lanlavik.Data.FormatState;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Printing;
using Lanlavik.PV.Engine.Printing;
using Lanlavik.PV.Engine.Printing.IterationParameters;
using Lanlavik.PV.Engine.DataAccess;
using Lanlavik.PV.Engine.Printing.DalFilters;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Lanlavik.Reporting.Data.Behaviors.Request;
using Lanlavik.Reporting.Data.ReportDescription;
using Lanlavik.Reporting.Data;
using Lanlavik.PV.Engine.DataAccess.Crop;
using Lanlavik.PV.Engine.DataAccess.Economic.Margin.Common;
using Microsoft.Data.SqlClient;
#endregion

namespace Lanlavik.PV.Engine.Printing.IterationRequests
{
    public class CropIterationRequest : IterationRequestBase
    {
        /// <summary>
        /// Gets the name.
        /// </summary>
        public override String Name
        {
            get
            {
                // Iterations are matched on this string, and other requests find this one in the
                // tree through StaticName, as the operation-kind cost request does when it looks
                // up its parent crop iteration.
                return StaticName;
            }
        }

        /// <summary>
        /// Gets the static name.
        /// </summary>
        public static String StaticName
        {
            get
            {
                return "Culture";
            }
        }

        /// <summary>
        /// Inits the cycle with parameters.
        /// </summary>
        /// <param name="iteration">Iteration who needs data/param>
        /// <param name="idForDataContext">The id for data context.</param>
        public override void InitCycleWithParameters(Lanlavik.Reporting.Data.ReportDescription.Iteration iteration
                                                    , out Guid? idForDataContext)
        {
            // An out parameter must be assigned on every path; when no farm parent is found it
            // stays null, and the cycle lists are left as they were.
            idForDataContext = null;
            Lanlavik.Reporting.Data.ReportDescription.Iteration parentIteration = GetParentIterationInTree(FarmIterationRequest.StaticName, iteration);
            if (parentIteration != null)
            {
                // The parent farm record must carry a Guid in EXPLOIT_IDT, because this unboxing
                // cast fails on a null or DBNull value.
                idForDataContext = (Guid)parentIteration.CurrentDataRecord["EXPLOIT_IDT"];

                // The returned crop count is ignored here; the result is passed on only through
                // SelectedIds and CycleIds.
                this.InitCycleFromFarmId(idForDataContext);
            }
        }

        /// <summary>
        /// Need iterations specifics data
        /// </summary>
        /// <param name="sender">Event sender</param>
        /// <param name="e">Event arguments</param>
        public override bool NeedIterationData(object sender, NeedIterationDataEventArgs e)
        {
            // This request answers only for its own iteration name; any other iteration is
            // forwarded in the else branch.
            if (e.Iteration.Name == this.Name)
            {
                try
                {
                    CropFilter filter;
                    BusinessResult br = new BusinessResult();
                    List<Guid> cropIds = new List<Guid>();
                    List<SortedColumn> sortedColumns = null;

                    List<string> usedFields = null;
                    usedFields = new List<string>();
                    // The names of the fields the report iteration declares go to the filter as
                    // UsedFields.
                    foreach (Field field in e.Iteration.Fields)
                    {
                        usedFields.Add(field.Name);
                    }

                    // Ids des cultures concernées
                    if (SelectedIds != null && SelectedIds.Count > 0)
                    {
                        // SelectedIds takes precedence, because InitCycleFromFarmId sets it to the
                        // same crop list whenever it finds at least one crop.
                        cropIds = SelectedIds;
                    }
                    else if (CycleIds != null && CycleIds.Count > 0)
                    {
                        cropIds = CycleIds;
                    }
                    // A farm without crop has an empty cycle: it lists none, where the loader
                    // would read no id as every crop.
                    else if (CycleIds != null)
                    {
                        return true;
                    }
                    // cropIds is still empty at this point only when CycleIds is null and
                    // SelectedIds is null or empty, as when InitCycleWithParameters found no farm
                    // parent. Both casts require IterationParameters to be a
                    // CropIterationParameters; a failing cast lands in the catch below.
                    filter = new CropFilter()
                    {
                        CropIds = cropIds,
                        UsedFields = usedFields,
                        HarvestYearId = ((CropIterationParameters)IterationParameters).HarvestYearId,
                        SelectedPlotsId = ((CropIterationParameters)IterationParameters).SelectedPlotIds
                    };

                    var loader = new CropLoader();
                    loader.Filter = filter;
                    // sortedColumns is always null here, so the order comes from the iteration's
                    // SortDescriptions as resolved by GetOrderBy.
                    loader.OrderBy = GetOrderBy(e.Iteration.SortDescriptions, sortedColumns, this);
                    loader.BR = br;
                    // Only the document coded RapportDetailCulture gets blank-item settings, with
                    // five items per row.
                    if (this.ReportingRequest.CurrentDocumentCode == EnumHelper.GetDataValue(DocumentCodes.RapportDetailCulture))
                    {
                        loader.BlankItemParams = new BlankItemParams { ItemsCountPerRow = 5 };
                    }
                    
                    // Execute must run before Reader is read, because the reader it leaves is what
                    // the report iterates.
                    loader.Execute();
                    e.DataSource = loader.Reader;
                }
                catch (Exception exc)
                {
                    new IterationExceptionHandler().Analyze(exc, this, null);
                }
            }
            else
            {
                this.NeedOtherIteration(this.Name, sender, e);
            }
            // Returns true on every path, including forwarded iterations and caught exceptions.
            return true;
        }

        /// <summary>
        /// Inits the cycle reconcile using Farm Id.
        /// </summary>
        /// <param name="farmId">The farm id.</param>
        public int InitCycleFromFarmId(Guid? farmId)
        {
            // This is cleared first, so a previous farm's crops are not reused; it is set again
            // only when this farm yields crops.
            this.SelectedIds = null;
            List<Guid> cropIds = new List<Guid>();
            Guid? harvestYearId = null;
            List<Guid> plotIds = null;
            DateTime? endDate = null;

            // On récupère la contrainte sur la campagne de récoltes s'il y en a une
            if (this.IterationParameters != null)
            {
                // Unlike NeedIterationData, this method checks IterationParameters for null, and
                // without them no harvest year or plot restriction applies.
                harvestYearId = ((CropIterationParameters)IterationParameters).HarvestYearId;
                plotIds = ((CropIterationParameters)IterationParameters).SelectedPlotIds;
            }

            // An end date is taken only from economic margin document parameters; it is used
            // solely to turn off the harvest year restriction below.
            if (ReportingRequest.SpecificParameters is EconomicMarginDocumentParameters)
            {
                var p = ReportingRequest.SpecificParameters as EconomicMarginDocumentParameters;
                if (p != null)
                {
                    endDate = p.EndDate;
                }
            }

            var connect = Connect;

            try
            {
                string req = @"SELECT DISTINCT
                                            PV.Plot.CropId 
                                        FROM
                                            PV.Plot
                                        WHERE
                                            PV.Plot.FarmId = @FarmId
                                            AND
                                            PV.Plot.DomainId = @DomainId ";

                // The harvest year clause is added only when there is no end date. For example, a
                // harvest year together with an EndDate of an economic margin document lists the
                // farm's crops of every harvest year.
                if (!harvestYearId.IsNullOrEmpty() && !endDate.HasValue)
                {
                    req += @" AND
                                      PV.Plot.HarvestYearId = @HarvestYearId ";
                }
                // The plot restriction uses a table parameter and is added only for a non-empty
                // list, so a null or empty plotIds means every plot of the farm.
                if (plotIds != null && plotIds.Any())
                {
                    req += @" AND
                                      PV.Plot.Id IN (Select Id From @PlotIds) ";
                }
                req += " ; ";

                var cmd = connect.CreateSqlCommand(req);

                cmd.Parameters.Clear();
                cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                cmd.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@FarmId", farmId));
                if (!harvestYearId.IsNullOrEmpty())
                {
                    cmd.Parameters.Add(SqlQueryService.CreateGuidParameter("@HarvestYearId", harvestYearId.Value));
                }
                if (plotIds != null && plotIds.Any())
                {
                    cmd.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@PlotIds", plotIds));
                }

                // DISTINCT in the query means each crop id arrives once, even when several plots
                // share the crop.
                using (var reader = cmd.ExecuteReader(System.Data.CommandBehavior.Default))
                {
                    while (reader.Read())
                    {
                        cropIds.Add(SqlQueryService.GetGuidFromDataReader(reader, "CropId"));
                    }
                    reader.Close();
                }
            }
            catch (Exception exc)
            {
                // After a failure, cropIds keeps the rows read before it, and the code below still
                // stores them as the cycle.
                new IterationExceptionHandler().Analyze(exc, this, null);
            }


            if (cropIds.Count > 0)
            {
                // SelectedIds is set too, so NeedIterationData takes it first.
                this.SelectedIds = cropIds;
            }
            // Set even when no crop is found, so that NeedIterationData lists none for this farm.
            this.CycleIds = cropIds;

            // The count is zero when the farm has no matching plot, or when the query failed
            // before the first row.
            return cropIds.Count;
        }
    }
}
