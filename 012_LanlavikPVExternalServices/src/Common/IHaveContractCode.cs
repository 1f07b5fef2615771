namespace Lanlavik.PV.ExternalServices.Common;

/// <summary>
/// Defines a contract that can be used to perform Consent control.
/// </summary>
public interface IHaveContractCode
{
    /// <summary>
    /// Gets the contract code.
    /// </summary>
    string ContractCode { get; }
}
