namespace Lanlavik.PV.Common
{
    /// <summary>The conventions the lookup filters are built on.</summary>
    public static class GeneralFilterHelper
    {
        /// <summary>The loading level a lookup filter starts from by convention when its caller sets its own afterwards:
        /// the minimal one.</summary>
        public static LoadingLevel MinimalFilterConvention()
        {
            return LoadingLevel.Minimal;
        }
    }
}
