namespace Lanlavik.PV.Common.Sync
{
    /// <summary>
    /// The concepts (tables or groups of tables) a synchronization carries.
    /// </summary>
    public enum SyncConcept
    {
        Undefined,
        FaArtGren,
        FaArticle,
        FaArticleCodeBarre,
        FaCategorie,
        FaGamme,
        FaGrilleTaux,
        FaPrixUnitaireArticle,
        Format,
        TechnicalRight,
        TiAdresse,
        TiArtFouColTar,
        TiAutorisationsSalesCoordonnees,
        TiAutrePersonneContact,
        TiCoordonnees,
        TiCptComptable,
        TiGrpCentreCout,
        TiGrpOperationTiers,
        TiOperationTiers,
        TiTierLieu,
        TiTierPrincipal
    }
}
