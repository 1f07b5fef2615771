namespace Lanlavik.PV.Common.Right
{
    /// <summary>The "CountrySolution" function: the country settings of the solution.</summary>
    public class CountryInfoFunction : FunctionPV
    {
        public CountryInfoFunction()
        {
            Id = "CountrySolution";
        }

        public UnitSystemKind UnitSystemKind { get; set; }

        public int ManagedCountryId { get; set; }
    }
}
