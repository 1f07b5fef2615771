/*
 * Saves and loads the printer settings blob kept in the PV.PrintingSettings table, one row per
 * domain and, at domain level, per third. Both methods turn the requested PVContextLevel into an
 * optional third id, then build SQL whose WHERE clause matches either that third or the row with a
 * null ThirdId. SavePrintingConfig works inside its own transaction scope: it first tries an
 * UPDATE and falls back to an INSERT of a full row when no row was changed, completing the scope
 * only if the BusinessResult holds no violations. LoadPrintingConfig reads the stored bytes back
 * into a stream and returns an empty stream when nothing is stored.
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

namespace Lanlavik.PV.Core.Printing
{
    using System.Transactions;
    using System.IO;
    using Lanlavik.IO;

    public class InputPrintingService : Lanlavik.ServiceModel.ServiceBase, IInputPrintingService
    {
        /// <summary>
        /// Enregistre la configuration d'impression
        /// </summary>
        /// <param name="printingConfigParametersBase">informations de configuration pour une impression</param>
        public void SavePrintingConfig(PrintingConfigParametersBase printingConfigParametersBase)
        {
            // Gathers what the third lookup and every SQL error handler below report; its state at
            // the end decides whether the transaction scope is completed.
            BusinessResult pBr = new BusinessResult();
            int returnValue = 0;
            Guid? thirdId = null;
            string request;

            // The input is copied into a MemoryStream and rewound so its length can be tested and
            // its bytes taken with ToArray in both the update and the insert.
            Stream stream = new MemoryStream();
            StreamHelper.CopyStream(printingConfigParametersBase.InStream, stream);
            stream.Seek(0, SeekOrigin.Begin);

            var level = printingConfigParametersBase.Level;

            PrintingSettings printingSettings = printingConfigParametersBase.PrintingSettings;

            // NONE and GLOBAL save the row with no third, and DOMAIN looks up the current third.
            // Any other level keeps thirdId null and is saved like GLOBAL.
            switch (level)
            {
                case PVContextLevel.NONE:
                case PVContextLevel.GLOBAL:
                    thirdId = null;
                    break;
                case PVContextLevel.DOMAIN:
                    thirdId = Lanlavik.PV.Common.PVContextService.GetCurrentThird(null, pBr);
                    break;
            }

            // RequiresNew gives the save a transaction of its own, separate from any ambient one,
            // and it is committed only if Complete is reached at the end.
            using (TransactionScope scope = TransactionScopeHelper.GetNewTransactionScope(TransactionScopeOption.RequiresNew))
            {
                try
                {
                    using (Connect pConnect = new Lanlavik.Progiciel.Data.Connect())
                    {
                        pConnect.Open();

                        request = @" UPDATE PV.PrintingSettings
                                   SET PV.PrintingSettings.PrinterSettings = @PrinterSettings
                                   WHERE PV.PrintingSettings.DomainId = @DomainId ";

                        // True only when the level is DOMAIN and a current third was found. A
                        // DOMAIN save with no current third therefore targets the row whose
                        // ThirdId is null, the same row GLOBAL uses.
                        bool isThirdLevel = level == PVContextLevel.DOMAIN && thirdId.HasValue;

                        if (isThirdLevel)
                        {
                            request += " AND PV.PrintingSettings.ThirdId = @ThirdId";
                        }
                        else
                        {
                            request += " AND PV.PrintingSettings.ThirdId IS NULL;";
                        }

                        // Needs both a supplied input stream and at least one copied byte; an
                        // empty input counts as having no printer settings.
                        bool isValidStream = printingConfigParametersBase.InStream != null && stream.Length != 0;

                        using (SqlCommand cmd = pConnect.CreateSqlCommand(request))
                        {
                            cmd.Parameters.Clear();
                            cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());

                            if (isThirdLevel)
                            {
                                cmd.Parameters.Add(SqlQueryService.CreateGuidParameter("@ThirdId", thirdId.Value));
                            }

                            if (isValidStream)
                            {
                                // ToArray copies only the written length, not the whole internal
                                // buffer.
                                byte[] bytes = ((System.IO.MemoryStream)stream).ToArray();
                                cmd.Parameters.Add(SqlQueryService.CreateByteArrayParameter("@PrinterSettings", bytes));
                            }
                            else
                            {
                                // The SET clause always references @PrinterSettings, so the
                                // parameter is still bound, with null in place of bytes.
                                cmd.Parameters.Add(SqlQueryService.CreateByteArrayParameter("@PrinterSettings", null));
                            }

                            try
                            {
                                // The affected row count drives the fallback below: 0 means no row
                                // matched the domain and third filter.
                                returnValue = cmd.ExecuteNonQuery();

                            }
                            catch (SqlException ex)
                            {
                                // A failed update is recorded in pBr instead of being thrown.
                                // returnValue then stays 0, so the insert is still attempted.
                                new SqlDataExceptionHandlerPrintingSettings().Analyze(ex, pBr);
                            }
                        }

                        // Reached when the update changed no row, so a row is created for this
                        // domain and third. Example: the first save at DOMAIN level for a given
                        // third updates 0 rows and lands here.
                        if (returnValue == 0)
                        {
                            request = @"  INSERT INTO PV.PrintingSettings
                                        (PV.PrintingSettings.Id
                                        , PV.PrintingSettings.DomainId
                                        , PV.PrintingSettings.ThirdId
                                        , PV.PrintingSettings.LastPdfPath
                                        , PV.PrintingSettings.LastMailAdress
                                        , PV.PrintingSettings.LastRptxPath
                                        , PV.PrintingSettings.IsPrintingDateDisplayed ";

                            // The PrinterSettings column and its parameter are added at matching
                            // places only when there are bytes to store, so the column list and
                            // the VALUES list stay the same length.
                            if (isValidStream)
                            {
                                request += ", PV.PrintingSettings.PrinterSettings ";
                            }

                            request += " ) VALUES (@Id, @DomainId, @ThirdId, @LastPdfPath, @LastMailAddress, @LastRptxPath, @IsPrintingDateDisplayed ";

                            if (isValidStream)
                            {
                                request += ", @PrinterSettings ";
                            }

                            request += " ); ";

                            using (SqlCommand cmd = pConnect.CreateSqlCommand(request))
                            {
                                cmd.Parameters.Clear();
                                cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());

                                // The new row's key comes from the caller's PrintingSettings, as
                                // do the path, mail address and date display values bound below.
                                cmd.Parameters.Add(SqlQueryService.CreateGuidParameter("@Id", printingSettings.SettingsId));

                                // @ThirdId is always bound because the INSERT always lists the
                                // ThirdId column; outside a third it is bound as null.
                                if (isThirdLevel)
                                {
                                    cmd.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@ThirdId", thirdId.Value));
                                }
                                else
                                {
                                    cmd.Parameters.Add(SqlQueryService.CreateNullableGuidParameter("@ThirdId", null));
                                }

                                cmd.Parameters.Add(SqlQueryService.CreateStringParameter("@LastPdfPath", printingSettings.LastPdfPath));

                                cmd.Parameters.Add(SqlQueryService.CreateStringParameter("@LastMailAddress", printingSettings.LastMailAddress));
                                cmd.Parameters.Add(SqlQueryService.CreateStringParameter("@LastRptxPath", printingSettings.LastRptxPath));
                                cmd.Parameters.Add(SqlQueryService.CreateBoolParameter("@IsPrintingDateDisplayed", printingSettings.IsPrintingDateDisplayed));

                                if (isValidStream)
                                {
                                    var bytes = ((MemoryStream)stream).ToArray();
                                    cmd.Parameters.Add(SqlQueryService.CreateByteArrayParameter("@PrinterSettings", bytes));
                                }

                                try
                                {
                                    cmd.ExecuteNonQuery();

                                }
                                catch (SqlException ex)
                                {
                                    // Insert errors go through the same handler and pBr as update
                                    // errors.
                                    new SqlDataExceptionHandlerPrintingSettings().Analyze(ex, pBr);
                                }

                            }
                        }
                        // Complete is called only when nothing recorded a violation; otherwise the
                        // scope is disposed without it and its transaction is not committed.
                        if (!pBr.HasViolations())
                        {
                            scope.Complete();
                        }
                    }
                }
                catch (SqlException ex)
                { 
                    // Catches SQL errors raised outside the two command blocks, such as when
                    // opening the connection. The scope is then never completed.
                    new SqlDataExceptionHandlerPrintingSettings().Analyze(ex, pBr);
                }
            }
        }

        /// <summary>
        /// Charge la configuration d'impression
        /// </summary>
        /// <param name="printingConfigParametersBase">Informations de configuration</param>
        public PrintingConfigResponseBase LoadPrintingConfig(PrintingConfigParametersBase printingConfigParametersBase)
        {
            BusinessResult br;

            Guid? thirdId = null;
            // Gives domainId and br a first value before the switch. NONE calls the same method
            // again, while GLOBAL and DOMAIN replace the value with the service context's domain.
            int domainId = PVContextService.GetLanlavikDomain(out br);
            PrintingConfigResponseBase result = null;

            PVContextLevel level = printingConfigParametersBase.Level;

            switch (level)
            {
                case PVContextLevel.NONE:
                    thirdId = null;
                    domainId = PVContextService.GetLanlavikDomain(out br);
                    break;
                case PVContextLevel.GLOBAL:
                    thirdId = null;
                    domainId = Lanlavik.Progiciel.ServiceModel.ServiceContext.Current.DomainId;
                    break;
                case PVContextLevel.DOMAIN:
                    // br is the result returned by GetLanlavikDomain above, so the third lookup
                    // reports into the same object.
                    thirdId = Lanlavik.PV.Common.PVContextService.GetCurrentThird(null, br);
                    domainId = Lanlavik.Progiciel.ServiceModel.ServiceContext.Current.DomainId;
                    break;
            }

            // Open is called outside the try, so a failure to open the connection reaches the
            // caller instead of returning null.
            using (Connect pConnect = new Lanlavik.Progiciel.Data.Connect())
            {
                pConnect.Open();

                try
                {
                    string sql = @"  SELECT PV.PrintingSettings.Id
                                   , PV.PrintingSettings.ThirdId
                                   , PV.PrintingSettings.LastPdfPath
                                   , PV.PrintingSettings.LastMailAdress
                                   , PV.PrintingSettings.LastRptxPath
                                   , PV.PrintingSettings.PrinterSettings
                            FROM PV.PrintingSettings
                            WHERE PV.PrintingSettings.DomainId = @DomainId ";
                    // Uses the same third filter as SavePrintingConfig, so a load reads the row
                    // that a save at the same level writes.
                    if (level == PVContextLevel.DOMAIN && thirdId.HasValue)
                    {
                        sql += " AND PV.PrintingSettings.ThirdId = @ThirdId";
                    }
                    else
                    {
                        sql += " AND PV.PrintingSettings.ThirdId IS NULL;";
                    }

                    using (SqlCommand cmd = pConnect.CreateSqlCommand(sql))
                    {
                        cmd.Parameters.Clear();

                        // Unlike the save, the domain id is bound explicitly from the value chosen
                        // in the switch above.
                        cmd.Parameters.Add(SqlQueryService.CreateIntParameter("@DomainId", domainId));
                        if (level == PVContextLevel.DOMAIN && thirdId.HasValue)
                        {
                            cmd.Parameters.Add(SqlQueryService.CreateGuidParameter("@ThirdId", thirdId.Value));
                        }

                        using (SqlDataReader reader = cmd.ExecuteReader())
                        {
                            // Each row builds a fresh response, so if several rows match, the one
                            // read last is returned.
                            while (reader.Read())
                            {
                                result = new PrintingConfigResponseBase();
                                var bytes = SqlQueryService.GetSqlBytesFromDataReader(reader, "PrinterSettings");

                                Stream stream = null;
                                // A row with no stored bytes still yields an empty stream rather
                                // than a null one.
                                if (bytes != null)
                                {
                                    stream = new MemoryStream(bytes);
                                }
                                else
                                {
                                    stream = new MemoryStream();
                                }
                                stream.Seek(0, SeekOrigin.Begin);
                                result.Stream = stream;
                            }
                            // No matching row also gives a response with an empty stream, so a
                            // call that raises no SQL error never returns null.
                            if (result == null)
                            {
                                Stream stream = new MemoryStream();
                                result = new PrintingConfigResponseBase();
                                result.Stream = stream;
                            }
                        }
                    }
                }
                catch (SqlException ex)
                {
                    new SqlDataExceptionHandlerPrintingSettings().Analyze(ex, br);
                    // Only an SQL error during the query returns null, after the handler has
                    // recorded it in br.
                    return null;
                }
            }

            return result;
        }
    }
}
