/*
 * Gathers the data for a farm-registry printout of one plot and returns it as a data reader over
 * an in-memory table. Load opens one data access session and fills the shared _farmRegistryInfo
 * with four queries: main-plot actions, previous-plot actions, secondary-plot actions and the
 * following crop. It completes the session only if BR reports success. After the session is
 * disposed, it builds a DataTable in which row i holds the i-th entry of each of the three action
 * lists side by side, with the next-crop values on the first row only. The three action queries
 * run only when the filter carries action ids; the next-crop query always runs.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Text;
using Lanlavik.Data;
using Lanlavik.PV.Common.Action;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.List.Operation;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Engine.Printing.DalFilters;

namespace Lanlavik.PV.Engine.DataAccess.FarmRegistry
{
    public class FarmRegistryDal
    {
        /// <summary>
        /// Created on first read of BR unless a caller assigned one. Load passes this same instance
        /// to the session and then checks its IsSuccess to decide whether to complete the session.
        /// </summary>
        private BusinessResult _br;
        /// <summary>
        /// Replaced at the start of each Load. The Get* methods write to it and the Build* methods
        /// read it, so one instance of this class should not run two Load calls at the same time.
        /// </summary>
        private FarmRegistryInfos _farmRegistryInfo;

        public BusinessResult BR
        {
            get { return _br ?? (_br = new BusinessResult()); }
            set { _br = value; }
        }

        public ConnectBase Connect { get; set; }

        /// <summary>
        /// The returned reader reads a DataTable that is filled before it is returned. It therefore
        /// does not depend on the database session, which has already been disposed by then.
        /// </summary>
        public IDataReader Load(PlotActionPrintingFilter filter)
        {
            // A fresh container keeps lists and next-crop values from an earlier Load out of this
            // printout.
            _farmRegistryInfo = new FarmRegistryInfos();

            using (var session = new DataAccessSession<SqlDataExceptionHandler<object>>(Connect, BR))
            {
                // Each Get* call writes only its own part of _farmRegistryInfo and none reads
                // another's results. Their order does not change the output; what matters is that
                // all of them finish before the table is built.
                GetMainPlotsInfos(filter, session);
                GetPreviousPlotInfos(filter, session);
                GetSecondaryPlotInfos(filter, session);
                GetNextPlotInfos(filter, session);

                // The session is completed only when no step recorded a failure in BR. The table
                // below is still built in either case, from whatever was read.
                if (BR.IsSuccess)
                {
                    session.Complete();
                }
            }

            // Built after the using block, entirely from values already copied into
            // _farmRegistryInfo.
            var dataTable = CreateDataTable();
            BuildDataTable(dataTable);

            return dataTable.CreateDataReader();
        }

        /// <summary>
        /// Builds one row per index up to the longest of the three action lists. Each Build* call
        /// fills its columns only when its list has an entry at that index. Example: 3 main, 1
        /// previous, 0 secondary entries gives 3 rows. Row 0 has main[0], previous[0] and the next
        /// crop. Rows 1 and 2 carry main entries only, and their other columns keep the DBNull a
        /// new DataRow starts with.
        /// </summary>
        private void BuildDataTable(DataTable dataTable)
        {
            // The next-plot data is not counted in the three lists. If they are all empty but a next
            // crop was found, one row is still built so the next crop is printed.
            var nbRows = GetMaxRowNumber();
            if (nbRows == 0 && (_farmRegistryInfo.NextPlotImplantationDate.HasValue || _farmRegistryInfo.NextPlotHarvestDate.HasValue || _farmRegistryInfo.NextCropName != null))
                nbRows = 1;

            for (var i = 0; i < nbRows; i++)
            {
                var row = dataTable.NewRow();
                BuildMainPlotInfoInDataTable(i, row);
                BuildPreviousPlotInfoInDataTable(i, row);
                
                BuildSecondaryPlotInfoInDataTable(i, row);
                BuildNextPlotInfoInDataTable(i, row);

                dataTable.Rows.Add(row);
            }
        }

        /// <summary>
        /// Only the first row carries the next crop, so it appears once on the printout. Later rows
        /// leave these three columns unset.
        /// </summary>
        private void BuildNextPlotInfoInDataTable(int i, DataRow row)
        {
          if (i == 0)
          {
              if (_farmRegistryInfo.NextPlotImplantationDate.HasValue)
                  row["PIPSI_DATE_INTERV_INTER_SUIV"] = _farmRegistryInfo.NextPlotImplantationDate;
              else
                  row["PIPSI_DATE_INTERV_INTER_SUIV"] = DBNull.Value;

              if (_farmRegistryInfo.NextPlotHarvestDate.HasValue)
                  row["PIPSI_DATE_RECOLTE_INTER_SUIV"] = _farmRegistryInfo.NextPlotHarvestDate;
              else
                  row["PIPSI_DATE_RECOLTE_INTER_SUIV"] = DBNull.Value;
              
              row["PIPSI_NOM_CULT_INTER_SUIV"] = _farmRegistryInfo.NextCropName;
          }
        }

        /// <summary>
        /// Uses the same index guard as the other list builders, so when this list is shorter than
        /// the longest one, its columns stay empty on the extra rows.
        /// </summary>
        private void BuildSecondaryPlotInfoInDataTable(int i, DataRow row)
        {
            if (_farmRegistryInfo.SecondaryPlotInfos != null && i < _farmRegistryInfo.SecondaryPlotInfos.Count)
            {
                // The date columns are typed DateTime, so a missing date is written as
                // DBNull.Value rather than a null DateTime?.
                if (_farmRegistryInfo.SecondaryPlotInfos[i].ActionDate.HasValue)
                    row["PIPSI_DATE_INTERV_SECONDAIRE"] = _farmRegistryInfo.SecondaryPlotInfos[i].ActionDate;
                else
                    row["PIPSI_DATE_INTERV_SECONDAIRE"] = DBNull.Value;
                
                row["PIPSI_NOM_OPERATION_SECONDAIRE"] = _farmRegistryInfo.SecondaryPlotInfos[i].OperationName;

                if (_farmRegistryInfo.SecondaryPlotInfos[i].HarvestDate.HasValue)
                    row["PIPSI_DATE_RECOLTE_SECONDAIRE"] = _farmRegistryInfo.SecondaryPlotInfos[i].HarvestDate;
                else
                    row["PIPSI_DATE_RECOLTE_SECONDAIRE"] = DBNull.Value;

                row["PIPSI_NOM_CULT_SECONDAIRE"] = _farmRegistryInfo.SecondaryPlotInfos[i].CropName;
            }
        }

        /// <summary>
        /// Same pattern as the secondary builder, for plots of the previous kind. Each entry has
        /// either a harvest date or an action date set, never both, so one of the two date columns
        /// is always DBNull.
        /// </summary>
        private void BuildPreviousPlotInfoInDataTable(int i, DataRow row)
        {
            if (_farmRegistryInfo.PreviousPlotInfos != null && i < _farmRegistryInfo.PreviousPlotInfos.Count)
            {
                row["PIPSI_NOMCULT_INTER_PREC"] = _farmRegistryInfo.PreviousPlotInfos[i].CropName;
                row["PIPSI_NOM_OPERATION_INTER_PREC"] = _farmRegistryInfo.PreviousPlotInfos[i].OperationName;
                if (_farmRegistryInfo.PreviousPlotInfos[i].HarvestDate.HasValue)
                    row["PIPSI_DATE_RECOLTE_INTER_PREC"] = _farmRegistryInfo.PreviousPlotInfos[i].HarvestDate;
                else
                    row["PIPSI_DATE_RECOLTE_INTER_PREC"] = DBNull.Value;

                if (_farmRegistryInfo.PreviousPlotInfos[i].ActionDate.HasValue)
                    row["PIPSI_DATE_INTERV_INTER_PREC"] = _farmRegistryInfo.PreviousPlotInfos[i].ActionDate;
                else
                    row["PIPSI_DATE_INTERV_INTER_PREC"] = DBNull.Value;
            }
        }

        /// <summary>
        /// Main-plot entries carry no crop name, so only the operation and its two date columns are
        /// filled.
        /// </summary>
        private void BuildMainPlotInfoInDataTable(int i, DataRow row)
        {
            if (_farmRegistryInfo.MainPlotInfos != null && i < _farmRegistryInfo.MainPlotInfos.Count)
            {
                row["PIPSI_NOM_OPERATION_PRINCIPALE"] = _farmRegistryInfo.MainPlotInfos[i].OperationName;

                if (_farmRegistryInfo.MainPlotInfos[i].HarvestDate.HasValue)
                    row["PIPSI_DATE_RECOLTE_PRINCIPALE"] = _farmRegistryInfo.MainPlotInfos[i].HarvestDate;
                else
                    row["PIPSI_DATE_RECOLTE_PRINCIPALE"] = DBNull.Value;

                if (_farmRegistryInfo.MainPlotInfos[i].ActionDate.HasValue)
                    row["PIPSI_DATE_INTERV_PRINCIPALE"] = _farmRegistryInfo.MainPlotInfos[i].ActionDate;
                else
                    row["PIPSI_DATE_INTERV_PRINCIPALE"] = DBNull.Value;
            }
        }

        /// <summary>
        /// A null list counts as 0, because the Get* methods leave a list null when its query
        /// returned no rows or was skipped. Example: counts 2, 4 and null give max(max(2, 4), 0) =
        /// 4.
        /// </summary>
        private int GetMaxRowNumber()
        {
            var mainPlotCount = 0;

            if (_farmRegistryInfo.MainPlotInfos != null)
                mainPlotCount = _farmRegistryInfo.MainPlotInfos.Count;

            var previousPlotCount = 0;

            if (_farmRegistryInfo.PreviousPlotInfos != null)
                previousPlotCount = _farmRegistryInfo.PreviousPlotInfos.Count;

            var secondaryPlotCount = 0;

            if (_farmRegistryInfo.SecondaryPlotInfos != null)
                secondaryPlotCount = _farmRegistryInfo.SecondaryPlotInfos.Count;

            return Math.Max(Math.Max(mainPlotCount, previousPlotCount), secondaryPlotCount);
        }

        /// <summary>
        /// Column names and types define what the report reads. The DateTime columns are why the
        /// Build* methods convert missing dates to DBNull.
        /// </summary>
        private static DataTable CreateDataTable()
        {
            return new DataTable
            {
                Locale = CultureInfo.CurrentCulture,
                Columns =
                        {
                            { "PIPSI_DATE_INTERV_PRINCIPALE", typeof(DateTime) },
                            { "PIPSI_NOM_OPERATION_PRINCIPALE", typeof(string) },
                            { "PIPSI_DATE_RECOLTE_PRINCIPALE", typeof(DateTime) },

                            { "PIPSI_NOMCULT_INTER_PREC", typeof(string) },
                            { "PIPSI_DATE_INTERV_INTER_PREC", typeof(DateTime) },
                            { "PIPSI_NOM_OPERATION_INTER_PREC", typeof(string) },
                            { "PIPSI_DATE_RECOLTE_INTER_PREC", typeof(DateTime) },

                            { "PIPSI_DATE_INTERV_SECONDAIRE", typeof(DateTime) },
                            { "PIPSI_NOM_OPERATION_SECONDAIRE", typeof(string) },
                            { "PIPSI_DATE_RECOLTE_SECONDAIRE", typeof(DateTime) },
                            { "PIPSI_NOM_CULT_SECONDAIRE", typeof(string) },

                            { "PIPSI_DATE_INTERV_INTER_SUIV", typeof(DateTime) },
                            { "PIPSI_DATE_RECOLTE_INTER_SUIV", typeof(DateTime) },
                            { "PIPSI_NOM_CULT_INTER_SUIV", typeof(string) }
                       }
            };
        }

        /// <summary>
        /// Finds a plot whose PreviousPlotId is the requested plot and whose crop exists in
        /// Harvest. Because of the inner join, a following plot with no matching crop row yields
        /// nothing.
        /// </summary>
        private readonly string _nextPlotInfosQuery = @"SELECT P.SowingDate AS ImplantationDate, P.HarvestingDate AS HarvestDate, H.Name AS CropName
                FROM PV.Plot P
                INNER JOIN PV.Harvest H ON P.CropId = H.Id AND P.DomainId = H.DomainId
                WHERE P.PreviousPlotId = @MainPlotId
                AND P.PVPlotKindId = @PVPlotKindId
                AND P.DomainId = @DomainId;";

        /// <summary>
        /// Runs even without action ids. Only the first returned row is read, and the query has no
        /// ORDER BY, so with several following plots the one used depends on the database. With no
        /// row, the three next-crop values stay null.
        /// </summary>
        private void GetNextPlotInfos(PlotActionPrintingFilter filter, DataAccessSession<SqlDataExceptionHandler<object>> session)
        {
              using (var command = session.CreateSqlCommand(_nextPlotInfosQuery))
              {
                  command.SetParam("@MainPlotId", filter.PlotId);
                  // The following plot is looked up as a main-kind plot. GetDataValue returns the
                  // enum's data value as text, which is parsed to the int the column expects.
                  command.SetParam("@PVPlotKindId", int.Parse(EnumHelper.GetDataValue(PVPlotKinds.MainPlot)));
                  command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());

                  using (var reader = command.ExecuteReader())
                  {
                      if (reader.Read())
                      {
                          _farmRegistryInfo.NextPlotImplantationDate = reader.GetNullableValue<DateTime>("ImplantationDate");
                          _farmRegistryInfo.NextPlotHarvestDate = reader.GetNullableValue<DateTime>("HarvestDate");
                          _farmRegistryInfo.NextCropName = reader.GetStringValue("CropName");
                      }
                  }
              }
        }

        private void GetSecondaryPlotInfos(PlotActionPrintingFilter filter, DataAccessSession<SqlDataExceptionHandler<object>> session)
        {
            if (filter.ActionIds?.Count > 0)
            {
                using (var command = session.CreateSqlCommand(GetPreviousOrSecondaryPlotInfosQuery(filter)))
                {
                    command.SetParam("@MainPlotId", filter.PlotId);
                    command.SetParam("@PVPlotKindId", int.Parse(EnumHelper.GetDataValue(PVPlotKinds.SecondaryPlot)));
                    command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());

                    if (filter.ActionIds?.Count > 0)
                    {
                        command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@ActionIds", filter.ActionIds));
                    }

                    using (var reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            // The list is created on the first row only. An empty result therefore
                            // leaves it null, which GetMaxRowNumber and the builders check for.
                            if (_farmRegistryInfo.SecondaryPlotInfos == null)
                                _farmRegistryInfo.SecondaryPlotInfos = new List<SecondaryPlotInfos>();

                            var secondaryPlotInfo = new SecondaryPlotInfos();

                            secondaryPlotInfo.OperationName = reader.GetStringValue("OperationName");
                            secondaryPlotInfo.CropName = reader.GetStringValue("CropName");
                            // A harvest operation stores StartingDate as HarvestDate; any other
                            // kind stores it as ActionDate. This is how one date column in the
                            // query feeds two printout columns.
                            if (reader.GetValue<int>("OperationKindId") == int.Parse(EnumHelper.GetDataValue(OperationKinds.Harvest)))
                            {
                                secondaryPlotInfo.HarvestDate = reader.GetValue<DateTime>("StartingDate");
                            }
                            else
                            {
                                secondaryPlotInfo.ActionDate = reader.GetValue<DateTime>("StartingDate");
                            }

                            _farmRegistryInfo.SecondaryPlotInfos.Add(secondaryPlotInfo);
                        }
                    }
                }
            }    
        }

        /// <summary>
        /// Reads actions on plots of the previous kind attached to the requested main plot. They
        /// are in query order, by StartingDate and then ActionOrder, which becomes their row order
        /// on the printout.
        /// </summary>
        private void GetPreviousPlotInfos(PlotActionPrintingFilter filter, DataAccessSession<SqlDataExceptionHandler<object>> session)
        {
            if (filter.ActionIds?.Count > 0)
            {
                using (var command = session.CreateSqlCommand(GetPreviousOrSecondaryPlotInfosQuery(filter)))
                {
                    command.SetParam("@MainPlotId", filter.PlotId);
                    command.SetParam("@PVPlotKindId", int.Parse(EnumHelper.GetDataValue(PVPlotKinds.PreviousPlot)));
                    command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());

                    if (filter.ActionIds?.Count > 0)
                    {
                        command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@ActionIds", filter.ActionIds));
                    }

                    using (var reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            if (_farmRegistryInfo.PreviousPlotInfos == null)
                                _farmRegistryInfo.PreviousPlotInfos = new List<PreviousPlotInfos>();

                            var previousPlotInfo = new PreviousPlotInfos();

                            previousPlotInfo.CropName = reader.GetStringValue("CropName");
                            previousPlotInfo.OperationName = reader.GetStringValue("OperationName");

                            if (reader.GetValue<int>("OperationKindId") == int.Parse(EnumHelper.GetDataValue(OperationKinds.Harvest)))
                            {
                                previousPlotInfo.HarvestDate = reader.GetValue<DateTime>("StartingDate");
                            }
                            else
                            {
                                previousPlotInfo.ActionDate = reader.GetValue<DateTime>("StartingDate");
                            }

                            _farmRegistryInfo.PreviousPlotInfos.Add(previousPlotInfo);
                        }
                    }
                    
                }
            } 
        }

        /// <summary>
        /// Reads actions on the requested plot itself, restricted to the selected action ids.
        /// Skipped entirely, leaving MainPlotInfos null, when the filter has no ids.
        /// </summary>
        private void GetMainPlotsInfos(PlotActionPrintingFilter filter, DataAccessSession<SqlDataExceptionHandler<object>> session)
        {
            if (filter.ActionIds?.Count > 0)
            {
                using (var command = session.CreateSqlCommand(GetMainPlotInfosQuery(filter)))
                {
                    command.SetParam("@MainPlotId", filter.PlotId);
                    command.SetParam("@PVPlotKindId", int.Parse(EnumHelper.GetDataValue(PVPlotKinds.MainPlot)));
                    command.SetParam("@RealizedActionStatusId", int.Parse(EnumHelper.GetDataValue(ActionStatuses.Realized)));

                    if (filter.ActionIds?.Count > 0)
                    {
                        command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@ActionIds", filter.ActionIds));
                    }

                    command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());

                    using (var reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            if (_farmRegistryInfo.MainPlotInfos == null)
                                _farmRegistryInfo.MainPlotInfos = new List<MainPlotInfos>();

                            var mainPlotInfo = new MainPlotInfos();

                            mainPlotInfo.OperationName = reader.GetStringValue("OperationName");
                            // Same split as the other lists: harvest operations fill HarvestDate,
                            // all others fill ActionDate.
                            if (reader.GetValue<int>("OperationKindId") == int.Parse(EnumHelper.GetDataValue(OperationKinds.Harvest)))
                            {
                                mainPlotInfo.HarvestDate = reader.GetValue<DateTime>("StartingDate");
                            }
                            else
                            {
                                mainPlotInfo.ActionDate = reader.GetValue<DateTime>("StartingDate");
                            }

                            _farmRegistryInfo.MainPlotInfos.Add(mainPlotInfo);
                        }
                    }
                }
            }    
        }

        /// <summary>
        /// Links an action to its plot through ActionSupport, via SupportId, and keeps only the
        /// requested plot of the main kind in the current domain. Rows are sorted by StartingDate
        /// and then ActionOrder, so two actions on the same date keep their planned order.
        /// </summary>
        private static string GetMainPlotInfosQuery(PlotActionPrintingFilter filter)
        {
            var query = new StringBuilder(@"SELECT a.StartingDate AS StartingDate, o.Name AS OperationName, o.OperationKindId AS OperationKindId, p.Name AS PlotName, p.Id AS PlotId
                FROM pv.Action a
                    INNER JOIN pv.Operation o ON (a.DomainId = o.DomainId AND a.OperationId = o.Id)
                    INNER JOIN pv.ActionSupport asu on (a.DomainId = asu.DomainId AND a.Id = asu.ActionId)
                    INNER JOIN pv.Plot p on (asu.DomainId = p.DomainId AND asu.SupportId = p.SupportId)
                WHERE p.Id = @MainPlotId
                    AND p.PVPlotKindId = @PVPlotKindId
                    AND p.DomainId = @DomainId ");

            if (filter.ActionIds?.Count > 0)
            {
                // This clause refers to the @ActionIds table parameter. A caller that uses this
                // query must add that parameter under the same condition, as GetMainPlotsInfos
                // does.
                query.Append("AND a.Id IN (SELECT Id FROM @ActionIds) ");
            }

            query.Append("ORDER BY a.StartingDate, a.ActionOrder;");
            return query.ToString();
        }

        private static string GetPreviousOrSecondaryPlotInfosQuery(PlotActionPrintingFilter filter)
        {
            // The second Plot join, mp, selects plots whose MainPlotId is the requested plot. The
            // left join to Harvest keeps actions on plots without a crop, which then give a null
            // CropName.
            var query = new StringBuilder(@"SELECT a.StartingDate AS StartingDate, o.OperationKindId AS OperationKindId, o.Name AS OperationName, h.Name AS CropName
                FROM pv.Action a
                INNER JOIN PV.Operation o ON (a.DomainId = o.DomainId AND a.OperationId = o.Id)
                INNER JOIN PV.ActionSupport asu ON (a.DomainId = asu.DomainId AND a.Id = asu.ActionId)
                INNER JOIN PV.Plot p ON (asu.DomainId = p.DomainId AND asu.SupportId = p.SupportId)
                INNER JOIN PV.Plot mp ON (p.DomainId = mp.DomainId AND p.MainPlotId = mp.Id)
                LEFT OUTER JOIN PV.Harvest h ON p.CropId = h.Id
                WHERE mp.Id = @MainPlotId
                AND p.PVPlotKindId = @PVPlotKindId
                AND p.DomainId = @DomainId ");

            if (filter.ActionIds?.Count > 0)
            {
                // As in the main-plot query, this requires the caller to add @ActionIds whenever
                // the filter has ids.
                query.Append("AND a.Id IN (SELECT Id FROM @ActionIds) ");
            }

            query.Append("ORDER BY a.StartingDate, a.ActionOrder;");
            return query.ToString();
        }
    }
}
