/*
 * Reads the preventive-measure lookup (Int16 id and short name) for the domain passed as
 * @LanlavikDomainId, ordered by id. LoadAll runs one query in a session over Connect and BR and
 * completes the session only while BR reports success. The list is handed back in every case.
 */
using System;
using System.Collections.Generic;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.Data;
using Lanlavik.Data.SqlClient;
using Lanlavik.PV.Common.Third.Farm.Cuaderno;


namespace Lanlavik.PV.Core.Third.Farm.Cuaderno
{
    public sealed class PreventiveMeasureDAL
    {
        #region Private

        #region Fields

        Lanlavik.Data.BusinessResult _br;

        #endregion

        #region Constants

        const string LoadQuery = @"SELECT PM.Id AS Id, PM.ShortName AS ShortName
FROM PV_System.PreventiveMeasure PM
WHERE PM.DomainId = @LanlavikDomainId
ORDER BY PM.Id;";

        #endregion

        #endregion

        #region Public

        #region Properties

        public Lanlavik.Data.ConnectBase Connect { get; set; }

        /// <summary>
        /// Created on first read if nobody assigned one. LoadCuadernoService sets it to the result
        /// it returns, so errors recorded here reach the caller.
        /// </summary>
        public Lanlavik.Data.BusinessResult BR { get { if (this._br == null) { this._br = new Lanlavik.Data.BusinessResult(); } return this._br; } set { this._br = value; } }

        #endregion

        #region Methods

        /// <summary>
        /// The returned list is not a success signal: read BR.IsSuccess first, because the list
        /// comes back even after a failed query.
        /// </summary>
        public List<LookupPreventiveMeasure> LoadAll()
        {
            List<LookupPreventiveMeasure> measures = new List<LookupPreventiveMeasure>();

            using (DataAccessSession<SqlDataExceptionHandler<Object>> session = new DataAccessSession<SqlDataExceptionHandler<Object>>(this.Connect, this.BR))
            {
                using (DataAccessCommand cmd = session.CreateSqlCommand(LoadQuery))
                {
                    cmd.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter("@LanlavikDomainId"));

                    using (Lanlavik.Data.SqlClient.DataAccessReaderResult dataReader = cmd.ExecuteReader())
                    {
                        while (dataReader.Read())
                        {
                            LookupPreventiveMeasure measure = new LookupPreventiveMeasure();

                            measure.Id = dataReader.GetValue<Int16>("Id");
                            measure.ShortName = dataReader.GetStringValue("ShortName");

                            measures.Add(measure);
                        }
                    }
                }

                // Completion depends on BR, so any failure recorded there during the read leaves
                // the session uncompleted.
                if (this.BR.IsSuccess) { session.Complete(); }
            }

            return measures;
        }

        #endregion

        #endregion
    }
}
