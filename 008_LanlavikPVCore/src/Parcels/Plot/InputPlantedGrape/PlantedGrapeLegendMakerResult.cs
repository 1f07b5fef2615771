/*
 * Carries the outcome of building a planted-grape legend as plain settable properties: the items,
 * the header text, a business result and an aspect right type.
 */
using Lanlavik.Data;
using Lanlavik.Rights;
using Lanlavik.PV.Core.Map.Representation.Legend;
namespace Lanlavik.PV.Core.Parcels.Plot.InputPlantedGrape
{
    /// <summary>
    /// Class To stock Result of Legend Setting
    /// </summary>
    internal class PlantedGrapeLegendMakerResult
    {
        internal System.Collections.Generic.List<LegendMaker<PlantedGrapeView>.Item> Items { get; set; }
        internal string LegendHeader { get; set; }
        internal BusinessResult BusinessResult { get; set; }
        internal RightType AspectRightType { get; set; }
   
    }
}
