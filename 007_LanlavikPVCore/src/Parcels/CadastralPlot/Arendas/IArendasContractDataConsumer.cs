/*
 * Consumer contract taking cadastral numbers and a client id, building a request string, and
 * exposing Execute, Result and HasError.
 */
using System.Collections.Generic;

namespace Lanlavik.PV.Core.Parcels.CadastralPlot.Arendas
{
  public interface IArendasContractDataConsumer
  {
    List<string> CadastralNumbers { get; }

    string ClientId { get; set; }

    bool HasError { get; set; }

    List<ArendasContractData> Result { get; }

    string BuildArendasHttpRequest();

    void Execute();
  }
}
