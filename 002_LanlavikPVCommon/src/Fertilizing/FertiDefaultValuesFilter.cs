namespace Lanlavik.PV.Common.Fertilizing
{
    /// <summary>Filter of the default values of the fertilization (by city).</summary>
    public class FertiDefaultValuesFilter : Lanlavik.PV.Common.BusinessFilter.FilterBase
    {
        public System.Guid? CityId { get; set; }
    }
}
