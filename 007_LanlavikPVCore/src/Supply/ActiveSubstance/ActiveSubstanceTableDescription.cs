/*
 * Table name constants; the schema-qualified name is built at compile time as "PV." plus the table
 * name, giving "PV.ActiveSubstance".
 */
namespace Lanlavik.PV.Core.Supply.ActiveSubstance
{
  public static class ActiveSubstanceTableDescription
  {
    public const string ActiveSubstanceTableName = "ActiveSubstance";
    public const string ActiveSubstanceTableNameWithSchema = "PV." + ActiveSubstanceTableName;
    public const string ActiveSubstanceId = "Id";
  }
}
