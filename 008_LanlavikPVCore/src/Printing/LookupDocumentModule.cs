/*
 * Document lookup module. It prepares the lookup filter, loads documents through the
 * context-scoped LookupDocumentDataProvider, shows each document by name and turns a key back into
 * a document through the same provider.
 */
using System.Collections.Generic;
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Lookup;
using Lanlavik.PV.Common.Printing;
using Lanlavik.Windows.Lookups;

namespace Lanlavik.PV.Core.Printing
{
    public class LookupDocumentModule : UICustomLookupModule<LookupDocumentModule, LookupDocument, System.Guid, LookupDocumentFilter>
    {
        protected override IEnumerable<LookupDocument> LoadEntities()
        {
            // Writes to the filter in Params itself; the loading level is defaulted only when
            // still Undefined, so a level the caller chose is kept.
            Params.Entity.GetVisibleDocument = true;
            if (Params.Entity.LoadingLevel == LoadingLevel.Undefined)
            {
                Params.Entity.LoadingLevel = LoadingLevel.CodeLibelleUniteCategorie;
            }

            var lookupDocumentDataProvider = InstanceFor<LookupDocumentDataProvider>(LookupDocumentDataProvider.ContextDescription);
            BusinessResult businessResult;
            IEnumerable<LookupDocument> documents = lookupDocumentDataProvider.GetEntities(Params.Entity, out businessResult);
            // Any violation is raised instead of returning the loaded documents.
            if (businessResult.HasViolations())
            {
                ThrowBusinessResult(businessResult);
            }

            return documents;
        }

        protected override string ViewToText(Windows.Data.EntityViewBase<LookupDocument> view)
        {
            return view.Entity.Name;
        }

        protected override LookupDocument KeyToEntity(System.Guid key)
        {
            var lookupDocumentDataProvider = InstanceFor<LookupDocumentDataProvider>(LookupDocumentDataProvider.ContextDescription);
            // Resolves the key with a single-entity fetch from the provider rather than searching
            // the loaded list.
            return (LookupDocument)lookupDocumentDataProvider.GetEntity(key);
        }
    }
}
