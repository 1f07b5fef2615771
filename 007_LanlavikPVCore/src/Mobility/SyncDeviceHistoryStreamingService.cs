/*
 * Stores and reads the mobility sync files kept in PV.SyncDeviceHistory rows, matched on sync id
 * and domain. SetXmlFileIn converts an incoming PC XML file to the current format and hands it to
 * SetSyncFile. SetSyncFile writes one column chosen from file kind and direction, plus the
 * pre-conversion file when there is one. GetSyncFile reads a file back for a given kind and
 * direction, decompressing JSON and merging multi-part outgoing XML. GetJsonOut, AddJsonOut and
 * the static helpers read and write JSON output packages per package number and concept name. Each
 * method reports its outcome in a BusinessResult and commits its session or transaction only when
 * the work succeeded.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Text;
using System.Xml;
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Mobility;
using Lanlavik.Progiciel.Data;
using Lanlavik.Progiciel.Data.SqlClient;
using Lanlavik.ServiceModel;
using Lanlavik.ServiceModel.Streaming;
using Microsoft.Data.SqlClient;

namespace Lanlavik.PV.Core.Mobility;

/// <summary>
///     Classe de service de streaming de file de synchro.<br />
///     @Version:3.9.0.0
/// </summary>
public class SyncDeviceHistoryStreamingService : ServiceBase, ISyncDeviceHistoryStreamingService
{
    #region ISyncDeviceHistoryStreamingService Membres

    /// <summary>
    ///     Défini le fichier de synchro mobility.<br />
    ///     @version 2.8.0.0
    /// </summary>
    /// <param name="syncParameters">Objet du stream de sauvegarde du fichier de synchro.</param>
    /// <returns>Response de l'opération de sauvegarde.</returns>
    public ResponseBase SetSyncFile(SetSyncStreamParameters syncParameters)
    {
        ParameterHelper.CheckNullParameter(syncParameters, "syncParameters");

        // Outgoing XML cannot be stored through this method, and the exception message is only the
        // two rejected enum values; on the read side, GetSyncFile builds outgoing XML from a list
        // of parts.
        if (syncParameters.Direction == SyncMobilityDirection.Out && syncParameters.FileKind == SyncFileKind.Xml)
        {
            throw new ArgumentException($"{SyncMobilityDirection.Out}, {SyncFileKind.Xml}");
        }

        var response = new ResponseBase { Br = new BusinessResult() };

        byte[] originStreamBytes = null;
        string inputParamIfOrigin = null;

        // The whole send stream is read into memory as text and re-encoded to bytes with the same
        // encoding; disposing the reader at method end also closes SendStream.
        using var sendReader = new StreamReader(syncParameters.SendStream, Encoding.Default);
        var syncFileContent = sendReader.ReadToEnd();
        var syncFileContentBytes = Encoding.Default.GetBytes(syncFileContent);

        // When a pre-conversion file is supplied (see SetXmlFileIn), its bytes and an extra SET
        // assignment for OriginFileIn are prepared so the same UPDATE writes both columns.
        if (syncParameters.OriginSendStream != null)
        {
            var originReader = new StreamReader(syncParameters.OriginSendStream, Encoding.Default);
            var originStream = originReader.ReadToEnd();
            originStreamBytes = Encoding.Default.GetBytes(originStream);
            inputParamIfOrigin = ", OriginFileIn = @originStream ";
        }

        // RequiresNew gives the update its own transaction, apart from any ambient one in the
        // caller; it commits only if Complete is reached after ExecuteNonQuery, so after a
        // SqlException the scope is disposed uncommitted.
        using var tr = new System.Transactions.TransactionScope(System.Transactions.TransactionScopeOption.RequiresNew);
        using (Connect connect = new Connect())
        {
            connect.Open();

            string sqlFieldName = null;

            // Column mapping: Json+Out to JsonFileOut, Json+In to JsonFileIn, Xml+Out to
            // XMLFileOut, Xml+In to XMLFileIn.
            if (syncParameters.FileKind == SyncFileKind.Json)
            {
                if (syncParameters.Direction == SyncMobilityDirection.Out)
                {
                    sqlFieldName = "JsonFileOut";
                }
                else if (syncParameters.Direction == SyncMobilityDirection.In)
                {
                    sqlFieldName = "JsonFileIn";
                }
            }
            else if (syncParameters.FileKind == SyncFileKind.Xml)
            {
                if (syncParameters.Direction == SyncMobilityDirection.Out)
                {
                    sqlFieldName = "XMLFileOut";
                }
                else if (syncParameters.Direction == SyncMobilityDirection.In)
                {
                    sqlFieldName = "XMLFileIn";
                }
            }

            // Example: Json, In, with an origin stream gives "SET JsonFileIn = @stream ,
            // OriginFileIn = @originStream WHERE Id = @Id AND DomainId = @DomainId"; without one
            // the second placeholder is null and formats as empty.
            var sql = string.Format(
                CultureInfo.InvariantCulture,
                @"UPDATE PV.SyncDeviceHistory 
                                    SET {0} = @stream {1}
                                    WHERE Id = @Id 
                                    AND DomainId = @DomainId;",
                sqlFieldName, inputParamIfOrigin);

            try
            {
                using SqlCommand command = connect.CreateSqlCommand(sql);
                command.Parameters.Clear();

                command.Parameters.Add(SqlQueryService.CreateGuidParameter("@Id", syncParameters.SyncId));
                // The domain parameter comes from SqlQueryService, so the row must match that
                // domain as well as the sync id.
                command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                // Incoming XML is stored as the raw encoded bytes, and every other kind/direction
                // pair is GZip-compressed first, which is why GetSyncFile decompresses JSON on
                // read but not incoming XML.
                command.Parameters.Add(new SqlParameter("@stream", syncParameters.FileKind == SyncFileKind.Xml && syncParameters.Direction == SyncMobilityDirection.In ? syncFileContentBytes : GZipHelper.Compress(syncFileContentBytes)));
                if (syncParameters.OriginSendStream != null)
                {
                    // The original file is compressed whatever its kind.
                    command.Parameters.Add(new SqlParameter("@originStream", GZipHelper.Compress(originStreamBytes)));
                }

                command.ExecuteNonQuery();
                tr.Complete();
            }
            catch (SqlException se)
            {
                // SQL errors are analysed into response.Br instead of propagating, so the method
                // still returns normally and callers must check Br.IsSuccess.
                var sqlExpHandler = new SqlDataExceptionHandler<object>();
                sqlExpHandler.Analyze(se, response.Br);
            }
        }

        return response;
    }

    /// <summary>
    /// Entry point for XML received from a PC: the value of the attribute named by
    /// PCFormatFolderProperty.ServiceName, with ".0" appended, is passed to the converter along
    /// with the content. FileKind, Direction and SyncId stay as the caller set them.
    /// </summary>
    public ResponseBase SetXmlFileIn(SetSyncStreamParameters syncParameters)
    {
        var response = new ResponseBase { Br = new BusinessResult() };
        // Reading consumes SendStream, so new streams are built from the text before being passed
        // on.
        using var sendReader = new StreamReader(syncParameters.SendStream, Encoding.Default);
        var syncFileContent = sendReader.ReadToEnd();

        // Transformation du format XML PC
        var converter = new SyncConverterService();
        var converterBr =
            converter.ConvertPCFormatInCurrentVersion(XmlHelper.GetAttributeValue(syncFileContent, PCFormatFolderProperty.ServiceName.ToString()) + ".0", syncFileContent, null, out var isConvert);
        response.Br.Merge(converterBr);

        // If conversion records errors, nothing is stored and the response carries the converter's
        // result.
        if (response.Br.IsSuccess)
        {
            Stream sendStream = SerializerHelper.GenerateStreamFromString(syncFileContent);

            // Sauvegarde du flux original transmis par le PC
            if (isConvert)
            {
                // When conversion changed the content, the PC's text becomes OriginSendStream and
                // the converted value becomes the main stream, so SetSyncFile writes both columns;
                // otherwise only the unchanged text is stored.
                syncParameters.OriginSendStream = sendStream;
                syncParameters.SendStream = SerializerHelper.GenerateStreamFromString(converterBr.Value);
            }
            else
            {
                syncParameters.SendStream = sendStream;
            }

            // The response from SetSyncFile replaces the one holding the converter result.
            response = SetSyncFile(syncParameters);
        }

        return response;
    }

    /// <summary>
    ///     Récupère le fichier de synchro mobility.<br />
    ///     @version 2.8.0.0
    /// </summary>
    /// <param name="syncParameters">Id du job de synchro et ses options eventuelles</param>
    /// <returns>Flux à retourner lors d'un GetSyncFile.</returns>
    public SyncStreamResponse GetSyncFile(SyncStreamParameters syncParameters)
    {
        // Always passes true for tryUseSyncContext.
        return GetSyncFile(syncParameters, true);
    }

    /// <summary>
    ///     Récupère le fichier de synchro mobility.<br />
    ///     @version 2.8.0.0
    /// </summary>
    /// <param name="syncParameters">Id du job de synchro et ses options eventuelles</param>
    /// <param name="tryUseSyncContext">Indique si on utilise l'ortho du SyncContext ou l'ortho du Hub</param>
    /// <returns>Flux à retourner lors d'un GetSyncFile.</returns>
    public static SyncStreamResponse GetSyncFile(SyncStreamParameters syncParameters, bool tryUseSyncContext)
    {
        // If an exception occurs before the response is handed to result, finally disposes it; on
        // success response is cleared and ownership passes to the caller.
        SyncStreamResponse result = null;
        SyncStreamResponse response = null;
        try
        {
            response = new SyncStreamResponse { Br = new BusinessResult() };

            using (DataAccessSession<DataAccessExceptionHandler> session =
                   new DataAccessSession<DataAccessExceptionHandler>(response.Br))
            {
                var syncDeviceDAL = new SyncDeviceDAL(session.Connection, response.Br);
                // Preview reads the stored JSON input through GetJsonIn with true as second
                // argument and decompresses it; since Preview is neither In nor Out, the later
                // branches leave this stream in place.
                if (syncParameters.Direction == SyncMobilityDirection.Preview)
                {
                    response.Stream = new MemoryStream(GZipHelper.Decompress(syncDeviceDAL.GetJsonIn(syncParameters.SyncId, true, tryUseSyncContext)));
                }

                // Incoming XML is returned as stored, uncompressed to match SetSyncFile, while
                // outgoing XML is read as a list of parts and merged into one document.
                if (syncParameters.FileKind == SyncFileKind.Xml)
                {
                    if (syncParameters.Direction == SyncMobilityDirection.In)
                    {
                        response.Stream = StreamConverter.ConvertToStream(syncDeviceDAL.GetXMLIn(syncParameters.SyncId, tryUseSyncContext));
                    }
                    else if (syncParameters.Direction == SyncMobilityDirection.Out)
                    {
                        var xmlParts = syncDeviceDAL.GetXMLOut(syncParameters.SyncId, tryUseSyncContext);
                        response.Stream = AggregateXMLOut(xmlParts);
                    }
                }

                // Incoming JSON uses the same GetJsonIn call with false and is decompressed,
                // mirroring the compression in SetSyncFile.
                if (syncParameters.FileKind == SyncFileKind.Json && syncParameters.Direction == SyncMobilityDirection.In)
                {
                    response.Stream = new MemoryStream(GZipHelper.Decompress(syncDeviceDAL.GetJsonIn(syncParameters.SyncId, false, tryUseSyncContext)));
                }

                // The session is completed only when no error was recorded in Br.
                if (response.Br.IsSuccess)
                {
                    session.Complete();
                }
            }

            result = response;
            response = null;
        }
        finally
        {
            response?.Dispose();
        }

        return result;
    }

    /// <summary>
    /// Loads the first part as the base document, merges each further part into it with
    /// XmlHelper.MergeXmlDocument, then writes the result as unindented UTF-8 into a stream rewound
    /// to position 0. At least one part is expected, since the base document is built from the
    /// first.
    /// </summary>
    private static MemoryStream AggregateXMLOut(List<string> xmlParts)
    {
        XmlDocument xml = null;
        foreach (var xmlPart in xmlParts)
        {
            if (xml == null)
            {
                xml = new XmlDocument();
                xml.LoadXml(xmlPart);
            }
            else
            {
                var fragment = new XmlDocument();
                fragment.LoadXml(xmlPart);
                XmlHelper.MergeXmlDocument(xml, fragment);
            }
        }

        // mem tracks the stream only until the writer is created: if XmlWriter.Create throws,
        // finally disposes the stream; once the writer exists, mem is cleared and the stream goes
        // to the caller.
        MemoryStream mem = null;
        try
        {
            var stream = new MemoryStream();
            mem = stream;
            using (var xmlWriter = XmlWriter.Create(stream, new XmlWriterSettings
            {
                Indent = false,
                Encoding = Encoding.UTF8,
                CloseOutput = false
            }))
            {
                mem = null;
                xml.Save(xmlWriter);
            }

            // CloseOutput = false keeps the stream open when the writer is disposed, so it can be
            // rewound here for the caller to read from the start.
            stream.Position = 0;

            return stream;
        }
        finally
        {
            mem?.Dispose();
        }
    }

    /// <summary>
    /// Returns the JSON output bytes stored for one history id, package number and concept name,
    /// wrapped as-is in a memory stream without decompression; disposal and session completion
    /// follow the GetSyncFile pattern.
    /// </summary>
    public StreamResponse GetJsonOut(GetJsonOutParameters parameters)
    {
        StreamResponse result = null;
        StreamResponse response = null;
        try
        {
            response = new StreamResponse { Br = new BusinessResult() };

            using (DataAccessSession<DataAccessExceptionHandler> session =
                   new DataAccessSession<DataAccessExceptionHandler>(response.Br))
            {
                var syncDeviceDAL = new SyncDeviceDAL(session.Connection, response.Br);
                var jsonOut = syncDeviceDAL.GetJsonOut(parameters.SdhId, parameters.PackageNumber, parameters.ConceptName);
                response.Stream = new MemoryStream(jsonOut);

                if (response.Br.IsSuccess)
                {
                    session.Complete();
                }
            }

            result = response;
            response = null;
        }
        finally
        {
            response?.Dispose();
        }

        return result;
    }

    /// <summary>
    /// Stores the JSON stream as bytes under the given history id, package number and concept name;
    /// the returned response carries only Br, and its Stream is not set here.
    /// </summary>
    public StreamResponse AddJsonOut(AddJsonOutParameters parameters)
    {
        StreamResponse result = null;
        StreamResponse response = null;
        try
        {
            response = new StreamResponse { Br = new BusinessResult() };

            using (DataAccessSession<DataAccessExceptionHandler> session =
                   new DataAccessSession<DataAccessExceptionHandler>(response.Br))
            {
                var syncDeviceDAL = new SyncDeviceDAL(session.Connection, response.Br);
                syncDeviceDAL.AddJsonOut(StreamConverter.ConvertToBytes(parameters.Json), parameters.SyncDeviceHistoryId, parameters.PackageNumber, parameters.ConceptName);
                if (response.Br.IsSuccess)
                {
                    session.Complete();
                }
            }

            result = response;
            response = null;
        }
        finally
        {
            response?.Dispose();
        }

        return result;
    }

    /// <summary>
    /// Like AddJsonOut, but the caller supplies no package number; the DAL method gets only the
    /// bytes, history id and concept name.
    /// </summary>
    public static StreamResponse AddJsonOutWithPackageNumberAutoIncrement(Guid syncDeviceHistoryId, string conceptName, Stream json)
    {
        StreamResponse result = null;
        StreamResponse response = null;
        try
        {
            response = new StreamResponse { Br = new BusinessResult() };

            using (DataAccessSession<DataAccessExceptionHandler> session =
                   new DataAccessSession<DataAccessExceptionHandler>(response.Br))
            {
                var syncDeviceDAL = new SyncDeviceDAL(session.Connection, response.Br);
                syncDeviceDAL.AddJsonOutWithPackageNumberAutoIncrement(StreamConverter.ConvertToBytes(json), syncDeviceHistoryId, conceptName);
                if (response.Br.IsSuccess)
                {
                    session.Complete();
                }
            }

            result = response;
            response = null;
        }
        finally
        {
            response?.Dispose();
        }

        return result;
    }

    /// <summary>
    /// Returns the stored output bytes for a task instance, package number and concept name
    /// directly in the BusinessResult. The value is returned from inside the using block, so the
    /// session is disposed after the result is built and completed only on success.
    /// </summary>
    public static BusinessResult<byte[]> GetCompressJsonOutFromTaskPVInstanceId(Guid taskPVInstanceId, int packageNumber, string conceptName)
    {
        BusinessResult<byte[]> jsonOut = new BusinessResult<byte[]>();

        using (DataAccessSession<DataAccessExceptionHandler> session = new DataAccessSession<DataAccessExceptionHandler>(jsonOut))
        {
            var syncDeviceDAL = new SyncDeviceDAL(session.Connection, jsonOut);
            jsonOut.Value = syncDeviceDAL.GetCompressJsonOutFromTaskPVInstanceId(taskPVInstanceId, packageNumber, conceptName);
            if (jsonOut.IsSuccess)
            {
                session.Complete();
            }

            return jsonOut;
        }
    }

    #endregion
}
