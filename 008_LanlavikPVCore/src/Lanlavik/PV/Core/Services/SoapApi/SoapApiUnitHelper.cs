namespace Lanlavik.PV.Core.Services.SoapApi
{
    /// <summary>
    /// The values the SOAP API gives a unit (and the list entries that follow its states): a hidden entry is kept with its
    /// IsVisible flag at 0, as the lists store it.
    /// </summary>
    public static class SoapApiUnitHelper
    {
        /// <summary>The states of an entry, as its IsVisible flag stores them.</summary>
        public static class UnitState
        {
            public const short Hidden = 0;
        }
    }
}
