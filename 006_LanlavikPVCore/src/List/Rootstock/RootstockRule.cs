namespace Lanlavik.PV.Core.List.Rootstock
{
    using System;
    using System.Linq.Expressions;

    using Lanlavik.Data;
    using Lanlavik.PV.Common;
    using Lanlavik.PV.Common.List.Rootstock;

    /// <summary>Provides rules relative to <see cref="Rootstock"/> </summary>
    public static class RootstockRule
    {
        #region methods

        /// <summary> Initializes the default values of <see cref="Rootstock"/> information.</summary>
        /// <param name="rootstock">The new rootstock</param>
        public static void InitializeDefaultValues(Rootstock rootstock)
        {
            if (rootstock != null)
            {
                // A new Id is generated every call, so calling this on an existing rootstock
                // changes its identity.
                rootstock.Id = Guid.NewGuid();
                rootstock.Name = string.Empty;
                rootstock.NationalId = null;
                rootstock.IsVisible = 1;
            }
        }

        /// <summary> Checks required fields.</summary>
        /// <param name="rootstock">The new rootstock</param>
        /// <returns>Rootstock Result</returns>
        public static BusinessResult CheckRequiredFields(Rootstock rootstock)
        {
            ParameterHelper.CheckNullParameter(rootstock, "rootstock");

            var result = new BusinessResult();

            // Whitespace-only names are rejected as well as empty ones.
            if (string.IsNullOrWhiteSpace(rootstock.Name))
            {
                // The property is named through an expression, so renaming Name keeps the error
                // attached to the right property.
                result.AddError(() => rootstock.Name, BusinessErrorKinds.FieldRef.Required, "Core.List.Rootstock.Message.RootstockNameRequired");
            }

            return result;
        }

        #endregion methods
    }
}
