namespace Lanlavik.PV.Common.Fertilizing
{
    /// <summary>A fertilization calculation method (PV.FertiMethod) as offered for a plot's element.</summary>
    public class FertiMethod
    {
        /// <summary>Code of the method (PV.FertiMethod.Code, see <see cref="FertiMethodCode"/>).</summary>
        public string MethodCode { get; set; }

        /// <summary>Id of the method (PV.FertiMethod.Id); empty while no method was found.</summary>
        public System.Guid MethodId { get; set; }

        /// <summary>Code of the main formula of the method (PV.FertiMethod.MainFormulaCode, see <see cref="FertiMainFormulaCode"/>).</summary>
        public string MainFormulaCode { get; set; }

        /// <summary>The element, crop, department and soil kind the method was looked up for.</summary>
        public FertiMainFormulaParameters FertiMethodParameters { get; set; }

        /// <summary>A copy of the method; the parameters it was looked up for are shared.</summary>
        public FertiMethod Clone()
        {
            return (FertiMethod)MemberwiseClone();
        }
    }
}
