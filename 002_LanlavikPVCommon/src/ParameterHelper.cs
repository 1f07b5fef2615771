using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace Lanlavik.PV.Common
{
    /// <summary>
    /// Helper class for method argument exception.
    /// </summary>
    public static class ParameterHelper
    {
        /// <summary>
        /// Returns true when the parameter has a value. Null, "", Guid.Empty and an enum member
        /// named "Undefined" in any letter case count as missing.
        /// </summary>
        private static bool InternalCheckNullParameter(object parameter)
        {
            if (parameter == null)
            {
                return false;
            }

            if (parameter is string && object.Equals(parameter, string.Empty))
            {
                return false;
            }

            if (parameter is Guid && (Guid)parameter == Guid.Empty)
            {
                return false;
            }

            // The enum is matched by its name, not by its number, so any enum type with a member
            // named Undefined is treated the same way.
            if (parameter is Enum && Convert.ToString(parameter, CultureInfo.CurrentCulture).ToLower(CultureInfo.CurrentCulture) == "undefined")
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Method served to check the null argument on a method.
        /// </summary>
        /// <param name="parameter">variable to check.</param>
        /// <param name="parameterName">string equivalent of variable to check.</param>
        public static void CheckNullParameter(object parameter, string parameterName)
        {
            if (!InternalCheckNullParameter(parameter))
            {
                throw new ArgumentNullException(
                    string.Format(CultureInfo.CurrentCulture, ApplicationResources.Instance.GetString("Common.Message.NullParameterError"), parameterName));
            }
        }

        /// <summary>
        /// Checks the argument of a method that does not name it (the user rules' form).
        /// </summary>
        /// <param name="parameter">variable to check.</param>
        public static void CheckNullParameter(object parameter)
        {
            CheckNullParameter(parameter, nameof(parameter));
        }

        /// <summary>
        /// Check all parameters are not null or empty.
        /// </summary>
        /// <param name="parameter1">First parameter to check.</param>
        /// <param name="parameterName1">the name of the parameter1</param>
        /// <param name="parameter2">second parameter to check.</param>
        /// <param name="parameterName2">the name of the parameter2</param>
        public static void CheckNullAllParameters(object parameter1, string parameterName1, object parameter2, string parameterName2)
        {
            // Throws only when both parameters are missing; one of the two having a value is
            // enough.
            if (!InternalCheckNullParameter(parameter1) && !InternalCheckNullParameter(parameter2))
            {
                throw new ArgumentNullException(string.Format(CultureInfo.CurrentCulture, ApplicationResources.Instance.GetString("Common.Message.NullParametersError"), parameterName1, parameterName2));
            }
        }

        /// <summary>
        /// Check all parameters are not null or empty.
        /// </summary>
        /// <param name="parameters">Key</param>
        public static void CheckNullAllParameters(Dictionary<string, object> parameters)
        {
            // Throws only when every value is missing. An empty dictionary also throws, with an
            // empty list of names.
            bool parameterHasValue = false;
            foreach (KeyValuePair<string, object> item in parameters)
            {
                if (InternalCheckNullParameter(item.Value))
                {
                    parameterHasValue = true;
                    break;
                }
            }

            if (!parameterHasValue)
            {
                throw new ArgumentNullException(string.Format(CultureInfo.CurrentCulture, ApplicationResources.Instance.GetString("Common.Message.NullAllParametersError"), string.Join(", ", new List<string>(parameters.Keys).ToArray())));
            }
        }
    }
}
