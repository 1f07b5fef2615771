namespace Lanlavik.PV.Core.List.Naming
{
    using System;

    using Lanlavik.Data;
    using Lanlavik.PV.Common;
    using Lanlavik.PV.Common.List.Naming;

    /// <summary>Provides rules relative to <see cref="Naming"/> </summary>
    public static class NamingRule
    {
        /// <summary> Initializes the default values of <see cref="Naming"/> information.</summary>
        /// <param name="newNaming">The new Naming</param>
        public static void InitializeDefaultValues(Naming newNaming)
        {
            // No null check here: a null naming throws a NullReferenceException.
            newNaming.Id = Guid.NewGuid();
            newNaming.Name = string.Empty;
            // NationalId is cleared, so the new naming has no link to a national referential
            // entry.
            newNaming.NationalId = null;
            newNaming.IsVisible = 1;
        }

        /// <summary> Checks required fields.</summary>
        /// <param name="newNaming">The new Naming</param>
        /// <returns>Naming Result</returns>
        public static BusinessResult CheckRequiredFields(Naming newNaming)
        {
            var result = new BusinessResult();

            // Unlike the rootstock rule, a name made only of whitespace passes this check.
            if (string.IsNullOrEmpty(newNaming.Name))
            {
                result.EntitiesRef[newNaming].PropertiesRef["Name"].Violations.Add(
                    BusinessErrorKinds.FieldRef.Required,
                    BusinessViolationLevel.Fatal,
                    "Core.List.Naming.Message.NamingNameRequired");
            }

            return result;
        }
    }
}
