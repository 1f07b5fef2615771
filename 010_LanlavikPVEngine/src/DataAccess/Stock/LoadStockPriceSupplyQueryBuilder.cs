/*
 * Builds the text of one SQL query that lists a farm's supplies with their opening and closing
 * stock, consumption, invoiced and inventory-adjustment quantities, closing stock value, display
 * names and nitrogen quantities. Callers set the properties first, then call Build, which clears
 * the shared StringBuilder and appends the SELECT, FROM, WHERE and OrderBy parts in that order.
 * PeriodKind chooses the stock source: either stock and price rows for a harvest year, or a
 * #ComputeStock temporary table the caller must create before running the query.
 * IsForNFluxDeclaration adds the effluent-stock columns, joins and an extra OR branch. The
 * FunctionManager rights decide which supply-family filters are appended at the end.
 */
using System.Text;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Economic.Supply;
using Lanlavik.PV.Common.Right;
using Lanlavik.Rights;

namespace Lanlavik.PV.Engine.DataAccess.Stock
{
  public sealed class LoadStockPriceSupplyQueryBuilder
  {
    /// <summary>
    /// Holds the SQL text. Every Build step appends to it, so the steps must run in the SELECT,
    /// FROM, WHERE order.
    /// </summary>
    private readonly StringBuilder _sb = new StringBuilder();

    public PeriodKind PeriodKind { get; set; }

    public SupplyPriceKind SupplyPriceKind { get; set; }

    public bool FilterOnSupply { get; set; }

    public bool FilterOnStockPriceSupply { get; set; }

    public FunctionManager FunctionManager { get; set; }

    public string OrderBy { get; set; }

    public bool IsForNFluxDeclaration { get; set; }

    /// <summary>
    /// Gives the text from the last Build call, or an empty string if Build has not run.
    /// </summary>
    public string Query => _sb.ToString();

    /// <summary>
    /// Clears the buffer first, so calling Build again gives a fresh query rather than appending to
    /// the old one. FunctionManager must be set before this call because BuildWhere uses it without
    /// a null check.
    /// </summary>
    public string Build()
    {
      _sb.Clear();

      BuildSelect();
      BuildFrom();
      BuildWhere();

      // OrderBy is appended as given, after the WHERE clause, so it must hold a complete ORDER BY
      // clause or nothing.
      _sb.AppendLine(OrderBy);
      return _sb.ToString();
    }

    #region Building methods

