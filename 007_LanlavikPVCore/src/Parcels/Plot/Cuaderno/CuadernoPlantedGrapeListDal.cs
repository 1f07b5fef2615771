/*
 * Reads the grass cover activity lookup list, Id and Name, from PV_System.GrassCoverActivity.
 * LoadLookupGrassCoverActivities builds its SQL through LoadLookupGrassCoverActivityQuery, which
 * can narrow the rows by id. It then binds the domain and id parameters and maps each row to a
 * LookupGrassCoverActivity. Errors go to Br, and the session is completed only while Br reports
 * success.
 */
using Lanlavik.Data;
using Lanlavik.Data.SqlClient;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Parcels.Plot.Cuaderno;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Lanlavik.PV.Core.Parcels.Plot.Cuaderno
{
    public class CuadernoPlantedGrapeListDal
    {
        /// <summary>
        /// Backed by a field that starts as a new result, so the parameterless and connection-only
        /// constructors still have one to report into.
        /// </summary>
        public BusinessResult Br { get => _br; set => _br = value; }
        public ConnectBase Connect { get; set; }

        private BusinessResult _br = new BusinessResult();


        public CuadernoPlantedGrapeListDal()
        {
        }

        /// <summary>
        /// Constructeur avec connection.
        /// </summary>
        /// <param name="connect">Connection.</param>
        public CuadernoPlantedGrapeListDal(ConnectBase connect)
        {
            Connect = connect;
        }

        /// <summary>
        /// Constructeur avec connection et BusinessResult.
        /// </summary>
        /// <param name="connect">Connection.</param>
        /// <param name="br">BusinessResult.</param>
        public CuadernoPlantedGrapeListDal(ConnectBase connect, BusinessResult br)
        {
            Connect = connect;
            Br = br;
        }

        /// <summary>
        /// The id filter is appended only when IdsToLoad has entries and LoadingLevel is RowData;
        /// otherwise, and for a null filter, every activity of the domain is returned.
        /// </summary>
        private static string LoadLookupGrassCoverActivityQuery(LookupGrassCoverActivityFilter filter)
        {
            var query = new StringBuilder();
            query.AppendLine(@"    SELECT 
                                    Id,
                                    Name
                                    --,Code
                                FROM 
                                    PV_System.GrassCoverActivity LIST
                                WHERE 
                                    LIST.DomainId = @DomainId");

            if (filter != null)
            {
                if (filter.IdsToLoad?.Count > 0 && filter.LoadingLevel == Common.LoadingLevel.RowData)
                {
                    query.AppendLine(" AND LIST.Id IN (SELECT Id FROM @Ids)");
                }
            }

            return query.ToString();
        }

        /// <summary>
        /// Returns an empty list, not null, when no rows match. Example: a RowData filter with
        /// IdsToLoad 1 and 4 yields at most two items.
        /// </summary>
        public List<LookupGrassCoverActivity> LoadLookupGrassCoverActivities(LookupGrassCoverActivityFilter filter)
        {
            List<LookupGrassCoverActivity> activities = new List<LookupGrassCoverActivity>();

            using (var session = new DataAccessSession<SqlDataExceptionHandler<LookupGrassCoverActivity>>(Connect, Br))
            {
                using (DataAccessCommand cmd = session.CreateSqlCommand(LoadLookupGrassCoverActivityQuery(filter)))
                {
                    // Uses the Lanlavik domain id parameter here, not the current-domain one used
                    // by the plot link queries.
                    cmd.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter());

                    // The @Ids parameter is bound whenever IdsToLoad has entries, even when
                    // LoadingLevel is not RowData and the query text does not reference it.
                    if (filter?.IdsToLoad?.Count > 0)
                    {
                        // Each id is cast to int to fit the int table parameter, while Id is read
                        // back as short.
                        cmd.Parameters.Add(SqlQueryService.CreateIntTableParameter("@Ids", filter.IdsToLoad.Select(item => (int)item)));
                    }

                    using (DataAccessReaderResult reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            LookupGrassCoverActivity lookupGrassCoverActivity = new LookupGrassCoverActivity();
                            lookupGrassCoverActivity.Id = reader.GetValue<short>("Id");
                            lookupGrassCoverActivity.Name = reader.GetStringValue("Name");
                            activities.Add(lookupGrassCoverActivity);
                        }
                    }
                }
                if (Br.IsSuccess)
                {
                    session.Complete();
                }
            }

            return activities;
        }
    }
}
