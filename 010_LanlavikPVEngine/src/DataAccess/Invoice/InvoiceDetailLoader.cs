/*
 * Builds and runs one T-SQL batch that lists supply line items for a printed report, together with
 * optional running totals per supply kind and per supply category. Detail rows come from three
 * branches: item supply entries, transfer invoice items counted on the sending farm, and transfer
 * invoice items counted on the receiving farm. Every branch reads the same Filter, so the query
 * builders and AddSqlParameters must agree on which placeholders appear. Filter must be set before
 * GetQuery, AddSqlParameters or Execute is called. Execute combines the steps and records SQL
 * errors in BR before rethrowing them.
 */
using System;
using System.Data;
using System.Globalization;
using System.Text;
using Microsoft.Data.SqlClient;
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Engine.Printing.DalFilters;

namespace Lanlavik.PV.Engine.DataAccess.Invoice
{
    /// <summary>
    /// Holds no connection of its own between calls; each Execute builds the SQL text and its
    /// parameters again from the current Filter and OrderBy.
    /// </summary>
    public sealed class InvoiceDetailLoader
    {
        #region fields

        /// <summary>
        /// Backing field for BR, created lazily so that Execute can always hand a non-null result
        /// to the SQL error handler.
        /// </summary>
        private BusinessResult _br;

        #endregion

        #region Properties

        /// <summary>
        /// Never returns null: the first read creates an empty BusinessResult, and assigning null
        /// makes the next read create a new one.
        /// </summary>
        public BusinessResult BR
        {
            get
            {
                if (_br == null)
                {
                    _br = new BusinessResult();
                }
                return _br;
            }
            set
            {
                _br = value;
            }
        }

        /// <summary>
        /// Passed unchanged to DalHelper.GetConnectLocal in Execute, which returns the connection
        /// the command runs on.
        /// </summary>
        public ConnectBase Connect { get; set; }

        /// <summary>
        /// Read by every query builder and by AddSqlParameters, so a null Filter makes each of them
        /// throw.
        /// </summary>
        public ItemSupplyEntriesPrintingFilter Filter { get; set; }

        /// <summary>
        /// Appended verbatim as the last line of the batch, after the joins to the total tables. It
        /// must therefore be a complete clause that uses the outer column aliases, such as APPRO or
        /// DATE.
        /// </summary>
        public String OrderBy { get; set; }

        #endregion

