using System.Collections.Generic;
using System.Data;
using System.Globalization;
using Lanlavik.Data;
using Lanlavik.Data.SqlClient;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Economic;
using Lanlavik.PV.Engine.Economic.Margin;
using Lanlavik.PV.Engine.Printing.DalFilters;
using Microsoft.Data.SqlClient;

namespace Lanlavik.PV.Engine.DataAccess
{
    public partial class DataAccessDalService
    {
        /// <summary>
        /// Columns of the economic data of a support ("Support_donnees_economiques"), each with the
        /// economic items it adds up (leaf or consolidated items of <see cref="EconomicItemHierarchy"/>)
        /// and those it takes off.
        /// </summary>
        internal static readonly (string Field, Enum[] Added, Enum[] Taken)[] SupportEconomicDataFields =
        {
            ("PRODUIT_RECOLTE", new Enum[] { MainEconomicItemKind.GrossHarvest }, new Enum[0]),
            ("PRODUIT_ANNEXE", new Enum[] { MainEconomicItemKind.ByProducts }, new Enum[0]),
            ("PRODUIT_BRUT", new Enum[] { CalculatedEconomicKind.TotalProceed }, new Enum[0]),
            ("SEMENCES_PLANTS", new Enum[] { MainEconomicItemKind.Seeds }, new Enum[0]),
            ("FERTILISANTS", new Enum[] { MainEconomicItemKind.Fertilizers }, new Enum[0]),
            ("AUTRESAPPROS", new Enum[] { CalculatedEconomicKind.InputsUsedCost }, new Enum[] { MainEconomicItemKind.Seeds, MainEconomicItemKind.Fertilizers, MainEconomicItemKind.CropProtection }),
            ("PHYTOS", new Enum[] { MainEconomicItemKind.CropProtection }, new Enum[0]),
            ("CHARGES_APPROS", new Enum[] { CalculatedEconomicKind.InputsUsedCost }, new Enum[0]),
            ("CHARGES_ANNEXES", new Enum[] { CalculatedEconomicKind.CostAssessment }, new Enum[0]),
            ("CHARGES_PROPO", new Enum[] { CalculatedEconomicKind.InputsUsedCost, CalculatedEconomicKind.CostAssessment }, new Enum[0]),
            ("MARGE_BRUTE", new Enum[] { CalculatedEconomicKind.TotalProceed }, new Enum[] { CalculatedEconomicKind.InputsUsedCost, CalculatedEconomicKind.CostAssessment }),
            ("COUTOPERATION", new Enum[] { CalculatedEconomicKind.TotalService }, new Enum[0]),
            ("COUTAPPROS", new Enum[] { CalculatedEconomicKind.InputsUsedCost }, new Enum[0]),
            ("CHARGEMO", new Enum[] { CalculatedEconomicKind.LabourCost }, new Enum[0]),
            ("CHARGEMATERIEL", new Enum[] { CalculatedEconomicKind.MachinesCost }, new Enum[] { MainEconomicItemKind.WorksCharge }),
            ("CHARGETRAVAUX", new Enum[] { MainEconomicItemKind.WorksCharge }, new Enum[0]),
            ("CHARGEDIRECT", new Enum[] { CalculatedEconomicKind.TotalCost }, new Enum[0]),
            ("MARGEDIRECT", new Enum[] { CalculatedEconomicKind.Margin }, new Enum[0]),
        };

