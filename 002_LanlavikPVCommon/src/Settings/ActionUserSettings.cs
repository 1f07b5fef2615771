using System;
using Lanlavik.PV.Common.Action;

namespace Lanlavik.PV.Common.Settings
{
    /// <summary>
    /// Action settings of a user (PV.ActionUserSettings): the starting date a new action gets, whether unlicensed
    /// products and targets are shown, whether phyto doses are filled in, the amount kind shown, and the user's
    /// Meteus account (PV.MeteusSettings, null when none is stored).
    /// </summary>
    public class ActionUserSettings : SettingsBase
    {
        public Guid Id { get; set; }

        public Guid ThirdId { get; set; }

        public DefaulStartingDate DefaultStartingDate { get; set; }

        public short IsUnlicensedPhytoShowed { get; set; }

        public short IsUnlicensedTargetShowed { get; set; }

        public short IsPhytoDoseInitialized { get; set; }

        public int AmountKindId { get; set; }

        public MeteusSettings MeteusSettings { get; set; }
    }
}
