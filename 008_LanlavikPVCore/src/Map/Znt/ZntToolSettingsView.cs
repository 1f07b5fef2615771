/*
 * ZntToolSettings is a plain entity holding the SNA flag, and ZntToolSettingsView exposes that
 * flag through an entity value property so the settings module can bind and edit it.
 */
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;

namespace Lanlavik.PV.Core.Map.Znt
{
    public class ZntToolSettings
    {
        #region Properties
        /// <summary>
        /// Starts from the stored SNA setting when the settings module loads it.
        /// </summary>
        public bool HandleSna { get; set; }
        #endregion
    }

    public class ZntToolSettingsView : EntityViewBase<ZntToolSettings>
    {
        #region Dependency properties
        public static readonly EntityValueProperty<ZntToolSettings, ZntToolSettingsView, bool> HandleSnaProperty =
            new EntityValueProperty<ZntToolSettings, ZntToolSettingsView, bool>("HandleSna");
        #endregion

        #region Properties
        public bool HandleSna
        {
            get { return GetValue(HandleSnaProperty); }
            set { SetValue(HandleSnaProperty, value); }
        }
        #endregion
    }
}
