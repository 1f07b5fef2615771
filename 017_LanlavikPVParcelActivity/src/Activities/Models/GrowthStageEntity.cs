using Lanlavik.PV.Shared.Entities;

namespace Lanlavik.PV.ParcelActivity.Activities.Models
{
    /// <summary>
    /// GrowthStage entity
    /// </summary>
    internal class GrowthStageEntity : IEntity
    {
        /// <summary>
        /// Primary key
        /// </summary>
        public Guid Id { get; set; }

        /// <summary>
        /// Domain pk
        /// </summary>
        public int DomainId { get; set; }

        /// <summary>
        /// Botanical species pk
        /// </summary>
        public int BotanicalSpeciesId { get; set; }

        /// <summary>
        /// Growth stage pk
        /// </summary>
        public Guid? NationalId { get; set; }

        /// <summary>
        /// Name
        /// </summary>
        public string? Name { get; set; }

        /// <summary>
        /// Code
        /// </summary>
        public string? Code { get; set; }

        /// <summary>
        /// Order of process
        /// </summary>
        public int GrowthStageOrder { get; set; }

        /// <summary>
        /// SIEX code
        /// </summary>
        public string? SIEXCode { get; set; }

        /// <summary>
        /// List of child stages
        /// </summary>
        public virtual ICollection<GrowthStageEntity> ChildGrowthStages { get; set; } = [];

        /// <summary>
        /// List of ActionSupport
        /// </summary>
        public virtual ICollection<ActionSupportEntity> ActionSupports { get; set; } = [];

        /// <summary>
        /// Parent stage
        /// </summary>
        public virtual GrowthStageEntity? ParentGrowthStage { get; set; }
    }
}
