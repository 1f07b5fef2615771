/*
 * Overwrites the SIEX codes of a few named active substances and clears the codes of a few named
 * supplies to prepare test data. Each UPDATE statement runs in its own data access session, and
 * the BusinessResult of every statement is merged into one.
 */
using Lanlavik.Data;
using Lanlavik.Data.SqlClient;
using Lanlavik.PV.Common.DalTools;

namespace Lanlavik.PV.Core.Supply
{
    /// <summary>Classe de service pour modifier les codes SIEX de toutes les phytos</summary>
    public static class TestSIEXCodesDalService
    {
        #region Methods

        /// <summary>Permet de modifier les codes SIEX pour les tests</summary>
        /// <returns>Business result</returns>
        public static BusinessResult UpdatePhytoData()
        {
            // Each statement has its own session, so one that reports failure neither stops nor
            // undoes the statements after it.
            BusinessResult businessResult = new BusinessResult();

            businessResult.Merge(ExecuteQuery("UPDATE PV.ActiveSubstance SET SiexCode = '789' WHERE Name = 'Glifosato'"));
            businessResult.Merge(ExecuteQuery("UPDATE PV.Supply SET Code = NULL WHERE Name = 'Roundup Classic'"));

            businessResult.Merge(ExecuteQuery("UPDATE PV.ActiveSubstance SET SiexCode = '456' WHERE Name = 'P. Oligandrum M1'"));
            businessResult.Merge(ExecuteQuery("UPDATE PV.Supply SET Code = NULL WHERE Name = 'Solitude'"));

            businessResult.Merge(ExecuteQuery("UPDATE PV.ActiveSubstance SET SiexCode = null WHERE Name = 'Mandipropamida'"));

            return businessResult;
        }

        /// <summary>Méthode utilitaire permettant d'exécuter une requête en base de données</summary>
        /// <param name="query">Requête à exécuter</param>
        /// <returns>BusinessResult</returns>
        private static BusinessResult ExecuteQuery(string query)
        {
            // This result is passed to the session, and its IsSuccess after the command decides
            // whether the session is completed.
            BusinessResult businessResult = new BusinessResult();

            using (DataAccessSession<SqlDataExceptionHandler<object>> session = new DataAccessSession<SqlDataExceptionHandler<object>>(null, businessResult))
            {
                using (Lanlavik.Data.SqlClient.DataAccessCommand cmd = session.CreateSqlCommand(query))
                {
                    cmd.ExecuteNonQuery();
                }

                // Complete is called only on success; otherwise the session is disposed without
                // it.
                if (businessResult.IsSuccess)
                {
                    session.Complete();
                }
            }

            return businessResult;
        }

        #endregion Methods
    }
}
