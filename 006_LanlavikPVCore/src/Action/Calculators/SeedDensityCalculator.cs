/*
 * Computes a seed density from the quantity sown and the worked surface, each first divided by its
 * unit conversion factor. Weight units are then scaled through Pmg, and other units by a seed
 * count per dose. Invalid inputs return 0 instead of throwing, and an optional final divisor
 * adjusts the result.
 */
using System;
using Lanlavik.PV.Common.List.Unit;

namespace Lanlavik.PV.Core.Action.Calculators
{
    public static class SeedDensityCalculator
    {
        public static decimal Execute(SeedDensityCalculatorParameters parameters)
        {
            decimal result = default;
            // A zero or negative factor or surface would divide by zero or be meaningless, so 0 is
            // returned.
            if (parameters.SeedUnitConversion <= 0 ||
                parameters.WorkedSurface <= 0 ||
                parameters.SurfaceUnitConversion <= 0)
                return 0;
            var seedUnitConversion = parameters.SeedUnitConversion * 1000;
            // For example, Quantity 100, SeedUnitConversion 1, WorkedSurface 2 and
            // SurfaceUnitConversion 1 give 100 / 1 / (2 / 1) = 50.
            var seedQuantityByHa = (parameters.Quantity / parameters.SeedUnitConversion) / 
                (parameters.WorkedSurface / parameters.SurfaceUnitConversion);
            if (parameters.SeedUnitKindsCode == Common.EnumHelperPV.StringValueOf(UnitKinds.Weight))
            {
                // Weight units need a positive Pmg as divisor; a missing or non-positive value
                // yields 0.
                if (!parameters.Pmg.HasValue || (parameters.Pmg.HasValue && parameters.Pmg.Value <= 0))
                    return 0;
                // With Pmg 40 the example gives 50 / 1 * 1000 / 40 * 1000 = 1,250,000.
                // SurfaceUnitConversion divides here a second time.
                result = seedQuantityByHa / (decimal)parameters.SurfaceUnitConversion * seedUnitConversion / parameters.Pmg.Value * 1000;
            }
            else
            {
                if (parameters.DoseSeedNumber <= 0)
                    return 0;
                // With DoseSeedNumber 80000 the example gives 50 / 1 * 80000 = 4,000,000.
                result = seedQuantityByHa / (decimal)parameters.SurfaceUnitConversion * parameters.DoseSeedNumber;
            }
            // A null or non-positive divisor leaves the result unchanged.
            if (parameters.OperationPMGUnitConversion.HasValue)
            {
                if (parameters.OperationPMGUnitConversion.Value > 0)
                    result /= parameters.OperationPMGUnitConversion.Value;
            }
            return result;
        }
    }

    /// <summary>
    /// Left at their defaults, the three conversion and surface fields are 0, so Execute returns 0.
    /// </summary>
    public sealed class SeedDensityCalculatorParameters
    {
        public string SeedUnitKindsCode
        {
            get;
            set;
        }
        public decimal SeedUnitConversion
        {
            get;
            set;
        }
        public decimal? Pmg
        {
            get;
            set;
        }
        public decimal WorkedSurface
        {
            get;
            set;
        }
        public decimal SurfaceUnitConversion
        {
            get;
            set;
        }
        public decimal Quantity
        {
            get;
            set;
        }
        public int DoseSeedNumber
        {
            get;
            set;
        }
        public decimal? OperationPMGUnitConversion
        {
            get;
            set;
        }
    }
}
