/*
 * Exposes a domain-level map settings entity through a view with two editable values, a nullable
 * spatial reference system id and a ThirdId Guid. Each value is read and written through GetValue
 * and SetValue with its static property descriptor, and SettingsId comes from SettingsBaseView.
 * MapSettingsView reaches this view through its MapDomainSettings reference.
 */
using Lanlavik.PV.Common.Settings;
using Lanlavik.Windows.Data.PropertyDescription;
using System;
using Lanlavik.PV.Common.Entities;
using Lanlavik.Data;

namespace Lanlavik.PV.Core.Settings.InputMapSettings
{
    public class MapDomainSettingsView : SettingsBaseView<MapDomainSettings>
    {
        public static readonly EntityInstanceProperty<MapDomainSettings, MapDomainSettingsView> MapDomainSettingsViewInstance
            = new EntityInstanceProperty<MapDomainSettings, MapDomainSettingsView>();

        #region "Properties"
        /// <summary>
        /// The int? type lets the view hold an empty value and write it back unchanged, instead of
        /// forcing a number.
        /// </summary>
        public static readonly EntityValueProperty<MapDomainSettings, MapDomainSettingsView, int?> SpatialRefSystemIdProperty
            = new EntityValueProperty<MapDomainSettings, MapDomainSettingsView, int?>("SpatialRefSystemId");
        public int? SpatialRefSystemId
        {
            get { return GetValue(SpatialRefSystemIdProperty); }
            set { SetValue(SpatialRefSystemIdProperty, value); }
        }
        #endregion

        #region "Properties"
        public static readonly EntityValueProperty<MapDomainSettings, MapDomainSettingsView, Guid> ThirdIdProperty
            = new EntityValueProperty<MapDomainSettings, MapDomainSettingsView, Guid>("ThirdId");
        public Guid ThirdId
        {
            get { return GetValue(ThirdIdProperty); }
            set { SetValue(ThirdIdProperty, value); }
        }
        #endregion

        public MapDomainSettingsView()
        {
        }
    }
}
