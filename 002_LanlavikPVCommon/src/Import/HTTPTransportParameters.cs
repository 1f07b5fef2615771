namespace Lanlavik.PV.Common.Import
{
    /// <summary>Settings of the HTTP transport: the query parameters sent to the platform.</summary>
    public class HTTPTransportParameters : TransportParametersBase
    {
        public string Parameters { get; set; }
    }
}
