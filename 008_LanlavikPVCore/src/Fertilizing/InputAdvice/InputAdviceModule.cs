using Lanlavik.Data;
using Lanlavik.PV.Common.Advice;
using Lanlavik.PV.Core.Fertilizing.FertiGrassLandYieldCalculator;
using Lanlavik.PV.Core.UIEntityForm;

namespace Lanlavik.PV.Core.Fertilizing.InputAdvice
{
    /// <summary>
    /// The module of the advice screen (<see cref="InputAdviceForm"/>): the advices of the filter its business filter
    /// module holds.
    /// </summary>
    public class InputAdviceModule : PVModule<Lanlavik.PV.Common.Advice.Advice, AdviceView>
    {
        /// <summary>
        /// Creates the module on the business filter module whose filter its loads apply.
        /// </summary>
        /// <param name="businessFilterModule">The business filter module of the screen</param>
        public InputAdviceModule(AdviceBusinessFilterModule businessFilterModule)
        {
            BusinessFilterModule = businessFilterModule;
            BusinessFilterModule.HostModule = this;
        }

        /// <summary>
        /// Gets the business filter module of the screen, whose filter the loads apply.
        /// </summary>
        public AdviceBusinessFilterModule BusinessFilterModule { get; }

        /// <summary>
        /// Loads the advices of the business filter (with the module's default filter settings); false when the
        /// service reported an error.
        /// </summary>
        public bool LoadData()
        {
            AdviceFilter filter = BusinessFilterModule.CurrentEntity;
            filter.DefaultFilterSettings = DefaultFilter;
            BusinessResult<AdviceCollection> result = InstanceOf<IAdviceService>().LoadAdvices(filter);
            if (!CheckBusinessResult(result))
            {
                return false;
            }

            SetEntities(result.Value);
            return true;
        }
    }
}
