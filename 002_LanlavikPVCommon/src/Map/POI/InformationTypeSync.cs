using System;

namespace Lanlavik.PV.Common.Map.POI
{
    /// <summary>A type of pieces of information as the devices synchronise it.</summary>
    public class InformationTypeSync
    {
        public Guid Id { get; set; }

        public Guid FarmId { get; set; }

        public string Name { get; set; }

        /// <summary>The type to add to the database for this synchronised one.</summary>
        public InformationType ToDALEntityForAdd()
        {
            return new InformationType
            {
                Id = Id,
                FarmId = FarmId,
                Name = Name
            };
        }
    }
}
