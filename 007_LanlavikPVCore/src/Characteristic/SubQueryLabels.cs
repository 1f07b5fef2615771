/*
 * Holds four strings naming a table and its key columns.
 */
namespace Lanlavik.PV.Core.Characteristic
{
  internal struct SubQueryLabels
  {
    public string TableName;
    public string TableKey;
    public string TableDataKey;
    public string BotanicalSpeciesTableKey;
  }
}
