/*
 * Context values run from 0 to 4; only the last two are pinned explicitly.
 */
namespace Lanlavik.PV.Core.Tfi.Invalidater
{
  public enum InvalidationContext
  {
    None,
    UserData,
    ReferentialData,
    OnUpdate = 3,
    OnReferentialUpdate = 4
}
}
