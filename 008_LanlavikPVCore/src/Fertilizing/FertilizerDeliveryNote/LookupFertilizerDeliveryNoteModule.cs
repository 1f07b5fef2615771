/*
 * Drives the fertilizer delivery note lookup page. It loads candidate entities through
 * LookupFertilizerDeliveryNoteDataProvider using the page's filter entity, turns a chosen key back
 * into an entity through the same provider, and labels each result line with the fertilizer name.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

using Lanlavik.Data;
using Lanlavik.Windows.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Lookup;
using Lanlavik.PV.Common.Fertilizing.FertilizerDeliveryNote;

namespace Lanlavik.PV.Core.Fertilizing.FertilizerDeliveryNote
{
	/// <summary>
	///  Classe de la page de recherche
	/// </summary>
	public class LookupFertilizerDeliveryNoteModule : LookupModuleBase<LookupFertilizerDeliveryNoteModule, LookupFertilizerDeliveryNote, EntityViewBase<LookupFertilizerDeliveryNote>, System.Guid, LookupFertilizerDeliveryNoteFilter, EntityViewBase<LookupFertilizerDeliveryNoteFilter>>
	{
		/// <summary>
		///  Load entities to display.
		/// </summary>
		protected override IEnumerable<LookupFertilizerDeliveryNote> LoadEntities()
		{
			BusinessResult result = new BusinessResult();
			IEnumerable<LookupFertilizerDeliveryNote> output;
			// At Minimal loading level the service is not called: an empty collection is returned
			// and result stays the fresh BusinessResult created above.
			if (this.Params.Entity.LoadingLevel != LoadingLevel.Minimal)
			{
				output = InstanceFor<LookupFertilizerDeliveryNoteDataProvider>().GetEntities(Params.Entity, out result);
			}
			else
			{
				output = new LookupFertilizerDeliveryNoteCollection();
			}
			// Violations go to CheckBusinessResult only when present; the output is returned
			// either way.
			if (result.HasViolations())
			{
				this.CheckBusinessResult(result);
			}
			return output;
		}

		/// <summary>
		///  Load an entity when result choosen.
		/// </summary>
		protected override LookupFertilizerDeliveryNote KeyToEntity(System.Guid key)
		{
			// The key is the Guid of the chosen result line.
			return InstanceFor<LookupFertilizerDeliveryNoteDataProvider>().GetEntity(key);
		}

		/// <summary>
		///  Create the text of the result line.
		/// </summary>
		protected override string ViewToText(EntityViewBase<LookupFertilizerDeliveryNote> view)
		{
			// The result line shows only the fertilizer name, so two notes for the same fertilizer
			// read alike.
			return view.Entity.FertilizerName;
		}
	}
}
