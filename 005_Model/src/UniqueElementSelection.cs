using RalveZo.Glyph.Model.Converters;
using System.ComponentModel;

namespace RalveZo.Glyph.Model.Enums;   

[TypeConverter(typeof(EnumDescriptionTypeConverter))]
public enum UniqueElementSelection
{
    [Description("None")] 
    None,
    [Description("Unique Elements by Families")]
    UniqueElementsByFamily,
    [Description("Unique Elements by Type")]
    UniqueElementsByType,
    [Description("Unique Elements by Geometry ")]
    UniqueElementsByGeometry,
    [Description("Unique Elements by Mark ")]
    UniqueElementsByMark
}
