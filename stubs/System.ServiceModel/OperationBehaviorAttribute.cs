// Stand-in for the .NET Framework class System.ServiceModel.OperationBehaviorAttribute (WCF server side, served by no
// package for .NET): how the host runs a service operation, here whether it runs in a transaction scope.
namespace System.ServiceModel
{
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class OperationBehaviorAttribute : Attribute
    {
        /// <summary>The operation runs in a transaction scope.</summary>
        public bool TransactionScopeRequired { get; set; }

        /// <summary>The transaction completes when the operation returns without an exception.</summary>
        public bool TransactionAutoComplete { get; set; } = true;
    }
}
