namespace Lanlavik.PV.Common
{
    /// <summary>
    /// A functionality of the product that the rights are given on, known by the id of its function. The equipment
    /// printer reads the equipment screen's ("30", the farm equipment form's function) and the equipment maintenance
    /// input's ("285", the right the maintenance module reads for its content).
    /// </summary>
    public sealed class PVRightFonctionnality
    {
        /// <summary>The equipment and its report.</summary>
        public static readonly PVRightFonctionnality EquipmentReport = new PVRightFonctionnality("30");

        /// <summary>The maintenance of the equipment.</summary>
        public static readonly PVRightFonctionnality EquipmentMaintenance = new PVRightFonctionnality("285");

        private PVRightFonctionnality(string functionId)
        {
            FunctionId = functionId;
        }

        /// <summary>The id of the function the rights are read on.</summary>
        public string FunctionId { get; }
    }
}
