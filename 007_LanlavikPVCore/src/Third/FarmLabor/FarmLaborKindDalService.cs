/*
 * Loads the farm labour kinds of the current domain into a BusinessResult, optionally putting a
 * work-provider entry first. A transaction scope is chosen from the optional caller connection,
 * and a local connection is obtained from it. One query then reads Id and Code for each row, and
 * each display name is resolved from a resource key built from the code. A SqlException is
 * analysed into the result, which is then returned without a Value. The local connection is
 * released in every case.
 */
using System.Text;
using System.Transactions;
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Sync;
using Lanlavik.PV.Common.Third.FarmLabor;
using Lanlavik.Progiciel.Data;
using Lanlavik.Progiciel.ServiceModel;
using Microsoft.Data.SqlClient;

namespace Lanlavik.PV.Core.Third.FarmLabor
{
    /// <summary>
    /// Service d'accès aux donnés (DAL).
    /// </summary>
    /// <since>V3.0.13.0</since>
    public class FarmLaborKindDalService
    {
        /// <summary>
        /// Charge la liste des Types de main d'oeuvre.
        /// </summary>
        /// <param name="farmLaborKindFilter">Le filtre.</param>
        /// <param name="connect">La connexion utilisée (avec possibilité d'utiliser une transaction).</param>
        /// <returns>La liste des types de main d'oeuvre, résultat de type <see cref="BusinessResult"/>.</returns>
        /// <since>V3.0.13.0</since>
        public BusinessResult<FarmLaborKindCollection> LoadFarmLaborKinds(FarmLaborKindFilter farmLaborKindFilter, Connect connect = null)
        {
            // The filter is checked first because its properties are read on the next lines.
            ParameterHelper.CheckNullParameter(farmLaborKindFilter, "farmLaborKindFilter");
            SyncSqlQueryService.CheckSyncNullParameter(farmLaborKindFilter.FilterInfoLevels == FilterInfoLevels.Equipment);

            BusinessResult<FarmLaborKindCollection> businessResult = new BusinessResult<FarmLaborKindCollection>();

            FarmLaborKindCollection farmLaborKindCollection = new FarmLaborKindCollection();

            // Cas d'une prestation : la valeur par défaut sélectionné est donc le prestataire de travail
            if (farmLaborKindFilter.LoadWorkProviderKind)
            {
                // ajout du type prestataire 
                FarmLaborKind farmLaborKind = new FarmLaborKind();
                // Id 0 marks the work-provider entry, which is added before any database row so
                // that it appears first. Its name is looked up in the language of the current
                // service context.
                farmLaborKind.Id = 0;
                farmLaborKind.Name = ApplicationResources.Instance.GetStringByLanguage("Core.Third.FarmLabor.InputFarmLaborForm.WorkProvider", ServiceContext.Current.Language);
                farmLaborKindCollection.Add(farmLaborKind);
            }

            // Démarrage de la transaction (si necessaire)
            using (TransactionScope scope = TransactionScopeHelper.GetNewTransactionScope(DalHelper.GetTransactionScopeOption(connect)))
            {
                Connect localConnect = null;

                try
                {
                    // The local connection is derived from the caller's connection, which may be
                    // null. The matching DisposeConnectLocal call in finally receives both, so the
                    // release is decided from that pair.
                    localConnect = DalHelper.GetConnectLocal(connect);

                    #region préparation de la requête

                    #region requête

                    //Récupération de la liste des Types de main d'oeuvre
                    string query = @"   SELECT
                                        PV_System.FarmLaborKind.Id,
                                        PV_System.FarmLaborKind.Code
                                 FROM
                                        PV_System.FarmLaborKind
                                 WHERE
                                        PV_System.FarmLaborKind.DomainId = @LanlavikDomainId ; ";

                    #endregion requête

                    #region sql

                    using (SqlCommand sqlCommand = localConnect.CreateSqlCommand(query))
                    {
                        // The parameter list is cleared so that the domain parameter added next is
                        // the only one bound.
                        sqlCommand.Parameters.Clear();
                        // The domain parameter restricts the rows to the current domain, matching
                        // @LanlavikDomainId in the query.
                        sqlCommand.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter("@LanlavikDomainId"));

                        #endregion sql

                        #endregion préparation de la requête

                        #region exécution de la requête

                        using (SqlDataReader sqlDataReader = sqlCommand.ExecuteReader())
                        {
                            while (sqlDataReader.Read())
                            {
                                FarmLaborKind farmLaborKind = new FarmLaborKind();

                                farmLaborKind.Id = SqlQueryService.GetIntFromDataReader(sqlDataReader, "Id");
                                farmLaborKind.Code = SqlQueryService.GetStringFromDataReader(sqlDataReader, "Code");

                                // The resource key is the fixed prefix plus the row's Code. For
                                // example, a code ABC gives
                                // Core.Third.FarmLabor.InputFarmLaborForm.ABC. Unlike the
                                // work-provider entry, no language is passed here.
                                farmLaborKind.Name = ApplicationResources.Instance.GetString("Core.Third.FarmLabor.InputFarmLaborForm." + farmLaborKind.Code);

                                farmLaborKindCollection.Add(farmLaborKind);
                            }
                        }
                        #endregion exécution de la requête
                    }
                }
                catch (SqlException ex)
                {
                    #region erreur SQL
                    // The handler writes the analysed SQL error into businessResult, so callers
                    // read the failure from the result rather than from an exception.
                    SqlDataExceptionHandler<FarmLaborKind> sqlDataExceptionHandler = new SqlDataExceptionHandler<FarmLaborKind>();
                    sqlDataExceptionHandler.Analyze(ex, businessResult);
                    #endregion erreur SQL

                    // Renvoie le résultat contenant l'erreur analysée.
                    return businessResult;
                }
                finally
                {
                    // This runs on both the success path and the early error return, so the local
                    // connection is handled exactly once.
                    DalHelper.DisposeConnectLocal(localConnect, connect);
                }
            }

            #region résultat

            // Value is assigned only on this path, after the reader has completed without a
            // SqlException.
            businessResult.Value = farmLaborKindCollection;

            #endregion résultat

            // Retourne le résultat.
            return businessResult;
        }
    }
}
