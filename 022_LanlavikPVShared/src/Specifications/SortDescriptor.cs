/*
 * Holds one property name and a sort direction. Parse turns a string such as "name.desc, id" into
 * [name, descending] and [id, ascending]. Unlike PaginationManager, it does not check names
 * against any type, and it throws on a bad direction instead of collecting warnings.
 */
using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Shared.Specifications
{
    public class SortDescriptor
    {
        public SortDescriptor(string propertyName, bool isAscending)
        {
            PropertyName = propertyName;
            IsAscending = isAscending;
        }

        public string PropertyName { get; set; }

        public bool IsAscending { get; set; }

        public static List<SortDescriptor> Parse(string sortParameter)
        {
            List<SortDescriptor> sortDescriptors = new();
            // Empty pieces from ",," are dropped here. Whitespace-only pieces survive until the
            // blank-name check below.
            var sortFields = sortParameter.Split(',', StringSplitOptions.RemoveEmptyEntries);
            foreach (var field in sortFields)
            {
                var parts = field.Split('.');
                var propertyName = parts[0]?.Trim();
                // The direction is lower-cased and trimmed, so "Name. DESC " yields "desc". A
                // missing or blank direction means "asc".
                var direction = parts.Length > 1 && !string.IsNullOrWhiteSpace(parts[1])
                    ? parts[1].ToLower(System.Globalization.CultureInfo.InvariantCulture).Trim()
                    : "asc";

                // A piece with a blank name, such as ".foo", is skipped silently, even when its
                // direction is not valid.
                if (!string.IsNullOrWhiteSpace(propertyName))
                {
                    if (direction != "asc" && direction != "desc")
                    {
                        throw new ArgumentException($"Invalid sort direction '{direction}' for property '{propertyName}'. Use 'asc' or 'desc'.");
                    }

                    var isAscending = direction == "asc";
                    sortDescriptors.Add(new SortDescriptor(propertyName, isAscending));
                }
            }
            return sortDescriptors;
        }
    }
}
