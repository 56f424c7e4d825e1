using RalveZo.Glyph.Model.Converters;
using System.ComponentModel;

namespace RalveZo.Glyph.Model.Enums;

[TypeConverter(typeof(EnumDescriptionTypeConverter))]
public enum ElevationDirection
{
    [Description("Clockwise")]
    Clockwise,
    [Description("Counterclockwise")]
    CounterClockwise
}
