/*
 * Reads the measure-efficiency lookup (Int16 id and name) for the domain passed as
 * @LanlavikDomainId, ordered by id. LoadAll runs one query in a session over Connect and BR and
 * completes the session only if BR still reports success. The list is returned either way.
 */
using System;
using System.Collections.Generic;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.Data;
using Lanlavik.Data.SqlClient;
using Lanlavik.PV.Common.Third.Farm.Cuaderno;

namespace Lanlavik.PV.Core.Third.Farm.Cuaderno
{
    public sealed class MeasureEfficiencyDAL
    {
        #region Private

        #region Fields

        Lanlavik.Data.BusinessResult _br;

        #endregion

        #region Constants

        const string LoadQuery = @"SELECT ME.Id AS Id, ME.Name AS Name
FROM PV_System.MeasureEfficiency ME
WHERE ME.DomainId = @LanlavikDomainId
ORDER BY ME.Id;";

        #endregion

        #endregion

        #region Public

        #region Properties

        public Lanlavik.Data.ConnectBase Connect { get; set; }

        /// <summary>
        /// Created lazily when unset. LoadCuadernoService assigns its own result here, so errors
        /// reach the service caller.
        /// </summary>
        public Lanlavik.Data.BusinessResult BR { get { if (this._br == null) { this._br = new Lanlavik.Data.BusinessResult(); } return this._br; } set { this._br = value; } }

        #endregion

        #region Methods

        /// <summary>
        /// Callers should check BR.IsSuccess before using the list, since it is returned whether or
        /// not the query succeeded.
        /// </summary>
        public List<LookupMeasureEfficiency> LoadAll()
        {
            List<LookupMeasureEfficiency> efficiencies = new List<LookupMeasureEfficiency>();

            using (DataAccessSession<SqlDataExceptionHandler<Object>> session = new DataAccessSession<SqlDataExceptionHandler<Object>>(this.Connect, this.BR))
            {
                using (DataAccessCommand cmd = session.CreateSqlCommand(LoadQuery))
                {
                    cmd.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter("@LanlavikDomainId"));

                    using (Lanlavik.Data.SqlClient.DataAccessReaderResult dataReader = cmd.ExecuteReader())
                    {
                        while (dataReader.Read())
                        {
                            LookupMeasureEfficiency efficiency = new LookupMeasureEfficiency();

                            efficiency.Id = dataReader.GetValue<Int16>("Id");
                            efficiency.Name = dataReader.GetStringValue("Name");

                            efficiencies.Add(efficiency);
                        }
                    }
                }

                // Completion is tied to BR, so a failure recorded in BR during the read leaves the
                // session uncompleted.
                if (this.BR.IsSuccess) { session.Complete(); }
            }

            return efficiencies;
        }

        #endregion

        #endregion
    }
}
