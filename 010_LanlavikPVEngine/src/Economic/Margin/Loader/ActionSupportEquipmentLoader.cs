/*
 * Loads, for a set of supports, the equipment recorded on actions against them, and wraps each row
 * in an ActionSupportEquipment. Each row carries the support's worked surface and the economic
 * item linked to the equipment's kind. The SQL is built from a fixed join filtered on the current
 * domain and the support ids, then a status condition chosen by withPlanned and an optional bound
 * on the action end date. Economic items and Support objects are not loaded here: they are looked
 * up in the injected hierarchy and in the Supports collection passed in. The session is completed
 * only when the shared BusinessResult reports success.
 */
using Lanlavik.Data;
using Lanlavik.Data.SqlClient;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.Progiciel.Data;
using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Engine.Economic.Margin.Loader
{
    internal class ActionSupportEquipmentLoader
    {
        private readonly Connect _connect;
        private readonly BusinessResult _businessResult;
        private readonly EconomicItemHierarchy _economicItemHierarchy;

        public ActionSupportEquipmentLoader(BusinessResult businessResult, Connect connect, EconomicItemHierarchy economicItemHierarchy)
        {
            _businessResult = businessResult;
            _connect = connect;
            _economicItemHierarchy = economicItemHierarchy;
        }

        /// <summary>
        /// Returns an empty collection, not null, when there are no ids. In that case no session is
        /// opened and no query runs.
        /// </summary>
        public ActionSupportEquipments Load(IEnumerable<Guid> supportIds, Supports supports, bool withPlanned, DateTime? endDate)
        {
            var result = new ActionSupportEquipments();
            if (supportIds == null || supportIds.IsEmpty())
            {
                return result;
            }

            using (var dataAccessSession = new DataAccessSession<SqlDataExceptionHandler<object>>(_connect, _businessResult))
            {
                string commandText = @"SELECT 
    PV.ActionSupport_Equipment.SupportId,
    PV.ActionSupport_Equipment.ActionId, 
    PV.ActionSupport_Equipment.Duration, 
    PV.ActionSupport_Equipment.EquipmentId, 
    PV.ActionSupport.WorkedSurface, 
    PV.EquipmentKind_EconomicItem.EconomicItemId
FROM PV.Action
    INNER JOIN PV.ActionSupport_Equipment ON (PV.Action.Id = PV.ActionSupport_Equipment.ActionId
                                              AND PV.Action.DomainId = PV.ActionSupport_Equipment.DomainId)
    INNER JOIN PV.ActionSupport ON (PV.ActionSupport_Equipment.ActionId = PV.ActionSupport.ActionId 
                                AND PV.ActionSupport_Equipment.SupportId = PV.ActionSupport.SupportId 
                                AND PV.ActionSupport_Equipment.DomainId = PV.ActionSupport.DomainId)
    INNER JOIN PV.Equipment ON (PV.ActionSupport_Equipment.EquipmentId = PV.Equipment.Id 
                                AND PV.ActionSupport_Equipment.DomainId = PV.Equipment.DomainId)
    INNER JOIN PV.EquipmentKind_EconomicItem ON (PV.Equipment.EquipmentKindId = PV.EquipmentKind_EconomicItem.EquipmentKindId)
WHERE 
    PV.ActionSupport_Equipment.SupportId IN (SELECT Id FROM @SupportIds)
    AND PV.ActionSupport_Equipment.DomainId = @DomainId ";
                // When withPlanned is true, actions with status id 1 or 2 are kept; otherwise only
                // status id 1 is kept. Each appended fragment starts with a space or newline so
                // that it does not run into the text before it.
                commandText += withPlanned ? @"
    AND PV.Action.ActionStatusId IN (1, 2) " : " AND PV.Action.ActionStatusId = 1  ";

                // This check and the one before SetParam test the same condition. Keep them in
                // step so that @EndDate is declared only when the SQL uses it.
                if (endDate != null)
                {
                    commandText += @"
    AND PV.Action.EndingDate <= @EndDate ";
                }

                commandText += ";";

                using (DataAccessCommand command = dataAccessSession.CreateSqlCommand(commandText))
                {
                    command.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
                    // The ids go in as one table-valued parameter and are read back through SELECT
                    // Id FROM @SupportIds. The query text therefore stays the same whatever the
                    // number of ids.
                    command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@SupportIds", supportIds));
                    if (endDate != null)
                    {
                        command.SetParam("@EndDate", endDate.Value);
                    }

                    using (DataAccessReaderResult reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            // Duration is read with a fallback of 0, while WorkedSurface has none.
                            // The economic item and the support are resolved in memory from the
                            // ids in the row.
                            var item = CreateActionSupportEquipment(
                                reader.GetValue<decimal>("WorkedSurface"),
                                reader.GetValue<decimal>("Duration", 0),
                                reader.GetGuidValue("EquipmentId"),
                                _economicItemHierarchy.Get(reader.GetGuidValue("EconomicItemId")),
                                supports.Get(reader.GetGuidValue("SupportId")),
                                reader.GetGuidValue("ActionId")
                            );

                            result.Add(item);
                        }
                    }
                }

                // If an error was recorded in the BusinessResult during the read, the session is
                // disposed without Complete being called.
                if (_businessResult.IsSuccess)
                {
                    dataAccessSession.Complete();
                }
            }
            return result;
        }

        /// <summary>
        /// Plain factory that copies its arguments onto a new ActionSupportEquipment. It is public
        /// and static, so it can build items without a database read.
        /// </summary>
        public static ActionSupportEquipment CreateActionSupportEquipment(decimal workedSurface, decimal duration, Guid equipmentId, EconomicItem economicItem, Support support, Guid actionId)
        {
            return new ActionSupportEquipment
            {
                WorkedSurface = workedSurface,
                Duration = duration,
                EquipmentId = equipmentId,
                EconomicItem = economicItem,
                Support = support,
                ActionId = actionId,
            };
        }
    }
}
