using Lanlavik.PV.Common;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Fertilizing;

namespace Lanlavik.PV.Core.Fertilizing
{
    /// <summary>
    /// Classe de gestion technique des exceptions SQL Server survenues lors des accès aux informations relative
    /// aux {0}.
    /// </summary>
    /// <remarks>
    /// <para>
    /// Pour identifier les violations d'intégrité techniques, le service doit pouvoir transformer les codes d'erreurs 
    /// retournés par SQL Server vers des codes de vilolations du savoir-faire. Cette classe permet de centraliser 
    /// la gestion de ces codes d'erreur propres.
    /// </para>
    /// </remarks>
    public class SqlDataExceptionHandlerFertiGroup : SqlDataExceptionHandler<LookupFertiGroup>
    {
    }
}
