/*
 * Holds the application's right identifiers as static read-only strings, one field per right, that
 * other code compares against. Because the fields are static readonly and not const, their values
 * are read at run time, so code built against this class sees a changed value without being
 * rebuilt.
 */
namespace Lanlavik.PV.Common.Right
{
  public static class RightsList
  {
    /// <summary>
    /// Values are numeric text, kept in ascending numeric order and all distinct; compare them as
    /// strings, since text order differs from numeric order ("111" sorts before "17" as text).
    /// </summary>
    public static readonly string PlotRight = "4";
    public static readonly string CompanyLaborRight = "17";
    public static readonly string FarmLaborRight = "21";
    public static readonly string IsletRight = "24";
    public static readonly string EquipmentCompanyRight = "29";
    public static readonly string EquipmentFarmGroupRight = "30";
    public static readonly string HarvestRight = "35";
    public static readonly string FertilizerFarmGroupRight = "41";
    public static readonly string FertilizerDomainRight = "42";
    public static readonly string SeedFarmGroupRight = "43";
    public static readonly string PhytoDomainRight = "44";
    public static readonly string SeedDomainRight = "45";
    public static readonly string TargetRight = "83";
    public static readonly string ActionRight = "99";
    public static readonly string OtherSupplyDomainRight = "111";
    public static readonly string OtherSupplyFarmGroupRight = "112";
    public static readonly string MapModuleRight = "114";
    public static readonly string FertiModuleRight = "125";
    public static readonly string PACAgriRight = "138";
    public static readonly string ManageEconomicRight = "143";
    public static readonly string ManageUsedConceptsRight = "217";
    public static readonly string MeteusRight = "255";
    public static readonly string UseInReadOnlyRight = "264";
    public static readonly string MapMobileRight = "271";
    public static readonly string SupplyStockMobileRight = "274";
    public static readonly string OADPrevilisRight = "278";
    public static readonly string MobileOnlyRight = "280";
    public static readonly string ManageFarmLaborAndEquipmentMobileRight = "281";
    public static readonly string ManageWeatherForecastsMobileRight = "282";
    public static readonly string SpotifarmLinkRight = "287";
    public static readonly string OADRIMproVinesRight = "301";
    public static readonly string OADPrevilisMobileRight = "302";
    public static readonly string OADMileosRight = "304";
    public static readonly string EasyTrackLinkRight = "305";
    public static readonly string CloseTraceabilityRight = "316";
    public static readonly string ManageDocumentRight = "321";
    /// <summary>
    /// A new right should take a value not already used above, or two names would match the same
    /// right.
    /// </summary>
    public static readonly string SeeAllActionsRight = "324";
  }
}
