// Stand-in for Lanlavik.Reporting.Data.ReportDescription.Iteration: one repeated block of a report (a "BST" object), named as the report names it.
using System.Collections.Generic;
using System.Data;

namespace Lanlavik.Reporting.Data.ReportDescription
{
    public class Iteration : ContainerBase
    {
        public Iteration(string name)
        {
            Name = name;
        }

        /// <summary>Name of the iteration in the report; the requests match it exactly.</summary>
        public string Name { get; set; }

        /// <summary>Iteration this one is nested in; null for a root iteration.</summary>
        public Iteration ParentIteration { get; private set; }

        /// <summary>Iterations nested in this one, filled once per record of this one.</summary>
        public List<Iteration> IterationChilds { get; } = new List<Iteration>();

        /// <summary>Sorts the report asks for on this iteration.</summary>
        public SortDescriptionCollection SortDescriptions { get; } = new SortDescriptionCollection();

        /// <summary>Record of this iteration the engine is on while it fills the child iterations; null outside.</summary>
        public IDataRecord CurrentDataRecord { get; set; }

        /// <summary>Reader over the records of this iteration, standing on <see cref="CurrentDataRecord"/> while the child iterations are filled; null outside.</summary>
        public IDataReader DataSource { get; set; }

        /// <summary>Nests an iteration in this one and returns it.</summary>
        public Iteration AddChild(Iteration child)
        {
            child.ParentIteration = this;
            IterationChilds.Add(child);
            return child;
        }
    }
}
