using Lanlavik.PV.ParcelActivity.Activities.Enums;
using Lanlavik.PV.Shared.Entities;

namespace Lanlavik.PV.ParcelActivity.Activities.Models
{
    /// <summary>
    /// Action entity
    /// </summary>
    internal class ActionEntity : IEntity
    {
        /// <summary>
        /// Primary key
        /// </summary>
        public Guid Id { get; set; }

        /// <summary>
        /// Efficiency pk
        /// </summary>
        public int? EfficiencyId { get; set; }

        /// <summary>
        /// FarmGroup pk
        /// </summary>
        public Guid? FarmGroupId { get; set; }

        /// <summary>
        /// ActionStatus pk
        /// </summary>
        public ActionStatuses ActionStatusId { get; set; }

        /// <summary>
        /// Motivation pk
        /// </summary>
        public Guid? MotivationId { get; set; }

        /// <summary>
        /// Domain pk
        /// </summary>
        public int DomainId { get; set; }

        /// <summary>
        /// HarvestYear pk
        /// </summary>
        public Guid HarvestYearId { get; set; }

        /// <summary>
        /// Operation pk
        /// </summary>
        public Guid OperationId { get; set; }

        /// <summary>
        /// Order
        /// </summary>
        public int ActionOrder { get; set; }

        /// <summary>
        /// Starting date
        /// </summary>
        public DateTime? StartingDate { get; set; }

        /// <summary>
        /// Ending date
        /// </summary>
        public DateTime? EndingDate { get; set; }

        /// <summary>
        /// Duration
        /// </summary>
        public int? Duration { get; set; }

        /// <summary>
        /// Comment
        /// </summary>
        public string? Comment { get; set; }

        /// <summary>
        /// MotivationComment
        /// </summary>
        public string? MotivationComment { get; set; }

        /// <summary>
        /// DrenchVolume en m3/ha
        /// </summary>
        public decimal? DrenchVolume { get; set; }

        /// <summary>
        /// BurryingMode pk
        /// </summary>
        public Guid? BurryingModeId { get; set; }

        /// <summary>
        /// BurryingDelay pk
        /// </summary>
        public Guid? BurryingDelayId { get; set; }

        /// <summary>
        /// Is visible
        /// </summary>
        public short? IsVisible { get; set; }

        /// <summary>
        /// Advice pk
        /// </summary>
        public Guid? AdviceId { get; set; }

        /// <summary>
        /// Start time
        /// </summary>
        public int? StartTime { get; set; }

        /// <summary>
        /// Finish time
        /// </summary>
        public int? FinishTime { get; set; }

        /// <summary>
        /// Iso agriculture de précision
        /// </summary>
        public bool IsBellatroPreco { get; set; }

        /// <summary>
        /// Last moficiation date
        /// </summary>
        public DateTime? LastModificationUTCDate { get; set; }

        /// <summary>
        /// Agronomist third id
        /// </summary>
        public Guid? AgronomistThirdId { get; set; }

        /// <summary>
        /// AgronomicJustification
        /// </summary>
        public string? AgronomicJustification { get; set; }

        /// <summary>
        /// LastUserModificationUTCDate
        /// </summary>
        public DateTime? LastUserModificationUTCDate { get; set; }

        /// <summary>
        /// LastUserModificationUserId
        /// </summary>
        public Guid? LastUserModificationUserId { get; set; }

        /// <summary>
        /// Origin pk
        /// </summary>
        public int? ActionOriginId { get; set; }

        /// <summary>
        /// ActionWeather entity
        /// </summary>
        public virtual ActionWeatherEntity? ActionWeather { get; set; }

        /// <summary>
        /// List of ActionSupply
        /// </summary>
        public virtual ICollection<ActionSupplyEntity> ActionSupplies { get; set; } = [];

        /// <summary>
        /// List of ActionSupport
        /// </summary>
        public virtual ICollection<ActionSupportEntity> ActionSupports { get; set; } = [];
    }
}
