namespace Lanlavik.PV.Common
{
    /// <summary>The checks of <see cref="ParameterHelper"/> called on the parameter itself.</summary>
    public static class ParameterExtensions
    {
        /// <summary>Throws an ArgumentNullException naming <paramref name="parameterName"/> when the parameter is
        /// missing (null, "", Guid.Empty or an enum's Undefined), as <see cref="ParameterHelper.CheckNullParameter"/>.</summary>
        public static void CheckNullParameter(this object parameter, string parameterName)
        {
            ParameterHelper.CheckNullParameter(parameter, parameterName);
        }
    }
}
