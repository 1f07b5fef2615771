using Lanlavik.PV.Shared;
using Lanlavik.PV.Shared.Enums;
using Lanlavik.PV.Shared.Requests;

namespace Lanlavik.PV.ParcelActivity.Fields.Entities
{
    /// <summary>Critères de filtrage pour la récupération des parcelles</summary>
    public sealed record GetFieldsFilters : IPaginationRequest, ISortRequest
    {
        /// <summary>Id de l'année concernée (prend en compte la période support)</summary>
        public Guid? HarvestYearId { get; init; }

        /// <summary>Id des parcelles à récupérer (prend en compte le dernier état + effectif)</summary>
        public HashSet<Guid>? FieldIds { get; init; }

        /// <summary>Id des exploitations à récupérer (prend en compte le dernier état + effectif)</summary>
        public HashSet<Guid>? FarmIds { get; init; }

        /// <summary>Id des cultures à récupérer (prend en compte le dernier état + effectif)</summary>
        public HashSet<Guid>? CropIds { get; init; }

        /// <summary>Nature des parcelles à récupérer (prend en compte l'effectif)</summary>
        public int FieldKind { get; init; }

        /// <summary>Plusieurs natures des parcelles à récupérer (prend en compte l'effectif)</summary>
        public HashSet<int> FieldKindIds => FieldRules.ConvertFieldKindToPVPlotKinds(FieldKind);

        /// <summary>Numéro de la page (à partir de 1)</summary>
        public int Page { get; init; } = 1;

        /// <summary>Nombre d'éléments par page</summary>
        public int Limit { get; init; }

        /// <summary>Tri des éléments retournés</summary>
        public string? Sort { get; init; }

        /// <summary>Date de dernière modification à partir de laquelle récupérer les données (en ISO format)</summary>
        public string? FromDateTimeIso { get; init; }

        /// <summary>
        /// Parsed again on every read from FromDateTimeIso. It is null when the text is missing or
        /// not in the exact expected format.
        /// </summary>
        public DateTime? FromDateTime => ConvertFromDateTimeIso(FromDateTimeIso);

        /// <summary>Niveau de la projection, DTO ou entité de domaine</summary>
        public ProjectionLevel ProjectionLevel { get; set; } = ProjectionLevel.DTO;

        /// <summary>Indique si le filtrage ne se fait que sur les cultures principales</summary>
        public CropFilter CropFilter { get; set; } = CropFilter.MainCrops;

        private static DateTime? ConvertFromDateTimeIso(string? dateTimeIso)
        {
            // Empty or whitespace-only text counts as no change-date filter.
            if (string.IsNullOrWhiteSpace(dateTimeIso))
            {
                return null;
            }

            // Only the exact pattern with whole seconds and a trailing Z is accepted. Fractional
            // seconds or offsets like +01:00 fail. AssumeUniversal reads the value as UTC. Without
            // AdjustToUniversal, the result comes back converted to local time.
            if (!DateTime.TryParseExact(dateTimeIso,
                                        "yyyy-MM-ddTHH:mm:ssZ",
                                        System.Globalization.CultureInfo.InvariantCulture,
                                        System.Globalization.DateTimeStyles.AssumeUniversal | System.Globalization.DateTimeStyles.AdjustToUniversal,
                                        out var dateTimeParseResult))
            {
                // Malformed text gives the same null as absent text, so callers cannot tell them
                // apart.
                return null;
            }

            return dateTimeParseResult;
        }
    }
}
