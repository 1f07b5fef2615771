namespace Lanlavik.PV.Core.List.Burrying
{
    using System;

    using Lanlavik.Data;
    using Lanlavik.PV.Common;
    using Lanlavik.PV.Common.List.Burrying;

    /// <summary>Provides rules relative to <see cref="BurryingDelay"/> </summary>
    public class BurryingDelayRule
    {
        /// <summary>Initializes the default values of <see cref="BurryingDelay"/> information.</summary>
        /// <param name="newBurryingDelay">The new burrying delay.</param>
        /// <param name="businessResult">The result of the rules on the <see cref="BurryingDelay"/>.</param>
        public void InitializeBurryingDelayDefaultValues(BurryingDelay newBurryingDelay, BusinessResult businessResult)
        {
            // A null delay is ignored rather than rejected, so callers may pass null without an
            // exception.
            if (newBurryingDelay != null)
            {
                newBurryingDelay.Id = Guid.NewGuid();
                // Name starts empty, so the required-field check fails until the user enters a
                // name.
                newBurryingDelay.Name = string.Empty;
                newBurryingDelay.IsVisible = 1;
            }
        }

        /// <summary>Check required fields</summary>
        /// <param name="burryingDelay">Burrying delay</param>
        /// <param name="businessResult">The result of the rules on the <see cref="BurryingDelay" />.</param>
        public void CheckBurryindDelayRequiredFields(BurryingDelay burryingDelay, BusinessResult businessResult)
        {
            ParameterHelper.CheckNullParameter(burryingDelay, "burryingDelay");

            // A locally created result is never returned, so violations found when the caller
            // passes null are lost to that caller.
            if (businessResult == null)
            {
                businessResult = new BusinessResult();
            }

            if (string.IsNullOrEmpty(burryingDelay.Name))
            {
                // The violation is keyed by the entity instance and the property name "Name", so
                // the caller reads it back through the same instance.
                businessResult.EntitiesRef[burryingDelay].PropertiesRef["Name"].Violations.Add(BusinessErrorKinds.FieldRef.Required, BusinessViolationLevel.Fatal, "Core.List.Burrying.Message.BurryingDelayNameRequired");
            }
        }

        /// <summary>Verify that visualized burrying delay has a national key</summary>
        /// <param name="burryingDelay">lookupburrying delay entity to verify</param>
        /// <returns>the result</returns>
        public static bool HasReferentialDelay(LookupBurryingDelay burryingDelay)
        {
            // A null lookup counts as having no national key, not as an error.
            if (burryingDelay == null)
            {
                return false;
            }

            return !GuidHelper.IsNullOrEmpty(burryingDelay.NationalId);
        }
    }
}
