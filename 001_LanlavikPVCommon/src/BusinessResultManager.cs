using System.Globalization;
using System.Text;
using System.Windows;
using Lanlavik.Data;

namespace Lanlavik.PV.Common
{
    /// <summary>
    /// Manager that has everything needed to manage results returned by services in client side
    /// </summary>
    public static class BusinessResultManager
    {
        /// <summary>
        /// Display business result messages using MessageBox
        /// </summary>
        public static void DisplayBusinessResultMessages(Data.BusinessResult businessResult)
        {
            // Only reaches the message box when the result has at least one violation; a result
            // without violations shows nothing.
            if (businessResult.HasViolations())
            {
                DisplayBusinessResultMessages(businessResult.AllViolations());
            }
        }

        /// <summary>
        /// Get the message in <paramref name="errors"/>.
        /// </summary>
        /// <param name="errors">The business violation collection.</param>
        /// <returns></returns>
        public static string GetBusinessResultMessages(Data.BusinessViolationCollection errors)
        {
            // Each violation adds one line ending in "\n", so the text for two violations is
            // "first\nsecond\n" and an empty or null collection gives an empty string.
            var messages = new StringBuilder();
            if (errors.IsNotNullOrEmpty())
            {
                // Only the first resource id of each violation is used for the lookup.
                foreach (var postValidationError in errors)
                {
                    //try to fetch the resource in application resources
                    string errorMessage = Lanlavik.ApplicationResources.Instance.GetString(postValidationError.IdResource[0]);

                    //if we do not find the resource, try to fill the resource by the one of the framework
                    if (errorMessage == postValidationError.IdResource[0])
                    {
                        // The application resources are read first, and a lookup that comes back
                        // equal to the id is taken as not found there; only then are the framework
                        // resources tried.
                        errorMessage = FrameworkResources.Instance.GetString(postValidationError.IdResource[0]);
                    }

                    // The message is formatted only when arguments exist, so a resource text
                    // holding braces but no arguments is shown as it stands.
                    if (postValidationError.Arguments != null && postValidationError.Arguments.Length > 0)
                    {
                        // Formatting uses the invariant culture, so numbers and dates in the
                        // arguments do not follow the user's regional settings.
                        errorMessage = string.Format(CultureInfo.InvariantCulture, errorMessage, postValidationError.Arguments);
                    }
                    messages.Append(errorMessage + "\n");
                }
            }
            return messages.ToString();
        }

        /// <summary>
        /// Get the message in <paramref name="businessResult"/>.
        /// </summary>
        /// <param name="businessResult">The business result.</param>
        /// <returns></returns>
        public static string GetBusinessResultMessages(Data.BusinessResult businessResult)
        {
            return GetBusinessResultMessages(businessResult.AllViolations());
        }

        /// <summary>
        /// Display the message collection in a message box depending on violations.
        /// Actually, title message box is changed for unicity and required violations
        /// </summary>
        /// <param name="errors">The business violation collection.</param>
        public static void DisplayBusinessResultMessages(Data.BusinessViolationCollection errors)
        {            
            // A null or empty collection shows no message box.
            if (errors != null && errors.Count > 0)
            {
                string titleMessageBox = string.Empty;
                string messageBox = GetBusinessResultMessages(errors);
                // The title depends on the error kind only when there is exactly one violation;
                // any other kind of single violation keeps the empty title.
                if (errors.Count == 1)
                {
                    if (errors[0].ErrorKind == Data.BusinessErrorKindsPV.FieldRef.Unicity)
                    {
                        titleMessageBox = Lanlavik.ApplicationResources.Instance.GetString("Common.Message.UnicityErrorMessageTitle");
                    }
                    if (errors[0].ErrorKind == Data.BusinessErrorKindsPV.FieldRef.Required)
                    {
                        titleMessageBox = Lanlavik.ApplicationResources.Instance.GetString("Common.Message.RequiredErrorMessageTitle");
                    }
                    if (errors[0].ErrorKind == Data.BusinessErrorKindsPV.FieldRef.Consistency)
                    {
                        titleMessageBox = Lanlavik.ApplicationResources.Instance.GetString("Common.Message.ConsistencyErrorMessageTitle");
                    }
                }
                else
                {
                    // Several violations always share the generic errors title, whatever their
                    // kinds.
                    titleMessageBox = Lanlavik.ApplicationResources.Instance.GetString("Common.Message.ErrorsMessageTitle");
                }
                MessageBox.Show(messageBox,
                                titleMessageBox,
                                MessageBoxButton.OK,
                                MessageBoxImage.Exclamation);
            }
        }

        /// <summary>
        /// Removes the violation set for the property <paramref name="propertyName"/> and the level <paramref name="businessViolationLevel"/> in the business result.
        /// </summary>
        /// <param name="businessResult">The business result.</param>
        /// <param name="propertyName">Name of the property.</param>
        /// <param name="businessViolationLevel">The level of violation.</param>
        public static Data.BusinessResult CleanBusinessResultViolations(Data.BusinessResult businessResult, string propertyName, Data.BusinessViolationLevel businessViolationLevel)
        {
            // Only violations on child entities, three levels below the result, are searched;
            // violations on the top-level entities' own properties are left as they are.
            foreach (var entityRef in businessResult.EntitiesRef)
            {
                foreach (var propertyRef in entityRef.PropertiesRef)
                {
                    foreach (var entity in propertyRef.EntityChildRef)
                    {
                        foreach (var property in entity.PropertiesRef)
                        {
                            if (property.Violations != null)
                            {
                                // Matching violations are collected first and removed afterwards,
                                // because removing them while enumerating the same collection
                                // would break the enumeration.
                                Data.BusinessViolationCollection violationsToRemove = new Data.BusinessViolationCollection();

                                foreach (var violation in property.Violations)
                                {
                                    if (property.PropertyName == propertyName && violation.Level == businessViolationLevel)
                                    {
                                        violationsToRemove.Add(violation);
                                    }
                                }

                                foreach (var violation in violationsToRemove)
                                {
                                    ((Data.Internal.BusinessViolationCollectionBase)property.Violations).Remove(violation);
                                }
                            }
                        }
                    }
                }
            }
            // The same instance that was passed in is returned, changed in place.
            return businessResult;
        }
    }
}
