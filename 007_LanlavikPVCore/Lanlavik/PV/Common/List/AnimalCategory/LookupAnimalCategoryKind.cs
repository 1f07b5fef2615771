/*
 * A lookup entry for an animal category kind: an int Id and Name, with a string ImageResourceId
 * for its image.
 */
using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.List.AnimalCategory
{
    public class LookupAnimalCategoryKind
    {
        public int Id { get; set; }

        public string Name { get; set; }

        public string ImageResourceId { get; set; }
    }
}
