/*
 * Implements IBusinessFilterModule for any entity type. The filter settings module is created up
 * front, and ClearFilter, LoadFilter, SaveFilter and DefaultFilterSettingsChanged are empty, so
 * calling them does nothing.
 */
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Core.Settings;
using Lanlavik.PV.Core.UIEntityForm;
using Lanlavik.Windows.Data;

namespace Lanlavik.PV.Core.BusinessFilter
{
    public class GenericBusinessFilterModule<TEntity> : UIItemModule<TEntity, EntityViewBase<TEntity>>, IBusinessFilterModule where TEntity : class
    {
        public InputDefaultFilterSettingsModule DefaultFilterSettingsModule { get; set; }

        public GenericBusinessFilterModule()
        {
            // The cast picks the constructor overload that takes an ISettingsService, passing
            // null.
            DefaultFilterSettingsModule = new InputDefaultFilterSettingsModule((ISettingsService) null);
        }

        public void ClearFilter()
        {

        }

        public void DefaultFilterSettingsChanged(DefaultFilterSettings defaultFilterSettings)
        {

        }

        public void LoadFilter()
        {

        }
        

        public void SaveFilter()
        {

        }

        public IPVModule HostModule { get; set; }
    }
}
