/*
 * Gives the UI lookup framework access to LookupDvpKind entries through LookupDvpKindDataProvider.
 * It uses the provider both to resolve a single key and to load the list for the current filter
 * parameters. LookupDvpKindView.Label supplies the display text.
 */
#pragma warning disable 1591
namespace Lanlavik.PV.Core.Supply.Phyto
{
    using Lanlavik.Windows.Lookups;
    using System.Collections.Generic;
    using Lanlavik.PV.Common.Supply.Phyto;
    using Lanlavik.Data;
    using Lanlavik.Windows.Data;

    public class LookupDvpKindModule : UICustomLookupModule<
      LookupDvpKindModule,
      LookupDvpKind,
      LookupDvpKindView,
      int,
      LookupDvpKindFilter>
    {


        /// <summary>
        /// Used by the framework as the default key, -1.
        /// </summary>
        protected override object DefaultKey => -1;

        protected override string ViewToText(
          LookupDvpKindView view)
        {
            return view.Label;
        }

        protected override LookupDvpKind KeyToEntity(int key)
        {
            return this.InstanceFor<LookupDvpKindDataProvider>(
              LookupDvpKindDataProvider.Description).GetEntity(key);
        }

        protected override IEnumerable<LookupDvpKind> LoadEntities()
        {
            IEnumerable<LookupDvpKind> entities = this.InstanceFor<LookupDvpKindDataProvider>(
              LookupDvpKindDataProvider.Description).GetEntities(
                 this.Params.Entity,
              out var br);
            // Turns errors in the business result into an exception before the list is used.
            this.ThrowBusinessResult(br);
            return entities;
        }
    }
}
