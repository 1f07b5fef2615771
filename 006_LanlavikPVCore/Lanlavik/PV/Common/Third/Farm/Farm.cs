using System.Collections.Generic;

namespace Lanlavik.PV.Common.Third.Farm
{
    /// <summary>A farm, a third party.</summary>
    public class Farm : Lanlavik.PV.Common.Third.Third
    {
        public FarmDescription Description { get; set; } = new FarmDescription();

        public List<Farmer> FarmerIds { get; set; }

        public FarmPERCollection FarmPERs { get; set; }

        public FarmBenefitCollection FarmBenefits { get; set; }

        public FarmPLVH FarmPLVH { get; set; }

        public List<OAD.FarmOAD> FarmOADs { get; set; }

        public List<Lanlavik.PV.Common.Characteristic.DataCharacteristic> DataCharacteristics { get; set; }

        public Cuaderno.CuadernoInfo CuadernoInfo { get; set; }

        /// <summary>The specifications (contracts) the farm takes part in, with its contract numbers.</summary>
        public List<FarmSpecification> Specifications { get; set; }
    }
}
