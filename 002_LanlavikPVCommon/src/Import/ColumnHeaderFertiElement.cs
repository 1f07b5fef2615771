namespace Lanlavik.PV.Common.Import
{
    /// <summary>An element (N, P, K, Ca, Mg, pH: its label) and the file's column that holds it.</summary>
    public class ColumnHeaderFertiElement
    {
        public string FertilizerElement { get; set; }

        public string ColumnHeader { get; set; }
    }
}
