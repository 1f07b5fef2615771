namespace Lanlavik.PV.Common.Third.FarmLabor
{
    /// <summary>A kind of farm labor (PV_System.FarmLaborKind): its code and its label, read from the resources by
    /// the code; the work provider kind has the id 0.</summary>
    public class FarmLaborKind
    {
        public int Id { get; set; }

        public string Code { get; set; }

        public string Name { get; set; }
    }
}
