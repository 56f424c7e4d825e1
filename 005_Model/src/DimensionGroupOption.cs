using RalveZo.Glyph.Model.Converters;
using System.ComponentModel;

namespace RalveZo.Glyph.Model.Enums;

[TypeConverter(typeof(EnumDescriptionTypeConverter))]
public enum DimensionGroupOption
{
    [Description("Individual Dimensions")]
    IndividualDimension,
    [Description("Group by Proximity/Distance")]
    GroupByProximity,        
    [Description("Group by Reference Direction")]
    GroupByDirection,
    [Description("Group by Proximity & Direction")]
    GroupByProximityAndDirection ,
    [Description("None")]
    None

}
