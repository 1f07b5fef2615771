/*
 * Reads the autonomous-community lookup list for the domain passed as @LanlavikDomainId, ordered
 * by name. LoadAll opens a session over Connect and BR, turns each row into a
 * LookupAutonomousCommunity and completes the session only if BR still reports success. A caller
 * that assigns BR sees any recorded failure there.
 */
using System;
using System.Collections.Generic;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.Data;
using Lanlavik.Data.SqlClient;
using Lanlavik.PV.Common.Third.Farm.Cuaderno;

namespace Lanlavik.PV.Core.Third.Farm.Cuaderno
{
    public sealed class AutonomousCommunityDAL
    {
        #region Private

        #region Fields

        Lanlavik.Data.BusinessResult _br;

        #endregion

        #region Constants

        const string LoadQuery = @"SELECT AC.Id AS Id, AC.Name AS Name, AC.SiexCode AS SiexCode
FROM PV_System.AutonomousCommunity AC
WHERE AC.DomainId = @LanlavikDomainId
ORDER BY AC.Name;";

        #endregion

        #endregion

        #region Public

        #region Properties

        public Lanlavik.Data.ConnectBase Connect { get; set; }

        /// <summary>
        /// Created lazily on first read, so a caller that never sets BR still gets a result object;
        /// assigning it shares the caller's result with the session.
        /// </summary>
        public Lanlavik.Data.BusinessResult BR { get { if (this._br == null) { this._br = new Lanlavik.Data.BusinessResult(); } return this._br; } set { this._br = value; } }

        #endregion

        #region Methods

        /// <summary>
        /// The list is returned whatever BR reports, so callers must check BR.IsSuccess before
        /// trusting it.
        /// </summary>
        public List<LookupAutonomousCommunity> LoadAll()
        {
            List<LookupAutonomousCommunity> communities = new List<LookupAutonomousCommunity>();

            using (DataAccessSession<SqlDataExceptionHandler<Object>> session = new DataAccessSession<SqlDataExceptionHandler<Object>>(this.Connect, this.BR))
            {
                using (DataAccessCommand cmd = session.CreateSqlCommand(LoadQuery))
                {
                    cmd.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter("@LanlavikDomainId"));

                    using (Lanlavik.Data.SqlClient.DataAccessReaderResult dataReader = cmd.ExecuteReader())
                    {
                        while (dataReader.Read())
                        {
                            LookupAutonomousCommunity community = new LookupAutonomousCommunity();

                            // Id is read as Int16, the same type that CuadernoInfoDAL reads for a
                            // farm's AutonomousCommunityId.
                            community.Id = dataReader.GetValue<Int16>("Id");
                            community.Name = dataReader.GetStringValue("Name");
                            community.SiexCode = dataReader.GetStringValue("SiexCode");

                            communities.Add(community);
                        }
                    }
                }

                if (this.BR.IsSuccess) { session.Complete(); }
            }

            return communities;
        }

        #endregion

        #endregion
    }
}
