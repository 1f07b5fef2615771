namespace Lanlavik.PV.Shared.Entities;

/// <summary>
/// Marks a persisted entity, the type the shared repositories work on.
/// </summary>
public interface IEntity
{
}
