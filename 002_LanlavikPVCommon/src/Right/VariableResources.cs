namespace Lanlavik.PV.Common.Right
{
    /// <summary>
    /// Ids of the functions some screens check by the job they guard.
    /// </summary>
    public static class VariableResources
    {
        /// <summary>The creation of the external third a footer adds (the land lender of the grouped spreading units):
        /// function 23, the external thirds' one.</summary>
        public const string FunctionIdCreateEntity = "23";
    }
}