        /// <summary>
        /// Returns one row per support of the filter (SUPPORT_IDT, then the columns of
        /// <see cref="SupportEconomicDataFields"/>) from the economic item values saved for the supply
        /// cost kind and harvest price kind asked (Undefined when none is given). The saved values are
        /// the leaf items; they are rolled up the item hierarchy as the economic computation
        /// consolidates them (an item that does not add to its parent is taken off it). A support with
        /// no saved value gets a row of zeros.
        /// </summary>
        public static IDataReader LoadSupportEconomicData(SupportEconomicDataFilter filter, BusinessResult businessResult)
        {
            ParameterHelper.CheckNullParameter(filter, nameof(filter));
            if (businessResult == null) { businessResult = new BusinessResult(); }

            var supportIds = new List<Guid>();
            foreach (Guid supportId in filter.SupportIds ?? new List<Guid>())
            {
                if (!supportIds.Contains(supportId))
                {
                    supportIds.Add(supportId);
                }
            }

            var savedValues = new List<(Guid SupportId, Guid EconomicItemId, decimal Value)>();
            if (supportIds.Count > 0)
            {
                const string query = @"
SELECT
    PV.EconomicItemValue.SupportId,
    PV.EconomicItemValue.EconomicItemId,
    PV.EconomicItemValue.Value
FROM PV.EconomicItemValue
WHERE
    PV.EconomicItemValue.DomainId = @DomainId
    AND PV.EconomicItemValue.SupplyCostKindId = @SupplyCostKindId
    AND PV.EconomicItemValue.HarvestPriceKindId = @HarvestPriceKindId
    AND PV.EconomicItemValue.SupportId IN (SELECT Id FROM @SupportIds);";

                using (var session = new DataAccessSession<SqlDataExceptionHandler<object>>(new ConnectBase(), businessResult))
                using (var command = session.CreateSqlCommand(query))
                {
                    command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                    command.Parameters.Add(SqlQueryService.CreateIntParameter("@SupplyCostKindId", filter.SupplyCostKindId));
                    command.Parameters.Add(SqlQueryService.CreateSmallIntParameter("@HarvestPriceKindId", filter.HarvestPriceKindId ?? (short)HarvestPriceKind.Undefined));
                    command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@SupportIds", supportIds));
                    using (var reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            savedValues.Add((reader.GetGuidValue("SupportId"), reader.GetGuidValue("EconomicItemId"), reader.GetValue<decimal>("Value", 0)));
                        }
                    }
                    if (businessResult.IsSuccess)
                    {
                        session.Complete();
                    }
                }
            }

            return ToSupportEconomicData(supportIds, savedValues).CreateDataReader();
        }

        /// <summary>
        /// The rows of <see cref="LoadSupportEconomicData"/>: one per support, in the order given, from
        /// the saved (leaf) item values of the supports.
        /// </summary>
        internal static DataTable ToSupportEconomicData(IList<Guid> supportIds, IEnumerable<(Guid SupportId, Guid EconomicItemId, decimal Value)> savedValues)
        {
            var hierarchy = new EconomicItemHierarchy();
            var values = new Dictionary<Guid, Dictionary<Guid, decimal>>();
            foreach (Guid supportId in supportIds)
            {
                values[supportId] = new Dictionary<Guid, decimal>();
            }
            foreach (var savedValue in savedValues)
            {
                if (values.TryGetValue(savedValue.SupportId, out var supportValues))
                {
                    AddSupportEconomicItemValue(supportValues, hierarchy.Get(savedValue.EconomicItemId), savedValue.Value);
                }
            }

            var dataTable = new DataTable { Locale = CultureInfo.CurrentCulture };
            dataTable.Columns.Add("SUPPORT_IDT", typeof(Guid));
            foreach (var field in SupportEconomicDataFields)
            {
                dataTable.Columns.Add(field.Field, typeof(decimal));
            }
            foreach (Guid supportId in supportIds)
            {
                var row = dataTable.NewRow();
                row["SUPPORT_IDT"] = supportId;
                foreach (var field in SupportEconomicDataFields)
                {
                    row[field.Field] = SumEconomicItems(values[supportId], hierarchy, field.Added) - SumEconomicItems(values[supportId], hierarchy, field.Taken);
                }
                dataTable.Rows.Add(row);
            }
            return dataTable;
        }

        /// <summary>
        /// Adds a saved item value to the item and to each of its ancestors; past an item that does not
        /// add to its parent, the value is taken off instead (the sign is kept on the way up).
        /// </summary>
        private static void AddSupportEconomicItemValue(Dictionary<Guid, decimal> supportValues, EconomicItem item, decimal value)
        {
            for (var current = item; current != null; current = current.Parent)
            {
                supportValues.TryGetValue(current.Id, out decimal total);
                supportValues[current.Id] = total + value;
                if (!current.AddToParent)
                {
                    value = -value;
                }
            }
        }

        private static decimal SumEconomicItems(Dictionary<Guid, decimal> supportValues, EconomicItemHierarchy hierarchy, Enum[] kinds)
        {
            decimal sum = 0;
            foreach (Enum kind in kinds)
            {
                supportValues.TryGetValue(hierarchy.Get(kind).Id, out decimal value);
                sum += value;
            }
            return sum;
        }
    }
}
