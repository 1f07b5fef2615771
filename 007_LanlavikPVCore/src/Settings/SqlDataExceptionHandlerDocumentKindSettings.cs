using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Settings;
using Microsoft.Data.SqlClient;

namespace Lanlavik.PV.Core.Settings
{
    /// <summary>
    /// Gestion des exceptions SQL, levées sur les champs lors de la sauvegarde dans la table Settings des réglages.
    /// </summary>
    public class SqlDataExceptionHandlerDocumentKindSettings : SqlDataExceptionHandler<DocumentKindSettings>
    {
    }
}
