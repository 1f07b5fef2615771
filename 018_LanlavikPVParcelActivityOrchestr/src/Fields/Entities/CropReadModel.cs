using Asp.Versioning;
using System;

namespace Lanlavik.PV.ParcelActivity.Orchestrator.Fields.Entities
{
    /// <summary>
    ///  Read model Type contenant toutes les informations nécessaires aux consommateurs du contrat de service
    /// </summary>
    public class CropReadModel
    {
        /// <summary>
        /// Identifiant
        /// </summary>
        public Guid? Id { get; init; }
        /// <summary>
        /// Libellé
        /// </summary>
        public string Name { get; init; }
    }
}
