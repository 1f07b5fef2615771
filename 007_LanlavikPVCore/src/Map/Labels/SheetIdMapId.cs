using System;
using Lanlavik.PV.Common.Map;
using Microsoft.Data.SqlClient;

namespace Lanlavik.PV.Core.Map.Labels
{
    /// <summary>
    /// Couple sheetId et mapId
    /// </summary>
    public class SheetIdMapId
    {
        /// <summary>
        /// Id du sheet
        /// </summary>
        public Guid SheetId { get; set; }

        /// <summary>
        /// MapId
        /// </summary>
        public MapKind MapId { get; set; }

        /// <summary>
        /// Construction par défaut
        /// </summary>
        public SheetIdMapId() { }

        /// <summary>
        /// Construction initialisation
        /// </summary>
        /// <param name="sheetId">Id du sheet</param>
        /// <param name="mapId">Id du map</param>
        public SheetIdMapId(Guid sheetId, MapKind mapId)
        {
            // Key used to find a sheet's settings for one map kind.
            SheetId = sheetId;
            MapId = mapId;
        }
    } 
}
