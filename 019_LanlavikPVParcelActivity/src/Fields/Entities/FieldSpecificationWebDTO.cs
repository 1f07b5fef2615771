/*
 * Carries a field specification's identifier, name and contract number.
 */
using System;

namespace Lanlavik.PV.ParcelActivity.Fields.Entities;

public class FieldSpecificationWebDTO
{
    public Guid Id { get; set; }
    public string Name { get; set; }
    public string ContractNumber { get; set; }
}
