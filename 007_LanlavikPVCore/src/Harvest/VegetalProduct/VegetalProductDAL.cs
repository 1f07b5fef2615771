/*
 * Reads vegetal products from SQL Server, either those linked to a botanical species or those
 * matching a given set of ids, and every query is limited to the current domain through a domain
 * id parameter. Each public method opens its own data access session over the shared connection
 * and BR, runs one parameterized command, and reads the rows. The session is completed only if BR
 * still reports success. One static helper maps rows for both load queries, so those queries must
 * keep returning the Id, Name and SiexCode columns.
 */
using System.Collections.Generic;
using Lanlavik.Data;
using Lanlavik.Data.SqlClient;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Harvest.VegetalProduct;

namespace Lanlavik.PV.Core.Harvest.VegetalProduct
{
	public sealed class VegetalProductDAL : IVegetalProductDAL
	{
        /// <summary>
        /// The link table is joined on both Id and DomainId, so a product linked to the species
        /// only in another domain is not counted. The column is aliased Count because
        /// CountFromBotanicalSpeciesId reads it by that name.
        /// </summary>
        private const string CountFromBotanicalSpeciesIdQuery = " SELECT COUNT(1) AS Count\r\n" +
                                                                "FROM PV_System.VegetalProduct VP\r\n" +
                                                                "INNER JOIN PV_System.VegetalProduct_BotanicalSpecies VPBS ON VP.Id = VPBS.VegetalProductId AND VP.DomainId = VPBS.DomainId\r\n" +
                                                                "WHERE VP.DomainId = @DomainId\r\n" +
                                                                "AND VPBS.BotanicalSpeciesId = @BotanicalSpeciesId;";
        /// <summary>
        /// Selects the same rows the count query counts, with the three columns ReadVegetalProduct
        /// reads.
        /// </summary>
        private const string LoadFromBotanicalSpeciesIdQuery = "SELECT VP.Id,\r\n" +
                                                               "VP.Name,\r\n" +
                                                               "VP.SiexCode\r\n" +
                                                               "FROM PV_System.VegetalProduct VP\r\n" +
                                                               "INNER JOIN PV_System.VegetalProduct_BotanicalSpecies VPBS ON VP.Id = VPBS.VegetalProductId AND VP.DomainId = VPBS.DomainId\r\n" +
                                                               "WHERE VP.DomainId = @DomainId\r\n" +
                                                               "AND VPBS.BotanicalSpeciesId = @BotanicalSpeciesId;";
        private const string LoadFromIdsQuery = "SELECT VP.Id,\r\n" +
                                                "VP.Name,\r\n" +
                                                "VP.SiexCode\r\n" +
                                                "FROM @VegetalProductIds VPIds\r\n" +
                                                "INNER JOIN PV_System.VegetalProduct VP ON VPIds.Id = VP.Id AND VP.DomainId = @DomainId;";
        /// <summary>
        /// Every session this instance opens shares this result. It is never reset here, so once it
        /// stops reporting success, later calls also skip completing their sessions.
        /// </summary>
        public BusinessResult BR { get; }
        
        /// <summary>
        /// Gets the connection to the database.
        /// </summary>
        /// <value>The connection.</value>
        private ConnectBase Connect { get; }

        public VegetalProductDAL()
            : this(null)
		{
		}

        public VegetalProductDAL(ConnectBase connect)
            : this(connect, new BusinessResult())
        {
        }

        /// <summary>
        /// Callers that pass an existing BusinessResult make the completion of these calls depend
        /// on its prior state.
        /// </summary>
        public VegetalProductDAL(ConnectBase connect, BusinessResult br)
        {
            Connect = connect;
            BR = br;
        }

