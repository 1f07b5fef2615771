namespace Lanlavik.PV.Core
{
    /// <summary>
    /// Textes des ressources du Core (clés "Core.*", "Sync.*"), lus comme les autres textes de l'application : les fichiers de
    /// ressources ne sont pas dans le premier commit, la clé sans texte enregistré est rendue telle quelle.
    /// </summary>
    public sealed class ApplicationResourcesCore
    {
        public static ApplicationResourcesCore Instance { get; } = new ApplicationResourcesCore();

        private ApplicationResourcesCore()
        {
        }

        public string GetString(string key)
        {
            return ApplicationResources.Instance.GetString(key);
        }
    }
}
