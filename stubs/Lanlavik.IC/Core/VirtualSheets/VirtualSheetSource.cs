// Stand-in for the maker's framework class Lanlavik.IC.Core.VirtualSheets.VirtualSheetSource: the source of a virtual
// sheet, whose content is not held from the start but asked for, zone by zone, as the map shows them.
using System;
using System.Threading.Tasks;

namespace Lanlavik.IC.Core.VirtualSheets
{
    public abstract class VirtualSheetSource
    {
        /// <summary>Opens the source for that sheet of the engine; true when it can give content.</summary>
        public virtual Task<bool> OpenAsync(MapEngine engine, Guid idSheet) => Task.FromResult(true);

        /// <summary>Gives the content of the zone of the request; what is loaded is stored through the updater.</summary>
        public abstract Task GetContentAsync(Request request, SheetUpdater scheduler);
    }
}
