/*
 * Reads every harvest year of the current domain and stores each one in a HarvestYears keyed by
 * Id. While reading, it chains the years into a doubly linked list through NextHarvestYear and
 * PreviousHarvestYear. The linking is correct only because the query returns rows with the newest
 * year first.
 */
namespace Lanlavik.PV.Engine.Economic.Utility
{
    using System;
    using Lanlavik.PV.Common.DalTools;
    using Lanlavik.Data;
    using Lanlavik.Data.SqlClient;
    using System.Transactions;


    public class HarvestYearLoader
    {
        public BusinessResult BusinessResult { get; set; }

        public ConnectBase Connect { get; set; }

        public HarvestYearLoader(BusinessResult businessResult, ConnectBase connect)
        {
            this.BusinessResult = businessResult;
            this.Connect = connect;
        }

        public HarvestYears GetHarvestYears()
        {
            HarvestYears items = new HarvestYears();

            // The linking below relies on descending YearId order; any other order would link the
            // years out of sequence.
            String queryGetHarvestYear =
                        @"SELECT Id, YearId  FROM PV.HarvestYear
                                                    WHERE PV.HarvestYear.DomainId = @DomainId
                                                    ORDER BY YearId Desc";

            using (DataAccessSession<SqlDataExceptionHandler<Object>> session = new DataAccessSession<SqlDataExceptionHandler<Object>>(this.Connect, this.BusinessResult))
            {
                using (DataAccessCommand cmd = session.CreateSqlCommand(queryGetHarvestYear))
                {
                    cmd.Parameters.Clear();
                    cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());

                    using (DataAccessReaderResult reader = cmd.ExecuteReader())
                    {
                        // Last item read, which is the next-newer year of the current row.
                        HarvestYear previousHarvest = null;

                        while (reader.Read())
                        {
                            HarvestYear item = new HarvestYear();
                            // Example with YearId values 3, 2, 1 in read order. 3 gets no links. 2
                            // gets Next set to 3, and 3's Previous is set to 2. 1 links to 2 the
                            // same way. The newest year keeps Next null, and the oldest keeps
                            // Previous null.
                            if (previousHarvest != null)
                            {
                                item.NextHarvestYear = previousHarvest;
                                previousHarvest.PreviousHarvestYear = item;
                            }
                            item.HarvestYearId = reader.GetValue<System.Guid>("Id");
                            item.YearId = reader.GetValue<Int32>("YearId");
                            items.Add(item);

                            previousHarvest = item;
                        }
                    }
                }

                if (this.BusinessResult.IsSuccess)
                    session.Complete();
            }

            return items;
        }

    }
}
