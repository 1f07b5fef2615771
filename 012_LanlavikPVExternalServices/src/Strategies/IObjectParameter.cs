namespace Lanlavik.PV.ExternalServices.Strategies;

/// <summary>
/// Marks the parameters object a strategy was initialized with (a query, or the parameters of a
/// service call), as exposed by <see cref="IStrategy{TEntity}.ObjectParameter"/>.
/// </summary>
public interface IObjectParameter
{
}
