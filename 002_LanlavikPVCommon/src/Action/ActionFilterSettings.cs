using System;
using Lanlavik.PV.Common.Settings;

namespace Lanlavik.PV.Common.Action
{
    /// <summary>
    /// The action filter a user keeps (PV.ActionFilterSettings, per third or default): the statuses shown and the
    /// period kind with its dates, number of days or number of last actions.
    /// </summary>
    public class ActionFilterSettings : SettingsBase
    {
        public Guid? ThirdId { get; set; }

        public DateTime? StartingFilterDate { get; set; }

        public DateTime? EndingFilterDate { get; set; }

        public ActionStatuses ActionStatuses { get; set; }

        public int? ForNumberDays { get; set; }

        public ActionPeriodKinds ActionPeriodKinds { get; set; }

        public int? HarvestYearsDiffence { get; set; }

        public int? LastActions { get; set; }
    }
}
