/*
 * Reads, inserts and deletes transfer invoice lines in PV.TransferInvoiceItem, always restricted
 * to the current domain. Each public operation opens its own DataAccessSession over Connect and
 * records errors in the shared BR. It completes the session only while BR still reports success.
 * Quantities and prices go through a reference unit conversion dictionary in both directions: Load
 * converts stored values back through ReadTransferInvoiceItem, while Add passes the conversions to
 * TransferInvoiceItemDataTable, which converts them before building the table-valued parameter.
 * Lines are grouped by their parent transfer invoice id, in a dictionary keyed by that id, both
 * when loaded and when added.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Lanlavik.Data;
using Lanlavik.Data.SqlClient;
using Lanlavik.Progiciel.Data;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Economic.Supply.TransferInvoice;
using Lanlavik.PV.Common.List.Unit;
using Lanlavik.PV.Common.Sync;

namespace Lanlavik.PV.Core.Economic.Supply.TransferInvoice
{
    /// <summary>
    /// DAL des lignes de transfert de facture
    /// </summary>
    public sealed class TransferInvoiceItemDAL
    {
        #region Membres

        /// <summary>
        /// Requête pour récupérer la liste des lignes de transfert de facture
        /// </summary>
        private const string LoadQuery = "SELECT TII.Id, TII.TransferInvoiceId, TII.SupplyId, TII.UnitId, TII.Quantity, TII.Price, TII.SupplyOrder " +
                                         "FROM @TIIds TI " +
                                         "INNER JOIN PV.TransferInvoiceItem TII ON TII.TransferInvoiceId = TI.Id AND TII.DomainId = @DomainId " +
                                         "WHERE TII.DomainId = @DomainId";

        /// <summary>
        /// Requête pour ajouter/modifier des lignes de transfert de facture
        /// </summary>
        private const string AddQuery = "INSERT INTO PV.TransferInvoiceItem (Id, DomainId, TransferInvoiceId, SupplyId, UnitId, Quantity, Price, SupplyOrder) " +
                                        "SELECT Id, DomainId, TransferInvoiceId, SupplyId, UnitId, Quantity, Price, SupplyOrder FROM @TIIDT";

        /// <summary>
        /// Requête pour supprimer les lignes de transfert de facture
        /// </summary>
        private const string DeleteQuery = "DELETE TII " +
                                           "FROM @TiIds TIIds " +
                                           "INNER JOIN PV.TransferInvoiceItem TII ON TIIds.Id = TII.TransferInvoiceId AND TII.DomainId = @DomainId;";
        #endregion

        #region Propriétés

        /// <summary>
        /// Résultat métier de la DAL
        /// </summary>
        public BusinessResult BR { get => _br ?? (_br = new()); set => _br = value; }
        /// <summary>
        /// Backing field for BR; the getter creates a new BusinessResult on first read, so BR is
        /// never null when read.
        /// </summary>
        private BusinessResult _br;

        /// <summary>
        /// Connexion en cours
        /// </summary>
        public ConnectBase Connect { get; set; }
        #endregion

        #region Méthodes publiques

        /// <summary>
        /// Renseigne les paramètres nécessaires pour le chargement des lignes de transfert de facture
        /// </summary>
        /// <param name="parameters"></param>
        /// <param name="tiIds"></param>
        public static void SetLoadParameters(IDataParameterCollection parameters, IEnumerable<Guid> tiIds)
        {
            // LoadQuery uses the domain parameter in both the join and the WHERE clause, so only
            // lines of the current domain are returned.
            parameters.Add(SqlQueryService.CreateDomainIdParameter());
            // The ids go in as a table parameter named @TIIds, which is the name LoadQuery joins
            // on.
            parameters.Add(SqlQueryService.CreateGuidTableParameter("@TIIds", tiIds));
        }

        /// <summary>
        /// Récupère une ligne de transfert de facture depuis un reader
        /// </summary>
        /// <param name="reader"></param>
        /// <param name="dicConv"></param>
        /// <param name="tii"></param>
        /// <param name="tiId"></param>
        public static void ReadTransferInvoiceItem(DataAccessReaderResult reader, Dictionary<Guid, decimal> dicConv, out TransferInvoiceItem tii, out Guid tiId)
        {
            tii = new TransferInvoiceItem();
            // The parent invoice id is returned separately rather than set on the item, and the
            // caller uses it to pick the list the line belongs to.
            tiId = SqlQueryService.GetGuidFromDataReader(reader, "TransferInvoiceId");
            tii.Id = SqlQueryService.GetGuidFromDataReader(reader, "Id");
            tii.SupplyId = SqlQueryService.GetGuidFromDataReader(reader, "SupplyId");
            tii.UnitId = SqlQueryService.GetGuidFromDataReader(reader, "UnitId");
            // Quantity is read as a non-nullable decimal and the nullable result of the conversion
            // is unwrapped with Value. Price is read as nullable and stays nullable. These
            // conversions run in the opposite direction to the ones TransferInvoiceItemDataTable
            // applies before writing.
            tii.Quantity = CommonUnitRuleDalService.ConvertFromReferenceUnit(tii.UnitId, SqlQueryService.GetDecimalFromDataReader(reader, "Quantity"), dicConv).Value;
            tii.Price = CommonUnitRuleDalService.ConvertToReferenceUnit(tii.UnitId, SqlQueryService.GetNullableDecimalFromDataReader(reader, "Price"), dicConv);
            tii.SupplyOrder = SqlQueryService.GetSmallIntFromDataReader(reader, "SupplyOrder");
        }

        /// <summary>
        /// Chargement des lignes de transfert de facture
        /// </summary>
        /// <param name="tiIds"></param>
        /// <returns></returns>
        public Dictionary<Guid, List<TransferInvoiceItem>> Load(IEnumerable<Guid> tiIds)
        {
            // Every requested id gets an entry, so an invoice with no lines comes back with an
            // empty list instead of a missing key. A repeated id in tiIds makes Dictionary.Add
            // throw.
            var tis = new Dictionary<Guid, List<TransferInvoiceItem>>();

            foreach (var tiId in tiIds)
            {
                tis.Add(tiId, new List<TransferInvoiceItem>());
            }

            using (var session = new DataAccessSession<SqlDataExceptionHandlerTransferInvoiceItem>(Connect, BR))
            {
                using (var command = session.CreateSqlCommand(LoadQuery))
                {
                    SetLoadParameters(command.Parameters, tiIds);
                    // The reference unit conversions are fetched once on the session's connection,
                    // before the reader opens, and reused for every row.
                    var dicConv = CommonUnitRuleDalService.GetUnitConversions(UnitUsageKinds.Reference, (Connect)session.Connection, BR);

                    using (var reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            // Once BR reports a failure, reading stops and the lines gathered so
                            // far are returned without completing the session.
                            if (!BR.IsSuccess)
                            {
                                return tis;
                            }

                            ReadTransferInvoiceItem(reader, dicConv, out var tii, out var tiId);
                            // The join on @TIIds only yields lines whose TransferInvoiceId is one
                            // of tiIds, so the key always exists in tis.
                            tis[tiId].Add(tii);
                        }
                    }
                }

                // If BR reports a failure, the session is disposed without being completed.
                if (BR.IsSuccess)
                {
                    session.Complete();
                }
            }

            return tis;
        }

        /// <summary>
        /// Ajout des lignes de transfert de facture
        /// </summary>
        /// <param name="tiis"></param>
        public void Add(Dictionary<Guid, List<TransferInvoiceItem>> tiis)
        {
            using (var session = new DataAccessSession<SqlDataExceptionHandlerTransferInvoiceItem>(Connect, BR))
            {
                // The domain id is read from the current domain here and copied onto every row.
                // Load and Delete instead use CreateDomainIdParameter.
                var tiiDataTable = new TransferInvoiceItemDataTable
                {
                    DomainId = SqlQueryService.GetCurrentDomainId(),
                    TransferInvoiceItems = tiis,
                    UnitConversions = CommonUnitRuleDalService.GetUnitConversions(UnitUsageKinds.Reference, (Connect)session.Connection, BR),
                };
                using (var tiidt = tiiDataTable.Get())
                {
                    using (var command = session.CreateSqlCommand(AddQuery))
                    {
                        // The table is sent as the database table type
                        // PV.TransferInvoiceItemTableType. AddQuery selects its columns by name,
                        // so they must match the columns TransferInvoiceItemDataTable creates.
                        command.Parameters.Add(SqlQueryService.CreateDataTableParameter("@TIIDT", "PV.TransferInvoiceItemTableType", tiidt));

                        // The sync context for transfer invoice lines is attached to the command
                        // before the insert runs.
                        SyncSqlQueryService.UseContextInQuery(SyncConcept.TransferInvoiceItemSyncType, command);
                        command.ExecuteNonQuery();
                    }
                }

                // As in Load, an error recorded in BR during the insert keeps the session from
                // being completed.
                if (BR.IsSuccess)
                {
                    session.Complete();
                }
            }
        }

        /// <summary>
        /// Suppression des lignes de transfert de facture
        /// </summary>
        /// <param name="tiIds"></param>
        public void Delete(IEnumerable<Guid> tiIds)
        {
            using (var session = new DataAccessSession<SqlDataExceptionHandlerTransferInvoiceItem>(Connect, BR))
            {
                using (var command = session.CreateSqlCommand(DeleteQuery))
                {
                    command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                    // Every line of each given transfer invoice in the current domain is removed.
                    // An id with no lines simply matches nothing. The parameter name @TiIds must
                    // match DeleteQuery.
                    command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@TiIds", tiIds));
                    command.ExecuteNonQuery();
                }

                if (BR.IsSuccess)
                {
                    session.Complete();
                }
            }
        }
        #endregion
    }
}
