using Lanlavik.PV.ParcelActivity.Fields.Models;
using Lanlavik.PV.Shared.Entities;

namespace Lanlavik.PV.ParcelActivity.Activities.Models
{
    /// <summary>
    /// Support entity
    /// </summary>
    internal class SupportEntity : IEntity
    {
        /// <summary>
        /// Primary key
        /// </summary>
        public Guid Id { get; set; }

        /// <summary>
        /// SupportKind pk
        /// </summary>
        public int SupportKindId { get; set; }

        /// <summary>
        /// Domain pk
        /// </summary>
        public int DomainId { get; set; }

        /// <summary>
        /// List of ActionSupport
        /// </summary>
        public virtual ICollection<ActionSupportEntity> ActionSupports { get; set; } = [];

        /// <summary>
        /// List of Plot
        /// </summary>
        public virtual ICollection<PlotEntity> Plots { get; set; } = [];
    }
}
