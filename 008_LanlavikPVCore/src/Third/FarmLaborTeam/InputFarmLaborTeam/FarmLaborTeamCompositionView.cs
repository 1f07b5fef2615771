/*
 * Exposes one team composition for a harvest year as a bindable view: a harvest-year identifier
 * and a list of farm-labor child views, each reached through a static property descriptor that the
 * base view's GetValue and SetValue use to read and write the underlying entity.
 */
using Lanlavik.PV.Common.Third.FarmLaborTeam;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;
using System;

namespace Lanlavik.PV.Core.Third.FarmLaborTeam.InputFarmLaborTeam
{
    /// <summary>
    /// View of the composition of a team for a harvest year: the harvest year and the farm labors who make up the team.
    /// </summary>
    public class FarmLaborTeamCompositionView : EntityViewBase<FarmLaborTeamComposition>
    {
        #region Property descriptors

        public static readonly EntityValueProperty<FarmLaborTeamComposition, FarmLaborTeamCompositionView, Guid> HarvestYearIdProperty = new EntityValueProperty<FarmLaborTeamComposition, FarmLaborTeamCompositionView, Guid>("HarvestYearId");

        public static readonly EntityListProperty<FarmLaborTeamComposition, FarmLaborTeamCompositionView, FarmLaborTeamFarmLabor, FarmLaborTeamFarmLaborView> FarmLaborsProperty = new EntityListProperty<FarmLaborTeamComposition, FarmLaborTeamCompositionView, FarmLaborTeamFarmLabor, FarmLaborTeamFarmLaborView>("FarmLabors");

        #endregion

        #region Properties

        public Guid HarvestYearId
        {
            get { return GetValue<Guid>(HarvestYearIdProperty); }
            set { SetValue<Guid>(HarvestYearIdProperty, value); }
        }

        /// <summary>
        /// Only a getter is given, so the list view object stays the same and callers change the
        /// team's members by editing that list rather than by assigning a new one.
        /// </summary>
        public ListView<FarmLaborTeamFarmLaborView> FarmLabors
        {
            get { return GetValue<ListView<FarmLaborTeamFarmLaborView>>(FarmLaborsProperty); }
        }

        #endregion
    }
}
