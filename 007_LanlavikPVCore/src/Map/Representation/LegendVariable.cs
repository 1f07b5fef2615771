/*
 * A property-only data holder for a legend variable: an id, two AstNode paths for an aspect's id
 * and label, a default aspect id, a theme, a theme kind and a name.
 */
using System;
using Lanlavik.PV.Common.Map;
using Lanlavik.PV.Common.SqlParsing;

namespace Lanlavik.PV.Core.Map.Representation
{
    public class LegendVariable
    {
        public Guid Id { get; set; }
        public AstNode AspectIdPathAst { get; set; }
        public AstNode AspectLabelPathAst { get; set; }
        public Guid DefaultAspectId { get; set; }
        public Theme Theme { get; set; }
        public ThemeKind ThemeKind { get; set; }
        public string Name { get; set; }
    }
}
