using System;
using System.Collections.Generic;
using Lanlavik.Data;
using Lanlavik.PV.Common.Export;

namespace Lanlavik.PV.Core.Export
{
    /// <summary>
    /// Contrat du service InputBOExportService : les paramètres des exports back-office et leur lancement
    /// </summary>
    public interface IInputBOExportService
    {
        BusinessResult<List<ExportParameters>> Load(Common.Import.IEFilter ieFilter);

        BusinessResult Save(ExportParameters exportParameters);

        BusinessResult<Guid> LaunchExport(ExportParameters exportParameters);
    }
}
