/*
 * Declares the long-running initialization steps: deleting a domain's initialization, optionally
 * with its table data, and preparing a domain from application info, a list of old instance names
 * and a new instance name.
 */
using Lanlavik.Data;

namespace Lanlavik.PV.Core.Initialization
{
    /// <summary>
    /// Contrat du service InitializationLongService
    /// </summary>
    public interface IInitializationLongService
    {
        void DeleteDomainInitialization(bool deleteDomainTableData, out BusinessResult businessResult);

        BusinessResult BeforeDomainInitialization(ApplicationDescription applicationInfo, string[] oldInstances, string newInstance);
    }
}
