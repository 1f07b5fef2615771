/*
 * Loads plot rows for printing and exposes them through Reader as an IDataReader. Execute takes
 * one of two paths. With no BlankItemParams it keeps the reader from
 * DataAccessDalService.LoadPlot. Otherwise it reads multi-harvest-year plots through PlotDAL into
 * EconomicMarginPlot objects and lets BlankAdder add blank items keyed on Name. It then rebuilds
 * Reader over an in-memory DataTable made by CreateDataTable and filled by PopulateDataTable,
 * whose column and argument orders must match. Filter.UsedFields decides which optional columns
 * GetEconomicMarginPlots reads, so in the blank path Filter must be non-null.
 */
namespace Lanlavik.PV.Engine.DataAccess.Plot
{
    using System.Collections.Generic;
    using System.Data;
    using System.Globalization;
    using Lanlavik.Data;
    using Lanlavik.PV.Common.DalTools;
    using Lanlavik.PV.Engine.DataAccess.Economic.Margin.Common;
    using Lanlavik.PV.Engine.DataAccess.Economic.Margin.Plot;
    using Lanlavik.PV.Engine.Printing;
    using PV.Engine.Printing.DalFilters;

    /// <summary>
    /// Loader for plots
    /// </summary>
    public sealed class PlotLoader
    {
        /// <summary>
        /// Gets or sets the filter.
        /// </summary>
        /// <value>
        /// The filter.
        /// </value>
        public PlotPrintingFilter Filter { get; set; }

        /// <summary>
        /// Gets or sets the order by.
        /// </summary>
        /// <value>
        /// The order by.
        /// </value>
        public string OrderBy { get; set; }

        /// <summary>
        /// Gets or sets the BR.
        /// </summary>
        /// <value>
        /// The BR.
        /// </value>
        public BusinessResult BR { get; set; }

        /// <summary>
        /// Gets or sets the blank item params.
        /// </summary>
        /// <value>
        /// The blank item params.
        /// </value>
        public BlankItemParams BlankItemParams { get; set; }

        /// <summary>
        /// Gets the reader.
        /// </summary>
        /// <value>
        /// The reader.
        /// </value>
        public IDataReader Reader { get; private set; }

        /// <summary>
        /// Executes this instance.
        /// </summary>
        public void Execute()
        {
            // A null BlankItemParams selects the direct path: Reader is whatever the service
            // returns, with no blank rows added and no in-memory table built.
            if (BlankItemParams == null)
            {
                Reader = DataAccessDalService.LoadPlot(Filter, OrderBy, null, BR);
            }
            else
            {
                // The DAL gets its own BR so errors land in the same BusinessResult the caller
                // set. It also gets a new ConnectBase created here rather than one supplied by the
                // caller.
                PlotDAL dal = new PlotDAL();
                dal.BR = BR;
                dal.Connect = new Lanlavik.Data.ConnectBase();

                // Reader temporarily holds the PlotDAL reader so that GetEconomicMarginPlots,
                // which reads through the Reader property, can drain it.
                Reader = dal.LoadPlotMultiHarvestYearPlots(Filter);

                var blankAdder = new BlankAdder<EconomicMarginPlot>();
                // GetEconomicMarginPlots must run before Reader.Dispose on the next line, because
                // it loops on Reader.Read. Swapping the two lines would read from a disposed
                // reader.
                blankAdder.In = GetEconomicMarginPlots();
                Reader.Dispose();
                blankAdder.BlankItemParams = BlankItemParams;
                blankAdder.BlankItemCreator = EconomicMarginPlot.CreateBlank;
                // Name is the key selector BlankAdder uses for the plots. Out then holds the
                // loaded plots together with any blank items created by
                // EconomicMarginPlot.CreateBlank.
                blankAdder.Execute(sb => sb.Name, null);

                using (var dataTable = CreateDataTable())
                {
                    PopulateDataTable(blankAdder.Out, dataTable);
                    // Reader is replaced by a reader over the table's rows. Its columns carry the
                    // same PARC_ names that GetEconomicMarginPlots read from the PlotDAL reader.
                    Reader = dataTable.CreateDataReader();
                }
            }
        }

