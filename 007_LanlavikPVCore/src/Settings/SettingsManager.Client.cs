using System;
using System.Collections.Generic;
using Lanlavik.Data;
using Lanlavik.PV.Common.Settings;
using Lanlavik.ServiceModel;

namespace Lanlavik.PV.Core.Settings
{
    /// <summary>
    /// The client's side of the settings: the settings of every kind at the client's setting mode, read from the settings
    /// service at the first need, then kept until they are updated or reset.
    /// </summary>
    public static partial class SettingsManager
    {
        private static readonly object _clientSettingsLock = new object();
        private static Dictionary<Type, SettingsBase> _clientSettings;

        /// <summary>The level the client's settings are read at (the client's setting mode, Global as PVContextManager's).</summary>
        public static PVContextLevel ClientSettingMode { get; set; } = PVContextLevel.Global;

        /// <summary>The settings of that kind as the client holds them; null when the service gave none of that kind.</summary>
        public static T GetSettings<T>() where T : SettingsBase
        {
            lock (_clientSettingsLock)
            {
                if (_clientSettings == null)
                {
                    _clientSettings = new Dictionary<Type, SettingsBase>();
                    List<SettingsBase> settings = ServiceProviderHelper<ISettingsService>.Instance.LoadSettings(ClientSettingMode, out BusinessResult businessResult);
                    if (businessResult.HasViolations())
                    {
                        _clientSettings = null;
                        throw new BusinessResultException(businessResult);
                    }
                    foreach (SettingsBase item in settings)
                    {
                        if (item != null)
                            _clientSettings[item.GetType()] = item;
                    }
                }
                return _clientSettings.TryGetValue(typeof(T), out SettingsBase value) ? (T)value : null;
            }
        }

        /// <summary>Keeps those settings (saved by the user) as the client's settings of their kind.</summary>
        public static void UpdateSettings<T>(T settings) where T : SettingsBase
        {
            lock (_clientSettingsLock)
            {
                if (_clientSettings == null)
                    _clientSettings = new Dictionary<Type, SettingsBase>();
                _clientSettings[settings.GetType()] = settings;
            }
        }

        /// <summary>
        /// Saves the default filter at that level through the settings service, its violations added to
        /// <paramref name="result"/>; once saved it is the client's default filter. <paramref name="changedFilters"/> tells
        /// which parts of it the change touches (farms, departments, harvest year...).
        /// </summary>
        public static void SaveDefaultFilterSettings(DefaultFilterSettings filter, PVContextLevel level, ChangedFilters changedFilters, BusinessResult result)
        {
            ServiceProviderHelper<ISettingsService>.Instance.SaveDefaultFilter(filter, level, out BusinessResult saveResult);
            if (saveResult != null)
                result.Merge(saveResult);
            if (saveResult == null || !saveResult.HasViolations())
                UpdateSettings(filter);
        }

        /// <summary>Forgets the settings held: the next need reads them again from the service.</summary>
        public static void ResetSettings()
        {
            lock (_clientSettingsLock)
            {
                _clientSettings = null;
            }
        }
    }
}
