using RalveZo.Glyph.Model.Converters;
using System.ComponentModel;

namespace RalveZo.Glyph.Model.Enums;

[TypeConverter(typeof(EnumDescriptionTypeConverter))]
public enum ViewOrientationEnum
{
    [Description("Exterior")]
    Exterior,
    [Description("Interior")]
    Interior
}