        public int CountFromBotanicalSpeciesId(int botanicalSpeciesId)
        {
            // Stays 0 if the reader returns no row.
            int recordsCount = 0;
            using (DataAccessSession<SqlDataExceptionHandler<Common.Harvest.VegetalProduct.VegetalProduct>> session = new DataAccessSession<SqlDataExceptionHandler<Common.Harvest.VegetalProduct.VegetalProduct>>(Connect, BR))
            {
                using (DataAccessCommand dic = session.CreateSqlCommand(CountFromBotanicalSpeciesIdQuery))
                {
                    // Supplies @DomainId, which all three queries filter on.
                    dic.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter());
                    dic.SetParam("@BotanicalSpeciesId", botanicalSpeciesId);

                    using (DataAccessReaderResult result = dic.ExecuteReader())
                    {
                        if (result.Read())
                        {
                            recordsCount = result.GetValue<int>("Count");
                        }
                    }
                }

                // Completion is gated on BR rather than on an exception. If BR does not report
                // success, the session is disposed without Complete being called.
                if (BR.IsSuccess)
                {
                    session.Complete();
                }
            }

            return recordsCount;
        }

        public List<Common.Harvest.VegetalProduct.VegetalProduct> LoadFromBotanicalSpeciesId(int botanicalSpeciesId)
        {
            // Returned empty when the species has no linked products in the domain.
            List<Common.Harvest.VegetalProduct.VegetalProduct> vegetalProducts = new List<Common.Harvest.VegetalProduct.VegetalProduct>();
            using (DataAccessSession<SqlDataExceptionHandler<Common.Harvest.VegetalProduct.VegetalProduct>> session = new DataAccessSession<SqlDataExceptionHandler<Common.Harvest.VegetalProduct.VegetalProduct>>(Connect, BR))
            {
                using (DataAccessCommand dic = session.CreateSqlCommand(LoadFromBotanicalSpeciesIdQuery))
                {
                    dic.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter());
                    dic.SetParam("@BotanicalSpeciesId", botanicalSpeciesId);

                    using (DataAccessReaderResult result = dic.ExecuteReader())
                    {
                        while (result.Read())
                        {
                            vegetalProducts.Add(ReadVegetalProduct(result));
                        }
                    }
                }

                // Same completion rule as in CountFromBotanicalSpeciesId; the list built so far is
                // returned either way.
                if (BR.IsSuccess)
                {
                    session.Complete();
                }
            }

            return vegetalProducts;
        }

        public List<Common.Harvest.VegetalProduct.VegetalProduct> LoadFromIds(IEnumerable<short> vegetalProductIds)
        {
            var vegetalProducts = new List<Common.Harvest.VegetalProduct.VegetalProduct>();
            using (DataAccessSession<SqlDataExceptionHandler<Common.Harvest.VegetalProduct.VegetalProduct>> session = new DataAccessSession<SqlDataExceptionHandler<Common.Harvest.VegetalProduct.VegetalProduct>>(Connect, BR))
            {
                using (DataAccessCommand dic = session.CreateSqlCommand(LoadFromIdsQuery))
                {
                    dic.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter());
                    // The short ids go into an int table parameter, and the query joins on its Id
                    // column. An empty sequence gives an empty result.
                    dic.Parameters.Add(SqlQueryService.CreateIntTableParameter("@VegetalProductIds", vegetalProductIds));

                    using (DataAccessReaderResult result = dic.ExecuteReader())
                    {
                        while (result.Read())
                        {
                            vegetalProducts.Add(ReadVegetalProduct(result));
                        }
                    }
                }

                if (BR.IsSuccess)
                {
                    // The list is returned whether or not the session was completed, so callers
                    // should check BR before trusting it.
                    session.Complete();
                }
            }

            return vegetalProducts;
        }

        /// <summary>
        /// Id is read as short, so the column must map to short. Name and SiexCode use the string
        /// getter, and the column names must match the query aliases exactly.
        /// </summary>
        private static Common.Harvest.VegetalProduct.VegetalProduct ReadVegetalProduct(DataAccessReaderResult reader)
        {
            return new Common.Harvest.VegetalProduct.VegetalProduct
            {
                Id = reader.GetValue<short>("Id"),
                Name = reader.GetStringValue("Name"),
                SiexCode = reader.GetStringValue("SiexCode")
            };
        }
    }
}
