using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Upgrade;

namespace Lanlavik.PV.Core.Upgrade
{
    /// <summary>
    /// Interface de gestion des mises à jour d'une base utilisateur
    /// </summary>
    public interface IUpgradeDatabaseManager
    {
        /// <summary>
        /// Obtient ou définit les paramètres de la mise à jour de la base.
        /// </summary>
        UpgradeParams UpgradeParams { get; set; }

        /// <summary>
        /// Indique si la mise à jour de la base est possible et si oui la raison pour laquelle elle l'est.
        /// </summary>
        /// <returns>
	    /// 0 current database is valid
	    /// 1 current database is too old. must be upgraded manually with mobilityTool
	    /// 2 database are the same, no upgrade necessary
	    /// 3 upgrade possible with direct connection
	    /// 4 url unavailable
	    /// 5 automatic upgrade possible
	    /// 6 upgrade with database update ok
        /// </returns>
        int CanUpgradeDatabase { get; }

        /// <summary>
        /// Obtient ou définit le mode de mobilité de l'organisme courant
        /// </summary>
        OrganismMobilityMode CurrentOrganismMobilityMode { get; set; }

        /// <summary>
        /// Obtient une chaine résumant l'état de la base courante.
        /// </summary>
        /// <returns> Chaîne de caractères résumant les informations relatives à l'état de la base courante.</returns>
        string GetDatabaseState();

        /// <summary>
        /// Restaure a base courante.
        /// </summary>
        /// <returns> Booléen indiquant le résultat de la restauration de la base.</returns> 
        bool RestoreDatabase();

        /// <summary>
        /// Sauvegarde la base courante.
        /// </summary>
        /// <returns> Booléen indiquant le résultat de la sauvegarde de la base.</returns> 
        bool BackupDatabase();

        /// <summary>
        /// Mets à jour la base courante.
        /// </summary>
        /// <returns> true si l'opération s'est bien passée, false sinon.</returns> 
        bool UpgradeDatabase();

		/// <summary>
		/// Mise à jour de Ferti.
		/// </summary>
		bool FertiUpgrade();
    }
}
