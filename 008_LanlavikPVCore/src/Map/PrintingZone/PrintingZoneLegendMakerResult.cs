using System;
using System.Collections.Generic;
using Lanlavik.PV.Common.Map.PrintingZone;
using Lanlavik.PV.Core.Map.PrintingZone.InputPrintingZone;
using Lanlavik.PV.Core.Map.Representation.Legend;
using Lanlavik.Data;
using Lanlavik.Rights;

namespace Lanlavik.PV.Core.Map.PrintingZone
{
    /// <summary>
    /// Classe du résultat de la création de la légende des zones d'impression.
    /// </summary>
    internal class PrintingZoneLegendMakerResult
    {
        #region Propriétés

        /// <summary>
        /// Obtient ou définit les lignes de la légende.
        /// </summary>
        internal List<LegendMaker<InputPrintingZone.PrintingZoneView>.Item> Items { get; set; }

        /// <summary>
        /// Obtient ou définit le titre de la légende.
        /// </summary>
        internal String LegendHeader { get; set; }

        /// <summary>
        /// Obtient ou définit le droit sur les représentations.
        /// </summary>
        internal RightType AspectRightType { get; set; }

        /// <summary>
        /// Obtient ou définit le businessResult pour gérer les erreurs.
        /// </summary>
        internal BusinessResult BusinessResult { get; set; }

        #endregion
    }
}
