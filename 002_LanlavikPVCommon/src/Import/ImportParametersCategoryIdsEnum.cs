namespace Lanlavik.PV.Common.Import
{
    /// <summary>The categories of import/export settings (IEParametersBase.CategoryId) the screens compare with: the settings
    /// of a function that is not the publisher's (category 2, as BORule sets it), which a customer domain manages itself.</summary>
    public static class ImportParametersCategoryIdsEnum
    {
        public const int Export = 2;
    }
}
