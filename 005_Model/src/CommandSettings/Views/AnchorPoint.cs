using RalveZo.Glyph.Model.Converters;
using System.ComponentModel;

namespace RalveZo.Glyph.Model.Enums;

[TypeConverter(typeof(EnumDescriptionTypeConverter))]
public enum AnchorPoint
{
    TopLeft = 0,
    TopCenter = 1,
    TopRight = 2,
    CenterLeft = 3,
    Center = 4,
    CenterRight = 5,
    BottomLeft = 6,
    BottomCenter = 7,
    BottomRight = 8
}
