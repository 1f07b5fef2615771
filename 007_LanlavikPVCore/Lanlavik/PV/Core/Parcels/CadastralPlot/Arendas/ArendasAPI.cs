namespace Lanlavik.PV.Core.Parcels.CadastralPlot.Arendas
{
    /// <summary>Error kinds of the calls to the Arendas contract service (number chosen past the other error kinds).</summary>
    public static class ArendasAPI
    {
        /// <summary>A page of plan numbers sent to the service came back in error: the import stops before saving.</summary>
        public const int UnexpectedError = 8001;
    }
}
