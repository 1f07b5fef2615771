namespace Lanlavik.PV.Common
{
    /// <summary>
    /// A key column of a table row and its value, as text.
    /// </summary>
    public class TableKeyColumn
    {
        public string Name { get; set; }

        public string Value { get; set; }
    }
}
