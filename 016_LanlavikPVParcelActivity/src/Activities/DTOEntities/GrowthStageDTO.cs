/*
 * Immutable record for one growth stage of a botanical species, holding its action supports and
 * parent and child stage links so stages can nest.
 */
using System;
using System.Collections.Generic;

namespace Lanlavik.PV.ParcelActivity.Activities.DTOEntities
{
    public sealed record GrowthStageDTO
    {
        #region Public Properties

        public Guid Id { get; init; }
        public int DomainId { get; init; }
        public int BotanicalSpeciesId { get; init; }
        public Guid? NationalId { get; init; }
        public required string Name { get; init; }
        public string? Code { get; init; }
        public int GrowthStageOrder { get; init; }
        public string? SIEXCode { get; init; }
        /// <summary>
        /// Defaults to an empty array, so an initializer that omits it still leaves a collection to
        /// enumerate.
        /// </summary>
        public IReadOnlyCollection<ActionSupportDTO> ActionSupports { get; init; } = Array.Empty<ActionSupportDTO>();
        /// <summary>
        /// Record equality compares this collection by reference, not contents, when it holds an
        /// array or list.
        /// </summary>
        public IReadOnlyCollection<GrowthStageDTO> ChildGrowthStages { get; init; } = Array.Empty<GrowthStageDTO>();
        public GrowthStageDTO? ParentGrowthStage { get; init; }

        #endregion Public Properties
    }
}
