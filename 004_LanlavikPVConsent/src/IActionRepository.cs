using Lanlavik.PV.Shared.Repositories;

namespace Lanlavik.PV.Consent
{
  /// <summary>
  /// Read access to the referential of action codes that contract details may name.
  /// </summary>
  public interface IActionRepository : IReadRepository<ActionEntity>
  {
  }
}
