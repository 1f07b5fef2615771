using Lanlavik.Data;
using Lanlavik.Progiciel.Data;
using Lanlavik.Progiciel.Data.Domain;
using Lanlavik.Progiciel.ServiceModel;
using Lanlavik.Data.MWC;
using System.Transactions;
using System.Runtime.ConstrainedExecution;
using Microsoft.Data.SqlClient;
using System.Data.Common;

namespace Lanlavik.PV.Common.DalTools
{
    public static class DalHelper
    {
        /// <summary>
        /// TransactionScopeOpiton en fonction de la connexion
        /// </summary>
        /// <returns></returns>
        public static TransactionScopeOption GetTransactionScopeOption(this ConnectBase connect)
        {
            // With a caller connection, the scope joins the ambient transaction; without one, it
            // starts an independent transaction.
            return connect != null ? TransactionScopeOption.Required : TransactionScopeOption.RequiresNew;
        }

        /// <summary>
        /// Renvoi la connexion passé en paramètre ou ne crée une nouvelle connexion locale et l'ouvre.
        /// </summary>
        /// <param name="connect">Connexion à analyser.</param>
        /// <returns>Connexion.</returns>
        public static Connect GetConnectLocal(this Connect connect)
        {
            // A connection created here is opened and owned by the caller, who must release it
            // through DisposeConnectLocal with the original argument.
            Connect connLocal = null;
            if (connect == null)
            {
                connLocal = new Connect();
                connLocal.Open();
            }
            else
            {
                connLocal = connect;
            }
            return connLocal;
        }

        /// <summary>
        /// Renvoi la connexion passé en paramètre ou ne crée une nouvelle connexion locale et l'ouvre.
        /// </summary>
        /// <param name="connect">Connexion à analyser.</param>
        /// <returns>Connexion.</returns>
        public static ConnectBase GetConnectLocal(ConnectBase connect)
        {
            // Same as the Connect overload; the returned object is always a new Connect when the
            // argument is null.
            ConnectBase connLocal = null;
            if (connect == null)
            {
                connLocal = new Connect();
                connLocal.Open();
            }
            else
            {
                connLocal = connect;
            }
            return connLocal;
        }

        /// <summary>
        /// Disposes <paramref name="connectLocal"/> if connectParam is the connection parameter is null .
        /// </summary>
        /// <param name="connectLocal">Connection to dispose.</param>
        /// <param name="connectParam">Connection parameter.</param>
        public static void DisposeConnectLocal(this ConnectBase connectLocal, ConnectBase connectParam)
        {
            // Only a connection this helper created, which is when the caller's parameter was
            // null, is disposed, so a connection passed in by the caller stays open.
            if (connectParam == null)
            {
                if (connectLocal != null)
                    connectLocal.Dispose();
            }
        }

        /// <summary>
        /// Crée une connexion de base avec les droits administrateur
        /// </summary>
        /// <returns>Connexion à la base de données</returns>
        public static ConnectBase CreateConnectBaseWithAdminRight()
        {
            // Empty data source and database name are passed through to ConnectBase unchanged.
            return CreateConnectBaseWithAdminRight(string.Empty, string.Empty);
        }

        /// <summary>
        /// Crée une connexion de base avec les droits administrateur
        /// </summary>
        /// <param name="dataSource">Source de données</param>
        /// <param name="databaseName">Nom de la base de données</param>
        /// <returns>Connexion à la base de données</returns>
        public static ConnectBase CreateConnectBaseWithAdminRight(string dataSource, string databaseName)
        {
            return new ConnectBase(dataSource, databaseName, ConnectionType.Administration);
        }

        /// <summary>
        /// Spécifie le domaine courant de la PV
        /// </summary>
        /// <param name="domainId">Identifiant du domaine</param>
        /// <param name="datasetLabel">Nom du dataset, doit être défini dans le <see cref="DomainConnectionStringRule.ApplicationDomains"/> de la <see cref="ServiceContext"/></param>
        /// <returns>Connexion à la base de données</returns>
        public static Connect SetCurrentConnectDomain(int domainId, string datasetLabel = "")
        {
            // The data source and database are set as the current values before the connection is
            // created, because the new Connect opened below reads them.
            DomainLocation di = DomainSqlHelper.GetApplicationDomain(Lanlavik.Data.SqlClient.SqlHelper.GetDataSources(), Lanlavik.ServiceModel.Configuration.ConfigurationDeployment.ApplicationInformations.ApplicationName, datasetLabel, domainId);
            Progiciel.ServiceModel.DomainConnectionStringRule.SetCurrentConnectDataSource(di.DataSource);
            Progiciel.ServiceModel.DomainConnectionStringRule.SetCurrentConnectDataBase(di.DataBaseName); 
            return GetConnectLocal((Connect)null);
        }
    }
}
