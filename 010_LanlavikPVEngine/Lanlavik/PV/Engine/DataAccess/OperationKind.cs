using Lanlavik.PV.Common.List.Operation;

namespace Lanlavik.PV.Engine.DataAccess
{
    /// <summary>Operation kinds as the action loaders compare them with the stored OperationKindId.</summary>
    public enum OperationKind
    {
        /// <summary>A treatment (crop protection) operation.</summary>
        Traitement = OperationKinds.Treatment,
        /// <summary>A sowing operation (the crop dates take a plot's sowing date from it).</summary>
        Sowing = OperationKinds.Sowing
    }
}
