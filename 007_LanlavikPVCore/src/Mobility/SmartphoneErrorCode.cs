namespace Lanlavik.PV.Core.Mobility
{
    /// <summary>
    /// Définition des codes d'erreurs propre au Smartphone.
    /// </summary>
    public static class SmartphoneErrorCode
    {
        #region Liste des codes d'erreurs

        /// <summary>
        /// Errorcode : Utilisateur non authentifié ou a besoin d'être identifier sur la machine.
        /// </summary>
        public static readonly string UserNotIdentified = "PV.UserNotIdentified";

        /// <summary>
        /// Errorcode : Les paramètres envoyés sont incorrectes.
        /// </summary>
        public static readonly string InvalidDataSent = "InvalidDataSent";

        /// <summary>
        /// Errorcode : On ne retrouve pas info prodFact d'hier dans le fichier synchro de prodFact.
        /// </summary>
        public static readonly string ProdFactNotCreated = "ProdFactNotCreated";

        /// <summary>
        /// Errorcode : Synchronisation interdite (Le paramétrage du Data Center ne le permet pas).
        /// </summary>
        public static readonly string SyncUnauthorized = "SyncUnauthorized";

        /// <summary>
        /// Errorcode : Intervention interdite (Le paramétrage du Data Center ne le permet pas).
        /// </summary>
        public static readonly string IntervUnauthorized = "PV.IntervUnauthorized";

        /// <summary>
        /// Errorcode : Dossier introuvable dans le niveau de sync spécifié.
        /// </summary>
        public static readonly string FolderNotFound = "FolderNotFound";

        /// <summary>
        /// Errorcode : La version du dossier n'est pas la bonne version.
        /// </summary>
        public static readonly string FolderNotGoodVersion = "FolderNotGoodVersion";

        /// <summary>
        /// Errorcode : La version du dossier est supérieure à la version du niveau du serveur.
        /// </summary>
        public static readonly string FolderOverVersion = "FolderOverVersion";

        /// <summary>
        /// Errorcode : Une synchronisation existe déjà (lecture et/ou écriture à la suite).
        /// </summary>
        public static readonly string SyncExists = "PV.SyncExists";

        /// <summary>
        /// Errorcode : Trop de syncro côté smartphone.
        /// </summary>
        public static readonly string TooManySync = "I006";

        /// <summary>
        /// Errorcode : Device non à jour.
        /// </summary>
        public static readonly string DeviceOutDated = "DeviceOutDated";

        /// <summary>
        /// Erreur : Impossible de refermer pour rupture de déconnexion (reouverture dans un intervale TMax ou fin d'activité du device).
        /// </summary>
        public static readonly string P004 = "P004";

        /// <summary>
        /// Erreur : Sync Intervention Peu détaillée saisie aujourd’hui. Demande de confirmation par l’utilisateur via l’IHM
        /// </summary>
        public static readonly string P011 = "P011";

        /// <summary>
        /// Errorcode : saisie de recherche trop courte.
        /// </summary>
        public static readonly string P012 = "P012";

        /// <summary>
        /// Errorcode : MillesimeResultat en erreur.
        /// </summary>
        public static readonly string P0041 = "P0041";

        /// <summary>
        /// Erreur : Impossible de refermer pour rupture de déconnexion (dossier encore actif).
        /// </summary>
        public static readonly string P002 = "P002";

        /// <summary>
        /// Erreur : SpecificationResult en erreur.
        /// </summary>
        public static readonly string SpecificationDiagnosisFailed = "SpecificationDiagnosisFailed";
        #endregion
    }
}
