/*
 * Declares one initialisation call for variable aspects, which reports its outcome through an out
 * BusinessResult rather than a return value.
 */
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Map.Representation;
using Lanlavik.ServiceModel;

namespace Lanlavik.PV.Core.Map.Representation
{
    /// <summary>
    /// Contrat du service VariableAspectService
    /// </summary>
    public interface IVariableAspectService
    {
        void InitializeVariableAspects(out BusinessResult businessResult);
    }
}
