// Stand-in for the maker's framework class Lanlavik.Data.FormatState.MainFormatState: the saved layout of a screen (IdForm), one
// state per element of it.
using System.Collections.Generic;

namespace Lanlavik.Data.FormatState
{
    public class MainFormatState
    {
        public string IdForm { get; set; }

        public List<FormatStateElementBase> FormatStates { get; set; } = new List<FormatStateElementBase>();
    }
}
