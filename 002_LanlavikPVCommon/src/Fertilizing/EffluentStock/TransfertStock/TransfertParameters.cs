using System;

namespace Lanlavik.PV.Common.Fertilizing.EffluentStock.TransfertStock
{
    /// <summary>What the transfer of effluent stocks into supply entries asks for: the date the entries are made at.</summary>
    public class TransfertParameters
    {
        public DateTime? Date { get; set; }
    }
}
