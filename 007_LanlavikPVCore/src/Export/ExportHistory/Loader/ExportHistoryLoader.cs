/*
 * Reads export history records of the current domain into Result, optionally filtered by harvest
 * year, then attaches each record's farm ids through ExportHistoryFarmLoader on the same
 * connection and BR. BuildQuery produces the SQL from the same flags that Execute uses to add
 * parameters, so the two must stay in step. In sync mode a Threshold is required, the command is
 * passed through CompleteQuery, and after success the loaded ids are handed to SaveLastEntityId.
 * With LoadOnlyId, only the Id column is read and no farms are loaded.
 */
using Lanlavik.Data;
using Lanlavik.Data.SqlClient;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Export;
using Lanlavik.PV.Common.Sync;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Lanlavik.PV.Core.Export.ExportHistory.Loader
{
    public sealed class ExportHistoryLoader
    {
        #region Execute

        /// <summary>
        ///     Execute query and fill result
        /// </summary>
        /// <exception cref="InvalidOperationException">
        ///     If property 'IsSync' is true and property 'Threshold' is not set
        /// </exception>
        public void Execute()
        {
            // Only sync mode needs a Threshold, and a missing one throws before any session opens.
            if (IsSync)
            {
                if (!Threshold.HasValue)
                {
                    throw new InvalidOperationException("Threshold should be set when IsSync is true !");
                }
            }

            Result = new List<Common.Export.ExportHistory>();

            using var dataAccessSession = new DataAccessSession<SqlDataExceptionHandlerExportHistory>(Connect, BR);
            using var command = dataAccessSession.CreateSqlCommand(BuildQuery());

            command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());

            // This is the same test as in BuildQuery, so the parameter exists exactly when the
            // filter line does; a null or empty HarvestYearIds means no harvest-year filter at
            // all.
            if (HarvestYearIds != null && HarvestYearIds.Any())
            {
                command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@HarvestYearIds", HarvestYearIds));
            }

            if (IsSync)
            {
                command.CompleteQuery("PV.ExportHistory", "EH", "Id", Threshold);
            }

            using (var reader = command.ExecuteReader())
            {
                while (reader.Read())
                {
                    var item = new Common.Export.ExportHistory
                    {
                        Id = reader.GetEntityId<Guid>("Id"),
                    };

                    if (!LoadOnlyId)
                    {
                        // A null Date in the row becomes the current local time.
                        item.Date = SqlQueryService.GetNullableDateFromDataReader(reader, "Date") ?? DateTime.Now;
                        item.ExportKindId = (ExportKind)reader.GetValue<int>("ExportKindId");
                        item.HarvestYearId = SqlQueryService.GetGuidFromDataReader(reader, "HarvestYearId");
                        item.ThirdId = SqlQueryService.GetGuidFromDataReader(reader, "ThirdId");
                    }

                    Result.Add(item);
                }
            }

            // The Result.Any() check is needed because ExportHistoryFarmLoader throws on an empty
            // id list.
            if (BR.IsSuccess && Result.Any() && !LoadOnlyId)
            {
                LoadExportHistoryFarms(dataAccessSession.Connection);
            }

            // In sync mode Threshold is already guaranteed to be set by the check at the start of
            // Execute.
            if (BR.IsSuccess && IsSync)
            {
                if (Threshold.HasValue)
                {
                    Result.SaveLastEntityId(item => item.Id, Threshold.Value);
                }
            }

            if (BR.IsSuccess)
            {
                dataAccessSession.Complete();
            }
        }

        public string BuildQuery()
        {
            StringBuilder sb = new StringBuilder();

            // In sync mode the SELECT, FROM and WHERE lines get a leading '@'; the optional
            // columns and the harvest-year line never do.
            string AT = IsSync ? "@" : "";

            sb.AppendLine($"{AT}SELECT EH.Id AS Id");

            if (!LoadOnlyId)
            {
                sb.AppendLine(", EH.Date AS Date");
                sb.AppendLine(", EH.ExportKindId AS ExportKindId");
                sb.AppendLine(", EH.HarvestYearId AS HarvestYearId");
                sb.AppendLine(", EH.ThirdId AS ThirdId");
            }

            sb.AppendLine($"{AT}FROM PV.ExportHistory EH");
            sb.AppendLine($"{AT}WHERE EH.DomainId = @DomainId");

            if (HarvestYearIds != null && HarvestYearIds.Any())
            {
                sb.AppendLine("AND EH.HarvestYearId IN (SELECT Id FROM @HarvestYearIds)");
            }
            // This is appended after the last AppendLine, so the semicolon sits on its own line.
            sb.Append(";");

            return sb.ToString();
        }

        /// <summary>
        /// This relies on ExportHistoryFarmLoader holding an entry for every requested id, so the
        /// indexer below never misses; a record with no links gets an empty FarmIds set.
        /// </summary>
        private void LoadExportHistoryFarms(ConnectBase connect)
        {
            var loader = new ExportHistoryFarmLoader
            {
                Connect = connect,
                BR = BR,
                ExportHistoryIds = Result.Select(item => item.Id)
            };

            loader.Execute();

            if (BR.IsSuccess)
            {
                foreach (Common.Export.ExportHistory exportHistory in Result)
                {
                    // Building a HashSet drops duplicate farm ids.
                    exportHistory.FarmIds = new HashSet<Guid>(loader.Result[exportHistory.Id].Select(ehf => ehf.FarmId));
                }
            }
        }
        #endregion
        #region Properties

        private BusinessResult _br;

        public BusinessResult BR
        {
            get => _br ?? (_br = new BusinessResult());
            set => _br = value;
        }

        public ConnectBase Connect { get; set; }

        public bool IsSync { get; set; }

        public int? Threshold { get; set; }

        public bool LoadOnlyId { get; set; }

        public IEnumerable<Guid> HarvestYearIds { get; set; }

        public List<Common.Export.ExportHistory> Result { get; set; }

        #endregion
    }
}
