/*
 * Exposes the farm filter's settings as a view holding a list of city ids and a Guid. Each wrapper
 * property reads and writes through GetValue and SetValue with its static descriptor.
 * FarmFilterView reaches this view through its read-only FarmFilterSettings reference.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using Lanlavik.Windows.Data.PropertyDescription;
using Lanlavik.PV.Core.BusinessFilter;
using Lanlavik.PV.Common.Third.Farm;


namespace Lanlavik.PV.Core.Third.Farm.FarmBusinessFilter
{
    /// <summary>
    /// The filter settings classes
    /// </summary>
    public class FarmFilterSettingsView : SettingsBaseView<FarmFilterSettings>
    {
        public IList<string> CityIds
        {
            get { return GetValue<IList<string>>(CityIdsProperty); }
            set { SetValue<IList<string>>(CityIdsProperty, value); }
        }

        public Guid ThirdId
        {
            get { return GetValue<Guid>(ThirdIdProperty); }
            set { SetValue<Guid>(ThirdIdProperty, value); }
        }

        public static readonly EntityInstanceProperty<FarmFilterSettings, FarmFilterSettingsView> FarmFilterSettingsViewInstance = new EntityInstanceProperty<FarmFilterSettings, FarmFilterSettingsView>();

        /// <summary>
        /// CityIds is list-valued, so it uses EntityListPrimitiveProperty, while the scalar ThirdId
        /// uses EntityValueProperty; each name string equals its wrapper property's name.
        /// </summary>
        public static readonly EntityListPrimitiveProperty<FarmFilterSettings, FarmFilterSettingsView, string> CityIdsProperty = new EntityListPrimitiveProperty<FarmFilterSettings, FarmFilterSettingsView, string>("CityIds");

        public static readonly EntityValueProperty<FarmFilterSettings, FarmFilterSettingsView, Guid> ThirdIdProperty = new EntityValueProperty<FarmFilterSettings, FarmFilterSettingsView, Guid>("ThirdId");
    }
}
