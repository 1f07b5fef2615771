namespace Lanlavik.PV.Common.Right
{
    /// <summary>
    /// Ids of the functions (rights) known by their name, by the screen area they belong to.
    /// </summary>
    public static class FunctionsPV
    {
        /// <summary>The functions of the thirds.</summary>
        public static class Third
        {
            /// <summary>The external thirds (land lenders among them): function 23, whose creation right the third lookups check.</summary>
            public const string ModificationOfA3PW3W = "23";

            /// <summary>The farm's own thirds: function 21, whose creation right the third lookup checks.</summary>
            public const string ModificationOfA2A5 = "21";
        }

        /// <summary>The functions of the cities.</summary>
        public static class CityManagement
        {
            /// <summary>The cities: function 31, whose creation right the city lookups and the plots' city legend check.</summary>
            public const string ModificationOfA3VW3V = "31";
        }
    }
}
