using System;
using Lanlavik.PV.Common.Right;

namespace Lanlavik.PV.Core.Map.Spreading.CauseCopying
{
    /// <summary>
    /// Nom sans ambiguité les planches secondaires (utilisateurs ET exploitations).
    /// </summary>
    public class SecondarySheet
    {
        /// <summary>
        /// Identifiant de la planche secondaire.
        /// </summary>
        /// <remarks>Son type est variable (<see cref="UserRightLinkSheetId"/> ou 
        /// <see cref="FarmRightLinkSheetId"/>).
        /// </remarks>
        public Guid Id { get; private set; }

        /// <summary>
        /// Niveau de l'association feuille-droit, qui promise à la visibilité des causes.
        /// <para/>
        /// La clé entité constituée d'<see cref="Id"/> et <see cref="Level"/>
        /// permet de distinguer les documents partagés selon différents rôles par une
        /// même ressource partagée.
        /// </summary>
        public RightLinkLevel Level { get; private set; }

        /// <summary>
        /// Id and Level together identify the sheet; the same Id may appear with several levels.
        /// </summary>
        public SecondarySheet(Guid id, RightLinkLevel level)
        {
            Id = id;
            Level = level;
        }
    }
}
