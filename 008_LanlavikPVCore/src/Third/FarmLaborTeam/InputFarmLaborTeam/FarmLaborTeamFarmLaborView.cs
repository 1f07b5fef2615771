using Lanlavik.ComponentModel;
using Lanlavik.Data;
using Lanlavik.Windows;
using Lanlavik.PV.Common.Third.FarmLaborTeam;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;
using System;

namespace Lanlavik.PV.Core.Third.FarmLaborTeam.InputFarmLaborTeam
{
    /// <summary>
    /// View of a farm labor member of a team: the third chosen and, for the list (sorted on it), its name.
    /// </summary>
    public class FarmLaborTeamFarmLaborView : EntityViewBase<FarmLaborTeamFarmLabor>
    {
        #region Property descriptors

        public static readonly EntityValueProperty<FarmLaborTeamFarmLabor, FarmLaborTeamFarmLaborView, Guid> IdProperty = new EntityValueProperty<FarmLaborTeamFarmLabor, FarmLaborTeamFarmLaborView, Guid>("Id");

        #endregion

        #region Properties

        public Guid Id
        {
            get { return GetValue<Guid>(IdProperty); }
            set { SetValue<Guid>(IdProperty, value); }
        }

        /// <summary>Name of the farm labor (the third of <see cref="Id"/>, as the screen's third lookups load it); empty
        /// while none is chosen or it is not loaded.</summary>
        [DependOn(nameof(Id))]
        public string Name
        {
            get
            {
                if (GuidHelper.IsNullOrEmpty(Id) || Module == null)
                    return string.Empty;

                return Module.InstanceFor(LookupThirdDataProvider.Description).GetEntity(Id)?.Name ?? string.Empty;
            }
        }

        #endregion
    }
}
