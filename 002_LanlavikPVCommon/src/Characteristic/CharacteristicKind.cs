namespace Lanlavik.PV.Common.Characteristic
{
    /// <summary>Kind of value a user-defined characteristic holds.</summary>
    public enum CharacteristicKind
    {
        Undefined = 0,
        AlphaNumeric = 1,
        Numeric = 2,
        List = 3,
        NonBinary = 4,
        ItemApplication = 5,
        Text = AlphaNumeric,
        Date = 6,
        Logical = 7,
        Alphanumeric = AlphaNumeric,
        Boolean = Logical,
        /// <summary>A quality chosen in the list of the characteristic (the item id is stored).</summary>
        Quality = List,
        // Names the supply, fertilizing and economic screens use; numbers chosen past the others.
        ItemList = 8,
        Number = 9,
        String = 10
    }
}
