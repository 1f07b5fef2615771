using Lanlavik.Data;
using Lanlavik.Data.SqlClient;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.Progiciel.Data.SqlClient;

namespace Lanlavik.PV.Common.List.Unit
{
    /// <summary>
    /// Loads of the units of measure. In the units' namespace, where the engine's Mileos DAL (and the other loads of
    /// units that 010 and 007 call on it) see it.
    /// </summary>
    public partial class LoadUnitService
    {
        /// <summary>Symbol of the ton in the reference units.</summary>
        private const string TonSymbol = "t";

        /// <summary>
        /// The ton: the reference unit whose symbol is "t", with its conversion to the base unit of weights; a
        /// null value when the reference has none.
        /// </summary>
        public static BusinessResult<Unit> GetTonUnit(ConnectBase connect)
        {
            BusinessResult<Unit> result = new BusinessResult<Unit>();
            const string sql = @"
SELECT TOP 1 U.Id, U.Name, U.Symbol, U.Conversion, U.Code
FROM PV.Unit U
WHERE U.DomainId = @LanlavikDomainId AND U.Symbol = @Symbol;";

            using (DataAccessSession session = new DataAccessSession(connect, result))
            {
                using (DataAccessCommand cmd = session.CreateSqlCommand(sql))
                {
                    cmd.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter("@LanlavikDomainId"));
                    cmd.Parameters.Add(SqlQueryService.CreateStringParameter("@Symbol", TonSymbol));
                    using (DataAccessReaderResult reader = cmd.ExecuteReader())
                    {
                        if (reader.Read())
                        {
                            result.Value = new Unit
                            {
                                Id = SqlQueryService.GetGuidFromDataReader(reader, "Id"),
                                Name = SqlQueryService.GetStringFromDataReader(reader, "Name"),
                                Symbol = SqlQueryService.GetStringFromDataReader(reader, "Symbol"),
                                Conversion = SqlQueryService.GetDecimalFromDataReader(reader, "Conversion"),
                                Code = SqlQueryService.GetStringFromDataReader(reader, "Code"),
                                UnitKind = UnitKinds.Weight
                            };
                        }
                    }
                }

                if (result.IsSuccess)
                {
                    session.Complete();
                }
            }

            return result;
        }
    }
}