    /// <summary>
    /// Every column alias chosen here must match a join that BuildFrom adds for the same
    /// PeriodKind, SupplyPriceKind and IsForNFluxDeclaration values.
    /// </summary>
    private void BuildSelect()
    {
      _sb.AppendLine("SELECT PV.Supply.Id AS IDT_APPRO,");

      // Quantities are divided by the unit conversion. For example, an EndingStock of 500 with a
      // Conversion of 1000 gives a STOCK_FIN of 0.5.
      if (PeriodKind == PeriodKind.CropYear)
      {
        _sb.AppendLine(@"ISNULL(ActuelStockSupply.PreviousStock, 0) / PV.Unit.Conversion AS STOCK_DEBUT,
ISNULL(ActuelStockSupply.EndingStock, 0) / PV.Unit.Conversion AS STOCK_FIN, 
ISNULL(ActuelStockSupply.TotalConsumption, 0) / PV.Unit.Conversion AS CONSOMMATION,
ISNULL(ActuelStockSupply.TotalInvoice, 0) / PV.Unit.Conversion AS FACTURE,
ISNULL(ActuelStockSupply.GapInventory, 0) / PV.Unit.Conversion AS REGUL_INVENTAIRE,");

        // The value multiplies the undivided EndingStock by the price. With EndingStock 500 and
        // Price 2, STOCK_FIN_VALEUR is 1000, while STOCK_FIN is 0.5.
        if (SupplyPriceKind == SupplyPriceKind.MeanPrice)
        {
          _sb.AppendLine(@"ISNULL(ActuelStockSupply.EndingStock, 0) * ISNULL(ActuelSupplyPrice.Price, 0) AS STOCK_FIN_VALEUR,");
        }
        else
        {
          _sb.AppendLine(@"ISNULL(ActuelStockSupply.EndingStock, 0) * ISNULL(ActuelSupplyPrice.EndingStockPrice, 0) AS STOCK_FIN_VALEUR,");
        }
      }
      else
      {
        // This branch covers every PeriodKind other than CropYear and reads the #ComputeStock
        // columns.
        _sb.AppendLine(@"ISNULL(#ComputeStock.BeginStock, 0) / PV.Unit.Conversion AS STOCK_DEBUT,
ISNULL(#ComputeStock.EndingStock, 0)  / PV.Unit.Conversion AS STOCK_FIN,");

        if (SupplyPriceKind == SupplyPriceKind.MeanPrice)
        {
          _sb.AppendLine(@"ISNULL(#ComputeStock.EndingStock, 0) * ISNULL(ActuelSupplyPrice.Price, 0) AS STOCK_FIN_VALEUR,");
        }
        else
        {
          // Without the mean price, the value already computed in #ComputeStock is used directly.
          // This is why BuildFrom joins ActuelSupplyPrice for Date only when MeanPrice is set.
          _sb.AppendLine(@"ISNULL(#ComputeStock.EndingStockValue, 0) AS STOCK_FIN_VALEUR,");
        }

        _sb.AppendLine(@"ISNULL(#ComputeStock.EndingConsumption, 0) / PV.Unit.Conversion AS CONSOMMATION,
ISNULL(#ComputeStock.EndingInvoice, 0) / PV.Unit.Conversion AS FACTURE,
ISNULL(#ComputeStock.GapStock, 0) / PV.Unit.Conversion AS REGUL_INVENTAIRE,");
      }

      // These columns are the same for both period kinds. NOM_APPRO_UNIQUE appends the Id to the
      // name, so two supplies with the same name stay distinct.
      _sb.AppendLine(@"PV.Supply.Name AS NOM_APPRO, 
PV.Supply.Name + CONVERT(nvarchar(50), PV.Supply.Id) AS NOM_APPRO_UNIQUE,
PV.Third.Name AS NOM_EXPLOITATION,
PV.Supply.Code AS CODE_APPRO,
ISNULL(" + SqlQueryService.GetResourceString("PV.Unit.SymbolResourceId") + @", PV.Unit.Symbol ) AS UNITE_APPRO,
" + SqlQueryService.GetResourceStringFromTarget("PV_System.SupplyKind.NameResourceId", "FAMILLE_APPRO") + @",
" + SqlQueryService.GetResourceStringFromTarget("PV_System.SupplyCategory.NameResourceId", "CATEGORIE_APPRO") + @",
PV_System.SupplyCategory.Id AS IDT_CATEGORIE_APPRO");

      // Uses columns from PV.Fertilizer, PV_System.SupplyFertilizerKind and PV.EffluentStock.
      // BuildFrom joins the last two only when this flag is set.
      if (IsForNFluxDeclaration)
      {
        // The leading comma continues the SELECT list. Non-fertilizers, mineral fertilizers and
        // standardized or approved fertilizers take their quantity from the supply stock. Every
        // other fertilizer takes it from PV.EffluentStock.
        var commonStockValueCase = @"/* Si pas un fertilisant ou fertilisant minéral ou fertilisant organique normés ou homologués*/
, CASE WHEN (PV.Fertilizer.FertilizerId IS NULL OR PV_System.SupplyFertilizerKind.Code = 'MIN' OR PV.Fertilizer.IsStandardizedOrApproved = 1) THEN";

        if (PeriodKind == PeriodKind.CropYear)
        {
          _sb.AppendLine(
            commonStockValueCase + @"
    ISNULL(ActuelStockSupply.PreviousStock, 0) * (PV.FertilizerDataSet.N / 1000000)
ELSE
    ISNULL(PV.EffluentStock.PreviousHarvestYearStock, 0) * (PV.FertilizerDataSet.N / 1000000)
END AS STOCK_DEBUT_QTE_N" +

            commonStockValueCase + @"
    ISNULL(ActuelStockSupply.EndingStock, 0) * (PV.FertilizerDataSet.N / 1000000)
ELSE
    ISNULL(PV.EffluentStock.EndingStock, 0) * (PV.FertilizerDataSet.N / 1000000)
END AS STOCK_FIN_QTE_N");
        }
        else if (PeriodKind == PeriodKind.Date)
        {
          _sb.AppendLine(
            commonStockValueCase + @"
    ISNULL(#ComputeStock.BeginStock, 0) * (PV.FertilizerDataSet.N / 1000000)
ELSE
    ISNULL(PV.EffluentStock.PreviousHarvestYearStock, 0) * (PV.FertilizerDataSet.N / 1000000)
END AS STOCK_DEBUT_QTE_N" +

            commonStockValueCase + @"
    ISNULL(#ComputeStock.EndingStock, 0) * (PV.FertilizerDataSet.N / 1000000)
ELSE
    ISNULL(PV.EffluentStock.EndingStock, 0) * (PV.FertilizerDataSet.N / 1000000)
END AS STOCK_FIN_QTE_N");
        }

        // A_SOURCE_STOCK_APPRO is 1 when the row's N quantities came from the supply stock, and 0
        // when they came from the effluent stock.
        _sb.AppendLine(commonStockValueCase + @"
    1
ELSE
    0
END AS A_SOURCE_STOCK_APPRO
, PV.FertilizerDataSet.LivestockOrigin AS POURCENTAGE_ORIGINE_ELEVAGE");

        // Returning here skips the plain N columns below, so each alias appears only once.
        return;
      }

      // When the flag is off, the N quantities always come from the supply stock.
      if (PeriodKind == PeriodKind.CropYear)
      {
        _sb.AppendLine(@", ISNULL(ActuelStockSupply.PreviousStock, 0) * (PV.FertilizerDataSet.N / 1000000) AS STOCK_DEBUT_QTE_N,
ISNULL(ActuelStockSupply.EndingStock, 0) * (PV.FertilizerDataSet.N / 1000000) AS STOCK_FIN_QTE_N");
      }
      else if (PeriodKind == PeriodKind.Date)
      {
        _sb.AppendLine(@", ISNULL(#ComputeStock.BeginStock, 0) * (PV.FertilizerDataSet.N / 1000000) AS STOCK_DEBUT_QTE_N,
ISNULL(#ComputeStock.EndingStock, 0) * (PV.FertilizerDataSet.N / 1000000) AS STOCK_FIN_QTE_N");
      }

      _sb.AppendLine(", PV.FertilizerDataSet.LivestockOrigin AS POURCENTAGE_ORIGINE_ELEVAGE");
    }

    /// <summary>
    /// The LEFT joins on the supply-family tables keep every supply. A null key in one of those
    /// tables tells the rights filters in BuildWhere which family a supply is not part of.
    /// </summary>
    private void BuildFrom()
    {
      _sb.AppendLine(@"FROM PV.Supply
LEFT OUTER JOIN PV.OtherSupply ON PV.OtherSupply.SupplyId = PV.Supply.Id AND PV.OtherSupply.DomainId = PV.Supply.DomainId
LEFT OUTER JOIN PV.Fertilizer ON PV.Fertilizer.FertilizerId = PV.Supply.Id AND PV.Fertilizer.DomainId = PV.Supply.DomainId
LEFT OUTER JOIN PV.Seed ON PV.Seed.SeedId = PV.Supply.Id AND PV.Seed.DomainId = PV.Supply.DomainId
LEFT OUTER JOIN PV.Phyto ON PV.Phyto.PhytoId = PV.Supply.Id AND PV.Phyto.DomainId = PV.Supply.DomainId");

      if (PeriodKind == PeriodKind.CropYear)
      {
        // The stock row and the price row are both limited to @HarvestYearId and @FarmId, so each
        // supply gets at most the rows for that year and farm.
        _sb.AppendLine(@"LEFT OUTER JOIN PV.StockSupply as ActuelStockSupply ON (PV.Supply.Id = ActuelStockSupply.SupplyId AND PV.Supply.DomainId = ActuelStockSupply.DomainId AND ActuelStockSupply.HarvestYearId = @HarvestYearId AND ActuelStockSupply.FarmId = @FarmId)
LEFT OUTER JOIN PV.SupplyPrice as ActuelSupplyPrice ON (PV.Supply.Id = ActuelSupplyPrice.SupplyId AND PV.Supply.DomainId = ActuelSupplyPrice.DomainId AND ActuelSupplyPrice.HarvestYearId = @HarvestYearId AND ActuelSupplyPrice.FarmId = @FarmId)
LEFT OUTER JOIN PV.FertilizerDataSet ON (PV.FertilizerDataSet.DomainId = PV.Supply.DomainId AND PV.FertilizerDataSet.FertilizerSupplyId = PV.Supply.Id AND " + DataAccessDalService.FertilizerDataSetYearMatch("PV.FertilizerDataSet", "PV.Supply.DomainId", "PV.Supply.Id", "@HarvestYearId") + @")");
      }
      else if (PeriodKind == PeriodKind.Date)
      {
        // #ComputeStock is joined on SupplyId only. The caller must already have filled it for the
        // wanted farm and dates.
        _sb.AppendLine(@"LEFT OUTER JOIN #ComputeStock ON #ComputeStock.SupplyId = PV.Supply.Id
LEFT OUTER JOIN PV.FertilizerDataSet ON (PV.FertilizerDataSet.DomainId = PV.Supply.DomainId AND PV.FertilizerDataSet.FertilizerSupplyId = PV.Supply.Id AND " + DataAccessDalService.FertilizerDataSetYearMatch("PV.FertilizerDataSet", "PV.Supply.DomainId", "PV.Supply.Id", "@HarvestYearId") + @")");

        if (SupplyPriceKind == SupplyPriceKind.MeanPrice)
        {
          _sb.AppendLine("LEFT OUTER JOIN PV.SupplyPrice as ActuelSupplyPrice ON(PV.Supply.Id = ActuelSupplyPrice.SupplyId AND PV.Supply.DomainId = ActuelSupplyPrice.DomainId AND ActuelSupplyPrice.HarvestYearId = @HarvestYearId AND ActuelSupplyPrice.FarmId = @FarmId)");
        }
      }

      // The inner join to PV.Third on @FarmId returns no rows at all when that farm is missing
      // from the domain. The unit may come from the user's domain or from the shared domain.
      _sb.AppendLine(@"INNER JOIN PV.Third ON PV.Third.DomainId = PV.Supply.DomainId AND PV.Third.Id = @FarmId
INNER JOIN PV_System.SupplyKind ON PV_System.SupplyKind.Id = PV.Supply.SupplyKindId AND PV_System.SupplyKind.DomainId = @LanlavikDomainId
INNER JOIN PV_System.SupplyCategory ON PV_System.SupplyKind.SupplyCategoryId = PV_System.SupplyCategory.Id AND PV_System.SupplyCategory.DomainId = @LanlavikDomainId 
INNER JOIN PV.Unit ON PV.Unit.Id = PV.Supply.UnitId AND PV.Unit.DomainId IN (@DomainId, @LanlavikDomainId)");

      if (IsForNFluxDeclaration)
      {
        // Effluent stock rows with a null HarvestYearId are also accepted for the harvest year.
        _sb.AppendLine(@"LEFT OUTER JOIN PV.EffluentStock ON PV.EffluentStock.FertilizerId = PV.Supply.Id AND PV.EffluentStock.DomainId = PV.Supply.DomainId AND (PV.EffluentStock.HarvestYearId IS NULL OR PV.EffluentStock.HarvestYearId = @HarvestYearId) AND PV.EffluentStock.FarmId = @FarmId
LEFT OUTER JOIN PV_System.SupplyFertilizerKind ON PV_System.SupplyFertilizerKind.Id = PV_System.SupplyKind.SupplyFertilizerKindId AND PV_System.SupplyFertilizerKind.DomainId = @LanlavikDomainId");
      }
    }

    /// <summary>
    /// Opens one parenthesised group that holds the domain, usage, id and optional effluent
    /// conditions. The rights filters are appended after the group is closed.
    /// </summary>
    private void BuildWhere()
    {
      _sb.AppendLine("WHERE (PV.Supply.DomainId = @DomainId");

      if (PeriodKind == PeriodKind.CropYear)
      {
        // Keeps only supplies used on this farm in this harvest year, as judged by the subquery
        // from UpdateStockUtility.
        _sb.AppendLine("AND (" + Engine.Economic.Stock.UpdateStockUtility.GetQueryIsSupplyUsed("@DomainId", "PV.Supply.Id", "@HarvestYearId", "@FarmId") + " = 1 )");

        if (FilterOnStockPriceSupply)
        {
          // @StockPriceSupplyIds must be a table-valued parameter or a table variable with an Id
          // column.
          _sb.AppendLine("AND ActuelStockSupply.Id IN (SELECT Id FROM @StockPriceSupplyIds)");
        }
        else
        {
          // Without that filter, only supplies that have no stock row for the year and farm are
          // kept.
          _sb.AppendLine("AND ActuelStockSupply.Id IS NULL");
        }
      }
      else
      {
        // For every non-CropYear period, usage is checked between @StartingDate and @EndingDate
        // against #ComputeStock.
        _sb.AppendLine("AND (" + Engine.Economic.Stock.UpdateStockUtility.GetQueryIsSupplyUsedByDate("@DomainId", "PV.Supply.Id", "@FarmId", "@StartingDate", "@EndingDate", "#ComputeStock") + " = 1 )");
      }

      if (FilterOnSupply)
      {
        _sb.AppendLine("AND PV.Supply.Id IN (SELECT Id FROM @SupplyIds)");
      }
      else
      {
        // Without the supply filter, this excludes any supply with a non-null Id, so rows can then
        // come only through the effluent-stock OR branch below.
        _sb.AppendLine("AND PV.Supply.Id IS NULL");
      }

      if (IsForNFluxDeclaration)
      {
        // This OR joins with the whole chain of conditions before it, which is parenthesised so
        // that the rights filters below apply to both branches.
        _sb.AppendLine(@"OR PV.Supply.Id IN (
                    SELECT PV.Supply.Id
                    FROM PV.Supply
                    INNER JOIN PV.EffluentStock ON PV.EffluentStock.FertilizerId = PV.Supply.Id AND PV.EffluentStock.DomainId = PV.Supply.DomainId
                    WHERE PV.Supply.DomainId = @DomainId
                    AND PV.EffluentStock.HarvestYearId = @HarvestYearId
                    AND PV.EffluentStock.FarmId = @FarmId
                )");
      }

      // Closes the group opened in BuildWhere. Removing it would unbalance the SQL.
      _sb.AppendLine(")");

      // Each of these rights checks adds its filter only when the function exists, is a FunctionPV
      // and has domain-level rights. The filters then hide either farm-group records or domain
      // records of one supply family, as each condition shows.
      if (FunctionManager.GetFunction("111") is FunctionPV otherSupplyFunction && otherSupplyFunction.RightType == RightType.Domain)
      {
        _sb.AppendLine(@"AND (PV.OtherSupply.SupplyId IS NULL OR PV.OtherSupply.FarmGroupId IS NOT NULL)");
      }

      if (FunctionManager.GetFunction("112") is FunctionPV otherSupplyListElementFunction && otherSupplyListElementFunction.RightType == RightType.Domain)
      {
        _sb.AppendLine(@"AND PV.OtherSupply.FarmGroupId IS NULL");
      }

      if (FunctionManager.GetFunction("41") is FunctionPV fertilizerListElementFunction && fertilizerListElementFunction.RightType == RightType.Domain)
      {
        _sb.AppendLine(@"AND PV.Fertilizer.FarmGroupId IS NULL");
      }

      if (FunctionManager.GetFunction("42") is FunctionPV fertilizerFunction && fertilizerFunction.RightType == RightType.Domain)
      {
        _sb.AppendLine(@"AND (PV.Fertilizer.FertilizerId IS NULL OR PV.Fertilizer.FarmGroupId IS NOT NULL)");
      }

      if (FunctionManager.GetFunction("43") is FunctionPV granularSeedListElementFunction && granularSeedListElementFunction.RightType == RightType.Domain)
      {
        _sb.AppendLine(@"AND (PV.Seed.FarmGroupId IS NULL)");
      }

      if (FunctionManager.GetFunction("45") is FunctionPV granularSeedFunction && granularSeedFunction.RightType == RightType.Domain)
      {
        _sb.AppendLine(@"AND (PV.Seed.SeedId IS NULL OR PV.Seed.FarmGroupId IS NOT NULL)");
      }

      if (FunctionManager.GetFunction("44") is FunctionPV phytoListElementFunction && phytoListElementFunction.RightType == RightType.Domain)
      {
        _sb.AppendLine(@"AND PV.Phyto.PhytoId IS NULL");
      }
    }
    #endregion
  }
}
