/*
 * Supplies the SettingsId Guid shared by the settings views, generic over the settings entity type
 * T, which must derive from SettingsBase. The map domain, map and user settings views derive from
 * it and add their own descriptors on top.
 */
using Lanlavik.PV.Common.Settings;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;
using System;
using Lanlavik.Data;

namespace Lanlavik.PV.Core.Settings.InputMapSettings
{
    public class SettingsBaseView<T> : EntityViewBase<T> where T : SettingsBase
    {
        public static readonly EntityInstanceProperty<T, SettingsBaseView<T>> SettingsBaseViewInstance = new EntityInstanceProperty<T, SettingsBaseView<T>>();

        #region "Properties"
        public static readonly EntityValueProperty<T, SettingsBaseView<T>, Guid> SettingsIdProperty = new EntityValueProperty<T, SettingsBaseView<T>, Guid>("SettingsId");
        public Guid SettingsId
        {
            get { return GetValue(SettingsIdProperty); }
            set { SetValue(SettingsIdProperty, value); }
        }
        #endregion

    }
}
