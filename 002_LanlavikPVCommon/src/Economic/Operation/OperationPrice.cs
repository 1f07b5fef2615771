using System;

namespace Lanlavik.PV.Common.Economic.Operation
{
    /// <summary>The price of an operation for a farm group and a harvest year (PV.OperationPrice): by hour, by surface or by piece work.</summary>
    public class OperationPrice
    {
        public Guid Id { get; set; }

        public Guid OperationId { get; set; }

        public Guid FarmGroupId { get; set; }

        public Guid HarvestYearId { get; set; }

        public Guid EconomicItemId { get; set; }

        public decimal? HourlyPrice { get; set; }

        public decimal? SurfacePrice { get; set; }

        /// <summary>The operation is paid by the piece (PieceWorkUnit, PieceWorkPrice).</summary>
        public bool PieceWorkPayement { get; set; }

        public string PieceWorkUnit { get; set; }

        public decimal? PieceWorkPrice { get; set; }

        public string OperationName { get; set; }

        public string FarmGroupName { get; set; }

        public string CategoryName { get; set; }

        /// <summary>The operation and farm group the price is for.</summary>
        public OperationPriceKey Key => new OperationPriceKey(OperationId, FarmGroupId);
    }
}
