/*
 * Declares fertilizer delivery note operations: filtered load, add and update of a single note,
 * delete by ids, and MergeData, which takes a collection together with the filter.
 */
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Fertilizing.FertilizerDelivery;
using Lanlavik.ServiceModel;
using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Core.Fertilizing.FertilizerDelivery
{
    /// <summary>Contract of InputFertilizerDeliveryNoteService: its public methods.</summary>
    public interface IInputFertilizerDeliveryNoteService
    {
        BusinessResult<FertilizerDeliveryNoteCollection> LoadFertilizerDeliveryNotes(FertilizerDeliveryNoteFilter filter);

        BusinessResult UpdateFertilizerDeliveryNote(FertilizerDeliveryNote fertilizerDeliveryNote);

        BusinessResult AddFertilizerDeliveryNote(FertilizerDeliveryNote fertilizerDeliveryNote);

        /// <summary>
        /// Unlike add and update, delete works on a list of ids rather than a single note.
        /// </summary>
        BusinessResult DeleteFertilizerDeliveryNotes(List<Guid> fertilizerDeliveryNoteIds);

        BusinessResult MergeData(FertilizerDeliveryNoteCollection fertilizerDeliveryNotes, FertilizerDeliveryNoteFilter filter);
    }
}
