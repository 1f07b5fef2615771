/*
 * Loads lookup documents by LookupDocumentFilter. The collection is returned directly, and the
 * outcome comes back through an out BusinessResult.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Entities;
using Lanlavik.PV.Common.Lookup;
using Lanlavik.PV.Common.Printing;
using Lanlavik.PV.Common.Printing.Report;
using Lanlavik.PV.Core.Right;
using Lanlavik.Progiciel.Data;
using Microsoft.Data.SqlClient;
using Lanlavik.PV.Common.Rules;

namespace Lanlavik.PV.Core.Printing
{
    /// <summary>
    /// Contrat du service LoadPrintingService
    /// </summary>
    public interface ILoadPrintingService
    {
        LookupDocumentCollection LoadDocuments(LookupDocumentFilter lookupDocumentFilter, out BusinessResult businessResult);
    }
}
