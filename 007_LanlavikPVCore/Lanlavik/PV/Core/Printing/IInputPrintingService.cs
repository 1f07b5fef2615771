/*
 * Saves and loads printing configuration, using a shared parameters base for both. Neither call
 * returns a BusinessResult.
 */
using System;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Core.Settings;
using Lanlavik.PV.Engine.Printing;
using Lanlavik.Progiciel.Data;
using Microsoft.Data.SqlClient;
using Lanlavik.Data;
using System.Transactions;
using System.IO;
using Lanlavik.IO;

namespace Lanlavik.PV.Core.Printing
{
    /// <summary>
    /// Contrat du service InputPrintingService
    /// </summary>
    public interface IInputPrintingService
    {
        void SavePrintingConfig(PrintingConfigParametersBase printingConfigParametersBase);

        PrintingConfigResponseBase LoadPrintingConfig(PrintingConfigParametersBase printingConfigParametersBase);
    }
}
