using System.Collections.Generic;
using Lanlavik.PV.Common.Robot.DataManipulator;
using Lanlavik.PV.Core.Robot.Log;

namespace Lanlavik.PV.Core.Robot
{
    /// <summary>
    /// Service du robot de manipulation de données.
    /// </summary>
    public class DataManipulatorService : IDataManipulatorService
    {
        /// <summary>
        /// Exécute le robot de manipulation de données.
        /// </summary>
        /// <param name="parameters">Paramètres.</param>
        /// <returns>Résultat métier.</returns>
        public Data.BusinessResult Execute(IEnumerable<DataManipulatorParam> parameters)
        {
            // A new result and logger are created on each call, so separate calls share no state
            // or exclusion lists.
            var manager = new DataManipulatorManager
            {
                BR = new Data.BusinessResult(),
                Logger = new SimpleLogger()
            };
            manager.Params.AddRange(parameters);
            // Failures are reported through the returned result; the argument checks in the
            // copiers can still throw.
            manager.Execute();

            return manager.BR;
        }
    }
}
