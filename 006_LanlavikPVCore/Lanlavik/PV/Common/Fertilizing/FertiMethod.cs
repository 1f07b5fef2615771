namespace Lanlavik.PV.Common.Fertilizing
{
    /// <summary>A fertilization calculation method (PV.FertiMethod) as offered for a plot's element.</summary>
    public class FertiMethod
    {
        /// <summary>Code of the method (PV.FertiMethod.Code, see <see cref="FertiMethodCode"/>).</summary>
        public string MethodCode { get; set; }
    }
}
