#region

using System.Text;
using Lanlavik.ServiceModel.Configuration;

#endregion

namespace Lanlavik.PV.Core.Mobility
{
    /// <summary>
    ///     Gets the server synchro versions range.
    /// </summary>
    public class GetServerSynchroVersionsRange : MobileServiceBase<string, string>
    {
        /// <summary>
        ///     Runs the specified parameter.
        /// </summary>
        /// <param name="param">The parameter.</param>
        /// <returns></returns>
        public override string Run(string param)
        {
            var stbreturn = new StringBuilder();
            // The same configured version is written as both bounds, so the range always holds one
            // version, e.g. "5-5".
            stbreturn.Append(ConfigurationDeployment.ApplicationInformations.MobileSynchroVersion);
            stbreturn.Append("-");
            stbreturn.Append(ConfigurationDeployment.ApplicationInformations.MobileSynchroVersion);
            return stbreturn.ToString();
        }
    }
}
