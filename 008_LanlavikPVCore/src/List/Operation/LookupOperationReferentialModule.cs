/*
 * Supplies operation names as plain string lookup values, loading the operations from
 * LookupOperationDataProvider with the module's current filter.
 */
namespace Lanlavik.PV.Core.List.Operation
{
    using Lanlavik.Data;
    using Lanlavik.PV.Common.List.Operation;

    public class LookupOperationReferentialModule : Lanlavik.PV.Common.Lookup.LookupValueModule<LookupOperationReferentialModule, string, LookupOperationFilter>
    {
        #region Protected methods

        protected override System.Collections.Generic.IEnumerable<string> LoadData()
        {
            BusinessResult lookupResult = default(BusinessResult);
            // Violations placed in lookupResult are not examined; only each operation's Name is
            // passed on.
            return GetValuesOf<LookupOperation>(this.InstanceFor<LookupOperationDataProvider>(LookupOperationDataProvider.Description).GetEntities(this.Params.Entity, out lookupResult), operation => operation.Name);
        }

        #endregion
    }
}
