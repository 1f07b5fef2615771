// Stand-in for the maker's framework enum Lanlavik.Data.PlotActionSupportSupplyCalculatedPropertyColumn: the columns of the
// density table of a supply of an action on a plot (the calculated properties), by their index in the table's rows.
namespace Lanlavik.Data
{
    public enum PlotActionSupportSupplyCalculatedPropertyColumn
    {
        /// <summary>The name of the supply's unit.</summary>
        UnitName = 0,

        /// <summary>The size of the supply's unit (its packaging content).</summary>
        UnitSize = 1,

        /// <summary>The packaging unit of a batch (NULL when the supply has none).</summary>
        NumberOfBatch = 2,

        /// <summary>The quantity in the product's PV unit.</summary>
        QuantityInSaUnit = 3,

        /// <summary>The quantity in the product's unit by batch.</summary>
        QuantityInProductUnitByLot = 4,

        /// <summary>The id of the supply's category.</summary>
        SupplyCategory = 5,

        /// <summary>The number of batches.</summary>
        BatchNumberOfUnit = 6,

        /// <summary>The conversion of the unit (NULL when the unit has none).</summary>
        ConversionUnit = 7
    }
}
