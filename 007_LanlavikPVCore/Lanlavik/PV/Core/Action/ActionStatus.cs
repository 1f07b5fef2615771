using System;
using Lanlavik.Data;

namespace Lanlavik.PV.Core.Action
{
    /// <summary>
    /// An action status as its table holds it (PV_System.ActionStatus: id, label, image, code), loaded by
    /// <see cref="ActionStatusDalService"/> and sent to the devices by the status synchronisations. The constants are
    /// the status ids the action services compare and query by: the numbers of
    /// <see cref="Lanlavik.PV.Common.ActionStatus"/>, the enum of the status ids the other parts name.
    /// </summary>
    public class ActionStatus
    {
        public const int Validated = (int)global::Lanlavik.PV.Common.ActionStatus.Validated;
        public const int Executed = (int)global::Lanlavik.PV.Common.ActionStatus.Realized;
        public const int Done = (int)global::Lanlavik.PV.Common.ActionStatus.Done;
        public const int Planned = (int)global::Lanlavik.PV.Common.ActionStatus.Planned;
        public const int Scheduled = (int)global::Lanlavik.PV.Common.ActionStatus.Planned;
        public const int Advised = (int)global::Lanlavik.PV.Common.ActionStatus.Advised;

        [Key]
        public int Id { get; set; }

        public string Name { get; set; }

        public Guid ImageId { get; set; }

        public string Code { get; set; }
    }
}
