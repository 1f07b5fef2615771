using System;
using System.Collections.Generic;
using Lanlavik.PV.Common.Action;
using Lanlavik.PV.Common.Parcels.Plot.IntraPlot;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Lanlavik.PV.Common.Parcels.Plot
{
    /// <summary>A plot (parcel, PV.Plot) of a farm for a harvest year, as the queries name its columns.</summary>
    public class Plot
    {
        public System.Guid? FarmId { get; set; }

        public System.Guid? HarvestYearId { get; set; }

        public System.Guid Id { get; set; }

        public System.Guid? VarietyId { get; set; }

        /// <summary>The plant treatment the field is numbered in (null: none).</summary>
        public System.Guid? PlantTreatmentId { get; set; }

        public PlotDescription PlotDescription { get; set; } = new PlotDescription();

        /// <summary>Cuaderno (Spanish field notebook) data; null when the plot has none.</summary>
        public CuadernoPlot CuadernoPlot { get; set; }

        public PlantedGrapeCollection PlantedGrapes { get; set; }

        public PlotCadastralPlotCollection PlotCadastralPlots { get; set; }

        public PlotCrop PlotCrop { get; set; }

        public PlotHistory PlotHistory { get; set; }

        public PlotPAC PlotPAC { get; set; }

        public PlotPER PlotPER { get; set; }

        public List<PlotSpecification> PlotSpecifications { get; set; }

        public PlotSurfaces PlotSurfaces { get; set; }

        public ActionCollection Actions { get; set; }

        public IntraPlotCategoryCollection IntraPlotDataCategories { get; set; }

        /// <summary>True when the plot was last edited on the map.</summary>
        public bool MapEditer { get; set; }

        public PlotGeolocationPoint GeolocationPoint { get; set; }

        /// <summary>The last change of one of the plot's actions: when, by whom and from where.</summary>
        public LastActionModification LastActionModification { get; set; }

        public ManureDeposit ManureDeposit { get; set; }

        /// <summary>A deep copy of the plot: no child object is shared with this one.</summary>
        public Plot Clone()
        {
            return JsonConvert.DeserializeObject<Plot>(JsonConvert.SerializeObject(this, CopySettings), CopySettings);
        }

        /// <summary>True when both plots hold the same values, child objects and lists included (compared member by member).</summary>
        public static bool AreEquals(Plot plot1, Plot plot2)
        {
            if (plot1 == null || plot2 == null)
                return ReferenceEquals(plot1, plot2);
            return JToken.DeepEquals(JToken.FromObject(plot1, JsonSerializer.Create(CopySettings)), JToken.FromObject(plot2, JsonSerializer.Create(CopySettings)));
        }

        // Collections are replaced, not appended to, when a copy is read back (PlotDescription starts filled).
        private static readonly JsonSerializerSettings CopySettings = new JsonSerializerSettings { ObjectCreationHandling = ObjectCreationHandling.Replace };


        public System.Guid ObjectBusinessKindId { get; set; }

        /// <summary>The id of the plot this one comes from (its parent plot, PlotDescription.ParentPlotId); null for none.</summary>
        [JsonIgnore]
        public System.Guid? ParentId => PlotDescription?.ParentPlotId;

        /// <summary>The plot this one comes from, when the client holds it beside it (null for a plot of its own).</summary>
        [JsonIgnore]
        public Plot Parent { get; set; }

        public CropCycle CropCycle { get; set; }

        public List<Lanlavik.PV.Common.Characteristic.DataCharacteristic> DataCharacteristics { get; set; }

        public PlotFertiData PlotFertiData { get; set; }

        public PlotMileos PlotMileos { get; set; }

        public PlotPtAnalysis PlotPtAnalysis { get; set; }

        public TracabilityValidation TracabilityValidation { get; set; }

        public TracabilityClose TracabilityClose { get; set; }

        /// <summary>Id of the plot's map object (its geometry); empty when the plot is not drawn.</summary>
        public Guid MapObjectId { get; set; }
    }
}
