/*
 * Contract writing Arendas contract data for a cadastral plot collection through a caller-supplied
 * connection.
 */
using Lanlavik.Data;
using Lanlavik.PV.Common.Parcels.CadastralPlot;

namespace Lanlavik.PV.Core.Parcels.CadastralPlot
{
  public interface ICadastralPlotDalService
  {
    BusinessResult UpdateArendasContractDatas(CadastralPlotCollection cadastralPlots, Progiciel.Data.Connect connect);
  }
}
