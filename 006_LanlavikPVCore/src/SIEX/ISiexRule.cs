using System.Collections.Generic;
using Lanlavik.PV.Common.Third.FarmLabor;

namespace Lanlavik.PV.Core.SIEX
{
    /// <summary>
    /// SIEX rule service.
    /// </summary>
    public interface ISiexRule
    {
        /// <summary>
        /// Gets farmers identification string.
        /// </summary>
        /// <param name="farmers">Farmers.</param>
        /// <returns>The farmers identification string.</returns>
        string GetFarmersIdentification(IEnumerable<FarmLabor> farmers);
    }
}
