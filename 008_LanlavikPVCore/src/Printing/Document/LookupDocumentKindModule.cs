/*
 * Connects a lookup control to LookupDocumentKindDataProvider, with DocumentKindId integers as
 * keys and each kind's Name as display text. Both the full list and single-key resolution use the
 * provider instance obtained through its Description.
 */
using Lanlavik.Data;
using Lanlavik.PV.Common.Printing.Document;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Lookups;
using System.Collections.Generic;

namespace Lanlavik.PV.Core.Printing.Document
{
    public class LookupDocumentKindModule : UICustomLookupModule<LookupDocumentKindModule, LookupDocumentKind, int, LookupDocumentKindFilter>
    {
        protected override LookupDocumentKind KeyToEntity(int key)
        {
            return InstanceFor(LookupDocumentKindDataProvider.Description).GetEntity(key);
        }

        protected override IEnumerable<LookupDocumentKind> LoadEntities()
        {
            BusinessResult loadingResult = null;
            // Params.Entity serves as the filter, and loadingResult is checked before the entities
            // are returned.
            var entities = InstanceFor(LookupDocumentKindDataProvider.Description).GetEntities(Params.Entity, out loadingResult);
            CheckBusinessResult(loadingResult);
            return entities;
        }

        protected override string ViewToText(EntityViewBase<LookupDocumentKind> view)
        {
            return view.Entity.Name;
        }

        protected override int EntityToKey(LookupDocumentKind entity)
        {
            // This must match KeyToEntity, which passes the same DocumentKindId value to GetEntity
            // to find the kind again.
            return entity.DocumentKindId;
        }
    }
}
