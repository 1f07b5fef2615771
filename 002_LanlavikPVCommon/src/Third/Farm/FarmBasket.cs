namespace Lanlavik.PV.Common.Third.Farm
{
    /// <summary>A farm of a farm group as the organism mobility wizard lists it.</summary>
    public class FarmBasket
    {
        public string Code { get; set; }

        public string CityName { get; set; }

        public string Name { get; set; }

        public string PACIdentification { get; set; }

        public string Siret { get; set; }
    }
}
