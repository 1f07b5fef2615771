namespace Lanlavik.PV.Common.Prophyl
{
    /// <summary>A business error in the Prophyl API's 422 answer (an object whose properties each hold a list of them).</summary>
    public class ProphylBusinessError
    {
        public string Code { get; set; }

        public string Message { get; set; }
    }
}
