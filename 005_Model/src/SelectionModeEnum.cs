using RalveZo.Glyph.Model.Converters;
using System.ComponentModel;

namespace RalveZo.Glyph.Model.Enums;

[TypeConverter(typeof(EnumDescriptionTypeConverter))]
public enum SelectionModeEnum
{
    [Description("By View")]
    ByView,
    [Description("By Line")]
    ByLine
}
