/*
 * Looks up resource strings through ApplicationResources and handles keys that contain the
 * %Activity% placeholder specially. Each overload first looks up the key unchanged. If a
 * placeholder is present, the "Activity" alias is substituted into it to form a second key. If no
 * alias is set, or that key equals the text found, the key is looked up again with the placeholder
 * removed. All five overloads repeat these steps and differ only in the format arguments they
 * forward.
 */
using Lanlavik.Data;

namespace Lanlavik.PV.Common
{
    public static class ResourcesString
    {
        #region static fields

        /// <summary>
        /// The placeholder is found case-insensitively, and only its first occurrence in a key is
        /// handled.
        /// </summary>
        private const string strActivity = "%Activity%";

        #endregion

        #region Methods

        public static string GetString(string resourceKey)
        {
            // This lookup uses the key with the placeholder still in it. Its result is returned
            // unless the fallback below applies.
            var value = ApplicationResources.Instance.GetString(resourceKey);
            var indexToActivity = resourceKey.IndexOf(strActivity, System.StringComparison.OrdinalIgnoreCase);

            // A key without the placeholder returns this plain lookup.
            if (indexToActivity < 0)
                return value;

            var otherValue = string.Empty;
            // The alias is fetched from ApplicationResources on each call rather than stored here.
            var resourceValue = ApplicationResources.Instance.GetResourcesAliasValue("Activity");

            if (!string.IsNullOrEmpty(resourceValue))
            {
                // With the alias "Sales", "Msg.%Activity%.Title" becomes "Msg.Sales.Title". This
                // substituted key is only compared against the text, never looked up.
                otherValue = resourceKey.Remove(indexToActivity, strActivity.Length).Insert(indexToActivity, resourceValue);
            }

            // The comparison ignores case. The first lookup's text is kept only when an alias
            // exists and the substituted key differs from that text. Otherwise the result comes
            // from the key with the placeholder removed.
            if (string.IsNullOrEmpty(otherValue) || otherValue.Equals(value, System.StringComparison.OrdinalIgnoreCase))
            {
                // Removes one extra character after the placeholder, assumed to be a separator.
                // Example: "Msg.%Activity%.Title" becomes "Msg.Title". A placeholder at the very
                // end is removed without any following character.
                var rightResourceKey = resourceKey.Remove(indexToActivity, System.Math.Min(strActivity.Length + 1, resourceKey.Length - indexToActivity));
                return ApplicationResources.Instance.GetString(rightResourceKey);
            }

            return value;
        }

        /// <summary>
        /// Same steps as the key-only overload, with arg1 forwarded to both lookups. A call with
        /// exactly one argument binds here, not to the params overload.
        /// </summary>
        public static string GetString(string resourceKey, object arg1)
        {
            var value = ApplicationResources.Instance.GetString(resourceKey, arg1);
            var indexToActivity = resourceKey.IndexOf(strActivity, System.StringComparison.OrdinalIgnoreCase);

            if (indexToActivity < 0)
                return value;

            var otherValue = string.Empty;
            var resourceValue = ApplicationResources.Instance.GetResourcesAliasValue("Activity");

            if (!string.IsNullOrEmpty(resourceValue))
            {
                otherValue = resourceKey.Remove(indexToActivity, strActivity.Length).Insert(indexToActivity, resourceValue);
            }

            if (string.IsNullOrEmpty(otherValue) || otherValue.Equals(value, System.StringComparison.OrdinalIgnoreCase))
            {
                var rightResourceKey = resourceKey.Remove(indexToActivity, System.Math.Min(strActivity.Length + 1, resourceKey.Length - indexToActivity));
                return ApplicationResources.Instance.GetString(rightResourceKey, arg1);
            }

            return value;
        }

        /// <summary>
        /// Same steps, forwarding two arguments to both lookups.
        /// </summary>
        public static string GetString(string resourceKey, object arg1, object arg2)
        {
            var value = ApplicationResources.Instance.GetString(resourceKey, arg1, arg2);
            var indexToActivity = resourceKey.IndexOf(strActivity, System.StringComparison.OrdinalIgnoreCase);

            if (indexToActivity < 0)
                return value;

            var otherValue = string.Empty;
            var resourceValue = ApplicationResources.Instance.GetResourcesAliasValue("Activity");

            if (!string.IsNullOrEmpty(resourceValue))
            {
                otherValue = resourceKey.Remove(indexToActivity, strActivity.Length).Insert(indexToActivity, resourceValue);
            }

            if (string.IsNullOrEmpty(otherValue) || otherValue.Equals(value, System.StringComparison.OrdinalIgnoreCase))
            {
                var rightResourceKey = resourceKey.Remove(indexToActivity, System.Math.Min(strActivity.Length + 1, resourceKey.Length - indexToActivity));
                return ApplicationResources.Instance.GetString(rightResourceKey, arg1, arg2);
            }

            return value;
        }

        /// <summary>
        /// Same steps, forwarding three arguments to both lookups.
        /// </summary>
        public static string GetString(string resourceKey, object arg1, object arg2, object arg3)
        {
            var value = ApplicationResources.Instance.GetString(resourceKey, arg1, arg2, arg3);
            var indexToActivity = resourceKey.IndexOf(strActivity, System.StringComparison.OrdinalIgnoreCase);

            if (indexToActivity < 0)
                return value;

            var otherValue = string.Empty;
            var resourceValue = ApplicationResources.Instance.GetResourcesAliasValue("Activity");

            if (!string.IsNullOrEmpty(resourceValue))
            {
                otherValue = resourceKey.Remove(indexToActivity, strActivity.Length).Insert(indexToActivity, resourceValue);
            }

            if (string.IsNullOrEmpty(otherValue) || otherValue.Equals(value, System.StringComparison.OrdinalIgnoreCase))
            {
                var rightResourceKey = resourceKey.Remove(indexToActivity, System.Math.Min(strActivity.Length + 1, resourceKey.Length - indexToActivity));
                return ApplicationResources.Instance.GetString(rightResourceKey, arg1, arg2, arg3);
            }

            return value;
        }

        /// <summary>
        /// Takes calls with four or more arguments, or an explicit array, and forwards the array to
        /// both lookups.
        /// </summary>
        public static string GetString(string resourceKey, params object[] args)
        {
            var value = ApplicationResources.Instance.GetString(resourceKey, args);
            var indexToActivity = resourceKey.IndexOf(strActivity, System.StringComparison.OrdinalIgnoreCase);

            if (indexToActivity < 0)
                return value;

            var otherValue = string.Empty;
            var resourceValue = ApplicationResources.Instance.GetResourcesAliasValue("Activity");

            if (!string.IsNullOrEmpty(resourceValue))
            {
                otherValue = resourceKey.Remove(indexToActivity, strActivity.Length).Insert(indexToActivity, resourceValue);
            }

            if (string.IsNullOrEmpty(otherValue) || otherValue.Equals(value, System.StringComparison.OrdinalIgnoreCase))
            {
                var rightResourceKey = resourceKey.Remove(indexToActivity, System.Math.Min(strActivity.Length + 1, resourceKey.Length - indexToActivity));
                return ApplicationResources.Instance.GetString(rightResourceKey, args);
            }

            return value;
        }
        #endregion
    }
}
