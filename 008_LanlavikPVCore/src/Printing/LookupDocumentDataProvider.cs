/*
 * Supplies the documents shown in printing lookups. Loading goes to the printing load service. The
 * display step then removes documents that are already chosen, hidden or outside the
 * group-printable kinds, and sorts the rest by name. CodeToKey asks for entities with a code-only
 * filter and keeps only exact code matches.
 */
using Lanlavik.Data;
using Lanlavik.ComponentModel;

using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Printing;
using Lanlavik.ServiceModel;

using System;
using System.Collections.Generic;
using System.Linq;

namespace Lanlavik.PV.Core.Printing
{
    public class LookupDocumentDataProvider : Common.DataProvider.DataProviderBase<Guid, LookupDocument, LookupDocumentFilter>
    {
        #region descriptions
        /// <summary>
        /// Context-scoped description; LookupDocumentModule obtains its provider instance through
        /// it.
        /// </summary>
        public static readonly BusinessDataProviderDescription<LookupDocumentDataProvider> ContextDescription = new BusinessDataProviderDescription<LookupDocumentDataProvider>(ObjectScope.Context);
        #endregion
        protected override IEnumerable<LookupDocument> LoadEntities(LookupDocumentFilter parameters, LoadingKind loadingKind, out BusinessResult businessResult)
        {
            return ServiceProviderHelper<ILoadPrintingService>.Instance.LoadDocuments(parameters, out businessResult);
        }

        /// <summary>
        /// A document is kept unless one of three rules rejects it, and the current document is
        /// exempt from the first two.
        /// </summary>
        protected override IEnumerable<LookupDocument> GetDisplayableEntities(IEnumerable<LookupDocument> values, LookupDocumentFilter parameters)
        {
            List<LookupDocument> documents = new List<LookupDocument>();
            foreach (var item in values)
            {
                // Skips documents already listed in DocumentIds, except the current one: with
                // DocumentIds {A, B} and CurrentDocumentId B, A is dropped and B passes this test.
                if (parameters.DocumentIds != null && parameters.DocumentIds.Contains(item.Id) && item.Id != parameters.CurrentDocumentId)
                    continue;
                // Drops documents whose IsVisible is anything but 1, unless it is the current
                // document; an empty current id exempts none.
                if (item.IsVisible != 1 && (GuidHelper.IsNullOrEmpty(parameters.CurrentDocumentId) || parameters.CurrentDocumentId != item.Id))
                    continue;
                // When opened from a document category, only kinds accepted by
                // GroupPrintingRule.IsGroupPrintableDocumentKind remain.
                if (parameters.IsOpenFromDocumentCategory && !(parameters.IsOpenFromDocumentCategory && GroupPrintingRule.IsGroupPrintableDocumentKind((DocumentKinds)item.DocumentKindId)))
                    continue;
                documents.Add(item);
            }
            // Ordered by Name and materialised into a new list.
            return documents.OrderBy(item => item.Name).ToList();
        }

        /// <summary>
        /// Returns the Id of the first document whose Code equals code exactly, or Guid.Empty when
        /// none matches; businessResult ends up as the one GetEntities produced.
        /// </summary>
        public Guid CodeToKey(string code, out BusinessResult businessResult)
        {
            businessResult = new BusinessResult();
            var documentFilter = new LookupDocumentFilter { LoadingLevel = LoadingLevel.CodeOnly, IdsToLoad = null, CodeToLoad = code };
            return GetEntities(documentFilter, out businessResult).Where(document => document.Code == code).Select(document => document.Id).FirstOrDefault();
        }
    }
}
