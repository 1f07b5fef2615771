using Lanlavik.Data;
using System;
using Microsoft.Data.SqlClient;

namespace Lanlavik.PV.Common.DalTools
{
    /// <summary>
    /// Classe représentant une table temporaire dans la base de données
    /// </summary>
    public sealed class TempTable : IDisposable
    {
        #region publics

        /// <summary>
        /// Obtient la connexion en cours d'utilisation
        /// </summary>
        public ConnectBase Connect { get; private set; }

        /// <summary>
        /// Obtient le nom de la table temporaire
        /// </summary>
        public string TableName { get; private set; }

        /// <summary>
        /// initialise une nouvelle instance de la classe <see cref="TempTable" />
        /// </summary>
        /// <param name="connect">Connexion à la base de données</param>
        /// <param name="tblName">Nom de la table temporaire</param>
        /// <param name="definition">Définition des colonnes associées à la table temporaire</param>
        public TempTable(ConnectBase connect, string tblName, string definition)
        {
            // The table is created at once on the given connection. A "#" name only lives as long
            // as that connection, so the connection must outlive this object.
            Connect = connect;
            TableName = tblName;
            using (SqlCommand cmd = Connect.CreateSqlCommand(
                System.String.Format(System.Globalization.CultureInfo.InvariantCulture,
@"CREATE TABLE {0} (
{1}
);", tblName, definition)))
            {
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// En cas de non appel de la méthode Dispose, cette méthode est appelé lors du destructeur
        /// </summary>
        ~TempTable()
        {
            // The finalizer never issues the DROP, because the connection may already be gone at
            // that point.
            if (_disposed == false)
            {
                Dispose(false);
                _disposed = true;
            }
        }
        #endregion

        #region private
        /// <summary>
        /// Méthode supplémentaire permettant de libérer les ressources utilisées par la session 
        /// </summary>
        /// <param name="disposing">True si appelé par la méthode Dispose, false si appelé par le destructeur</param>
        private void Dispose(bool disposing)
        {
            if (disposing == true)
            {
                // DROP TABLE IF EXISTS needs SQL Server 2016 or later, and it does not fail if the
                // table was already dropped.
                using (SqlCommand cmd = Connect.CreateSqlCommand(
                    String.Format(System.Globalization.CultureInfo.InvariantCulture,
                    "DROP TABLE IF EXISTS {0}",
                    TableName)))
                {
                    cmd.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Garde permettant d'empêcher les appels par les méthodes surchargées si cette méthode a déjà été appelée précédemment.
        /// </summary>
        bool _disposed = false;

        #endregion

        #region implémentation de l'interface Disposable

        public void Dispose()
        {
            // The flag makes Dispose idempotent, so the DROP runs at most once.
            if (_disposed == false)
            {
                Dispose(true);
                _disposed = true;
            }

            //on supprime le destructeur
            GC.SuppressFinalize(this);
        }

        #endregion
    }
}
