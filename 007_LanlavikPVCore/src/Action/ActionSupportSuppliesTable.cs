/*
 * Builds the in-memory table of supplies attached to actions, meant to be passed as a structured
 * SQL parameter. Create defines the schema, then Insert is called once per supply to append one
 * row, so every Insert needs a table produced by Create. Insert copies the identifiers straight
 * from ActionSupportSuppliesData. It then loops over the fertilizing elements from
 * FertilizingHelper, asking ActionRule for each element's organic dose, mineral dose, equivalence
 * coefficient and content. Last, it copies the remaining scalar coefficients from the
 * ActionSupportSupply object.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using Lanlavik.PV.Common.Action;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Fertilizing;
using Lanlavik.PV.Common.List.Unit;
using Lanlavik.PV.Core.Fertilizing;

namespace Lanlavik.PV.Core.Action
{
    /// <summary>
    /// Encapsule la table SupportSupply
    /// Elle peut être affectée en tant que paramètre SQL
    /// avec un type SqlDbType.Structured.
    /// </summary>
    public static class ActionSupportSuppliesTable
    {
        ///<summary>
        /// Crée une SupportSupplies
        ///</summary>
        ///<returns>Une DataTable valide.</returns>
        public static DataTable Create()
        {
            // Declared outside the try so the catch can dispose it if adding a column throws; the
            // exception is rethrown, so callers get either a complete table or nothing.
            var table = new DataTable();
            try
            {
                // Invariant locale keeps the table's culture-dependent behaviour, such as string
                // comparison and sorting, independent of the machine's current culture.
                table.Locale = System.Globalization.CultureInfo.InvariantCulture;

                // A structured parameter is read by column position, so this order must match the
                // SQL table type, not only the names. The per-element columns must also match the
                // names Insert builds from element codes.
                table.Columns.Add("ActionId", typeof(Guid));
                table.Columns.Add("SupportId", typeof(Guid));
                table.Columns.Add("DomainId", typeof(int));
                table.Columns.Add("SupplyId", typeof(Guid));
                table.Columns.Add("Quantity", typeof(decimal));
                table.Columns.Add("SupportOrder", typeof(int));
                table.Columns.Add("FertilizerEquivalenceCoeffN", typeof(decimal));
                table.Columns.Add("FertilizerEquivalenceCoeffP", typeof(decimal));
                table.Columns.Add("FertilizerEquivalenceCoeffK", typeof(decimal));
                table.Columns.Add("UseApparentCoeffN", typeof(decimal));
                table.Columns.Add("ActionOrganicIntakeDoseN", typeof(decimal));
                table.Columns.Add("ActionOrganicIntakeDoseP", typeof(decimal));
                table.Columns.Add("ActionOrganicIntakeDoseK", typeof(decimal));
                table.Columns.Add("ActionMineralIntakeDoseN", typeof(decimal));
                table.Columns.Add("ActionMineralIntakeDoseP", typeof(decimal));
                table.Columns.Add("ActionMineralIntakeDoseK", typeof(decimal));
                table.Columns.Add("RemainsAfterWinterCoef", typeof(decimal));
                table.Columns.Add("AutumnAppCoeffUse", typeof(decimal));
                table.Columns.Add("ActionOrganicIntakeDoseMG", typeof(decimal));
                table.Columns.Add("ActionMineralIntakeDoseMG", typeof(decimal));
                table.Columns.Add("FertilizerEquivalenceCoeffMG", typeof(decimal));
                table.Columns.Add("ActionOrganicIntakeDoseS", typeof(decimal));
                table.Columns.Add("ActionMineralIntakeDoseS", typeof(decimal));
                table.Columns.Add("FertilizerEquivalenceCoeffS", typeof(decimal));
                table.Columns.Add("FertilizerEquivalenceCoeffCa", typeof(decimal));
                table.Columns.Add("ActionOrganicIntakeDoseCa", typeof(decimal));
                table.Columns.Add("ActionMineralIntakeDoseCa", typeof(decimal));
                table.Columns.Add("NeutralizingContentCa", typeof(decimal));
                table.Columns.Add("IntakeDoseBeforeWinterN", typeof(decimal));
                table.Columns.Add("FertilizerNContent", typeof(decimal));
                table.Columns.Add("FertilizerPContent", typeof(decimal));
                table.Columns.Add("FertilizerKContent", typeof(decimal));
                table.Columns.Add("FertilizerMGContent", typeof(decimal));
                table.Columns.Add("FertilizerSContent", typeof(decimal));
                table.Columns.Add("FertilizerCaContent", typeof(decimal));
                table.Columns.Add("Persistence", typeof(int));
                table.Columns.Add("PostTreatmentQuantity", typeof(decimal));
            }
            catch
            {
                table.Dispose();
                throw;
            }
            return table;
        }

        /// <summary>
        /// Appends one row for data to tbl, which must have the schema from Create.
        /// data.ActionSupportSupply must not be null, since its members are read from the first
        /// identifiers onward. unitConversions is used only when shouldConvertToReferenceUnit is
        /// true.
        /// </summary>
        public static void Insert(DataTable tbl, ActionSupportSuppliesData data, bool shouldConvertToReferenceUnit, Dictionary<Guid, decimal> unitConversions)
        {
            // NewRow gives a detached row with tbl's columns; it joins the table only at the final
            // Rows.Add, so an exception midway leaves tbl unchanged.
            var patRow = tbl.NewRow();
            patRow["DomainId"] = data.DomainId;
            patRow["ActionId"] = data.ActionId;
            patRow["SupportId"] = data.ActionSupportSupply.SupportId;

            // The SupplyId column is filled from ProdFactId.
            patRow["SupplyId"] = data.ActionSupportSupply.ProdFactId;

            patRow["SupportOrder"] = data.SupportOrder;
            patRow["Quantity"] = data.Quantity;

            // Column names are formed from each element's code: for code N the loop writes
            // ActionOrganicIntakeDoseN, ActionMineralIntakeDoseN, FertilizerEquivalenceCoeffN and
            // FertilizerNContent. A code with no matching columns in Create makes the row indexer
            // throw ArgumentException.
            foreach (var fertiElement in FertilizingHelper.GetAllFertiElements())
            {
                var fertiElementCode = FertilizingHelper.GetFertiElementCode(fertiElement);

                // The same decimal? variable holds the organic dose, then the mineral dose; each
                // value is written to its column before being overwritten.
                decimal? actionDose = ActionRule.GetOrganicActionIntakeDose(fertiElement, data.ActionSupportSupply);
                patRow[string.Format(System.Globalization.CultureInfo.CurrentCulture, "ActionOrganicIntakeDose{0}", fertiElementCode)] = SqlQueryService.GetDataTableParameter(actionDose);

                actionDose = ActionRule.GetMineralActionIntakeDose(fertiElement, data.ActionSupportSupply);
                patRow[string.Format(System.Globalization.CultureInfo.CurrentCulture, "ActionMineralIntakeDose{0}", fertiElementCode)] = SqlQueryService.GetDataTableParameter(actionDose);

                decimal? coefficient = ActionRule.GetFertilizerEquivalenceCoeff(fertiElement, data.ActionSupportSupply);
                patRow[string.Format(System.Globalization.CultureInfo.CurrentCulture, "FertilizerEquivalenceCoeff{0}", fertiElementCode)] = SqlQueryService.GetDataTableParameter(coefficient);

                var supplyContent = ActionRule.GetFertilizerContent(fertiElement, data.ActionSupportSupply);
                // Content goes to the reference unit only when it has a value, the supply has a
                // fertilizer unit and the caller asked for conversion; otherwise the value from
                // ActionRule is stored as is.
                if (supplyContent != null && !data.FertilizerUnitId.IsNullOrEmpty() && shouldConvertToReferenceUnit)
                {
                    supplyContent = CommonUnitRuleDalService.ConvertToReferenceUnit(data.FertilizerUnitId.Value, supplyContent, unitConversions);
                }
                patRow[string.Format(System.Globalization.CultureInfo.CurrentCulture, "Fertilizer{0}Content", fertiElementCode)] = SqlQueryService.GetDataTableParameter(supplyContent);
            }
            // These values do not vary by element, so they are set once after the loop, each into
            // a single column rather than one per element.
            patRow["UseApparentCoeffN"] = SqlQueryService.GetDataTableParameter(data.ActionSupportSupply.UseApparentCoeffN);
            patRow["RemainsAfterWinterCoef"] = SqlQueryService.GetDataTableParameter(data.ActionSupportSupply.RemainsAfterWinterCoef);
            patRow["AutumnAppCoeffUse"] = SqlQueryService.GetDataTableParameter(data.ActionSupportSupply.AutumnAppCoeffUse);
            patRow["NeutralizingContentCa"] = SqlQueryService.GetDataTableParameter(data.ActionSupportSupply.NeutralizingContentCa);
            patRow["IntakeDoseBeforeWinterN"] = SqlQueryService.GetDataTableParameter(data.ActionSupportSupply.IntakeDoseBeforeWinterN);
            patRow["Persistence"] = SqlQueryService.GetDataTableParameter(data.ActionSupportSupply.Persistence);
            patRow["PostTreatmentQuantity"] = SqlQueryService.GetDataTableParameter(data.ActionSupportSupply.PostTreatmentQuantity);

            tbl.Rows.Add(patRow);
        }
    }
}
