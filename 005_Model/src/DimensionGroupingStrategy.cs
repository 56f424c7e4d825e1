using RalveZo.Glyph.Model.Converters;
using System.ComponentModel;

namespace RalveZo.Glyph.Model.Enums;

[TypeConverter(typeof(EnumDescriptionTypeConverter))]
public enum DimensionGroupingStrategy
{
    [Description("Compose Dimensions")]
    Composer,
    [Description("Combine Categories")]
    Combine,
}
