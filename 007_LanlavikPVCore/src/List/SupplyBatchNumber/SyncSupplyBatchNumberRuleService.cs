using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

using Lanlavik.Data;
using Lanlavik.Data.SqlClient;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.List.SupplyBatchNumber;
using Lanlavik.PV.Common.Rules;
using Lanlavik.PV.Common.Sync;
using Lanlavik.PV.Sync;

namespace Lanlavik.PV.Core.List.SupplyBatchNumber
{
    /// <summary>
    /// Business rules attached to the classes of the SupplyBatchNumber group used in the synchronisation engine.
    /// </summary>
    public class SyncSupplyBatchNumberRuleService : SyncRuleService<Common.List.SupplyBatchNumber.SupplyBatchNumber, SyncSupplyBatchNumberMessageParameters>
    {
        /// <summary>
        /// Check if the synchronized SupplyBatchNumbers already exist. If so, returns their correspondance in order they can be switched
        /// </summary>
        /// <param name="supplyBatchNumbers">List of Supply Batch Numbers to check</param>
        /// <returns>a BusinessResult containing a dictionary whose keys are the IDs of the synchronized objects and whose values are the IDs of the existing corresponding objects</returns>
        public static BusinessResult<Dictionary<Guid, Guid>> CheckSwitchableEntities(List<Common.List.SupplyBatchNumber.SupplyBatchNumber> supplyBatchNumbers)
        {
            ParameterHelper.CheckNullParameter(supplyBatchNumbers, nameof(supplyBatchNumbers));

            BusinessResult<Dictionary<Guid, Guid>> br = new BusinessResult<Dictionary<Guid, Guid>> { Value = new Dictionary<Guid, Guid>() };

            // An empty list returns an empty dictionary with no database round trip.
            if (supplyBatchNumbers.Any())
            {
                using (DataAccessSession<SqlDataExceptionHandler<object>> ds = new DataAccessSession<SqlDataExceptionHandler<object>>(br))
                {
                    // A match needs the same code, supply, farm group and domain but a different
                    // Id, so a record cannot match itself. OldId is the incoming Id and NewId is
                    // the Id of the row already stored.
                    string sql =
                            @"SELECT SBNT.Id AS OldId, SBN.Id AS NewId  
                                     FROM PV.SupplyBatchNumber AS SBN
                                     INNER JOIN @supplyBatchNumberTable AS SBNT
                                        ON SBN.Code = SBNT.Code
                                       AND SBN.SupplyId =  SBNT.SupplyId
                                       AND SBN.FarmGroupId = SBNT.FarmGroupId
                                       AND SBN.Id <> SBNT.Id
                                       AND SBN.DomainId = SBNT.DomainId ; ";

                    using (DataTable tbl = SupplyBatchNumberTable.Create())
                    {
                        // Every row gets the current domain, so only stored rows of that same
                        // domain can match.
                        Int32 domainId = SqlQueryService.GetCurrentDomainId();

                        foreach (Common.List.SupplyBatchNumber.SupplyBatchNumber supplyBatchNumber in supplyBatchNumbers)
                        {
                            SupplyBatchNumberTableData data = new SupplyBatchNumberTableData()
                            {
                                Id = supplyBatchNumber.Id,
                                DomainId = domainId,
                                SupplyId = supplyBatchNumber.SupplyId,
                                Code = supplyBatchNumber.Code,
                                FarmGroupId = supplyBatchNumber.FarmGroupId
                            };
                            SupplyBatchNumberTable.Insert(tbl, data);
                        }
                        
                        using (DataAccessCommand dc = ds.CreateSqlCommand(sql))
                        {
                            // DataTable Type table
                            dc.Parameters.Add(SqlQueryService.CreateDataTableParameter("@supplyBatchNumberTable", "PV.SupplyBatchNumberTableType", tbl));
                            Guid oldId;
                            using (DataAccessReaderResult dRes = dc.ExecuteReader())
                            {
                                while (dRes.Read())
                                {
                                    oldId = dRes.GetValue<Guid>("OldId");
                                    // Several stored rows can match one incoming Id. Only the
                                    // first one read is kept, because Add would throw on a
                                    // duplicate key.
                                    if (!br.Value.ContainsKey(oldId))
                                    {
                                        br.Value.Add(oldId, dRes.GetGuidValue("NewId"));
                                    }
                                }
                            }
                        }
                    }

                    // The session is completed only after the reader has been fully consumed.
                    ds.Complete();
                }
            }

            return br;

        }

        /// <summary>
        /// Gets the sync message with parameters replaced in the message.
        /// </summary>
        /// <param name="entity">The business entity.</param>
        /// <param name="syncMessageParameters">The synchronization message parameters.</param>
        /// <param name="connect">The connect.</param>
        /// <param name="businessResult">The business result.</param>
        /// <returns>
        /// The sync message with parameters replaced in the message
        /// </returns>
        /// <exception cref="System.ArgumentNullException">
        /// entity
        /// or
        /// SyncMessageParameters.MessageId
        /// or
        /// syncMessageParameters
        /// </exception>
        protected override String GetSyncMessage(Common.List.SupplyBatchNumber.SupplyBatchNumber entity, SyncSupplyBatchNumberMessageParameters syncMessageParameters, Progiciel.Data.Connect connect, BusinessResult businessResult)
        {
            ParameterHelper.CheckNullParameter(entity, nameof(entity));
            ParameterHelper.CheckNullParameter(syncMessageParameters, nameof(syncMessageParameters));
            ParameterHelper.CheckNullParameter(syncMessageParameters.MessageId, nameof(syncMessageParameters.MessageId));

            string concatenatedFields = string.Empty;
            string messageFields = ApplicationResources.Instance.GetString(syncMessageParameters.MessageId);
            // The entity code is inserted only for this one message id. For any other id,
            // concatenatedFields stays empty.
            if (syncMessageParameters.MessageId.Equals("Core.List.SupplyBatchNumber.Message.SyncSupplyBatchNumberMessage"))
            {
                concatenatedFields = string.Format(System.Globalization.CultureInfo.CurrentCulture, messageFields, entity.Code);
                return concatenatedFields;
            }

            // For any other id, the resource text is formatted with concatenatedFields as its
            // argument.
            return string.Format(System.Globalization.CultureInfo.CurrentCulture, ApplicationResources.Instance.GetString(syncMessageParameters.MessageId), concatenatedFields);
        }
    }
}
