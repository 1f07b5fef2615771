/*
 * Groups the domain-level and user-level map settings views under one view over MapSettings, so
 * callers reach both through a single object. Both references are read-only: GetValue through the
 * reference descriptors returns the child views, and there is no setter to swap them. Edits
 * therefore go through the child views' own setters.
 */
using Lanlavik.PV.Common.Settings;
using Lanlavik.Windows.Data.PropertyDescription;
using Lanlavik.Data;

namespace Lanlavik.PV.Core.Settings.InputMapSettings
{
    public class MapSettingsView : SettingsBaseView<MapSettings>
    {
        public static readonly EntityInstanceProperty<MapSettings, MapSettingsView> MapSettingsViewInstance
            = new EntityInstanceProperty<MapSettings, MapSettingsView>();

        #region "Properties"
        /// <summary>
        /// The string passed to each reference descriptor matches the name of the property that
        /// reads it.
        /// </summary>
        public static readonly EntityReferenceProperty<MapSettings, MapSettingsView, MapDomainSettings, MapDomainSettingsView> MapDomainSettingsProperty
            = new EntityReferenceProperty<MapSettings, MapSettingsView, MapDomainSettings, MapDomainSettingsView>("MapDomainSettings");
        public MapDomainSettingsView MapDomainSettings
        {
            get { return GetValue(MapDomainSettingsProperty); }
        }
        #endregion

        #region "Properties"
        public static readonly EntityReferenceProperty<MapSettings, MapSettingsView, MapUserSettings, MapUserSettingsView> MapUserSettingsProperty
            = new EntityReferenceProperty<MapSettings, MapSettingsView, MapUserSettings, MapUserSettingsView>("MapUserSettings");
        public MapUserSettingsView MapUserSettings
        {
            get { return GetValue(MapUserSettingsProperty); }
        }
        #endregion

        public MapSettingsView()
        {
        }
    }
}
