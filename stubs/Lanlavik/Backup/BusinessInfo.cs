// Stand-in for the maker's framework class Lanlavik.BusinessInfo: a named value kept with a backup's description (read
// back at restore by its id).
using System;

namespace Lanlavik
{
    public class BusinessInfo
    {
        /// <summary>A business information, added to the description given.</summary>
        public BusinessInfo(Guid id, string name, ContainerDescription containerDescription)
        {
            Id = id;
            Name = name;
            containerDescription?.AddBusinessInfo(this);
        }

        public Guid Id { get; }

        public string Name { get; }

        public string Value { get; set; }
    }
}
