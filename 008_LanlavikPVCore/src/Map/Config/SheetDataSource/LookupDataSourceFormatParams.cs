using Lanlavik.PV.Common.Map;

namespace Lanlavik.PV.Core.Map.Config.SheetDataSource
{
    /// <summary>
    /// Paramètres de lookup pour le format de source de données
    /// </summary>
    public class LookupDataSourceFormatParams
    {
        /// <summary>
        /// Provenance de l'appel au lookup
        /// </summary>
        public SheetBusinessKindType OriginCall { get; set; }
    }
}
