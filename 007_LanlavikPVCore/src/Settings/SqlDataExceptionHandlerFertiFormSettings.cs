using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Settings;
using Microsoft.Data.SqlClient;

namespace Lanlavik.PV.Core.Settings
{
    /// <summary>
    /// Gestion des exceptions SQL, levées sur les champs lors de la sauvegarde ou des réglages.
    /// </summary>
    public class SqlDataExceptionHandlerFertiFormSettings : SqlDataExceptionHandler<FertiFormSettings>
    {
    }
}
