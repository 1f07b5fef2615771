namespace Lanlavik.PV.ParcelActivity.Abstractions;

/// <summary>
/// Saves what the repositories of the current scope changed.
/// </summary>
public interface IParcelActivityUnitOfWork
{
    Task SaveChangesAsync(CancellationToken cancellationToken);
}
