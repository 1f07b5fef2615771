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
        String = 10,
        // Names the List, Third, Analysis, Equipment, Right, Characteristic and Harvest screens give (aliases of the values
        // they mean, or numbers chosen past the others)
        ALPHANUMERIC_ANSWER = AlphaNumeric,
        CHOICE_LIST = List,
        ChoicesList = List,
        DecimalNumber = 11,
        ListVariable = List,
        NUMERIC = Numeric,
        YesNo = Logical,
        /// <summary>The plot screen's name of the decimal number characteristics.</summary>
        Float = DecimalNumber,
        /// <summary>The farm screen's name of the decimal number characteristics.</summary>
        Decimal = DecimalNumber
    }
}
