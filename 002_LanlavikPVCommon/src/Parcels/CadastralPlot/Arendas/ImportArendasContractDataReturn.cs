using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Parcels.CadastralPlot.Arendas
{
    /// <summary>A rent (Arendas) contract imported for a cadastral plot: the plot, the contract number and its address.</summary>
    public class ImportArendasContractDataReturn
    {
        public Guid Id { get; set; }

        public string ContractNumber { get; set; }

        public string ContractUrl { get; set; }
    }
}
