/*
 * Loads document categories and group printing settings. Both results are returned directly, with
 * the outcome in an out BusinessResult.
 */
using System.ServiceModel;
using Lanlavik.Data;
using Lanlavik.Progiciel.Data;
using Lanlavik.PV.Common.Printing.Document;
using Lanlavik.PV.Common.Rules;
using Lanlavik.PV.Core.Printing.Document;
using Lanlavik.PV.Common.Settings;

namespace Lanlavik.PV.Core.Printing.Group
{
    /// <summary>
    /// Contrat du service InputGroupPrintingService
    /// </summary>
    public interface IInputGroupPrintingService
    {
        DocumentCategoryCollection LoadDocumentCategories(out BusinessResult businessResult);

        GroupPrintingSettings LoadGroupPrintingSettings(out BusinessResult businessResult);
    }
}
