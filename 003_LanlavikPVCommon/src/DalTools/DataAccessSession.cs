using Lanlavik.Data;
using Lanlavik.Data.SqlClient;
using Lanlavik.Progiciel.Data;
using Lanlavik.Progiciel.Data.SqlClient;
using Lanlavik.Progiciel.ServiceModel;
using Lanlavik.ServiceModel;
using Microsoft.Data.SqlClient;
using Microsoft.SqlServer.Server;
using System.Data.Common;
using System.Transactions;

namespace Lanlavik.PV.Common.DalTools
{
    /// <summary>
    /// Gère une session avec des accès aux données
    /// </summary>
    /// <typeparam name="TDataAccessExceptionHandler">Type du gestionnaire d'exceptions</typeparam>
    public sealed class DataAccessSession<TDataAccessExceptionHandler> : System.IDisposable
        where TDataAccessExceptionHandler : DataAccessExceptionHandler, new()
    {
        #region Propriétés

        private DataAccessSessionImpl _das = null;
        private ConnectBase _conn = null;
        private System.Transactions.TransactionScope _transaction = null;

        /// <summary>
        /// Obtient la connexion vers la base de données
        /// </summary>
        public ConnectBase Connection { get { return _conn; } }

        /// <summary>
        /// Obtient le gestionnaire d'erreurs de la session
        /// </summary>
        public TDataAccessExceptionHandler ExceptionHandler { get { return _das.ExceptHandler as TDataAccessExceptionHandler; } }

        #endregion

        #region Ordinaires

        /// <summary>
        /// Initialise une nouvelle instance de la classe <see cref="DataAccessSession{TDataAccessExceptionHandler}" />
        /// </summary>
        /// <param name="businessResult">Résultat métier</param>
        public DataAccessSession(BusinessResult businessResult) : this(null, businessResult) { }

        /// <summary>
        /// Initialise une nouvelle instance de la classe <see cref="DataAccessSession{TDataAccessExceptionHandler}" />
        /// </summary>
        /// <param name="conn">Connexion à la base de données</param>
        /// <param name="businessResult">Résultat métier</param>
        public DataAccessSession(ConnectBase conn, BusinessResult businessResult) : this(conn, TransactionScopeOption.Required, businessResult) { }

        /// <summary>
        /// Initialise une nouvelle instance de la classe <see cref="DataAccessSession{TDataAccessExceptionHandler}" />
        /// </summary>
        /// <param name="conn">Connexion à la base de données</param>
        /// <param name="transactionScopeOpt">Option d'instanciation de la transaction</param>
        /// <param name="br">Résultat métier</param>
        public DataAccessSession(ConnectBase conn, TransactionScopeOption transactionScopeOpt, BusinessResult br)
        {
            try
            {
                // Without a caller connection, the session owns a new transaction scope and
                // connection. The scope is created before the connection is opened so the
                // connection can enlist in it.
                if (conn == null)
                {
                    _transaction = TransactionScopeHelper.GetNewTransactionScope(transactionScopeOpt);
                    _conn = new Connect();
                    SqlConnectionStringBuilder scsBuilder = new SqlConnectionStringBuilder(_conn.CurrentConnection.ConnectionString);
                    // The user id is appended to the application name so SQL Server sessions can
                    // be traced back to a user, for example "App|User:42|".
                    scsBuilder.ApplicationName += "|User:" + ServiceContext.Current.UserId + "|";
                    _conn.CurrentConnection.ConnectionString = scsBuilder.ConnectionString;
                    _conn.Open();
                    _das = null;
                }
                else
                {
                    // A caller connection is borrowed, and _transaction stays null; the code later
                    // uses this null to mean the connection is not disposed here.
                    _conn = conn;
                    _transaction = null;
                }
                _das = new DataAccessSessionImpl(_conn, br, new TDataAccessExceptionHandler(), transactionScopeOpt);
            }
            catch
            {
                // A failed construction releases only what this instance owns; a borrowed
                // connection is left to its caller.
                if (_das != null) _das.Dispose();
                if (_transaction != null)
                {
                    if (_conn != null) _conn.Dispose();
                    _transaction.Dispose();
                }
                throw;
            }
        }

        /// <summary>
        /// En cas de non appel de la méthode Dispose, cette méthode est appelé lors du destructeur
        /// </summary>
        ~DataAccessSession()
        {
            Dispose(false);
        }

        /// <summary>
        /// Méthode supplémentaire permettant de libérer les ressources utilisées par la session 
        /// </summary>
        /// <param name="disposing">True si appelé par la méthode Dispose, false si appelé par le destructeur</param>
        private void Dispose(bool disposing)
        {
            //Le garde permet d'empêcher les appels par les méthodes surchargées si cette méthode a déjà été appelée précédemment.
            if (_conn != null)
            {
                // Managed objects are released only on an explicit Dispose. Finalization only
                // clears the fields, since the referenced objects may already be finalized.
                if (disposing)
                {
                    if (_das != null) _das.Dispose();
                    if (_transaction != null)
                    {
                        // The owned connection is closed before the scope is disposed. A scope
                        // disposed without Complete rolls the transaction back.
                        _conn.Dispose();
                        _transaction.Dispose();
                    }
                }
                // Setting _conn to null makes the next call skip all the work above, so disposing
                // twice does nothing.
                _das = null;
                _conn = null;
                _transaction = null;
            }
        }

        /// <summary>
        /// Libère les ressources utilisées par la session 
        /// </summary>
        public void Dispose()
        {
            // On appelle la méthode Dispose avec le paramètre à True
            this.Dispose(true);

            // On supprime du destructeur entreprit par le garbage collector
            System.GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Indique à la session qu'elle est prête à joindre les transactions des branches des DataAccess
        /// </summary>
        public void Complete()
        {
            //On indique à la session qu'elle ne renvoi pas l'exception associée à l'ExceptionHandler lors du Dispose, on gèrera les exceptions dans la logique.
            _das.Complete();

            // The scope is completed only when this session created it; with a borrowed connection
            // the outer owner decides the commit.
            if (_transaction != null)
                _transaction.Complete();
        }

        /// <summary>
        /// Construit un objet de commande avec le texte commande de la requête SQL spécifié
        /// </summary>
        /// <param name="commandText">Texte de la requêt SQL</param>
        /// <returns>Objet contenant la commande SQL</returns>
        public DataAccessCommand CreateSqlCommand(string commandText)
        {
            return _das.CreateSqlCommand(commandText);
        }

        /// <summary>
        /// Construit un objet de commande avec le texte commande de la requête SQL avec les arguments spécifiés
        /// </summary>
        /// <param name="commandText">Texte de la requêt SQL</param>
        /// <param name="args">Arguments de la requête SQL</param>
        /// <returns></returns>
        public DataAccessCommand CreateSqlCommand(string commandText, params object[] args)
        {
            return _das.CreateSqlCommand(commandText, args);
        }

        /// <summary>
        /// Construit un objet de commande avec la procédure stockée spécifiée
        /// </summary>
        /// <param name="storedProcName">Nom de la procédure stockée</param>
        public DataAccessCommand CreateStoredProcCommand(string storedProcName)
        {
            return _das.CreateStoredProcCommand(storedProcName);
        }

        /// <summary>
        /// Implémentation personnalisée de la classe DataAccessSession
        /// </summary>
        private class DataAccessSessionImpl : Lanlavik.Progiciel.Data.SqlClient.DataAccessSession
        {
            /// <summary>
            /// Obtient le gestionnaire d'erreurs de la session
            /// </summary>
            public DataAccessExceptionHandlerBase ExceptHandler { get; private set; }

            /// <summary>
            /// Initialise une nouvelle instance de la classe <see cref="DataAccessSessionImpl" />
            /// </summary>
            /// <param name="scopeOption">Option d'instanciation de la transaction</param>
            /// <param name="conn">Connexion à la base de données</param>
            /// <param name="br">Résultat métier</param>
            /// <param name="exceptHandler">Gestionnaire d'exceptions</param>
            public DataAccessSessionImpl(ConnectBase conn, BusinessResult br, TDataAccessExceptionHandler exceptHandler, TransactionScopeOption scopeOption)
                : base(conn, scopeOption, br) { if (ExceptHandler == null) ExceptHandler = exceptHandler; }

            /// <summary>
            /// Cette méthode crée une nouvelle instance de la session
            /// <para>Cette méthode est appelée par le constructeur de la session</para>
            /// </summary>
            /// <returns>Objet permettant de gérer les exceptions liées au DataAccess</returns>
            protected override DataAccessExceptionHandlerBase CreateExceptionHandler()
            {
                return ExceptHandler ?? (ExceptHandler = new TDataAccessExceptionHandler());
            }
        }

        #endregion

    }

}
