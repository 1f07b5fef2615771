/*
 * Holds the function list with the current customer kind, configuration type and mobility mode, so
 * all four travel together as one object for rights calculation.
 */
using System.Collections.Generic;
using Lanlavik.ServiceModel.Configuration;
using Lanlavik.PV.Common;

namespace Lanlavik.PV.Common.Right
{
    /// <summary>
    /// Entité de paramètre pour le calcul des droits.
    /// </summary>
    internal class FunctionsFromComputedRightsCalculatorParameter
    {
		internal List<FunctionPV> Functions { get; set; }

        internal CustomerKind CurrentCustomerKind { get; set; }

        internal ConfigurationType CurrentConfigurationType { get; set; }
		public OrganismMobilityMode CurrentMobilityMode { get; set; }

    }
}
