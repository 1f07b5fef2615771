// Stand-in for the maker's framework class Lanlavik.IC.Core.VirtualSheets.SigpacSource: a virtual sheet fed by the Spanish
// SIGPAC parcel service (the layer SheetName). That service is an outside address, which nothing here calls: the stand-in
// opens and gives no features, so Downloaded and Store are never reached.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Lanlavik.IC.Core.Web.Wfs;

namespace Lanlavik.IC.Core.VirtualSheets
{
    public class SigpacSource : VirtualSheetSource
    {
        /// <summary>The SIGPAC layer shown.</summary>
        public string SheetName { get; set; }

        public override Task GetContentAsync(Request request, SheetUpdater scheduler) => Task.CompletedTask;

        /// <summary>The features downloaded, before they are stored.</summary>
        protected virtual void Downloaded(List<Feature> features)
        {
        }

        /// <summary>Stores the features on the sheet, adding to <paramref name="mappedGmlIds"/> the object id of each GML id stored.</summary>
        protected virtual void Store(List<Feature> features, IDictionary<string, Guid> mappedGmlIds)
        {
        }
    }
}
