/*
 * Produces a data reader over varieties for printing. When BlankItemParams is null, it hands the
 * filter and OrderBy straight to the data-access service. Otherwise it loads the margin varieties,
 * passes them through a BlankAdder, and copies the result into a DataTable whose reader is
 * exposed. Filter and BusinessResult must be set before Execute.
 */
using System.Collections.Generic;
using Lanlavik.Data;
using Lanlavik.PV.Engine.Printing.DalFilters;
using System.Data;
using Lanlavik.PV.Engine.DataAccess.Economic.Margin.Common;
using Lanlavik.PV.Engine.DataAccess.Economic.Margin.Variety;
using System.Linq;
using System.Globalization;

namespace Lanlavik.PV.Engine.DataAccess.Variety
{
  public sealed class VarietyLoader
  {

    public VarietyPrintingFilter Filter { get; set; }

    public string OrderBy { get; set; }

    public BusinessResult BusinessResult { get; set; }

    public BlankItemParams BlankItemParams { get; set; }

    /// <summary>
    /// Stays null when Execute stops early on a failed load, unless an earlier call had already set
    /// it.
    /// </summary>
    public IDataReader DataReader { get; private set; }

    /// <summary>
    /// OrderBy is used only on the path with no blank items. The other path sorts the items itself.
    /// </summary>
    public void Execute()
    {
      if (BlankItemParams == null)
      {
        DataReader = DataAccessDalService.LoadVarietyCrop(Filter, OrderBy, null, BusinessResult);
        return;
      }

      // Only the selected plot ids and variety ids from the filter limit this load.
      var marginVarietyLoader = new MarginVarietyLoader { BusinessResult = BusinessResult, PlotIds = Filter.SelectedPlotsIds, VarietyIds = Filter.VarietyIds };
      marginVarietyLoader.Execute();

      // On failure, the error stays in BusinessResult and no table is built.
      if (!BusinessResult.IsSuccess)
      {
        return;
      }

      var blankAdder = new BlankAdder<EconomicMarginVariety>
                         {
                           In = marginVarietyLoader.Varieties,
                           BlankItemParams = BlankItemParams,
                           BlankItemCreator = EconomicMarginVariety.CreateBlank
                         };

      // The key is the crop name followed by the variety name. The list function sorts by crop
      // name, then variety name, then year. For example, crop "Wheat" with variety "A1" gives the
      // key "WheatA1".
      blankAdder.Execute(sb => sb.CropName + sb.Name,
        items => items.OrderBy(item => item.CropName).ThenBy(item => item.Name).ThenBy(item => item.YearId).ToList());

      var dataTable = CreateDataTable();
      PopulateDataTable(blankAdder.Out, dataTable);
      DataReader = dataTable.CreateDataReader();
    }

    /// <summary>
    /// Column order matters because PopulateDataTable adds rows by position.
    /// </summary>
    public static DataTable CreateDataTable()
    {
      return new DataTable
               {
                 Locale = CultureInfo.CurrentCulture,
                 Columns = {
                            { "VARIETE_IDT", typeof(System.Guid) },
                            { "VARIETE_CODE", typeof(string) },
                            { "VARIETE_NOM", typeof(string) },
                            { "VARIETE_CULTURE_IDT", typeof(System.Guid) },
                            { "VARIETE_CULTURE_NOM", typeof(string) },
                            { "IDT_CAMPAGNE", typeof(System.Guid) },
                            { "CAMPAGNE", typeof(int) },
                            { "VARIETE_CULTURE_UNITE", typeof(string) },
                            { "VARIETE_CULTURE_CONVERSION", typeof(decimal) },
                            { "VARIETE_CULTURE_NBRE_PIEDS_REELS", typeof(int) },
                            { "VARIETE_CULTURE_NBRE_PIEDS_THEORIQUE", typeof(decimal) },
                            { "VARIETE_CULTURE_NBRE_PIEDS_MORTS", typeof(int) },
                            { "EST_VIDE", typeof(short) }
                          }
               };
    }

    /// <summary>
    /// The values must stay in the same order as the columns in CreateDataTable. EST_VIDE is 1 for
    /// a blank item and 0 for a real one.
    /// </summary>
    public static void PopulateDataTable(List<EconomicMarginVariety> varieties, DataTable dataTable)
    {
      foreach (var variety in varieties)
      {
        dataTable.Rows.Add(new object[]
                              {
                                variety.Id,
                                variety.Code,
                                variety.Name,
                                variety.CropId,
                                variety.CropName,
                                variety.HarvestYearId,
                                variety.YearId,
                                variety.UnitSymbol,
                                variety.UnitConversion,
                                variety.RealFeetNumber,
                                variety.TheoreticalFeetNumber,
                                variety.DeadFeetNumber,
                                variety.IsBlank ? 1 : 0
                              });
      }
    }
  }
}
