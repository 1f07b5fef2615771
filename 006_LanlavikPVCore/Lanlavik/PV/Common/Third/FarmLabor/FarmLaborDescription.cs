namespace Lanlavik.PV.Common.Third.FarmLabor
{
    /// <summary>Description of a farm labor.</summary>
    public class FarmLaborDescription
    {
        /// <summary>Personal identification number.</summary>
        public string Identification { get; set; }
    }
}
