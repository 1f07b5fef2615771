using System.Collections.Generic;
using Lanlavik.Data;
using Lanlavik.PV.Common.Map.Representation;
using Lanlavik.Progiciel.Data;

namespace Lanlavik.PV.Core.Map.Representation
{
  /// <summary>
  /// The caller supplies both the connection and the BusinessResult, which is passed in rather than
  /// returned.
  /// </summary>
  public interface IAspectDataAccess
  {
    /// <summary>
    /// Loads Aspects identified by their Aspect identifiers.
    /// <param name="connect">Connection.</param>
    /// <param name="aspectIds">Identifiers to search.</param>
    /// <param name="businessResult">Result of the query.</param>
    /// </summary>
    AspectCollection LoadAspects(Connect connect, List<System.Guid> aspectIds, BusinessResult businessResult);
  }
}
