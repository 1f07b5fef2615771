namespace Lanlavik.PV.Common.Right
{
    /// <summary>
    /// Ids of the functions the screens look up by the path of the input they guard.
    /// </summary>
    public static class HKeys
    {
        /// <summary>The functions of the inputs.</summary>
        public static class Action
        {
            /// <summary>The inputs.</summary>
            public static class Input
            {
                /// <summary>The people inputs.</summary>
                public static class Men
                {
                    /// <summary>The land lenders, external thirds: function 23, whose creation right the land lender
                    /// footer of the spreading units checks with it.</summary>
                    public const string LandLender = "23";
                }
            }
        }
    }
}
