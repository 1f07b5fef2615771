namespace Lanlavik.PV.Core.Mobility
{
    /// <summary>
    /// Définition des codes d'erreurs propre à la génération automatique de parcelles.
    /// </summary>
    public static class SPGeneratePlotsErrorCode
    {
        #region Liste des codes d'erreurs

        /// <summary>
        /// Errorcode : Les paramètres envoyés sont incorrectes.
        /// </summary>
        public static readonly string InvalidParams = "InvalidParams";

        /// <summary>
        /// Errorcode : La campagne spécifiée dans les paramètres n'existe pas pour l'exploitation dont l'id est spécifiée dans les paramètres.
        /// </summary>
        public static readonly string HarvestYearNotFound = "HarvestYearNotFound";

        /// <summary>
        /// Errorcode : Le groupe de parcelles spécifé dans les paramètres n'existe pas pour l'exploitation dont l'identifiant est spécifiée dans les paramètres.
        /// </summary>
        public static readonly string FarmGroupNotFound = "FarmGroupNotFound";

        /// <summary>
        /// Errorcode : Il n'existe pas d'exploitation pour l'identifiant exploitation spécifé dans les paramètres.
        /// </summary>
        public static readonly string FarmNotFound = "FarmNotFound";

        /// <summary>
        /// Errorcode : Il n'existe aucune données sur l'exploitation et la campagne demandée. Veuillez créer un parcellaire initial pour la création des interventions.
        /// </summary>
        public static readonly string NoGenerateData = "NoGenerateData";

        /// <summary>
        /// Errorcode : Il existe déja des  actions enregistrées pour la campagne, lors du parcellaire initial.
        /// </summary>
        public static readonly string ExistingActions = "ExistingActions";

        /// <summary>
        /// Errorcode : Il existe déja des  parcelles enregistrées pour la campagne, lors du parcellaire initial.
        /// </summary>
        public static readonly string ExistingPlots = "ExistingPlots";
        #endregion
    }
}
