/*
 * Exposes default-aspect initialization as a service. A fresh BusinessResult is handed out, and
 * VariableAspectDalService is called with a null connect, so the DAL chooses the connection and
 * transaction option.
 */
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Map.Representation;
using Lanlavik.ServiceModel;

namespace Lanlavik.PV.Core.Map.Representation
{
    public class VariableAspectService : IVariableAspectService, IServiceBase
    {
        /// <summary>
        /// Initializes the variable aspects.
        /// </summary>
        /// <param name="businessResult">The business result.</param>
        public void InitializeVariableAspects(out BusinessResult businessResult)
        {
            businessResult = new BusinessResult();

            var dalService = new VariableAspectDalService();
            // The same instance is passed down, so any violations recorded during initialization
            // reach the caller through the out parameter.
            dalService.InitializeVariableAspects(null, businessResult);
        }
    }
}
