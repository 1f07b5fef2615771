/*
 * Same pattern as other table descriptions, but the key column is "PhytoId" rather than "Id".
 */
namespace Lanlavik.PV.Core.Supply.Phyto
{
  public static class PhytoTableDescription
  {
    public const string PhytoTableName = "Phyto";
    public const string PhytoTableNameWithSchema = "PV." + PhytoTableName;
    public const string PhytoId = "PhytoId";
  }
}
