namespace Lanlavik.PV.Common.Printing.WorkPlan
{
    /// <summary>The personal protective equipment a work plan asks for.</summary>
    public class PersonalProtectiveEquipmentParameter
    {
        public bool Goggles { get; set; }

        public bool RespiratorMask { get; set; }

        public bool Coverall { get; set; }

        public bool Gloves { get; set; }

        public bool Apron { get; set; }

        public bool Hood { get; set; }

        public bool Boots { get; set; }
    }
}
