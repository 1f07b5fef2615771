/*
 * Order record holding a farm, a harvest year, console and growth-stage codes, up to four optional
 * delivery dates and the list of its fields.
 */
namespace Lanlavik.PV.Wanaka
{
    public class WanakaOrder
    {
        public Guid Id { get; set; }

        public Guid FarmId { get; set; }

        public int HarvestYear { get; set; }

        public int FarmChangeStatus { get; set; }

        public string? OfferCode { get; set; }

        public bool IsLodging { get; set; }

        public string? ConsoleBrandCode { get; set; }

        public string? ConsoleModelCode { get; set; }

        public string? ConsoleFileFormat { get; set; }

        public string? DesiredGrowthStageCode { get; set; }

        public DateTime? FirstDeliveryDate { get; set; }

        public DateTime? SecondDeliveryDate { get; set; }

        public DateTime? ThirdDeliveryDate { get; set; }

        public DateTime? FourthDeliveryDate { get; set; }

        public bool IsModified { get; set; }

        /// <summary>
        /// This starts as null despite its non-nullable type, and stays null until a caller assigns
        /// it.
        /// </summary>
        public List<WanakaOrderField> WanakaOrderFields { get; set; } = null!;
    }
}