        #region public methods
        public void GetTotalBySupplyKindQuery(StringBuilder sb)
        {
            sb.AppendLine(@"DECLARE @TableSumSupplyKind TABLE (SupplyKindId int, Total decimal(18,6)) 
INSERT INTO @TableSumSupplyKind (SupplyKindId, Total)
SELECT SupplyKindId
, SUM(Total)
FROM (");

            // Each branch is already grouped by kind, so the outer SUM adds at most three partial
            // totals per kind. Example: entries give 22, transfers out give -20 and transfers in
            // give 20, for a stored total of 22.
            GetTotalBySupplyKindForSupplyEntriesQuery(sb);
            // UNION ALL keeps rows that match in every column. Two branches that give the same
            // kind with the same total both reach the outer SUM.
            sb.AppendLine(@"UNION ALL");
            // The two transfer branches differ only in sign and in which farm column FarmId
            // matches. Without a FarmId filter they select the same rows, so a transfer of 20
            // contributes -20 and +20, which nets to 0.
            GetTotalBySupplyKindForTransferInvoicesQuery(sb, true);
            sb.AppendLine(@"UNION ALL");
            GetTotalBySupplyKindForTransferInvoicesQuery(sb, false);
            // The derived table needs an alias for SQL Server to accept it. Grouping again on
            // SupplyKindId gives one row per kind in the table variable.
            sb.AppendLine(@") AS InvoicesInfo
GROUP BY SupplyKindId");
        }
        /// <summary>
        /// Gives one row per supply kind with the signed net amount of item supply entries. Lines
        /// whose entry has SupplyEntryKindId 2 are subtracted; all others are added.
        /// </summary>
        public void GetTotalBySupplyKindForSupplyEntriesQuery(StringBuilder sb)
        {
            // Net line amount is quantity times price minus the discount, with a null discount
            // read as 0. Example: 10 × 2.5 − 3 = 22, or −22 when the entry kind is 2.
            sb.AppendLine(@"SELECT S.SupplyKindId AS SupplyKindId
, SUM((CASE WHEN SE.SupplyEntryKindId = 2 THEN -1 ELSE 1 END)*(((ISE.Quantity * ISE.Price) - ISNULL(ISE.DiscountAmount, 0)))) AS Total
FROM PV.ItemSupplyEntry AS ISE
INNER JOIN PV.SupplyEntry AS SE ON (SE.Id = ISE.SupplyEntryId AND ISE.DomainId = SE.DomainId)
INNER JOIN PV.Supply AS S ON (S.Id = ISE.SupplyId AND S.DomainId = ISE.DomainId)
WHERE ISE.DomainId = @DomainId");

            // Only the UserDefined period uses date bounds; every other period kind restricts by
            // harvest year alone.
            if (Filter.PeriodKindId != PeriodKind.UserDefined)
            {
                sb.AppendLine("AND SE.HarvestYearId = @HarvestYearId");
            }

            // Both bounds are inclusive and optional. A UserDefined period with neither date
            // applies no time restriction at all.
            if (Filter.PeriodKindId == PeriodKind.UserDefined)
            {
                if (Filter.StartingDate != null)
                {
                    sb.AppendLine("AND SE.EntryDate >= @StartingDate");
                }
            }

            if (Filter.PeriodKindId == PeriodKind.UserDefined)
            {
                if (Filter.EndingDate != null)
                {
                    sb.AppendLine("AND SE.EntryDate <= @EndingDate");
                }
            }

            // A supply entry id narrows the result to the lines of that one entry.
            if (!GuidHelper.IsNullOrEmpty(Filter.SupplyEntryId))
            {
                sb.AppendLine("AND ISE.SupplyEntryId = @SupplyEntryId");
            }

            // Uses a table-valued parameter. When the list is null or empty, the IN clause is left
            // out and @SupplyIds is not bound in AddSqlParameters either.
            if (!Filter.SupplyIds.IsNullOrEmpty()
              && Filter.SupplyIds.Count > 0)
            {
                sb.AppendLine("AND ISE.SupplyId IN (SELECT Id FROM @SupplyIds)");
            }
            else
            {
                // Without a supply list and without a supply entry id, only lines whose SupplyId
                // is null pass this filter.
                if (GuidHelper.IsNullOrEmpty(Filter.SupplyEntryId))
                {
                    sb.AppendLine("AND ISE.SupplyId IS NULL");
                }
            }

            // Entry kind filtering exists only for supply entries. The transfer invoice branches
            // have no matching condition.
            if (Filter.SupplyEntryKindIds != null
            && Filter.SupplyEntryKindIds.Count > 0)
            {
                sb.AppendLine("AND SE.SupplyEntryKindId IN (SELECT Id FROM @SupplyEntryKindIds)");
            }

            if (!GuidHelper.IsNullOrEmpty(Filter.FarmId))
            {
                sb.AppendLine("AND SE.FarmId = @FarmId");
            }

            // Groups by the Supply column through the S alias, giving one partial total per kind
            // for the outer union.
            sb.AppendLine(@"GROUP BY SupplyKindId");
        }

        /// <summary>
        /// fromSource selects the sending side: totals are negated and FarmId is matched against
        /// SourceFarmId. Otherwise totals stay positive and FarmId is matched against
        /// DestinationFarmId.
        /// </summary>
        public void GetTotalBySupplyKindForTransferInvoicesQuery(StringBuilder sb, Boolean fromSource)
        {
            // The sign is formatted with the invariant culture and placed in front of SUM.
            // Transfer items have no discount, so each line is just quantity times price, e.g. −1
            // × (4 × 5) = −20 on the source side.
            sb.AppendFormat(CultureInfo.InvariantCulture, @"SELECT S.SupplyKindId AS SupplyKindId
, {0} * SUM(TII.Quantity * TII.Price) AS Total
FROM PV.TransferInvoiceItem AS TII
INNER JOIN PV.TransferInvoice AS TI ON TI.Id = TII.TransferInvoiceId AND TI.DomainId = TII.DomainId
INNER JOIN PV.Supply AS S ON S.Id = TII.SupplyId AND S.DomainId = TII.DomainId
WHERE TII.DomainId = @DomainId", fromSource ? -1 : 1);
            // AppendFormat adds no line break. Without this line the first appended AND would run
            // into @DomainId and break the SQL.
            sb.AppendLine();

            if (Filter.PeriodKindId != PeriodKind.UserDefined)
            {
                sb.AppendLine("AND TI.HarvestYearId = @HarvestYearId");
            }

            if (Filter.PeriodKindId == PeriodKind.UserDefined)
            {
                if (Filter.StartingDate != null)
                {
                    sb.AppendLine("AND TI.InvoiceDate >= @StartingDate");
                }

                if (Filter.EndingDate != null)
                {
                    sb.AppendLine("AND TI.InvoiceDate <= @EndingDate");
                }
            }

            if (!GuidHelper.IsNullOrEmpty(Filter.SupplyEntryId))
            {
                // The transfer invoice id is compared with the supply entry id placeholder.
                // AddSqlParameters binds @SupplyEntryId and @TransferInvoiceId to the same value,
                // so either name works.
                sb.AppendLine("AND TII.TransferInvoiceId = @SupplyEntryId");
            }

            if (!Filter.SupplyIds.IsNullOrEmpty()
            && Filter.SupplyIds.Count > 0)
            {
                sb.AppendLine("AND TII.SupplyId IN (SELECT Id FROM @SupplyIds)");
            }
            else
            {
                if (GuidHelper.IsNullOrEmpty(Filter.SupplyEntryId))
                {
                    sb.AppendLine("AND TII.SupplyId IS NULL");
                }
            }

            // With a farm filter, the source and destination branches pick disjoint sides of each
            // transfer, so a transfer counts once with its sign.
            if (!GuidHelper.IsNullOrEmpty(Filter.FarmId))
            {
                if (fromSource)
                {
                    sb.AppendLine("AND TI.SourceFarmId = @FarmId");
                }
                else
                {
                    sb.AppendLine("AND TI.DestinationFarmId = @FarmId");
                }
            }

            sb.AppendLine(@"GROUP BY SupplyKindId");
        }

        public void GetTotalBySupplyCategoryQuery(StringBuilder sb)
        {
            sb.AppendLine(@"DECLARE @TableSumSupplyCategory TABLE (SupplyCategoryId int, Total decimal(18,6)) 
INSERT INTO @TableSumSupplyCategory (SupplyCategoryId, Total)
SELECT SupplyCategoryId
, SUM(Total)
FROM (");

            GetTotalBySupplyCategoryForSupplyEntriesQuery(sb);
            sb.AppendLine(@"UNION ALL");
            GetTotalBySupplyCategoryForTransferInvoicesQuery(sb, true);
            sb.AppendLine(@"UNION ALL");
            GetTotalBySupplyCategoryForTransferInvoicesQuery(sb, false);

            sb.AppendLine(@") AS InvoicesInfo
GROUP BY SupplyCategoryId"
            );
        }

        /// <summary>
        /// Category totals come from joining each supply's kind to PV_System.SupplyKind and
        /// grouping on its SupplyCategoryId, so several kinds can fold into one category total.
        /// </summary>
        public void GetTotalBySupplyCategoryForSupplyEntriesQuery(StringBuilder sb)
        {
            sb.AppendLine(@"SELECT SK.SupplyCategoryId AS SupplyCategoryId,
SUM((CASE WHEN SE.SupplyEntryKindId = 2 THEN - 1 ELSE 1 END) * (((ISE.Quantity * ISE.Price) - ISNULL(ISE.DiscountAmount, 0)))) AS Total
FROM PV.ItemSupplyEntry AS ISE
INNER JOIN PV.SupplyEntry AS SE ON SE.Id = ISE.SupplyEntryId AND ISE.DomainId = SE.DomainId
INNER JOIN PV.Supply AS S ON S.Id = ISE.SupplyId AND S.DomainId = ISE.DomainId
INNER JOIN PV_System.SupplyKind AS SK ON SK.Id = S.SupplyKindId
WHERE ISE.DomainId = @DomainId");

            if (Filter.PeriodKindId != PeriodKind.UserDefined)
            {
                sb.AppendLine("AND SE.HarvestYearId = @HarvestYearId");
            }

            if (Filter.PeriodKindId == PeriodKind.UserDefined)
            {
                if (Filter.StartingDate != null)
                {
                    sb.AppendLine("AND SE.EntryDate >= @StartingDate");
                }
            }

            if (Filter.PeriodKindId == PeriodKind.UserDefined)
            {
                if (Filter.EndingDate != null)
                {
                    sb.AppendLine("AND SE.EntryDate <= @EndingDate");
                }
            }

            if (!GuidHelper.IsNullOrEmpty(Filter.SupplyEntryId))
            {
                sb.AppendLine("AND ISE.SupplyEntryId = @SupplyEntryId");
            }

            if (!Filter.SupplyIds.IsNullOrEmpty()
              && Filter.SupplyIds.Count > 0)
            {
                sb.AppendLine("AND ISE.SupplyId IN (SELECT Id FROM @SupplyIds)");
            }
            else
            {
                if (GuidHelper.IsNullOrEmpty(Filter.SupplyEntryId))
                {
                    sb.AppendLine("AND ISE.SupplyId IS NULL");
                }
            }

            if (Filter.SupplyEntryKindIds != null
            && Filter.SupplyEntryKindIds.Count > 0)
            {
                sb.AppendLine("AND SE.SupplyEntryKindId IN (SELECT Id FROM @SupplyEntryKindIds)");
            }

            if (!GuidHelper.IsNullOrEmpty(Filter.FarmId))
            {
                sb.AppendLine("AND SE.FarmId = @FarmId");
            }

            sb.AppendLine(@"GROUP BY SK.SupplyCategoryId");
        }

        public void GetTotalBySupplyCategoryForTransferInvoicesQuery(StringBuilder sb, Boolean fromSource)
        {
            // Matches the kind-level transfer query plus a join to SupplyKind for the category.
            // The sign rule is the same: −1 for the source side and 1 for the destination side.
            sb.AppendFormat(CultureInfo.InvariantCulture, @"SELECT SK.SupplyCategoryId AS SupplyCategoryId
, {0} * SUM(TII.Quantity * TII.Price) AS Total
FROM PV.TransferInvoiceItem AS TII
INNER JOIN PV.TransferInvoice AS TI ON TI.Id = TII.TransferInvoiceId AND TI.DomainId = TII.DomainId
INNER JOIN PV.Supply AS S ON S.Id = TII.SupplyId AND S.DomainId = TII.DomainId
INNER JOIN PV_System.SupplyKind AS SK ON SK.Id = S.SupplyKindId
WHERE TII.DomainId = @DomainId", fromSource ? -1 : 1);
            sb.AppendLine();

            if (Filter.PeriodKindId != PeriodKind.UserDefined)
            {
                sb.AppendLine("AND TI.HarvestYearId = @HarvestYearId");
            }

            if (Filter.PeriodKindId == PeriodKind.UserDefined)
            {
                if (Filter.StartingDate != null)
                {
                    sb.AppendLine("AND TI.InvoiceDate >= @StartingDate");
                }
            }

            if (Filter.PeriodKindId == PeriodKind.UserDefined)
            {
                if (Filter.EndingDate != null)
                {
                    sb.AppendLine("AND TI.InvoiceDate <= @EndingDate");
                }
            }

            if (!GuidHelper.IsNullOrEmpty(Filter.SupplyEntryId))
            {
                // This branch uses @TransferInvoiceId for the same comparison that the kind query
                // makes with @SupplyEntryId. Both are bound whenever SupplyEntryId is set.
                sb.AppendLine("AND TII.TransferInvoiceId = @TransferInvoiceId");
            }

            if (!Filter.SupplyIds.IsNullOrEmpty()
              && Filter.SupplyIds.Count > 0)
            {
                sb.AppendLine("AND TII.SupplyId IN (SELECT Id FROM @SupplyIds)");
            }
            else
            {
                if (GuidHelper.IsNullOrEmpty(Filter.SupplyEntryId))
                {
                    sb.AppendLine("AND TII.SupplyId IS NULL");
                }
            }

            if (!GuidHelper.IsNullOrEmpty(Filter.FarmId))
            {
                if (fromSource)
                {
                    sb.AppendLine("AND TI.SourceFarmId = @FarmId");
                }
                else
                {
                    sb.AppendLine("AND TI.DestinationFarmId = @FarmId");
                }
            }

            sb.AppendLine(@"GROUP BY SK.SupplyCategoryId");
        }

        /// <summary>
        /// Emits the item supply entry branch of the detail union. Its column list must keep the
        /// same order and count as the two transfer branches, because UNION matches columns by
        /// position.
        /// </summary>
        public void GetLoadItemSupplyEntriesQuery(StringBuilder sb)
        {
            // PRIX_UNITAIRE_NET spreads the discount over the quantity, and a zero quantity gives
            // 0 instead of dividing by zero. Example: (4 × 10 − 6) / 4 = 8.5.
            sb.Append(
@"SELECT PV.Supply.Name as APPRO,
PV.Supply.SupplyKindId AS ID_TYPE_APPRO,
PV_System.SupplyKind.SupplyCategoryId AS ID_CAT_APPRO,
PV.Supply.Id as APPRO_ID,
PV.Supply.Code as CODE_APPRO,
PV.PhytoReto.IsParallelImport AS IMPORT_PARALLELE,
PV.PhytoReto.IsCommonName AS NOM_COMMUN,
SupplyRef.Name AS APPRO_NOM_REF,
PV.ItemSupplyEntry.SupplyOrder as NUM_ORDRE,
PV.ItemSupplyEntry.Quantity as QUANTITE,
PV.ItemSupplyEntry.Price as PRIX_UNITAIRE,
ISNULL(PV.ItemSupplyEntry.DiscountAmount, 0) as RISTOURNE,
(CASE
    WHEN PV.ItemSupplyEntry.Quantity = 0 THEN 0
    ELSE (((PV.ItemSupplyEntry.Quantity*PV.ItemSupplyEntry.Price) - ISNULL(PV.ItemSupplyEntry.DiscountAmount, 0))/PV.ItemSupplyEntry.Quantity) 
END) as PRIX_UNITAIRE_NET,
PV.Supply.PurchaseUnitConversion as CONVERSION_U_APPRO,
ISNULL("
            );
            // The SQL expression returned by SqlQueryService is placed inside ISNULL, so the raw
            // Unit.Symbol is used when it yields null.
            sb.Append(SqlQueryService.GetResourceString("PV.Unit.SymbolResourceId"));
            sb.AppendLine(@", PV.Unit.Symbol) as UNITE_UTILISATION,");
            sb.Append(SqlQueryService.GetResourceStringFromTarget("PV_System.SupplyKind.NameResourceId", "APPRO_NOMFAMILLE"));
            sb.AppendLine(@",");
            sb.Append(SqlQueryService.GetResourceStringFromTarget("PV_System.SupplyCategory.NameResourceId", "APPRO_NOMCATEGORIE"));
            sb.AppendLine(@",");
            sb.Append(@"ISNULL(");
            sb.Append(SqlQueryService.GetResourceString("Unit_2.SymbolResourceId"));
            sb.AppendLine(@", Unit_2.Symbol  ) AS UNITE_TENEUR_APPRO,");
            // IDT_TRI_METIER_APPRO maps category ids 1, 2, 4 and 8 to sort ranks 3, 1, 2 and 4,
            // and any other category to 0. TRI_NOM_IDT_DATE joins the name, the 36-character id
            // text and the date in style 112 (yyyymmdd), so sorting on it orders rows by name,
            // then id, then date. UTILISER_CONVERSION_U_APPRO is 0 only when the usage and
            // purchase units share a UnitKindCode; a missing purchase unit gives 1.
            sb.AppendLine(
@"Unit_2.Conversion                           AS COEFF_CONV_UNITE_TENEUR_APPRO,
PV.FertilizerDataSet.N                      AS APPRO_TENEUR_N,
PV.FertilizerDataSet.P2O5                   AS APPRO_TENEUR_P,
PV.FertilizerDataSet.K2O                    AS APPRO_TENEUR_K,
PV.Unit.Conversion                          AS CONVERSION_U_UTILISATION,
UnitAchat.Symbol                            AS UNITE_ACHAT,
UnitAchat.Conversion                        AS CONVERSION_U_ACHAT,
PV.ItemSupplyEntry.PurchaseUnit             AS EST_UNITE_ACHAT,
(CASE
    WHEN PV.Unit.UnitKindCode = UnitAchat.UnitKindCode THEN 0
    ELSE 1
END) as UTILISER_CONVERSION_U_APPRO,
PV.ItemSupplyEntry.StockBeforeEntry as STOCK_AVANT,
PV.ItemSupplyEntry.SupplyEntryId as SUPPLY_ENTRY_ID,
PV.ItemSupplyEntry.Id as ITEM_SUPPLY_ENTRY_ID,
PV.SupplyEntry.EntryDate AS DATE,
(CASE PV_System.SupplyCategory.Id
                WHEN 1 THEN 3

                WHEN 2 THEN 1

                WHEN 4 THEN 2

                WHEN 8 THEN 4

                ELSE 0
        END)                                                AS IDT_TRI_METIER_APPRO,
PV.Supply.Name + CONVERT(varchar(36), PV.Supply.Id) + CONVERT(varchar(8), PV.SupplyEntry.EntryDate, 112) as TRI_NOM_IDT_DATE,
PV_System.CuadernoFertilizerMaterial.Name                                AS NOM_MAT_FERT ");
            // The FertilizerDataSet join always uses @HarvestYearId, even for UserDefined periods.
            // That is why AddSqlParameters always adds that parameter. A row with a null year is used
            // only when the fertilizer has no row for that year.
            sb.AppendLine(@"FROM
PV.ItemSupplyEntry
INNER JOIN PV.Supply ON (PV.Supply.Id = PV.ItemSupplyEntry.SupplyId AND PV.Supply.DomainId = PV.ItemSupplyEntry.DomainId)
INNER JOIN PV_System.SupplyKind  ON PV_System.SupplyKind.Id = PV.Supply.SupplyKindId
INNER JOIN PV_System.SupplyCategory  ON PV_System.SupplyKind.SupplyCategoryId = PV_System.SupplyCategory.Id
LEFT OUTER JOIN PV.FertilizerDataSet ON (PV.FertilizerDataSet.DomainId = PV.Supply.DomainId AND PV.FertilizerDataSet.FertilizerSupplyId = PV.Supply.Id AND " + DataAccessDalService.FertilizerDataSetYearMatch("PV.FertilizerDataSet", "PV.Supply.DomainId", "PV.Supply.Id", "@HarvestYearId") + @") 
INNER JOIN PV.Unit ON PV.Unit.Id = PV.Supply.UnitId
LEFT OUTER JOIN PV.Unit UnitAchat ON UnitAchat.Id = PV.Supply.PurchaseUnitId
LEFT OUTER JOIN PV.Unit as Unit_2 ON Unit_2.Id = PV_System.SupplyKind.ComponentDataUnitId
INNER JOIN PV.SupplyEntry ON PV.SupplyEntry.Id = PV.ItemSupplyEntry.SupplyEntryId AND PV.SupplyEntry.DomainId = PV.ItemSupplyEntry.DomainId
LEFT OUTER JOIN PV.PhytoReto ON PV.PhytoReto.PhytoId = PV.Supply.Id AND PV.PhytoReto.DomainId = PV.Supply.DomainId
LEFT OUTER JOIN PV.Supply SupplyRef ON PV.Supply.NationalSupplyId = SupplyRef.Id AND SupplyRef.DomainId = @LanlavikDomainId
LEFT OUTER JOIN PV.Fertilizer  ON (PV.Fertilizer.DomainId = PV.Supply.DomainId AND PV.Fertilizer.FertilizerId = PV.Supply.Id)
LEFT OUTER JOIN PV_System.CuadernoFertilizerMaterial ON (PV.Fertilizer.CuadernoFertilizerMaterialId = PV_System.CuadernoFertilizerMaterial.Id)
"
            );
            // This join and the IN condition near the end of the method must stay under the same
            // test. The WHERE clause refers to the SupplyEntryKind table, which exists only when
            // this join was emitted.
            if (Filter.SupplyEntryKindIds != null
            && Filter.SupplyEntryKindIds.Count > 0)
            {
                sb.AppendLine("INNER JOIN PV_System.SupplyEntryKind ON PV_System.SupplyEntryKind.Id = PV.SupplyEntry.SupplyEntryKindId");
            }
            // Every later filter starts with AND, so this WHERE must come first and always be
            // present.
            sb.AppendLine(@"WHERE PV.ItemSupplyEntry.DomainId = @DomainId");

            if (Filter.PeriodKindId != PeriodKind.UserDefined)
            {
                sb.AppendLine("AND PV.SupplyEntry.HarvestYearId = @HarvestYearId");
            }

            if (Filter.PeriodKindId == PeriodKind.UserDefined)
            {
                if (Filter.StartingDate != null)
                {
                    sb.AppendLine("AND PV.SupplyEntry.EntryDate >= @StartingDate");
                }

                if (Filter.EndingDate != null)
                {
                    sb.AppendLine("AND PV.SupplyEntry.EntryDate <= @EndingDate");
                }
            }

            if (!GuidHelper.IsNullOrEmpty(Filter.SupplyEntryId))
            {
                sb.AppendLine("AND PV.ItemSupplyEntry.SupplyEntryId = @SupplyEntryId");
            }

            if (!Filter.SupplyIds.IsNullOrEmpty()
              && Filter.SupplyIds.Count > 0)
            {
                sb.AppendLine("AND PV.ItemSupplyEntry.SupplyId IN (SELECT Id FROM @SupplyIds)");
            }
            else
            {
                if (GuidHelper.IsNullOrEmpty(Filter.SupplyEntryId))
                {
                    sb.AppendLine("AND PV.ItemSupplyEntry.SupplyId IS NULL");
                }
            }

            if (!GuidHelper.IsNullOrEmpty(Filter.FarmId))
            {
                sb.AppendLine("AND PV.SupplyEntry.FarmId = @FarmId");
            }

            if (Filter.SupplyEntryKindIds != null
            && Filter.SupplyEntryKindIds.Count > 0)
            {
                sb.AppendLine("AND PV_System.SupplyEntryKind.Id IN (SELECT Id FROM @SupplyEntryKindIds)");
            }
        }

        /// <summary>
        /// Emits a transfer invoice branch of the detail union. fromSource decides which farm
        /// column FarmId is compared with; the detail rows themselves carry no sign.
        /// </summary>
        public void GetLoadTransferInvoiceItemsQuery(StringBuilder sb, Boolean fromSource)
        {
            // Transfer items have no discount, so RISTOURNE is 0 and PRIX_UNITAIRE_NET equals the
            // unit price.
            sb.Append(
@"SELECT S.Name as APPRO,
S.SupplyKindId AS ID_TYPE_APPRO,
SK.SupplyCategoryId AS ID_CAT_APPRO,
S.Id AS APPRO_ID,
S.Code AS CODE_APPRO,
PV.PhytoReto.IsParallelImport AS IMPORT_PARALLELE,
PV.PhytoReto.IsCommonName AS NOM_COMMUN,
SupplyRef.Name AS APPRO_NOM_REF,
TII.SupplyOrder AS NUM_ORDRE,
TII.Quantity AS QUANTITE,
TII.Price AS PRIX_UNITAIRE,
0 AS RISTOURNE,
TII.Price AS PRIX_UNITAIRE_NET,
S.PurchaseUnitConversion as CONVERSION_U_APPRO,
ISNULL("
            );
            sb.Append(SqlQueryService.GetResourceString("U.SymbolResourceId"));
            sb.AppendLine(@", U.Symbol) as UNITE_UTILISATION,");
            sb.Append(SqlQueryService.GetResourceStringFromTarget("SK.NameResourceId", "APPRO_NOMFAMILLE"));
            sb.AppendLine(@",");
            sb.Append(SqlQueryService.GetResourceStringFromTarget("SC.NameResourceId", "APPRO_NOMCATEGORIE"));
            sb.AppendLine(@",");
            // The fertilizer content columns are NULL and STOCK_AVANT is 0 so that the column
            // count matches the supply entry branch. EST_UNITE_ACHAT is 1 when the item's unit is
            // the supply's purchase unit. Transfer rows report their invoice id and item id under
            // the same SUPPLY_ENTRY_ID and ITEM_SUPPLY_ENTRY_ID names.
            sb.AppendLine(
@"NULL AS UNITE_TENEUR_APPRO,
NULL AS COEFF_CONV_UNITE_TENEUR_APPRO,
NULL AS APPRO_TENEUR_N,
NULL AS APPRO_TENEUR_P,
NULL AS APPRO_TENEUR_K,
U.Conversion AS CONVERSION_U_UTILISATION,
U_Achat.Symbol AS UNITE_ACHAT,
U_Achat.Conversion AS CONVERSION_U_ACHAT,
(CASE
    WHEN S.PurchaseUnitId = TII.UnitId THEN 1
    ELSE 0
END) AS EST_UNITE_ACHAT,
(CASE
    WHEN U.UnitKindCode = U_Achat.UnitKindCode THEN 0
    ELSE 1
END) AS UTILISER_CONVERSION_U_APPRO,
0 as STOCK_AVANT,
TII.TransferInvoiceId as SUPPLY_ENTRY_ID,
TII.Id as ITEM_SUPPLY_ENTRY_ID,
TI.InvoiceDate AS DATE,
(CASE SC.Id
                WHEN 1 THEN 3

                WHEN 2 THEN 1

                WHEN 4 THEN 2

                WHEN 8 THEN 4

                ELSE 0
        END)                                                AS IDT_TRI_METIER_APPRO,
S.Name + CONVERT(varchar(36), S.Id) + CONVERT(varchar(8), TI.InvoiceDate, 112) AS TRI_NOM_IDT_DATE,
PV_System.CuadernoFertilizerMaterial.Name                                AS NOM_MAT_FERT
");
            // Unlike the supply entry branch, this branch has no FertilizerDataSet join, which is
            // why its nutrient columns are NULL.
            sb.AppendLine(@"FROM
PV.TransferInvoiceItem TII
INNER JOIN PV.Supply S ON S.Id = TII.SupplyId AND S.DomainId = TII.DomainId
LEFT OUTER JOIN PV.Unit U_Achat ON U_Achat.Id = S.PurchaseUnitId
INNER JOIN PV_System.SupplyKind SK ON SK.Id = S.SupplyKindId
INNER JOIN PV_System.SupplyCategory SC ON SK.SupplyCategoryId = SC.Id
INNER JOIN PV.Unit U ON U.Id = S.UnitId
INNER JOIN PV.TransferInvoice TI ON TI.Id = TII.TransferInvoiceId AND TI.DomainId = TII.DomainId
LEFT OUTER JOIN PV.PhytoReto ON PV.PhytoReto.PhytoId = S.Id AND PV.PhytoReto.DomainId = S.DomainId
LEFT OUTER JOIN PV.Supply SupplyRef ON S.NationalSupplyId = SupplyRef.Id AND SupplyRef.DomainId = @LanlavikDomainId
LEFT OUTER JOIN PV.Fertilizer  ON (PV.Fertilizer.DomainId = S.DomainId AND PV.Fertilizer.FertilizerId = S.Id)
LEFT OUTER JOIN PV_System.CuadernoFertilizerMaterial ON (PV.Fertilizer.CuadernoFertilizerMaterialId = PV_System.CuadernoFertilizerMaterial.Id)
"
                );
            sb.AppendLine(@"WHERE TII.DomainId = @DomainId");

            if (Filter.PeriodKindId != PeriodKind.UserDefined)
            {
                sb.AppendLine("AND TI.HarvestYearId = @HarvestYearId");
            }

            if (Filter.PeriodKindId == PeriodKind.UserDefined)
            {
                if (Filter.StartingDate != null)
                {
                    sb.AppendLine("AND TI.InvoiceDate >= @StartingDate");
                }

                if (Filter.EndingDate != null)
                {
                    sb.AppendLine("AND TI.InvoiceDate <= @EndingDate");
                }
            }

            if (!GuidHelper.IsNullOrEmpty(Filter.SupplyEntryId))
            {
                sb.AppendLine("AND TII.TransferInvoiceId = @TransferInvoiceId");
            }

            if (!Filter.SupplyIds.IsNullOrEmpty()
                && Filter.SupplyIds.Count > 0)
            {
                sb.AppendLine("AND TII.SupplyId IN (SELECT Id FROM @SupplyIds)");
            }
            else
            {
                if (GuidHelper.IsNullOrEmpty(Filter.SupplyEntryId))
                {
                    sb.AppendLine("AND TII.SupplyId IS NULL");
                }
            }

            if (!GuidHelper.IsNullOrEmpty(Filter.FarmId))
            {
                if (fromSource)
                {
                    sb.AppendLine("AND TI.SourceFarmId = @FarmId");
                }
                else
                {
                    sb.AppendLine("AND TI.DestinationFarmId = @FarmId");
                }
            }
        }

        /// <summary>
        /// Builds the whole batch in a fixed order: the total table variables first, then the outer
        /// SELECT over the three-branch union, then the joins to the totals, then OrderBy. Changing
        /// that order would make the joins refer to undeclared tables.
        /// </summary>
        public String GetQuery()
        {
            var sb = new StringBuilder();

            // A null UsedFields means every field is wanted. Otherwise each total block is built
            // only when the report names its output column.
            if (Filter.UsedFields == null
                || Filter.UsedFields.Contains("TOTAL_FAMILLE_APPRO"))
            {
                GetTotalBySupplyKindQuery(sb);
            }

            if (Filter.UsedFields == null
                || Filter.UsedFields.Contains("TOTAL_CATEGORIE_APPRO"))
            {
                GetTotalBySupplyCategoryQuery(sb);
            }

            // Lists the outer columns by alias. Each name has to exist in all three branches of
            // the union.
            sb.AppendLine(@"SELECT APPRO
, APPRO_ID
, CODE_APPRO
, NUM_ORDRE
, QUANTITE
, PRIX_UNITAIRE
, RISTOURNE
, PRIX_UNITAIRE_NET
, CONVERSION_U_APPRO
, UNITE_UTILISATION
, APPRO_NOMFAMILLE
, APPRO_NOMCATEGORIE
, APPRO_NOM_REF
, IMPORT_PARALLELE
, NOM_COMMUN
, UNITE_TENEUR_APPRO
, COEFF_CONV_UNITE_TENEUR_APPRO
, APPRO_TENEUR_N
, APPRO_TENEUR_P
, APPRO_TENEUR_K
, CONVERSION_U_UTILISATION
, UNITE_ACHAT
, CONVERSION_U_ACHAT
, EST_UNITE_ACHAT
, UTILISER_CONVERSION_U_APPRO
, STOCK_AVANT
, SUPPLY_ENTRY_ID
, ITEM_SUPPLY_ENTRY_ID
, DATE
, IDT_TRI_METIER_APPRO
, TRI_NOM_IDT_DATE
, NOM_MAT_FERT
");

            // Each optional total column and its LEFT OUTER JOIN use the same test. That keeps
            // TableSumSupplyKind and TableSumSupplyCategory referenced only when their table
            // variables were declared.
            if (Filter.UsedFields == null
                || Filter.UsedFields.Contains("TOTAL_FAMILLE_APPRO"))
            {
                sb.AppendLine(@",TableSumSupplyKind.Total AS TOTAL_FAMILLE_APPRO");
            }

            if (Filter.UsedFields == null
                || Filter.UsedFields.Contains("TOTAL_CATEGORIE_APPRO"))
            {
                sb.AppendLine(@",TableSumSupplyCategory.Total AS TOTAL_CATEGORIE_APPRO");
            }

            sb.AppendLine(@"FROM (");

            GetLoadItemSupplyEntriesQuery(sb);
            // Plain UNION drops detail rows that are identical in every selected column across or
            // within branches. Unlike the totals, where UNION ALL is used, duplicates appear only
            // once.
            sb.AppendLine(@"UNION");
            GetLoadTransferInvoiceItemsQuery(sb, true);
            sb.AppendLine(@"UNION");
            GetLoadTransferInvoiceItemsQuery(sb, false);

            sb.AppendLine(@") AS Invoices");
            if (Filter.UsedFields == null
                || Filter.UsedFields.Contains("TOTAL_FAMILLE_APPRO"))
            {
                // A left outer join keeps detail rows whose kind has no stored total;
                // TOTAL_FAMILLE_APPRO is then NULL.
                sb.AppendLine(@"LEFT OUTER JOIN @TableSumSupplyKind as TableSumSupplyKind ON TableSumSupplyKind.SupplyKindId = Invoices.ID_TYPE_APPRO");
            }

            if (Filter.UsedFields == null
                || Filter.UsedFields.Contains("TOTAL_CATEGORIE_APPRO"))
            {
                sb.AppendLine(@"LEFT OUTER JOIN @TableSumSupplyCategory as TableSumSupplyCategory ON TableSumSupplyCategory.SupplyCategoryId = Invoices.ID_CAT_APPRO");
            }

            if (OrderBy != null)
            {
                sb.AppendLine(OrderBy);
            }

            return sb.ToString();
        }

        /// <summary>
        /// Binds every placeholder that GetQuery can emit, under the same Filter conditions. A
        /// placeholder that appears in the SQL without being added here makes execution fail.
        /// </summary>
        public void AddSqlParameters(IDataParameterCollection parameters)
        {
            // Domain
            parameters.Add(SqlQueryService.CreateDomainIdParameter());
            // The reference supply join in both detail branches always uses @LanlavikDomainId, so
            // it is added unconditionally along with @DomainId.
            parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter("@LanlavikDomainId"));

            //Supply entry
            if (!GuidHelper.IsNullOrEmpty(Filter.SupplyEntryId))
            {
                // Both names get the same id, because the supply entry branches and the transfer
                // branches compare it under different placeholder names.
                parameters.Add(SqlQueryService.CreateGuidParameter("@SupplyEntryId", Filter.SupplyEntryId));
                parameters.Add(SqlQueryService.CreateGuidParameter("@TransferInvoiceId", Filter.SupplyEntryId));
            }

            //Filter products
            if (!Filter.SupplyIds.IsNullOrEmpty()
               && Filter.SupplyIds.Count > 0)
            {
                // The same null or empty test as the IN (SELECT Id FROM @SupplyIds) clauses, so
                // the table parameter exists exactly when the SQL refers to it.
                parameters.Add(SqlQueryService.CreateGuidTableParameter("@SupplyIds", Filter.SupplyIds));
            }

            //Filter farms
            if (!GuidHelper.IsNullOrEmpty(Filter.FarmId))
            {
                parameters.Add(SqlQueryService.CreateGuidParameter("@FarmId", Filter.FarmId));
            }

            //Filter entries
            if (Filter.SupplyEntryKindIds != null
                && Filter.SupplyEntryKindIds.Count > 0)
            {
                parameters.Add(SqlQueryService.CreateIntTableParameter("@SupplyEntryKindIds", Filter.SupplyEntryKindIds));
            }

            // Start/end period date
            parameters.Add(SqlQueryService.CreateGuidParameter("@HarvestYearId", Filter.HarvestYearId));
            // The date parameters follow the same rules as the date filters: UserDefined only, and
            // each one only when its bound has a value.
            if (Filter.PeriodKindId == PeriodKind.UserDefined)
            {
                if (Filter.StartingDate != null)
                {
                    parameters.Add(SqlQueryService.CreateNullableDateParameter("@StartingDate",
                        Filter.StartingDate.Value));
                }
                if (Filter.EndingDate != null)
                {
                    parameters.Add(SqlQueryService.CreateNullableDateParameter("@EndingDate",
                        Filter.EndingDate.Value));
                }
            }
        }

        /// <summary>
        /// Runs the built query and hands back an open reader. The caller owns it, and closing it
        /// also closes the connection because of CommandBehavior.CloseConnection.
        /// </summary>
        public IDataReader Execute()
        {
            try
            {
                ConnectBase connect = Lanlavik.PV.Common.DalTools.DalHelper.GetConnectLocal(Connect);

                // Query text and parameters are built from the same Filter state in consecutive
                // calls. Changing Filter between them would leave the two out of step.
                String strSQL = GetQuery();

                SqlCommand cmd = connect.CreateSqlCommand(strSQL);

                AddSqlParameters(cmd.Parameters);

                return cmd.ExecuteReader(CommandBehavior.CloseConnection);
            }
            catch (SqlException e)
            {
                // Only SqlException is analysed into BR. Other exceptions pass straight through,
                // and BR is not touched.
                var sqlHandler = new SqlDataExceptionHandler<Object>();
                sqlHandler.Analyze(e, BR);
                // Rethrows with the original stack after BR has been filled, so callers can read
                // BR and still see the failure.
                throw;
            }
        }
        #endregion
    }
}
