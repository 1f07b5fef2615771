using System;
using System.Collections.Generic;
using Lanlavik.PV.Common.Map.Representation;
using Lanlavik.Windows.Lookups;
using Lanlavik.Windows.Lookups.Internal;
using Lanlavik.IC.Common;
using Lanlavik.PV.Common.Right;
using Lanlavik.PV.Common.List.Unit;
using Lanlavik.Data;

namespace Lanlavik.PV.Core.Map.Representation
{
    /// <summary>
    /// Classe chargée de générer les intervals pour le thème numérique à partir des paramètres fournis par l'utilisateur.
    /// </summary>
    public class IntervalsGenerator
    {
        #region Méthodes

        /// <summary>
        /// Point d'entrée pour l'exécution de la génération des intervals.
        /// </summary>
        public void Execute()
        {
            // An inverted range, an increment that is not positive or is larger than the range, or
            // a missing end aspect leaves Intervals null rather than empty.
            if (MinValue > MaxValue 
                || Increment <= 0
                || Increment > (MaxValue - MinValue) 
                || MinAspect == null
                || MaxAspect == null)
            {
                Intervals = null;
                return;
            }

            GenerateIntervals();
        }

        /// <summary>
        /// Générer les intervalles.
        /// </summary>
        private void GenerateIntervals()
        {
            // Calcul du nombre d'intervals intermédiaires
            int nbIntervals = (int)global::System.Math.Ceiling((MaxValue - MinValue) / Increment);

            Intervals = new List<NumericLegendInterval>();

            // The checks in Execute make the count at least 1, so the list is always filled here.
            if (nbIntervals >= 1)
            {
                GenerateIntermediateIntervals(nbIntervals);
            }
        }

        /// <summary>
        /// Générer les classes intermédiaires.
        /// Les couleurs sont calculées par interpolation entre les classes min et max.
        /// </summary>
        private void GenerateIntermediateIntervals(int nbIntervals)
        {
            //Couleurs
            HslColor startFillColor = new HslColor(MinAspect.AspectSurface.FillColor);
            HslColor endFillColor = new HslColor(MaxAspect.AspectSurface.FillColor);
            HslColor startLineColor = new HslColor(MinAspect.AspectSurface.LineColor);
            HslColor endLineColor = new HslColor(MaxAspect.AspectSurface.LineColor);
            
            for (int i = 0; i < nbIntervals; i++)
            {
                // The ratio skips both ends, so no band takes the exact min or max colour. For
                // example, 3 intervals give ratios 0.25, 0.5 and 0.75.
                float ratio = (float)(i + 1) / (float)(nbIntervals + 1);

                NumericLegendInterval interval = new NumericLegendInterval();
                interval.Min = MinValue + (Increment * i);
                // Each upper bound is clamped to MaxValue. The count rounds up, so the last
                // band can pass the range: 0 to 10 in steps of 4 gives 3 bands, with the last
                // running from 8 to 10.
                interval.Max = (MinValue + (Increment * (i + 1))) < MaxValue ? (MinValue + (Increment * (i + 1))) : MaxValue;
                // Each band gets a new aspect id; its surface copies the min aspect's style before
                // the colours are interpolated.
                interval.Aspect = new Aspect() { Id = Guid.NewGuid() };
                interval.Aspect.AspectSurface = new AspectSurface(MinAspect.AspectSurface, interval.Aspect.Id);
                interval.Aspect.AspectSurface.FillColor = ColorAlgorithms.Lerp(startFillColor, endFillColor, ratio).ToColor();
                interval.Aspect.AspectSurface.LineColor = ColorAlgorithms.Lerp(startLineColor, endLineColor, ratio).ToColor();
                Intervals.Add(interval);
            }
        }
        #endregion

        #region Propriétés

        /// <summary>
        /// Valeur minimale du thème.
        /// </summary>
        public decimal MinValue { get; set; }
        /// <summary>
        /// Valeur maximale du thème.
        /// </summary>
        public decimal MaxValue { get; set; }
        /// <summary>
        /// Le increment de l'interval.
        /// </summary>
        public decimal Increment { get; set; }

        /// <summary>
        /// Couleur de l'aspect minimal.
        /// </summary>
        public Aspect MinAspect { get; set; }
        /// <summary>
        /// Couleur de l'aspect maximal.
        /// </summary>
        public Aspect MaxAspect { get; set; }

        /// <summary>
        /// Liste des intervals générés.
        /// </summary>
        public List<NumericLegendInterval> Intervals { get; private set; }
        #endregion
    }
}
