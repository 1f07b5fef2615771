using System;

namespace Lanlavik.PV.Common.Map.POI
{
    /// <summary>A type of the pieces of information a farm places on its map (PV.InformationType): each piece of information
    /// (PV.PieceOfInformation) has one, and a type is deleted only once no piece of information has it.</summary>
    public class InformationType
    {
        /// <summary>The table of the types.</summary>
        public const string EntityName = "PV.InformationType";

        public Guid Id { get; set; }

        /// <summary>The farm the type belongs to (the sync filters the types by the farm groups of their farm).</summary>
        public Guid FarmId { get; set; }

        public string Name { get; set; }
    }
}