        /// <summary>
        /// Gets the economic margin plots.
        /// </summary>
        /// <returns>The list of economic margin plots.</returns>
        private List<EconomicMarginPlot> GetEconomicMarginPlots()
        {
            // One EconomicMarginPlot is built per row. A reader with no rows yields an empty list,
            // and the blank adder then works from nothing but its parameters.
            var margPlts = new List<EconomicMarginPlot>();
            while (Reader.Read())
            {
                var updatedMargPlt = new EconomicMarginPlot();
                // Name, Surface, Id and SupportId are read for every row. Each other column is
                // read only when Filter.UsedFields contains its name; otherwise the property keeps
                // its default. For example, if "PARC_VARIETE" is absent, VarietyName is left
                // unset.
                updatedMargPlt.Name = SqlQueryService.GetStringFromDataReader(Reader, "PARC_NOM");
                if (Filter.UsedFields.Contains("PARC_NOMCULT"))
                {
                    updatedMargPlt.CropName = SqlQueryService.GetStringFromDataReader(Reader, "PARC_NOMCULT");
                }

                updatedMargPlt.Surface = SqlQueryService.GetDecimalFromDataReader(Reader, "PARC_SURF");
                if (Filter.UsedFields.Contains("PARC_COEFF_UNITE_RDT_CULTURE"))
                {
                    updatedMargPlt.CropYieldUnitConvFactor = SqlQueryService.GetDecimalFromDataReader(Reader, "PARC_COEFF_UNITE_RDT_CULTURE");
                }

                if (Filter.UsedFields.Contains("PARC_UNITE_RDT_CULTURE"))
                {
                    updatedMargPlt.CropYieldUnit = SqlQueryService.GetStringFromDataReader(Reader, "PARC_UNITE_RDT_CULTURE");
                }

                if (Filter.UsedFields.Contains("PARC_NOMEXPLOIT"))
                {
                    updatedMargPlt.FarmName = SqlQueryService.GetStringFromDataReader(Reader, "PARC_NOMEXPLOIT");
                }

                if (Filter.UsedFields.Contains("PARC_NBRE_PIEDS_REELS"))
                {
                    updatedMargPlt.RealVineFeetNumber = SqlQueryService.GetIntFromDataReader(Reader, "PARC_NBRE_PIEDS_REELS");
                }

                if (Filter.UsedFields.Contains("PARC_NBRE_PIEDS_MORTS"))
                {
                    updatedMargPlt.DeadVineFeetNumber = SqlQueryService.GetIntFromDataReader(Reader, "PARC_NBRE_PIEDS_MORTS");
                }

                if (Filter.UsedFields.Contains("PARC_VARIETE"))
                {
                    updatedMargPlt.VarietyName = SqlQueryService.GetStringFromDataReader(Reader, "PARC_VARIETE");
                }

                if (Filter.UsedFields.Contains("PARC_NOM_TRI_OBLIGATOIRE"))
                {
                    updatedMargPlt.NeededSortName = SqlQueryService.GetStringFromDataReader(Reader, "PARC_NOM_TRI_OBLIGATOIRE");
                }

                if (Filter.UsedFields.Contains("PARC_IDT_PRINC"))
                {
                    updatedMargPlt.MainPlotId = SqlQueryService.GetGuidFromDataReader(Reader, "PARC_IDT_PRINC");
                }

                if (Filter.UsedFields.Contains("PARC_IDT_TYPECULT"))
                {
                    updatedMargPlt.CropKindId = SqlQueryService.GetIntFromDataReader(Reader, "PARC_IDT_TYPECULT");
                }

                if (Filter.UsedFields.Contains("PARC_CAMP"))
                {
                    // YearId comes from the PARC_CAMP column through GetInt32FromDataReader, and
                    // it goes into the int column of the same name in CreateDataTable.
                    updatedMargPlt.YearId = SqlQueryService.GetInt32FromDataReader(Reader, "PARC_CAMP");
                }

                // Id and SupportId are read without a UsedFields check, so the PlotDAL query must
                // always return PARC_IDT and PARC_SUPPORTID.
                updatedMargPlt.Id = SqlQueryService.GetGuidFromDataReader(Reader, "PARC_IDT");
                updatedMargPlt.SupportId = SqlQueryService.GetGuidFromDataReader(Reader, "PARC_SUPPORTID");
                margPlts.Add(updatedMargPlt);
            }

            return margPlts;
        }

        /// <summary>
        /// Populates the data table.
        /// </summary>
        /// <param name="plots">The plots.</param>
        /// <param name="dt">The data table.</param>
        public static void PopulateDataTable(List<EconomicMarginPlot> plots, DataTable dt)
        {
            // Rows.Add fills columns by position. The fifteen values here must stay in the exact
            // order of the fifteen columns in CreateDataTable, or values land in the wrong column
            // or fail type conversion. An empty list leaves the table with no rows.
            foreach (var plot in plots)
            {
                dt.Rows.Add(
                    plot.Name,
                    plot.CropName,
                    plot.Surface,
                    plot.CropYieldUnitConvFactor,
                    plot.CropYieldUnit,
                    plot.FarmName,
                    plot.RealVineFeetNumber,
                    plot.DeadVineFeetNumber,
                    plot.VarietyName,
                    plot.NeededSortName,
                    plot.MainPlotId,
                    plot.CropKindId,
                    plot.Id,
                    plot.SupportId,
                    plot.YearId);
            }
        }

        /// <summary>
        /// Creates the data table.
        /// </summary>
        /// <returns>The data table.</returns>
        public static DataTable CreateDataTable()
        {
            // The column list fixes both the names and the order that PopulateDataTable relies on.
            // The two vine feet count columns are typed decimal, so the DataTable converts the
            // values added there to decimal. Locale uses the current culture.
            return new DataTable
            {
                Locale = CultureInfo.CurrentCulture,
                Columns =
                {
                    { "PARC_NOM", typeof(string) },
                    { "PARC_NOMCULT", typeof(string) },
                    { "PARC_SURF", typeof(decimal) },
                    { "PARC_COEFF_UNITE_RDT_CULTURE", typeof(decimal) },
                    { "PARC_UNITE_RDT_CULTURE", typeof(string) },
                    { "PARC_NOMEXPLOIT", typeof(string) },
                    { "PARC_NBRE_PIEDS_REELS", typeof(decimal) },
                    { "PARC_NBRE_PIEDS_MORTS", typeof(decimal) },
                    { "PARC_VARIETE", typeof(string) },
                    { "PARC_NOM_TRI_OBLIGATOIRE", typeof(string) },
                    { "PARC_IDT_PRINC", typeof(System.Guid) },
                    { "PARC_IDT_TYPECULT", typeof(int) },
                    { "PARC_IDT", typeof(System.Guid) },
                    { "PARC_SUPPORTID", typeof(System.Guid) },
                    { "PARC_CAMP", typeof(int) }
                },
            };
        }
    }
}
