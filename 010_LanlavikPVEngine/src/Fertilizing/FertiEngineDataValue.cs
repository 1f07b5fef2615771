/*
 * Holds one untyped engine value with an optional Guid; the attributes let XML and data-contract
 * serializers accept PreviousFertilizerDataCollection instances.
 */
using System;

namespace Lanlavik.PV.Engine.Fertilizing
{
    [System.Xml.Serialization.XmlInclude(typeof(PreviousFertilizerDataCollection))]
    [System.Runtime.Serialization.KnownType(typeof(PreviousFertilizerDataCollection))]
    public class FertiEngineDataValue
    {
        public object? Value { get; set; }
        public Guid? Id { get; set; }
    }
}
