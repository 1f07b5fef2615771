/*
 * Names the plot columns the queries read: the city id is text, while every other reference is a
 * nullable Guid.
 */
namespace Lanlavik.PV.Common.Model
{
    /// <summary>A plot (PV.Plot) as the queries name its columns.</summary>
    public class Plot
    {
        /// <summary>
        /// Text, as cadastral plots and islets also hold their city ids.
        /// </summary>
        public string CityId { get; set; }

        public System.Guid? CropId { get; set; }

        public System.Guid? FarmId { get; set; }

        public System.Guid? IsletId { get; set; }

        public System.Guid? OADFertilizingId { get; set; }

        public System.Guid? SupportId { get; set; }

        public System.Guid? VarietyId { get; set; }
    }
}
