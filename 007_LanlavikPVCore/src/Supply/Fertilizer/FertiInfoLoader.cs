/*
 * Loads fertilizer composition data from the database into the fertilizer supplies of a
 * SuppliesContainer for one harvest year. Execute collects the ids of the fertilizer supplies,
 * loads the unit conversion table once per instance, runs one query filtered by those ids, the
 * harvest year and two domains, and builds a FertilizerComponentDataSet for each row. Nutrient
 * values are converted from the supply kind's reference unit when ConversionNeeded is true, and
 * copied as stored otherwise. Each row replaces the supply's dataset, except that a row with no
 * harvest year never replaces a year-specific dataset. The session is completed only while the
 * business result is still successful.
 */
using Lanlavik.Data;
using Lanlavik.Data.SqlClient;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.List.Unit;
using Lanlavik.PV.Common.Supply;
using Lanlavik.PV.Common.Supply.Fertilizer;
using Lanlavik.Progiciel.Data;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Lanlavik.PV.Core.Supply.Fertilizer
{
    public class FertiInfoLoader
    {
        /// <summary>
        /// Conversion table cached for the life of the instance; it stays null until the first
        /// Execute call that finds at least one fertilizer, and later calls reuse it without
        /// reloading.
        /// </summary>
        private Dictionary<Guid, decimal> _unitConversions;
        private readonly Connect _connect;
        private readonly BusinessResult _businessResult;

        /// <summary>
        /// When true, nutrient values go through the conversion table and organic and dry matter
        /// are divided by 10000; when false, every value is kept as read. Defaults to true.
        /// </summary>
        public bool ConversionNeeded { get; set; } = true;


        public FertiInfoLoader(Connect connect, BusinessResult businessResult)
        {
            _connect = connect;
            _businessResult = businessResult;
        }

        public void Execute(SuppliesContainer suppliesContainer, Guid harvestYearId)
        {
            // Deferred query: it is enumerated by Any and again when the table parameter is built,
            // so each enumeration reads the container's content at that moment.
            var fertilizers = suppliesContainer.Content
                .Where(supply => supply.SupplyCategory == SupplyCategories.Fertilizer)
                .Select(item => item.Id);


            // With no fertilizer supplies the method returns before loading conversions or opening
            // a session, and no dataset is touched.
            if (!fertilizers.Any())
            {
                return;
            }

            if (_unitConversions == null)
            {
                // Only the conversions for the Supplies usage kind are loaded, and they serve
                // every row read below.
                _unitConversions = CommonUnitRuleDalService.GetUnitConversions(
                        UnitUsageKinds.Supplies,
                        _connect,
                        _businessResult);
            }

            // Selects rows for the given harvest year and rows with no harvest year (valid for any
            // year), from the current or referential domain. The query sets no order, so when one
            // supply has both kinds of row, the check before assignment decides which one is kept.
            string sql = @"SELECT 
    PV.FertilizerDataSet.Id,
    PV.FertilizerDataSet.FertilizerSupplyId,
    PV.FertilizerDataSet.HarvestYearId,
    PV.FertilizerDataSet.N,
    PV.FertilizerDataSet.P2O5,
    PV.FertilizerDataSet.K2O,
    PV.FertilizerDataSet.CaO,
    PV.FertilizerDataSet.MgO,
    PV.FertilizerDataSet.SO3,
    PV.FertilizerDataSet.Na2O,
    PV.FertilizerDataSet.B,
    PV.FertilizerDataSet.Cu,
    PV.FertilizerDataSet.Zn,
    PV.FertilizerDataSet.Mn,
    PV.FertilizerDataSet.Fe,
    PV.FertilizerDataSet.Mo,
    PV.FertilizerDataSet.Co,
    PV.FertilizerDataSet.OrganicMatter,
    PV.FertilizerDataSet.DryMatter,
    PV.FertilizerDataSet.C_N,
    PV.FertilizerDataSet.NH4,
    PV.FertilizerDataSet.LivestockOrigin,
    PV_System.SupplyKind.ComponentDataUnitId,
	PV.Fertilizer.IsStandardizedOrApproved
FROM PV.FertilizerDataSet 
INNER JOIN PV.Supply ON PV.FertilizerDataSet.FertilizerSupplyId = PV.Supply.Id
    AND PV.FertilizerDataSet.DomainId = PV.Supply.DomainId
INNER JOIN PV.Fertilizer ON (PV.Fertilizer.DomainId = PV.Supply.DomainId AND PV.Fertilizer.FertilizerId = PV.Supply.Id)
INNER JOIN PV_System.SupplyKind ON PV_System.SupplyKind.Id = PV.Supply.SupplyKindId
WHERE
    PV.FertilizerDataSet.FertilizerSupplyId IN (SELECT ID FROM @FertilizerSupplyIds)
    AND (PV.FertilizerDataSet.HarvestYearId = @HarvestYearId OR PV.FertilizerDataSet.HarvestYearId IS NULL)
    AND PV.FertilizerDataSet.DomainId IN (@DomainId, @LanlavikDomainId)";

            // The session shares the business result, whose success is checked before Complete is
            // called.
            using (var session = new DataAccessSession<SqlDataExceptionHandler<object>>(_connect, _businessResult))
            {
                using (var command = session.CreateSqlCommand(sql))
                {
                    // The domain parameters restrict the query to the current and referential
                    // domains, the two the supplies are loaded from.
                    command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                    command.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter("@LanlavikDomainId"));
                    // The supply ids go in as a table parameter, which the IN subquery on
                    // @FertilizerSupplyIds reads.
                    command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@FertilizerSupplyIds", fertilizers));
                    command.SetParam("@HarvestYearId", harvestYearId);

                    using (var reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            var composition = new FertilizerComponentDataSet();

                            composition.Id = reader.GetGuidValue("Id");

                            composition.HarvestYearId = reader.GetNullableValue<Guid>("HarvestYearId");

                            // An empty Guid is normalized to null, so such a row counts as
                            // year-independent in the precedence check below.
                            if (composition.HarvestYearId == Guid.Empty)
                                composition.HarvestYearId = null;

                            // The reference unit comes from the supply kind through the join, and
                            // all converted nutrients of the row use it.
                            var referenceUnit = SqlQueryService.GetGuidFromDataReader(reader, "ComponentDataUnitId");

                            if (ConversionNeeded)
                            {
                                // A NULL column is read as 0 before conversion; the Value of the
                                // nullable result is taken directly.
                                composition.Description.N = CommonUnitRuleDalService.ConvertFromReferenceUnit(referenceUnit, reader.GetValue("N", 0M), _unitConversions).Value;
                                composition.Description.P2O5 = CommonUnitRuleDalService.ConvertFromReferenceUnit(referenceUnit, reader.GetValue("P2O5", 0M), _unitConversions).Value;
                                composition.Description.K2O = CommonUnitRuleDalService.ConvertFromReferenceUnit(referenceUnit, reader.GetValue("K2O", 0M), _unitConversions).Value;
                                composition.Description.CaO = CommonUnitRuleDalService.ConvertFromReferenceUnit(referenceUnit, reader.GetValue("CaO", 0M), _unitConversions).Value;
                                composition.Description.MgO = CommonUnitRuleDalService.ConvertFromReferenceUnit(referenceUnit, reader.GetValue("MgO", 0M), _unitConversions).Value;
                                composition.Description.SO3 = CommonUnitRuleDalService.ConvertFromReferenceUnit(referenceUnit, reader.GetValue("SO3", 0M), _unitConversions).Value;
                                composition.Description.Na2O = CommonUnitRuleDalService.ConvertFromReferenceUnit(referenceUnit, reader.GetValue("Na2O", 0M), _unitConversions).Value;
                                composition.Description.B = CommonUnitRuleDalService.ConvertFromReferenceUnit(referenceUnit, reader.GetValue("B", 0M), _unitConversions).Value;
                                composition.Description.Cu = CommonUnitRuleDalService.ConvertFromReferenceUnit(referenceUnit, reader.GetValue("Cu", 0M), _unitConversions).Value;
                                composition.Description.Zn = CommonUnitRuleDalService.ConvertFromReferenceUnit(referenceUnit, reader.GetValue("Zn", 0M), _unitConversions).Value;
                                composition.Description.Mn = CommonUnitRuleDalService.ConvertFromReferenceUnit(referenceUnit, reader.GetValue("Mn", 0M), _unitConversions).Value;
                                composition.Description.Fe = CommonUnitRuleDalService.ConvertFromReferenceUnit(referenceUnit, reader.GetValue("Fe", 0M), _unitConversions).Value;
                                composition.Description.Mo = CommonUnitRuleDalService.ConvertFromReferenceUnit(referenceUnit, reader.GetValue("Mo", 0M), _unitConversions).Value;
                                composition.Description.Co = CommonUnitRuleDalService.ConvertFromReferenceUnit(referenceUnit, reader.GetValue("Co", 0M), _unitConversions).Value;
                                composition.Description.NH4 = CommonUnitRuleDalService.ConvertFromReferenceUnit(referenceUnit, reader.GetValue("NH4", 0M), _unitConversions).Value;
                                // Organic and dry matter skip the conversion table and are only
                                // scaled, e.g. a stored 2500 becomes 0.25; in the other branch
                                // they keep the stored value.
                                composition.Description.OrganicMatter = reader.GetValue("OrganicMatter", 0M) / 10000;
                                composition.Description.DryMatter = reader.GetValue("DryMatter", 0M) / 10000;
                            }
                            else
                            {
                                composition.Description.N = reader.GetValue("N", 0M);
                                composition.Description.P2O5 = reader.GetValue("P2O5", 0M);
                                composition.Description.K2O = reader.GetValue("K2O", 0M);
                                composition.Description.CaO = reader.GetValue("CaO", 0M);
                                composition.Description.MgO = reader.GetValue("MgO", 0M);
                                composition.Description.SO3 = reader.GetValue("SO3", 0M);
                                composition.Description.Na2O = reader.GetValue("Na2O", 0M);
                                composition.Description.B = reader.GetValue("B", 0M);
                                composition.Description.Cu = reader.GetValue("Cu", 0M);
                                composition.Description.Zn = reader.GetValue("Zn", 0M);
                                composition.Description.Mn = reader.GetValue("Mn", 0M);
                                composition.Description.Fe = reader.GetValue("Fe", 0M);
                                composition.Description.Mo = reader.GetValue("Mo", 0M);
                                composition.Description.Co = reader.GetValue("Co", 0M);
                                composition.Description.NH4 = reader.GetValue("NH4", 0M);
                                composition.Description.OrganicMatter = reader.GetValue("OrganicMatter", 0M);
                                composition.Description.DryMatter = reader.GetValue("DryMatter", 0M);
                            }

                            // These three fields are read the same way whatever ConversionNeeded
                            // says; C_N defaults to 0 and IsStandardizedOrApproved to false when
                            // NULL.
                            composition.Description.C_N = reader.GetValue("C_N", 0M);

                            // LivestockOrigin stays null when the column is NULL, unlike the
                            // nutrient fields, which fall back to 0.
                            composition.Description.LivestockOrigin = reader.GetNullableValue<decimal>("LivestockOrigin");

                            composition.Description.IsStandardizedOrApproved = reader.GetValue("IsStandardizedOrApproved", false);

                            var fertilizerId = reader.GetGuidValue("FertilizerSupplyId");
                            // The supply is looked up by the row's FertilizerSupplyId; its current
                            // FertilizerComponentDataSet is dereferenced just below.
                            var supply = suppliesContainer.Get(fertilizerId);

                            // A year-specific dataset wins over a year-independent one. For
                            // example, if the year row is read first and the null-year row second,
                            // the second is skipped; in the reverse order the year row overwrites.
                            // Between two rows of the same kind, the last one read is kept. A
                            // year-specific dataset set by an earlier call is also kept against a
                            // null-year row.
                            if (supply.FertilizerComponentDataSet.HarvestYearId.HasValue && !composition.HarvestYearId.HasValue)
                            {
                                continue;
                            }

                            supply.FertilizerComponentDataSet = composition;
                        }
                    }
                }

                if (_businessResult.IsSuccess)
                {
                    // Completion depends on the business result, so an error recorded there during
                    // the read leaves the session uncompleted.
                    session.Complete();
                }
            }
        }
    }
}
