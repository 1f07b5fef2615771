// Stand-in for the maker's framework enum Lanlavik.Data.CSharpType: a column type, its data value being the name CommonRule.ConvertStringTo reads.
namespace Lanlavik.Data
{
    public enum CSharpType
    {
        [EnumValueDescription("Unknow", "UNKNOW")]
        Unknow = 0,
        [EnumValueDescription("Int16", "INT16")]
        Int16,
        [EnumValueDescription("Int32", "INT32")]
        Int32,
        [EnumValueDescription("Int64", "INT64")]
        Int64,
        [EnumValueDescription("Double", "DOUBLE")]
        Double,
        [EnumValueDescription("Single", "SINGLE")]
        Single,
        [EnumValueDescription("Decimal", "DECIMAL")]
        Decimal,
        [EnumValueDescription("String", "STRING")]
        String,
        [EnumValueDescription("Boolean", "BOOLEAN")]
        Boolean,
        [EnumValueDescription("Guid", "GUID")]
        Guid,
        [EnumValueDescription("DateTime", "DATETIME")]
        DateTime,
        [EnumValueDescription("Enum", "ENUM")]
        Enum,
        [EnumValueDescription("Color", "COLOR")]
        Color
    }
}
