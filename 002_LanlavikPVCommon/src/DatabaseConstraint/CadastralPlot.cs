/*
 * Names the foreign keys of table CadastralPlot for exact comparison with a reported constraint
 * name; each value repeats its constant's name.
 */
namespace Lanlavik.PV.Common.DatabaseConstraint
{
    /// <summary>Constraints of the table CadastralPlot, named as a SQL violation reports them (SqlBusinessViolation.ConstraintName).</summary>
    public static class CadastralPlot
    {
        public const string FK_CadastralPlot_City_CityId = "FK_CadastralPlot_City_CityId";
        public const string FK_CadastralPlot_Farm_FarmId = "FK_CadastralPlot_Farm_FarmId";
        /// <summary>
        /// Both harvest-year keys point at HarvestYear; only the column, EndingHarvestYearId or
        /// StartingHarvestYearId, tells which one failed.
        /// </summary>
        public const string FK_CadastralPlot_HarvestYear_EndingHarvestYearId = "FK_CadastralPlot_HarvestYear_EndingHarvestYearId";
        public const string FK_CadastralPlot_HarvestYear_StartingHarvestYearId = "FK_CadastralPlot_HarvestYear_StartingHarvestYearId";
        public const string FK_CadastralPlot_Third_OwnerId = "FK_CadastralPlot_Third_OwnerId";
    }
}
