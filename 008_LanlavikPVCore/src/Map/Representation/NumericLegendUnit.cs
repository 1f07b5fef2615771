/*
 * Holds a legend unit's id, name and symbol, with Id marked as the key and all three set only by
 * the constructors. A unit is either copied from a LookupUnit or built from explicit parts, as
 * NumericLegendHelper does for its composite units.
 */
using System;
using Lanlavik.PV.Common.List.Unit;
using Lanlavik.Data;
using Lanlavik.PV.Common;

namespace Lanlavik.PV.Core.Map.Representation
{
    public class NumericLegendUnit
    {
        #region Propriétés

        [Key]
        public Guid Id { get; private set; }

        public string Symbol { get; private set; }

        public string Name { get; private set; }

        #endregion

        #region Constructeur

        public NumericLegendUnit(Guid id, string name, string symbol)
        {
            this.Id = id;
            this.Name = name;
            this.Symbol = symbol;
        }

        public NumericLegendUnit(LookupUnit unit)
            : this(unit.Id, unit.Name, unit.Symbol)
        {
        }

        #endregion
    }
}
