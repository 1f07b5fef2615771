// Stand-in for the maker's framework class Lanlavik.IC.Core.Tools.ToolLabel: the label style the labels a tool draws take
// when they have none of their own.
using System;

namespace Lanlavik.IC.Core.Tools
{
    public class ToolLabel : Tool
    {
        public Guid DefaultStyleId { get; set; }
    }
}
