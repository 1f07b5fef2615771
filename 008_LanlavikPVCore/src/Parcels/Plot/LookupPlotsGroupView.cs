using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Common.Third.Farm;
using Lanlavik.PV.Core.Third.Farm;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;
using System;

namespace Lanlavik.PV.Core.Parcels.Plot
{
    /// <summary>
    /// Vue du groupe de parcelles.
    /// </summary>
    public class LookupPlotsGroupView : EntityViewBase<LookupPlotsGroup>
    {
        #region Fields

        public static readonly EntityValueProperty<LookupPlotsGroup, LookupPlotsGroupView, string> GroupProperty = new EntityValueProperty<LookupPlotsGroup, LookupPlotsGroupView, string>("Group");

        /// <summary>
        /// Part of the group identity together with Group: the same label under two farm groups
        /// gives two rows.
        /// </summary>
        public static readonly EntityValueProperty<LookupPlotsGroup, LookupPlotsGroupView, Guid> FarmGroupIdProperty = new EntityValueProperty<LookupPlotsGroup, LookupPlotsGroupView, Guid>("FarmGroupId");

        #endregion Fields

        #region Properties

        /// <summary>
        /// Obtient ou définit le libellé du groupe de parcelles.
        /// </summary>
        public string Group
        {
            get => this.GetValue(GroupProperty);
            set => this.SetValue(GroupProperty, value);
        }

        /// <summary>
        /// Obtient ou définit l'identifiant du groupe d'exploitation.
        /// </summary>
        public Guid FarmGroupId
        {
            get => this.GetValue(FarmGroupIdProperty);
            set => this.SetValue(FarmGroupIdProperty, value);
        }

        /// <summary>
        /// Obtient ou définit le nom du groupe d'exploitation.
        /// </summary>
        public string FarmGroupName
        {
            // Queries the provider on each read; returns null when the farm group is not found.
            get => this.Module.InstanceFor<LookupFarmGroupDataProvider>(LookupFarmGroupDataProvider.Description).GetEntity(this.FarmGroupId)?.Name;
        }

        #endregion Properties

        #region Methods

        /// <summary>
        /// Retourne le libellé du groupe de parcelles.
        /// </summary>
        public override string ToString() => this.Group;

        #endregion Methods
    }
}
