/*
 * Holds the data of one previously applied fertilizer: its unit, supply kind and intake-frequency
 * references, doses and supply counts for successive past seasons, and the last intake date, plus
 * a list type to group several of them.
 */
using Lanlavik.PV.Common.List.Unit;
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Lanlavik.PV.Engine.Fertilizing;

/// <summary>
/// Under DataContract serialization only the members marked DataMember, the supply numbers and the
/// Minus3 to Minus5 doses, are serialized; the other properties are not carried.
/// </summary>
[DataContract]
public class PreviousFertilizerData
{
    public Guid FertilizerId { get; set; }
    public Guid UnitId { get; set; }
    public int SupplyKindId { get; set; }
    public Guid? BRETOrganicIntakeFreqId { get; set; }
    public Guid? GBRETOrganicIntakeFreqId { get; set; }
    public int? GBRETGCOrganicIntakeFreq { get; set; }
    public Guid? NumberOfYearsOfOrgaIntakesId { get; set; }
    public decimal? PreviousDose { get; set; }
    public decimal? PenultimateDose { get; set; }
    public decimal? AntePenultimateDose { get; set; }
    public short? PreviousDoseInjected { get; set; }
    public DateTime? PreviousIntakeDate { get; set; }
    public UnitKinds UnitKind { get; set; }
    public Guid? FertiFertilizerId { get; set; }
    public string FertilizerName { get; set; }
    [DataMember] public int? PreviousOrganicSupplyNumber { get; set; }
    [DataMember] public int? PenultimateOrganicSupplyNumber { get; set; }
    [DataMember] public int? AntePenultimateOrganicSupplyNumber { get; set; }
    [DataMember] public decimal? Minus3Dose { get; set; }
    [DataMember] public decimal? Minus4Dose { get; set; }
    [DataMember] public decimal? Minus5Dose { get; set; }
}

/// <summary>
/// List of PreviousFertilizerData whose constructors mirror List: empty, with a starting capacity,
/// or copying a sequence.
/// </summary>
[CollectionDataContract]
public class PreviousFertilizerDataCollection : List<PreviousFertilizerData>
{
    public PreviousFertilizerDataCollection() { }

    public PreviousFertilizerDataCollection(int capacity) : base(capacity) { }

    public PreviousFertilizerDataCollection(IEnumerable<PreviousFertilizerData> previousFertilizerDatas)
        : base(previousFertilizerDatas) { }
}
