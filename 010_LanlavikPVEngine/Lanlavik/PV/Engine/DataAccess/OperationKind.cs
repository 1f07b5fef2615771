using Lanlavik.PV.Common.List.Operation;

namespace Lanlavik.PV.Engine.DataAccess
{
    /// <summary>Operation kinds as the action loaders compare them with the stored OperationKindId.</summary>
    public enum OperationKind
    {
        /// <summary>A treatment (crop protection) operation.</summary>
        Traitement = OperationKinds.Treatment
    }
}
