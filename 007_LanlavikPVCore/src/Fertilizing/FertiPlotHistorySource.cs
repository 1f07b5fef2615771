/*
 * Two history sources with explicit values 1 and 2, so the default 0 matches no member.
 */
namespace Lanlavik.PV.Core.Fertilizing
{
  internal enum FertiPlotHistorySource
  {
    UserInput = 1,
    Spotifarm = 2,
  }
}
