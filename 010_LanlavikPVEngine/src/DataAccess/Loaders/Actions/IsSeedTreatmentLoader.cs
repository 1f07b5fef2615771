/*
 * Decides, for each action on one support in the current domain that uses supplies of category 1,
 * whether it counts as a seed treatment. It returns one row per action carrying a Yes/No flag. The
 * SQL groups the supply links per action and operation kind, giving the smallest quantity and the
 * number of supplies. Execute reads these aggregates and flags Yes only for an operation kind of
 * Traitement with at least one supply and a minimum quantity of zero. SQL errors go to
 * SqlDataExceptionHandler with the stored BusinessResult and are then rethrown.
 */
using Lanlavik.Data;
using Lanlavik.PV.Common.DalTools;
using Microsoft.Data.SqlClient;
using System;
using System.Data;
using System.Globalization;

namespace Lanlavik.PV.Engine.DataAccess.Loaders.Actions
{
    internal sealed class IsSeedTreatmentLoader
    {
        private BusinessResult _br;
        private ConnectBase _cnx;
        private Guid _supportId;

        /// <summary>
        /// These constants match the aliases in IsSeedTreatmentQuery, and the reader fetches values
        /// by these names; ActionIdColumnName also names an output column.
        /// </summary>
        internal const string ActionIdColumnName = "ACTION_ID";
        internal const string OperationKindIdColumnName = "OperationKindId";
        internal const string MinQuantityColumnName = "MIN_QTE";
        internal const string PhytoCountColumnName = "NB_PHYTO";


        /// <summary>
        /// Grouping by A.Id and O.OperationKindId gives one row per action; actions with no
        /// category 1 supply link are absent from the result rather than flagged No.
        /// </summary>
        private const string IsSeedTreatmentQuery = @"
SELECT
    A.Id AS ACTION_ID,
    O.OperationKindId,
    MIN(ASUSU.Quantity) AS MIN_QTE,
    COUNT(ASUSU.SupplyId) AS NB_PHYTO
FROM PV.Action A
    INNER JOIN PV.Operation O ON A.OperationId = O.Id AND A.DomainId = O.DomainId
    INNER JOIN PV.ActionSupport ASU ON A.Id = ASU.ActionId AND A.DomainId = ASU.DomainId
    INNER JOIN PV.ActionSupport_Supply ASUSU ON ASU.ActionId = ASUSU.ActionId AND ASU.SupportId = ASUSU.SupportId AND ASU.DomainId = ASUSU.DomainId
    INNER JOIN PV.Supply S ON ASUSU.SupplyId = S.Id AND ASUSU.DomainId = S.DomainId
    INNER JOIN PV_System.SupplyKind SK ON S.SupplyKindId = SK.Id
WHERE SK.SupplyCategoryId = 1
    AND ASU.SupportId = @SupportId
    AND A.DomainId = @DomainId
GROUP BY A.Id, O.OperationKindId;";


        public IsSeedTreatmentLoader(BusinessResult br, ConnectBase connect, Guid supportId)
        {
            _br = br;
            _cnx = connect;
            _supportId = supportId;
        }

        internal DataTable Execute()
        {

            SqlCommand query = _cnx.CreateSqlCommand(IsSeedTreatmentQuery);
            query.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
            query.Parameters.Add(SqlQueryService.CreateGuidParameter("@SupportId", _supportId));


            try
            {
                var reader = query.ExecuteReader(CommandBehavior.Default);
                var isSeedTreatmentTable = CreateDataTableIsSeedTreatment();
                while (reader.Read())
                {
                    int operationKindId = reader.GetInt32(OperationKindIdColumnName);
                    Guid actionId = reader.GetGuid(ActionIdColumnName);
                    int phytoCount = reader.GetInt32(PhytoCountColumnName);
                    decimal minQuantity = reader.GetDecimal(MinQuantityColumnName);

                    var row = isSeedTreatmentTable.NewRow();

                    // Example: a Traitement action with two supplies of quantity 0 and 1.5 gives
                    // MIN_QTE 0 and NB_PHYTO 2, so it is flagged Yes; with quantities 0.5 and 1.5
                    // the minimum is 0.5 and it is flagged No.
                    if (operationKindId == (int)OperationKind.Traitement && phytoCount > 0 && minQuantity == decimal.Zero)
                    {
                        row["PINTERV_EST_INTERV_TRAITEMENT_SEMENCE"] = (int)YesNo.Yes;
                    }
                    else
                    {
                        row["PINTERV_EST_INTERV_TRAITEMENT_SEMENCE"] = (int)YesNo.No;
                    }

                    // Only the action id and the flag are stored; the operation kind, count and
                    // minimum quantity are used for the decision and then dropped.
                    row[ActionIdColumnName] = actionId;
                    isSeedTreatmentTable.Rows.Add(row);
                }
                reader.Close();

                return isSeedTreatmentTable;
            }
            catch (SqlException e)
            {
                // Analyze records the SQL error in _br, and the bare throw then rethrows the same
                // exception with its stack trace intact.
                new SqlDataExceptionHandler<object>().Analyze(e, _br);
                throw;
            }
        }

        /// <summary>
        /// Builds the empty output table with the invariant culture, a Guid action column and an
        /// int flag column.
        /// </summary>
        private static DataTable CreateDataTableIsSeedTreatment()
        {
            var result = new DataTable()
            {
                Locale = CultureInfo.InvariantCulture,
                Columns =
                {
                    {ActionIdColumnName, typeof (Guid)},
                    {"PINTERV_EST_INTERV_TRAITEMENT_SEMENCE", typeof (int)},
                }
            };

            return result;
        }
    }
}
